/*
 * Moves structural data between this model's in-memory collections, a running Tekla Structures
 * model and IFC files. ExportTeklaModel reads beams, poly beams and contour plates into Data. In
 * selection mode it does this through ProcessModelObject, which walks assemblies, components and
 * connections recursively. bakeToTekla writes Data back into Tekla in a fixed order: phases,
 * deletions, parts, rebars, connections and then assembly main parts. ExportToIfc builds a new IFC
 * database from sections, layered properties, beams and plates. The run counters and chamfer
 * settings are static, so all instances share them; the bake and IFC export zero them at the start
 * and print them at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;
using ZenviNia.Ifc;
using ZenviNia.Structure.Props;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Model;

#nullable disable
namespace ZenviNia.Structure
{
  /// <summary>
  /// Holds one model's collections in Data, its unit scales and its two analysis-model string maps.
  /// Each instance gets a sequential InstanceId. The counters, document options, layer cache and
  /// catalogue are static, so every instance sees the same values.
  /// </summary>
  public class StructureModel
  {
    /// <summary>
    /// Title and description start out identical, because both are read from the same resource key.
    /// </summary>
    internal static string DefaultTitle = StringResources.LookupString(45164);
    internal static string DefaultDescription = StringResources.LookupString(45164);
    /// <summary>
    /// Shared run counters. Within this class, only PartsModified is incremented (in bakeToTekla's
    /// final assembly pass). The rest are zeroed at the start of a bake or IFC export and read back
    /// for the summary message.
    /// </summary>
    internal static int BeamsCreated = 0;
    internal static int SkippedCount = 0;
    internal static int ComponentsCreated = 0;
    internal static int AssembliesCreated = 0;
    internal static int BeamsUpdated = 0;
    internal static int ChamferCount = 0;
    internal static int PlatesCreated = 0;
    internal static int PlatesUpdated = 0;
    internal static int PartsModified = 0;
    /// <summary>
    /// Set to 100000.0 by every constructor and overwritten with the caller's value at the start of
    /// bakeToTekla.
    /// </summary>
    internal static double MaxChamferRadius = 0.0;
    internal static bool IgnoreArcTangents = false;
    internal static string STR_BOOLEAN = "BOOLEAN";
    /// <summary>
    /// Cosine of one degree, about 0.999848.
    /// </summary>
    internal double CosOneDegree = Math.Cos(Math.PI / 180.0);
    internal double MinLength = 0.001;
    /// <summary>
    /// π/36 radians, which is 5 degrees.
    /// </summary>
    internal double AngleThresholdRadians = Math.PI / 36.0;
    internal ulong InstanceId;
    /// <summary>
    /// Post-incremented in the constructor, so the first instance gets InstanceId 0, the next 1,
    /// and so on.
    /// </summary>
    private static ulong nextInstanceId = 0;
    /// <summary>
    /// Every factor starts at 1.0, meaning no conversion until something assigns it.
    /// </summary>
    internal StructureModel.ScaleFactors Scale = new StructureModel.ScaleFactors();
    internal static StructDocOptions DocOptions = new StructDocOptions();
    internal static LayerCache ModelSettings = new LayerCache();
    internal StructureCollections Data;
    /// <summary>
    /// Created lazily by mCatalogue, or replaced with an empty collection by resetCatalogue.
    /// </summary>
    private static ZenviNia.SectionCatalogue.StructCatalogueCollection catalogue = (ZenviNia.SectionCatalogue.StructCatalogueCollection) null;
    /// <summary>
    /// Chooses the IFC model view in ExportToIfc: COORDINATIONVIEW_V2 when true, COORDINATIONVIEW
    /// when false.
    /// </summary>
    internal bool IsIfc4 = true;
    internal double UnitScale = 1.0;
    internal StructureAnalysisModel.StringMap PrimaryAnalysisModel = new StructureAnalysisModel.StringMap();
    internal StructureAnalysisModel.StringMap SecondaryAnalysisModel = new StructureAnalysisModel.StringMap();

    internal static string ProductName => StringResources.LookupString(21906);

    /// <summary>
    /// Runs three checks in order, and any failure shows a modal error box and returns false.
    /// First, it refuses when the current token's owner SID is the built-in Administrators group.
    /// Second, it requires at least one process with the looked-up name. Third, it requires that
    /// process's executable path to contain ProductName. Only the first matching process is
    /// examined. Both Tekla paths call this check before touching the model.
    /// </summary>
    internal static bool ValidateTeklaEnvironment()
    {
      if (WindowsIdentity.GetCurrent().Owner.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid))
      {
        MessageBox.Show(StringResources.LookupString(22138), StringResources.LookupString(22519), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return false;
      }
      string productName = StructureModel.ProductName;
      Process[] processesByName = Process.GetProcessesByName(StringResources.LookupString(22511));
      if (processesByName == null || processesByName.Length < 1)
      {
        MessageBox.Show(StringResources.LookupString(22431) + productName + StringResources.LookupString(22434), StringResources.LookupString(22519), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return false;
      }
      // Reopens the process by its Id and reads MainModule.FileName, the full path of the
      // executable; the product-name test at the next step uses this path.
      string fileName = Process.GetProcessById(processesByName[0].Id).MainModule.FileName;
      if (fileName.Contains(productName))
        return true;
      MessageBox.Show(StringResources.LookupString(22399) + productName + StringResources.LookupString(22288) + fileName + StringResources.LookupString(22329), StringResources.LookupString(20697), MessageBoxButtons.OK, MessageBoxIcon.Hand);
      return false;
    }

    /// <summary>
    /// Fills mModel.Data from the open Tekla model. With selected true, only the user's current
    /// selection is processed, through ProcessModelObject. Otherwise every beam, poly beam and
    /// contour plate in the model is read. Per-object failures are logged and collected in problems
    /// without stopping the loop. The method returns true unless the environment check fails or an
    /// exception escapes the whole body.
    /// </summary>
    internal static bool ExportTeklaModel(StructureModel mModel, bool selected)
    {
      try
      {
        if (!StructureModel.ValidateTeklaEnvironment())
          return false;
        Model tModel1 = new Model();
        tModel1.GetWorkPlaneHandler().GetCurrentTransformationPlane();
        // A default TransformationPlane is the global coordinate system, so every coordinate read
        // below is global.
        TransformationPlane transformationPlane = new TransformationPlane();
        tModel1.GetWorkPlaneHandler().SetCurrentTransformationPlane(transformationPlane);
        valleBex.printMessage(StringResources.LookupString(20679));
        // Section definitions are loaded from every file in the model folder that matches the
        // resource pattern, before any part is read.
        string[] files = Directory.GetFiles(tModel1.GetInfo().ModelPath, StringResources.LookupString(20654));
        string problems = string.Empty;
        string identifier = string.Empty;
        for (int index = 0; index < files.Length; ++index)
          StructPropSec.LoadFromFile(files[index], string.Empty, string.Empty, string.Empty, mModel);
        // ProcessModelObject returns Guid.Empty on every path and only passes this reference
        // along, so it stays empty.
        Guid gangedGuid = Guid.Empty;
        if (selected)
        {
          ModelObjectEnumerator selectedObjects = new Tekla.Structures.Model.UI.ModelObjectSelector().GetSelectedObjects();
          while (selectedObjects.MoveNext())
          {
            ModelObject current = selectedObjects.Current;
            if (current != null)
              StructureModel.ProcessModelObject(current, mModel, tModel1, ref gangedGuid, ref problems);
          }
        }
        else
        {
          // One counter numbers both beams and poly beams, so their IDs do not collide. For
          // example, three beams get IDs 1, 2 and 3, and the first poly beam then gets 4. Plates
          // are numbered separately, starting again at 1.
          int beamNumber = 1;
          ModelObjectEnumerator beams = tModel1.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.BEAM);
          while (beams.MoveNext())
          {
            try
            {
              // A null entry is skipped before identifier is updated, so identifier keeps the
              // previous beam's value.
              if (beams.Current == null)
                continue;
              identifier = beams.Current.Identifier.ToString();
              ZenviNia.Structure.TEKLA.TEKLABeam beam = new ZenviNia.Structure.TEKLA.TEKLABeam(beams.Current as Tekla.Structures.Model.Beam, mModel, tModel1);
              beam.ID = beamNumber++;
              mModel.Data.Beams.Add(beam);
            }
            catch (Exception ex)
            {
              // The failure is printed and the identifier appended to problems; the loop then
              // continues with the next beam.
              valleBex.printMessage(StringResources.LookupString(20001) + ex.Message + StringResources.LookupString(20430) + identifier);
              problems = problems + StringResources.LookupString(20420) + identifier;
            }
          }
          ModelObjectEnumerator polyBeams = tModel1.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.POLYBEAM);
          while (polyBeams.MoveNext())
          {
            try
            {
              // identifier is not reassigned in this loop, so messages from here report the last
              // identifier set by the beam loop.
              CurveBeam curveBeam = new CurveBeam(polyBeams.Current as PolyBeam, mModel, tModel1);
              curveBeam.ID = beamNumber++;
              mModel.Data.Beams.Add(curveBeam);
            }
            catch (Exception ex)
            {
              valleBex.printMessage(StringResources.LookupString(20464) + ex.Message + StringResources.LookupString(20430) + identifier);
              problems = problems + StringResources.LookupString(20420) + identifier;
            }
          }
          ModelObjectEnumerator plates = tModel1.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.CONTOURPLATE);
          int plateNumber = 1;
          while (plates.MoveNext())
          {
            try
            {
              // The pattern match skips any object that is not a ContourPlate without logging it.
              if (plates.Current is ContourPlate current)
              {
                ContourPlatePart platePart = new ContourPlatePart(current, mModel, tModel1);
                platePart.ID = plateNumber++;
                mModel.Data.Nodes.Add(platePart);
              }
            }
            catch (Exception ex)
            {
              valleBex.printMessage(StringResources.LookupString(20353) + ex.Message + StringResources.LookupString(20430) + identifier);
              problems = problems + StringResources.LookupString(20420) + identifier;
            }
          }
        }
        // Substring(1) drops the first character of the accumulated text before it is printed.
        if (problems != "")
          valleBex.printMessage(StringResources.LookupString(20304) + problems.Substring(1));
        // Returns true even when some objects failed, because those failures are only reported.
        return true;
      }
      catch (Exception ex)
      {
        valleBex.printMessage(ex.Message);
      }
      return false;
    }

    /// <summary>
    /// Dispatches on the object's runtime type. Grids and grid planes are ignored. Beams, poly
    /// beams and contour plates are wrapped and added to Data without assigning an ID. Assemblies
    /// recurse into the main part and then each secondary. Components and custom parts recurse into
    /// each non-null child, each with its own empty guid. Connections recurse into the primary and
    /// each secondary object. Cut planes, fittings, bolt groups, edge chamfers and boolean parts
    /// are skipped. Any other type is reported as a message. Guid.Empty is returned on every path.
    /// </summary>
    internal static Guid ProcessModelObject(
      ModelObject tModObj,
      StructureModel mModel,
      Model tModel,
      ref Guid ganggedGuid,
      ref string problems)
    {
      // The identifier is captured before the try block so that the catch can name the failing
      // object.
      string str = tModObj.Identifier.ToString();
      try
      {
        if (tModObj is Grid || tModObj is GridPlane)
          return Guid.Empty;
        if (tModObj is Tekla.Structures.Model.Beam tStructObj1)
        {
          mModel.Data.Beams.Add(new ZenviNia.Structure.TEKLA.TEKLABeam(tStructObj1, mModel, tModel));
          return Guid.Empty;
        }
        if (tModObj is PolyBeam tStructObj2)
        {
          mModel.Data.Beams.Add(new CurveBeam(tStructObj2, mModel, tModel));
          return Guid.Empty;
        }
        if (tModObj is ContourPlate tStructObj3)
        {
          mModel.Data.Nodes.Add(new ContourPlatePart(tStructObj3, mModel, tModel));
          return Guid.Empty;
        }
        if (tModObj is Assembly assembly1)
        {
          ModelObject mainPart = assembly1.GetMainPart();
          StructureModel.ProcessModelObject(mainPart, mModel, tModel, ref ganggedGuid, ref problems);
          // Only entries that are ModelObjects are followed; anything else in the secondaries list
          // is ignored.
          foreach (object secondary in assembly1.GetSecondaries())
          {
            if (secondary is ModelObject secondaryObject)
              StructureModel.ProcessModelObject(secondaryObject, mModel, tModel, ref ganggedGuid, ref problems);
          }
        }
        if (tModObj is CutPlane || tModObj is Fitting || tModObj is BoltGroup || tModObj is EdgeChamfer)
          return Guid.Empty;
        if (tModObj is Component component)
        {
          ModelObjectEnumerator children1 = component.GetChildren();
          while (children1.MoveNext())
          {
            ModelObject child = children1.Current;
            if (child != null)
            {
              Guid ganggedGuid1 = Guid.Empty;
              StructureModel.ProcessModelObject(child, mModel, tModel, ref ganggedGuid1, ref problems);
            }
          }
          return Guid.Empty;
        }
        if (tModObj is CustomPart customPart)
        {
          ModelObjectEnumerator children2 = customPart.GetChildren();
          while (children2.MoveNext())
          {
            ModelObject child = children2.Current;
            if (child != null)
            {
              Guid ganggedGuid2 = Guid.Empty;
              StructureModel.ProcessModelObject(child, mModel, tModel, ref ganggedGuid2, ref problems);
            }
          }
          return Guid.Empty;
        }
        if (tModObj is BooleanPart)
          return Guid.Empty;
        if (tModObj is Connection tModObj1)
        {
          ModelObject primaryObject = tModObj1.GetPrimaryObject();
          Guid ganggedGuid3 = Guid.Empty;
          StructureModel.ProcessModelObject(primaryObject, mModel, tModel, ref ganggedGuid3, ref problems);
          // The primary and all secondaries share one guid variable. A nested call catches its own
          // exceptions, but a failing cast here exits to this call's catch and abandons the
          // remaining secondaries.
          foreach (object secondaryObject in tModObj1.GetSecondaryObjects())
          {
            ModelObject tModObj2 = (ModelObject) secondaryObject;
            StructureModel.ProcessModelObject(tModObj2, mModel, tModel, ref ganggedGuid3, ref problems);
          }
          return Guid.Empty;
        }
        valleBex.printMessage(StringResources.LookupString(20276) + tModObj.ToString());
      }
      catch (Exception ex)
      {
        // The failure is logged and the identifier appended to problems; the caller carries on
        // with its next object.
        valleBex.printMessage(StringResources.LookupString(18701) + ex.Message + StringResources.LookupString(17527) + str);
        problems = problems + StringResources.LookupString(17434) + str;
      }
      return Guid.Empty;
    }

    /// <summary>
    /// Pushes Data into the open Tekla model. It first requires the environment check and a valid
    /// license, and returns false if either fails. The steps run in a fixed order: ensure a
    /// catalogue user property, reset counters, clear model links, switch to the global plane, sync
    /// phases, delete redundant objects, resolve assemblies, build control geometry, shapes, beams,
    /// plates, items, rebars and connections, then set assembly main parts, restore the plane and
    /// commit. Once past the license check it always returns true, even when the try block fails.
    /// </summary>
    internal bool bakeToTekla(
      double maxRadiusChamfer,
      bool arcTangentIgnored,
      List<Guid> redundant,
      bool updateExisting)
    {
      if (!StructureModel.ValidateTeklaEnvironment())
        return false;
      string problems = "";
      // awe fills problems by reference; anything other than Valid prints that text with the
      // licence message and stops before any model change.
      if (LicenseHelper.Instance.awe(ref problems) != LicenseHelper.LicenseStatus.Valid)
      {
        valleBex.printMessage(problems + StringResources.LookupString(17758) + AppInfo.PrimaryText + StringResources.LookupString(17730));
        return false;
      }
      valleBex.printMessage(StringResources.LookupString(17777));
      CatalogHandler catalogHandler = new CatalogHandler();
      // When the catalogue is reachable, it scans the user property definitions for the looked-up
      // name. If none matches, it inserts a unique string property with that name, so the property
      // is defined only once.
      if (catalogHandler.GetConnectionStatus())
      {
        bool flag = false;
        UserPropertyItemEnumerator userPropertyItems = catalogHandler.GetUserPropertyItems();
        userPropertyItems.Reset();
        while (userPropertyItems.MoveNext())
        {
          if (userPropertyItems.Current.Name == StringResources.LookupString(17691))
          {
            flag = true;
            break;
          }
        }
        if (!flag)
        {
          new UserPropertyItem()
          {
            Name = StringResources.LookupString(17691),
            Type = Tekla.Structures.PropertyTypeEnum.TYPE_STRING,
            Unique = true
          }.Insert();
        }
      }
      // Rhino's absolute tolerance is scaled into model units. For example, 0.001 × mScaleFromCAD
      // of 1000 gives a tolerance of 1.0.
      double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
      BeamsUpdated = SkippedCount = BeamsCreated = PartsModified = PlatesUpdated = PlatesCreated = ComponentsCreated = ChamferCount = 0;
      MaxChamferRadius = maxRadiusChamfer;
      IgnoreArcTangents = arcTangentIgnored;
      // Deletion counts for beams, contour plates and poly beams. Deleted breps and control
      // objects are not counted.
      int deletedCountA = 0;
      int deletedCountB = 0;
      int deletedCountC = 0;
      try
      {
        Model model = new Model();
        StructureCollections data = this.Data;
        // Data collections are visited from index 1 through Last inclusive; slot 0 is never read
        // and null slots are skipped. All model links are cleared before any GetModelPart call
        // below.
        for (int index = 1; index < data.Beams.Last + 1; ++index)
          data.Beams[index]?.ResetModelLinks();
        for (int index = 1; index < data.Nodes.Last + 1; ++index)
          data.Nodes[index]?.ResetModelLinks();
        // The current plane is saved and restored just before CommitChanges, after all parts are
        // built in global coordinates.
        TransformationPlane transformationPlane = model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
        model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
        // The options object carries the model, the updateExisting flag and the tolerance. Its
        // PhasesByNumber and TeklaParts lookups drive the phase update, the deletions and the
        // assembly matching below.
        ZenviNia.Structure.TEKLA.TEKLAPart.GenerateOptions options = new ZenviNia.Structure.TEKLA.TEKLAPart.GenerateOptions(model, updateExisting, tolerance);
        // Unlike the other collections, phases are visited from index 0 through Last. An existing
        // phase found under the loop index is renamed and modified. Otherwise a new phase is
        // created with the phase's own ID and registered under that ID.
        for (int phaseIndex = 0; phaseIndex <= data.Phases.Last; ++phaseIndex)
        {
          ZenviNia.Structure.TEKLA.TEKLAPhase teklaPhase = data.Phases[phaseIndex];
          if (teklaPhase != null)
          {
            Phase phase;
            if (options.PhasesByNumber.TryGetValue(phaseIndex, out phase))
            {
              phase.PhaseName = teklaPhase.Name;
              phase.PhaseComment = teklaPhase.Comment;
              phase.Modify();
            }
            else
            {
              // Convert.ToInt32(false) passes 0 as the fourth constructor argument.
              Phase newPhase = new Phase(teklaPhase.ID, teklaPhase.Name, teklaPhase.Comment, Convert.ToInt32(false));
              options.PhasesByNumber.Add(teklaPhase.ID, newPhase);
              newPhase.Insert();
              newPhase.Modify();
            }
          }
        }
        // Each redundant guid is matched against the lookups in order, and only the first match is
        // deleted. Beams, contour plates, poly beams and breps are keyed by the guid's string
        // form. Control points, circles, lines and planes are keyed by the Guid itself. A guid
        // found in none of them is ignored.
        for (int index = 0; index < redundant.Count; ++index)
        {
          Guid guid = redundant[index];
          string key = redundant[index].ToString();
          if (options.TeklaParts.Beams.ContainsKey(key))
          {
            options.TeklaParts.Beams[key].Delete();
            ++deletedCountA;
          }
          else if (options.TeklaParts.ContourPlates.ContainsKey(key))
          {
            options.TeklaParts.ContourPlates[key].Delete();
            ++deletedCountB;
          }
          else if (options.TeklaParts.PolyBeams.ContainsKey(key))
          {
            options.TeklaParts.PolyBeams[key].Delete();
            ++deletedCountC;
          }
          else if (options.TeklaParts.Breps.ContainsKey(key))
          {
            options.TeklaParts.Breps[key].Delete();
          }
          else if (options.TeklaParts.ControlPoints.ContainsKey(guid))
          {
            options.TeklaParts.ControlPoints[guid].Delete();
          }
          else if (options.TeklaParts.ControlCircles.ContainsKey(guid))
          {
            options.TeklaParts.ControlCircles[guid].Delete();
          }
          else if (options.TeklaParts.ControlLines.ContainsKey(guid))
          {
            options.TeklaParts.ControlLines[guid].Delete();
          }
          else if (options.TeklaParts.ControlPlanes.ContainsKey(guid))
          {
            options.TeklaParts.ControlPlanes[guid].Delete();
          }
        }
        // Each item's Assembly is cleared, then reattached to an existing Tekla assembly with the
        // same Guid if one exists. Its part is built at this point through GetModelPart.
        for (int index = 1; index < data.Items.Last + 1; ++index)
        {
          PartAssembly partAssembly = data.Items[index];
          if (partAssembly != null)
          {
            partAssembly.Assembly = (Assembly) null;
            if (options.TeklaParts.Assemblies.ContainsKey(partAssembly.Guid))
              partAssembly.Assembly = options.TeklaParts.Assemblies[partAssembly.Guid];
            if (partAssembly.Part != null)
              partAssembly.Part.GetModelPart(options);
          }
        }
        for (int index = 1; index < data.ControlGeometries.Last + 1; ++index)
        {
          ZenviNia.Structure.TEKLA.TEKLAControlGeometry controlGeometry = data.ControlGeometries[index];
          if (controlGeometry != null)
            controlGeometry.ApplyToModel(options);
        }
        for (int index = 1; index < data.Shapes.Last + 1; ++index)
        {
          ZenviNia.Structure.TEKLA.TEKLAShape tlaShape = data.Shapes[index];
          if (tlaShape != null)
            tlaShape.SendToTekla();
        }
        for (int index = 1; index < data.Beams.Last + 1; ++index)
        {
          ZenviNia.Structure.TEKLA.TEKLABeam tlaBeam = data.Beams[index];
          if (tlaBeam != null)
            tlaBeam.GetModelPart(options);
        }
        for (int index = 1; index < data.Nodes.Last + 1; ++index)
        {
          ContourPlatePart platePart = data.Nodes[index];
          // A plate failure is rethrown to the outer handler, which skips every remaining step,
          // including the plane restore and the commit.
          try
          {
            if (platePart != null)
              platePart.GetModelPart(options);
          }
          catch (Exception ex)
          {
            throw ex;
          }
        }
        for (int index = 1; index < data.TeklaItems.Last + 1; ++index)
        {
          ZenviNia.Structure.TEKLA.TEKLAItem tlaItem = data.TeklaItems[index];
          if (tlaItem != null)
            tlaItem.GetModelPart(options);
        }
        // Rebars are created directly against the model rather than through the options.
        for (int index = 1; index < data.SingleBars.Last + 1; ++index)
        {
          ZenviNia.Structure.TEKLA.TEKLASingleBar tlaSingleBar = data.SingleBars[index];
          if (tlaSingleBar != null)
            tlaSingleBar.CreateRebar(model);
        }
        // Connections are created after all beams, plates and items have been built.
        for (int index = 1; index < data.Connections.Last + 1; ++index)
        {
          ZenviNia.Structure.TEKLA.TEKLAConnection tlaConnection = data.Connections[index];
          if (tlaConnection != null)
            tlaConnection.CreateConnection(options);
        }
        // The final pass runs after all parts and connections exist. For each item it sets the
        // assembly's main part from GetModelPart, then copies the name and Tekla identifier.
        // PartsModified counts each successful Modify. A failed SetMainPart is only logged, and
        // the name and identifier are still applied.
        for (int index = 1; index < data.Items.Last + 1; ++index)
        {
          PartAssembly partAssembly = data.Items[index];
          if (partAssembly != null)
          {
            if (!partAssembly.Assembly.SetMainPart(partAssembly.Part.GetModelPart(options)))
              valleBex.printMessage(StringResources.LookupString(17685));
            partAssembly.Assembly.Name = partAssembly.Name;
            partAssembly.Assembly.Identifier = partAssembly.TeklaId;
            if (partAssembly.Assembly.Modify())
              ++PartsModified;
          }
        }
        model.GetWorkPlaneHandler().SetCurrentTransformationPlane(transformationPlane);
        // Sends the accumulated changes to Tekla; it is reached only when every step above
        // completed.
        model.CommitChanges();
      }
      catch (Exception ex)
      {
        valleBex.printMessage(StringResources.LookupString(17718));
        valleBex.printMessage(ex.Message + StringResources.LookupString(18126) + ex.StackTrace.ToString());
      }
      // The summary is printed even after a failure, using whatever the counters reached.
      valleBex.printMessage(BeamsCreated.ToString() + StringResources.LookupString(18114) + BeamsUpdated.ToString() + StringResources.LookupString(16434) + PlatesCreated.ToString() + StringResources.LookupString(48351) + PartsModified.ToString() + StringResources.LookupString(48334) + PlatesUpdated.ToString() + StringResources.LookupString(48755) + ComponentsCreated.ToString() + StringResources.LookupString(48739));
      if (deletedCountA > 0 || deletedCountB > 0 || deletedCountC > 0)
        valleBex.printMessage(StringResources.LookupString(48655) + (deletedCountA > 0 ? deletedCountA.ToString() + StringResources.LookupString(48682) : "") + (deletedCountB > 0 ? deletedCountB.ToString() + StringResources.LookupString(47304) : "") + (deletedCountC > 0 ? deletedCountC.ToString() + StringResources.LookupString(47554) : ""));
      if (ChamferCount > 0)
        valleBex.printMessage(StringResources.LookupString(46093) + ChamferCount.ToString() + StringResources.LookupString(46540));
      if (SkippedCount > 0)
        valleBex.printMessage(StringResources.LookupString(46485) + SkippedCount.ToString() + StringResources.LookupString(46447));
      return true;
    }

    /// <summary>
    /// Called after a model setting changes. The model keeps no undo history, so nothing is recorded.
    /// </summary>
    internal void recordUndoEvent()
    {
    }

    /// <summary>
    /// Writes Data to an IFC file chosen in a save dialog, and returns false only when the dialog
    /// is cancelled. Sections are copied from index 1 through Last into a bound list, and the 2D
    /// properties are handed over directly. A building and a metre-based project are created before
    /// any element. Then it builds assemblies, section profiles, layered types, beams and plates,
    /// and finally writes the file.
    /// </summary>
    internal bool ExportToIfc()
    {
      SaveFileDialog saveFileDialog = new SaveFileDialog();
      saveFileDialog.Filter = StringResources.LookupString(47092);
      if (saveFileDialog.ShowDialog() != DialogResult.OK)
        return false;
      // Uses the same tolerance formula as bakeToTekla: Rhino's absolute tolerance times
      // mScaleFromCAD.
      double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
      DatabaseIfc databaseIfc = new DatabaseIfc(true, this.IsIfc4 ? ModelView.COORDINATIONVIEW_V2 : ModelView.COORDINATIONVIEW);
      FactoryIfc factory = new FactoryIfc(databaseIfc);
      databaseIfc.Tolerance = tolerance;
      BindListStructProp<StructPropSec> belistStructProp = new BindListStructProp<StructPropSec>();
      for (int index = 1; index < this.Data.Sections.Last + 1; ++index)
        belistStructProp.Add(this.Data.Sections[index]);
      databaseIfc.mSections = belistStructProp;
      databaseIfc.mMaterialLayers = this.Data.Struct2DProps;
      IfcBuilding ifcBuilding = new IfcBuilding(databaseIfc, "");
      // The project is constructed from the building; the reference to it is not kept.
      new IfcProject(ifcBuilding, "", IfcUnitAssignment.Length.Metre);
      // Unlike bakeToTekla, this reset also zeroes AssembliesCreated.
      PartsModified = PlatesUpdated = PlatesCreated = AssembliesCreated = ComponentsCreated = ChamferCount = BeamsUpdated = SkippedCount = BeamsCreated = 0;
      try
      {
        StructureCollections data = this.Data;
        for (int index = 1; index < data.Beams.Last + 1; ++index)
          data.Beams[index]?.ResetModelLinks();
        for (int index = 1; index < data.Nodes.Last + 1; ++index)
          data.Nodes[index]?.ResetModelLinks();
        for (int index = 1; index < data.Items.Last + 1; ++index)
        {
          PartAssembly partAssembly = data.Items[index];
          // Each non-null item gets a new element assembly under the building, named after the
          // item.
          if (partAssembly != null)
            partAssembly.IfcAssembly = new IfcElementAssembly((IfcObjectDefinition) ifcBuilding, IfcAssemblyPlaceEnum.NOTDEFINED, IfcElementAssemblyTypeEnum.NOTDEFINED)
            {
              Name = partAssembly.Name
            };
        }
        for (int index = 1; index < data.Sections.Last + 1; ++index)
        {
          StructPropSec structPropSec = data.Sections[index];
          if (structPropSec != null)
            structPropSec.SetDatabase(databaseIfc, factory);
        }
        for (int index = 1; index < data.Struct2DProps.Last + 1; ++index)
        {
          Struct2DProp struct2Dprop = data.Struct2DProps[index];
          if (struct2Dprop != null)
            factory.CreateLayeredType(struct2Dprop);
        }
        // Beam failures are swallowed one by one, so a failing beam is simply left out of the
        // file. Plates have no such guard, and a plate failure stops the export before the file is
        // written.
        for (int index = 1; index < data.Beams.Last + 1; ++index)
        {
          try
          {
            ZenviNia.Structure.TEKLA.TEKLABeam tlaBeam = data.Beams[index];
            if (tlaBeam != null)
              tlaBeam.ToIfcBeam(ifcBuilding, factory);
          }
          catch (Exception)
          {
          }
        }
        for (int index = 1; index < data.Nodes.Last + 1; ++index)
        {
          ContourPlatePart platePart = data.Nodes[index];
          if (platePart != null)
            platePart.BuildIfcElement(ifcBuilding, factory);
        }
        // The file is written only if every step above completed.
        databaseIfc.WriteFile(saveFileDialog.FileName);
      }
      catch (Exception ex)
      {
        valleBex.printMessage(StringResources.LookupString(46993));
        valleBex.printMessage(ex.Message + StringResources.LookupString(46893) + ex.StackTrace.ToString());
      }
      // The completion message is printed and true is returned even when the write step failed.
      valleBex.printMessage(StringResources.LookupString(45257));
      return true;
    }

    /// <summary>
    /// Replaces the shared catalogue with a fresh empty collection, discarding all earlier entries
    /// for every instance.
    /// </summary>
    public static void resetCatalogue() => StructureModel.catalogue = new ZenviNia.SectionCatalogue.StructCatalogueCollection();

    /// <summary>
    /// Creates the shared catalogue on first access and returns the same object afterwards, until
    /// resetCatalogue replaces it.
    /// </summary>
    public static ZenviNia.SectionCatalogue.StructCatalogueCollection mCatalogue
    {
      get
      {
        if (StructureModel.catalogue == null)
          StructureModel.catalogue = new ZenviNia.SectionCatalogue.StructCatalogueCollection();
        return StructureModel.catalogue;
      }
    }

    /// <summary>
    /// Assigns the next InstanceId and creates Data with a back reference to this model. It then
    /// resets Data with ResetAll(false) before setting the tolerance. It also resets the shared
    /// MaxChamferRadius to 100000.0, which affects every instance.
    /// </summary>
    internal StructureModel(double tolerance)
    {
      this.InstanceId = StructureModel.nextInstanceId++;
      this.Data = new StructureCollections(this);
      this.Data.ResetAll(false);
      this.Data.Tolerance = tolerance;
      StructureModel.MaxChamferRadius = 100000.0;
    }

    /// <summary>
    /// Unit conversion factors for length, force, moment, stress and mass, each defaulting to 1.0.
    /// </summary>
    public class ScaleFactors
    {
      internal double LengthScale { get; set; } = 1.0;

      internal double ForceScale { get; set; } = 1.0;

      internal double MomentScale { get; set; } = 1.0;

      internal double StressScale { get; set; } = 1.0;

      internal double MassScale { get; set; } = 1.0;
    }

    /// <summary>
    /// IFC lookup tables: materials are keyed by name, and profile sets, profiles, element types
    /// and groups by integer id.
    /// </summary>
    internal class IfcObjectCache
    {
      internal Dictionary<string, ZenviNia.Ifc.IfcMaterial> MaterialsByName = new Dictionary<string, ZenviNia.Ifc.IfcMaterial>();
      internal Dictionary<int, ZenviNia.Ifc.IfcMaterialProfileSet> MaterialProfileSetsById = new Dictionary<int, ZenviNia.Ifc.IfcMaterialProfileSet>();
      internal Dictionary<int, ZenviNia.Ifc.IfcMaterialProfile> MaterialProfilesById = new Dictionary<int, ZenviNia.Ifc.IfcMaterialProfile>();
      internal Dictionary<int, ZenviNia.Ifc.IfcSlabType> SlabTypesById = new Dictionary<int, ZenviNia.Ifc.IfcSlabType>();
      internal Dictionary<int, ZenviNia.Ifc.IfcWallType> WallTypesById = new Dictionary<int, ZenviNia.Ifc.IfcWallType>();
      internal Dictionary<int, ZenviNia.Ifc.IfcColumnType> ColumnTypesById = new Dictionary<int, ZenviNia.Ifc.IfcColumnType>();
      internal Dictionary<int, ZenviNia.Ifc.IfcBeamType> BeamTypesById = new Dictionary<int, ZenviNia.Ifc.IfcBeamType>();
      internal Dictionary<int, ZenviNia.Ifc.IfcMemberType> MemberTypesById = new Dictionary<int, ZenviNia.Ifc.IfcMemberType>();
      internal Dictionary<int, ZenviNia.Ifc.IfcGroup> GroupsById = new Dictionary<int, ZenviNia.Ifc.IfcGroup>();
    }
  }
}
