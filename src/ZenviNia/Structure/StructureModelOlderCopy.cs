/*
 * Moves structural data between a Tekla Structures model, the StructureModel's collections and the
 * active Rhino document. ImportTeklaModel reads Tekla beams, polybeams and contour plates into the
 * collections, or converts only the selected objects recursively through ConvertModelObject.
 * bakeToTekla writes the collections back into Tekla as phases, parts, rebars, connections and
 * assemblies, and ExportToIfc writes them to an IFC database file. Both Tekla paths first call
 * VerifyTeklaSession and switch the Tekla work plane to a fresh TransformationPlane before
 * touching geometry. Static counters are reset at the start of each bake or export and reported in
 * printed summaries at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ZenviNia.Ifc;

using ZenviNia.Structure;
using System.Windows.Forms;
using ZenviNia.Structure.TEKLA;

using Tekla.Structures.Model;
using Tekla.Structures.Catalogs;
using ZenviNia.Utilities;

namespace ZenviNia.Structure
{
    public class StructureModel
    {
        /// <summary>
        /// Holds five independent scale factors, each starting at 1 and exposed through a plain
        /// read/write property; nothing in this class converts or validates values, so zero or
        /// negative factors are stored as given.
        /// </summary>
        public class ScaleFactors
        {
            internal double LengthScale
            {
                get
                {
                    return mScale;
                }

                set
                {
                    mScale = value;
                }

            }
            internal double AreaScale
            {
                get
                {
                    return mSectionScale;
                }

                set
                {
                    mSectionScale = value;
                }

            }
            internal double VolumeScale
            {
                get
                {
                    return mPadScale;
                }

                set
                {
                    mPadScale = value;
                }

            }
            internal double MassScale
            {
                get
                {
                    return mPileCapScale;
                }

                set
                {
                    mPileCapScale = value;
                }

            }
            internal double TimeScale
            {
                get
                {
                    return mStripScale;
                }

                set
                {
                    mStripScale = value;
                }

            }
            private double mScale = 1;
            private double mSectionScale = 1;
            private double mPadScale = 1;
            private double mPileCapScale = 1;
            private double mStripScale = 1;
        }

        /// <summary>
        /// Lookup tables for reusing IFC objects: materials are keyed by name and every other table
        /// by an integer id, so adding a key twice through Dictionary.Add throws rather than
        /// replacing the entry.
        /// </summary>
        internal class IfcObjectCache
        {
            internal Dictionary<string, IfcMaterial> MaterialsByName = new Dictionary<string, IfcMaterial>();
            internal Dictionary<int, IfcMaterialProfileSet> ProfileSetsById = new Dictionary<int, IfcMaterialProfileSet>();
            internal Dictionary<int, IfcMaterialProfile> ProfilesById = new Dictionary<int, IfcMaterialProfile>();
            internal Dictionary<int, IfcSlabType> SlabTypesById = new Dictionary<int, IfcSlabType>();
            internal Dictionary<int, IfcWallType> WallTypesById = new Dictionary<int, IfcWallType>();
            internal Dictionary<int, IfcColumnType> ColumnTypesById = new Dictionary<int, IfcColumnType>();
            internal Dictionary<int, IfcBeamType> BeamTypesById = new Dictionary<int, IfcBeamType>();
            internal Dictionary<int, IfcMemberType> MemberTypesById = new Dictionary<int, IfcMemberType>();
            internal Dictionary<int, IfcGroup> GroupsById = new Dictionary<int, IfcGroup>();
        }

        /// <summary>
        /// Fixed install folder; VerifyTeklaSession requires the path of the running process it
        /// finds to contain this text, using a case-sensitive substring test.
        /// </summary>
        internal static string ApplicationName
        {
            get { return "C:\\TeklaStructures"; }
        }

        internal static string DefaultText = @"\Program\Warnings.log";
        internal static string FallbackText = @"\Program\Warnings.log";
        /// <summary>
        /// Static, so every StructureModel instance shares these counters; bakeToTekla and
        /// ExportToIfc zero them before work and bakeToTekla prints them in its summary, while
        /// MissingCount is reset only by ExportToIfc.
        /// </summary>
        internal static int BeamCount = 0, WarningCount = 0, SkippedCount = 0, MissingCount = 0, CreatedCount = 0, ChangedCount = 0, ReplacedCount = 0, InsertedCount=0, ModifiedCount = 0;
        /// <summary>
        /// Set to 100000 by every constructor call and overwritten by bakeToTekla from its
        /// argument, so the last caller's value wins for all instances.
        /// </summary>
        internal static double MaxChamferRadius;
        internal static bool ArcTangentIgnored = false;
        /// <summary>
        /// Filled by the constructor and not from its tolerance argument: a cosine of 1 degree
        /// (about 0.99985), a distance of 0.001 and an angle of 5 degrees (about 0.0873 radians).
        /// </summary>
        internal double AngleCosineTolerance, DistanceTolerance, AngleTolerance;
        internal ulong InstanceId;
        /// <summary>
        /// Source of InstanceId; the constructor increments it in an unchecked block, so after
        /// ulong.MaxValue it wraps to 0 instead of throwing.
        /// </summary>
        private static ulong nextInstanceId = 0;
        internal ScaleFactors Scales;
        /// <summary>
        /// Shared by all instances; ImportTeklaModel uses DocumentService.bqe on the active Rhino
        /// document before converting.
        /// </summary>
        internal static StructDocOptions DocOptions = new StructDocOptions(); internal static DocumentService DocumentService = new DocumentService();
        internal ModelCollections Collections;
        /// <summary>
        /// Created lazily by mCatalogue; resetCatalogue replaces it with a new empty collection, so
        /// any later reader sees none of the earlier contents.
        /// </summary>
        private static ZenviNia.SectionCatalogue.StructCatalogueCollection sCatalogue = null;
        public static void resetCatalogue()
        {
            sCatalogue = new ZenviNia.SectionCatalogue.StructCatalogueCollection(); 
        }
        /// <summary>
        /// Static Section Catalogue Collection
        /// </summary>
        public static ZenviNia.SectionCatalogue.StructCatalogueCollection mCatalogue
        {
            get
            {
                if (sCatalogue == null)
                    sCatalogue = new ZenviNia.SectionCatalogue.StructCatalogueCollection();
                return sCatalogue;
            }
        }
        /// <summary>
        /// Chooses the IFC model view in ExportToIfc: true selects Ifc2x3NotAssigned, false selects
        /// Ifc4NotAssigned.
        /// </summary>
        internal bool UseFullModelView = true;
        internal double ScaleValue = 1;
        internal StructureAnalysisModel.AnalysisModel ResultsPrimary = new StructureAnalysisModel.AnalysisModel(), ResultsSecondary = new StructureAnalysisModel.AnalysisModel();

        /// <summary>
        /// The tolerance argument goes only to Collections.bpc; the three geometric tolerances are
        /// fixed values set here.
        /// </summary>
        internal StructureModel(double tolerance)
        {
            // Math.Cos works in radians, so PI/180 is one degree and the result is about 0.99985;
            // two directions count as parallel when the cosine between them reaches this value.
            double cos = Math.Cos(Math.PI / 180);
            double dist = 0.001;
            double angle = 5 * Math.PI / 180;
            AngleCosineTolerance = cos;
            DistanceTolerance = dist;
            AngleTolerance = angle;
            // unchecked keeps the post-increment from throwing at ulong.MaxValue even when the
            // project is compiled with overflow checking on.
            unchecked
            {
                InstanceId = nextInstanceId++;
            }
            Scales = new ScaleFactors();
            // Collections receives this instance, so Scales is created first; bpo(false) and the
            // bpc assignment must follow construction of Collections.
            Collections = new ModelCollections(this); Collections.bpo(false);
            Collections.bpc = tolerance;
            MaxChamferRadius = 100000;
        }
        /// <summary>
        /// Runs three checks in order, each showing an error box and returning false on failure:
        /// the process must not own an Administrators token, a process with the given name must
        /// exist, and the first such process's executable path must contain ApplicationName. Only
        /// the first process returned by GetProcessesByName is examined.
        /// </summary>
        internal static bool VerifyTeklaSession()
        {
            // IsWellKnown compares the token's owner SID with the built-in Administrators group
            // SID, which is the owner for an elevated process.
            var isAdmin = System.Security.Principal.WindowsIdentity.GetCurrent().Owner.IsWellKnown(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid);
            if (isAdmin)
            {
                MessageBox.Show("Run MeldaLix not as Administrator. An other instance not running as Administrator must already be in use.", "ZenviNia Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            string location = ApplicationName;
            System.Diagnostics.Process[] existing = System.Diagnostics.Process.GetProcessesByName("environment");
            if (existing == null || existing.Length < 1)
            {
                MessageBox.Show("Another MeldaLix instance (launched from " + location + ") must be in use. MeldaLix must be exited", "ZenviNia Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // Re-reads the process by id and takes its main module file name, the full path of its
            // executable, for the folder check below.
            string existingPath = System.Diagnostics.Process.GetProcessById(existing[0].Id).MainModule.FileName;
            if (!existingPath.Contains(location))
            {
                MessageBox.Show("Unable to run MeldaLix from " + location + System.Environment.NewLine + "Environment running from " + existingPath + ResourceStringTable.GetString(18876), ResourceStringTable.GetString(18519), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the session check fails or an exception escapes the outer try; a
        /// failure on one object is printed and its id collected in g, and the loop moves on to the
        /// next object. Work order: remember the current work plane, turn Rhino redraw off, switch
        /// to a default plane, read every *.wdo file in the model folder, then convert either the
        /// selection or all beams, polybeams and plates.
        /// </summary>
        internal static bool ImportTeklaModel(StructureModel sm, bool selectedOnly)
        {
            try {
                if (!VerifyTeklaSession()) return false;
                Model mod = new Model();
                TransformationPlane orig = mod.GetWorkPlaneHandler().GetCurrentTransformationPlane();

                Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
                DocumentService.bqe(doc, "MeldaLixRedrawOff", true);

                // A TransformationPlane built with no arguments gives the global coordinate
                // system, so all later coordinates are read independent of the user's current work
                // plane.
                TransformationPlane newPlane = new TransformationPlane();
                mod.GetWorkPlaneHandler().SetCurrentTransformationPlane(newPlane);

                valleBex.printMessage("TEKLA Warnings (maybe some double ups) ......");
                // GetFiles without a SearchOption lists only the model folder itself, not its
                // subfolders; each match is passed to StructPropSec.byx together with the model.
                string[] lstFiles = System.IO.Directory.GetFiles(mod.GetInfo().ModelPath, "*.wdo");
                // g collects ids of failed objects, each prefixed with ",\n"; ident holds the id
                // of the last beam attempted and is reused in later error messages.
                string g = "", ident = "";
                for (int i = 0; i < lstFiles.Length; i++)
                     ZenviNia.Structure.Props.StructPropSec.byx(lstFiles[i], "", "", "", sm);

                
                Guid storeyGuid = Guid.Empty;

                // Beams and polybeams share one running number stored in bri, while plates restart
                // at 1; with 3 beams and 2 polybeams they get 1 to 5 and the first plate gets 1
                // again.
                int ind = 1;
                if (selectedOnly)
                {
                    // In selection mode each selected object goes through ConvertModelObject,
                    // which returns Guids and builds Rhino groups; this loop itself adds nothing
                    // to sm.Collections, and g receives failed ids through the ref argument.
                    ModelObjectEnumerator mo = new Tekla.Structures.Model.UI.ModelObjectSelector().GetSelectedObjects();
                    while (mo.MoveNext())
                    {
                        ModelObject item = mo.Current;
                        if (item == null)
                            continue;
                        ConvertModelObject(item, sm, mod, ref storeyGuid, ref g);
                    }
                }
                else
                {
                    // Each beam is wrapped in a TEKLABeam, given the shared storeyGuid by
                    // reference, numbered and appended to bpb.
                    ModelObjectEnumerator mo = mod.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.BEAM);
                    while (mo.MoveNext())
                    {
                        try
                        {
                            if (mo.Current == null)
                                continue;
                            ident = mo.Current.Identifier.ToString();
                            TEKLABeam tb = new TEKLABeam(mo.Current as Tekla.Structures.Model.Beam, sm, mod);
                            Guid guid = tb.__nbd7333b06d436e7cae2560e0(ref storeyGuid);
                            tb.bri = ind++;
                            sm.Collections.bpb.Add(tb);
                        }
                        catch (Exception ex)
                        {
                            valleBex.printMessage("Failed converting beam: \' " + ex.Message + ", beam id: " + ident);
                            g = g + ",\n" + ident;
                        }
                    }

                    mo = mod.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.COMPONENT);
                    while (mo.MoveNext())
                    {
                        try
                        {
                            ModelObject item = mo.Current;
                            if (item == null)
                                continue;
                        }
                        catch (Exception ex)
                        {
                            valleBex.printMessage("Failed converting beam: \' " + ex.Message + ", beam id: " + ident);
                            g = g + ",\n" + ident;
                        }
                    }
                    // Polybeams are stored in the same bpb collection as beams and continue the
                    // same numbering.
                    mo = mod.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.POLYBEAM);
                    while (mo.MoveNext())
                    {
                        try
                        {
                            TeklaPolyBeam pb = new TeklaPolyBeam(mo.Current as Tekla.Structures.Model.PolyBeam, sm, mod);
                            Guid guid = pb.__nbd7333b06d436e7cae2560e0(ref storeyGuid);
                            pb.bri = ind++;
                            sm.Collections.bpb.Add(pb);
                        }
                        catch (Exception ex)
                        {
                            valleBex.printMessage("Failed converting polybeam: \' " + ex.Message + ", beam id: " + ident);
                            g = g + ",\n" + ident;
                        }
                    }
                    mo = mod.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.CONTOURPLATE);
                    ind = 1;
                    while (mo.MoveNext())
                    {
                        try
                        {
                            // The as-cast gives null for anything that is not a ContourPlate, and
                            // such objects are passed over by the null check.
                            Tekla.Structures.Model.ContourPlate plate = mo.Current as Tekla.Structures.Model.ContourPlate;
                            if (plate != null)
                            {
                                TeklaContourPlate tp = new TeklaContourPlate(plate, sm, mod);

                                tp.cjg(ref storeyGuid);
                                tp.bri = ind++;
                                sm.Collections.bpf.Add(tp);
                            }

                        }
                        catch (Exception ex)
                        {
                            valleBex.printMessage("Failed converting polyplate: \' " + ex.Message + ", beam id: " + ident);
                            g = g + ",\n" + ident;
                        }
                    }

                }
                // Substring(1) drops the leading comma so the list starts on a new line; g
                // ",\n12,\n15" prints as "\n12,\n15".
                if (g != "")
                    valleBex.printMessage("Errors may exist with the following elements: " + g.Substring(1));

            }
            catch (Exception ex)
            {
                valleBex.printMessage(ex.Message);
                return false;
            }
            return true;
                
        }
  
        /// <summary>
        /// Dispatches on the runtime type of the Tekla object, checked in the order written. Beams,
        /// polybeams and contour plates are converted and their new Guid returned; assemblies,
        /// components, custom parts and connections recurse into their members and put the
        /// collected Guids in a Rhino group; grids, cuts, fittings, bolts, chamfers and boolean
        /// parts are passed over. An exception prints the item id, appends ", id" to ident and
        /// returns Guid.Empty, as do the container and skipped types.
        /// </summary>
        internal static Guid ConvertModelObject(ModelObject item, StructureModel sm, Model mod, ref Guid storeyGuid, ref string ident)
        {
            string id = item.Identifier.ToString();
            try
            {
                if (item is Tekla.Structures.Model.Grid)
                {
                    return Guid.Empty;
                }
                else if (item is Tekla.Structures.Model.GridPlane)
                {
                    return Guid.Empty;
                }
                else if (item is Tekla.Structures.Model.Beam)
                {
                    ZenviNia.Structure.TEKLA.TEKLABeam beam = new ZenviNia.Structure.TEKLA.TEKLABeam(item as Tekla.Structures.Model.Beam, sm, mod);
                    Guid guid = beam.__nbd7333b06d436e7cae2560e0(ref storeyGuid);
                    return guid;
                }
                else if (item is Tekla.Structures.Model.PolyBeam)
                {
                    TeklaPolyBeam pBeam = new TeklaPolyBeam(item as Tekla.Structures.Model.PolyBeam, sm, mod);
                    Guid pbGuid = pBeam.__nbd7333b06d436e7cae2560e0(ref storeyGuid);
                    return pbGuid;
                }
                else if (item is ContourPlate)
                {
                    TeklaContourPlate tkPlate = new TeklaContourPlate(item as Tekla.Structures.Model.ContourPlate, sm, mod);

                    return tkPlate.cjg(ref storeyGuid);
                }
                else if (item is Tekla.Structures.Model.Assembly)
                {
                    // Converts the main part, then each secondary, all sharing the caller's
                    // storeyGuid; only Guids other than Guid.Empty are kept.
                    Assembly assem = item as Tekla.Structures.Model.Assembly;
                    ModelObject mainPart = assem.GetMainPart();
                    System.Collections.Generic.List<Guid> tkGuids = new System.Collections.Generic.List<Guid>();
                    Guid guid = ConvertModelObject(mainPart, sm, mod, ref storeyGuid, ref ident);
                    if (guid != Guid.Empty)
                        tkGuids.Add(guid);
                    foreach (object segment in assem.GetSecondaries())
                    {
                        mainPart = segment as ModelObject;
                        if (mainPart == null)
                            continue;
                        guid = ConvertModelObject(mainPart, sm, mod, ref storeyGuid, ref ident);
                        if (guid != Guid.Empty)
                            tkGuids.Add(guid);
                    }
                    // A group is made only when at least two objects were created; it takes the
                    // assembly name as given, with no check that the name is unused.
                    if (tkGuids.Count > 1)
                    {
                        int groupIndex = Rhino.RhinoDoc.ActiveDoc.Groups.Add(assem.Name);
                        foreach (Guid gd in tkGuids)
                            Rhino.RhinoDoc.ActiveDoc.Groups.AddToGroup(groupIndex, gd);
                    }
                    return Guid.Empty;
                }
                else if (item is Tekla.Structures.Model.CutPlane)
                {
                    return Guid.Empty;

                }
                else if (item is Tekla.Structures.Model.Fitting)
                {
                    return Guid.Empty;

                }
                else if (item is BoltGroup)
                {
                    return Guid.Empty;
                }
                else if (item is EdgeChamfer)
                {
                    return Guid.Empty;
                }
                else if (item is Component)
                {
                    // Each child gets its own fresh storey Guid variable, and a group is made when
                    // at least one Guid was collected.
                    Component component = item as Component;
                    ModelObjectEnumerator children = component.GetChildren();
                    System.Collections.Generic.List<Guid> tkGuids = new System.Collections.Generic.List<Guid>();
                    while (children.MoveNext())
                    {
                        ModelObject cItem = children.Current;
                        if (cItem == null)
                            continue;
                        Guid storGuid = Guid.Empty;
                        Guid guid = ConvertModelObject(cItem, sm, mod, ref storGuid, ref ident);
                        if (guid != Guid.Empty)
                            tkGuids.Add(guid);
                        if (storGuid != Guid.Empty)
                            tkGuids.Add(storeyGuid);
                    }
                    if (tkGuids.Count > 0)
                    {
                        // Appends underscores until Groups.Find returns a negative index, so the
                        // name is unused: if "Base" and "Base_" exist, the group becomes "Base__".
                        string name = component.Name;
                        int groupIndex = Rhino.RhinoDoc.ActiveDoc.Groups.Find(name, false);
                        while (groupIndex >= 0)
                        {
                            name = name + "_";
                            groupIndex = Rhino.RhinoDoc.ActiveDoc.Groups.Find(name, false);
                        }
                        Rhino.RhinoDoc.ActiveDoc.Groups.Add(name, tkGuids);
                    }
                    return Guid.Empty;
                }
                else if (item is CustomPart)
                {
                    // Same child walk, group test and underscore naming as the Component branch,
                    // applied to the custom part's children.
                    CustomPart cp = item as CustomPart;
                    System.Collections.Generic.List<Guid> tkGuids = new System.Collections.Generic.List<Guid>();
                    ModelObjectEnumerator children = cp.GetChildren();
                    while (children.MoveNext())
                    {
                        ModelObject cItem = children.Current;
                        if (cItem == null)
                            continue;
                        Guid storGuid = Guid.Empty;
                        Guid guid = ConvertModelObject(cItem, sm, mod, ref storGuid, ref ident);
                        if (guid != Guid.Empty)
                            tkGuids.Add(guid);
                        if (storGuid != Guid.Empty)
                            tkGuids.Add(storeyGuid);
                    }
                    if (tkGuids.Count > 0)
                    {
                        string name = cp.Name;
                        int groupIndex = Rhino.RhinoDoc.ActiveDoc.Groups.Find(name, false);
                        while (groupIndex >= 0)
                        {
                            name = name + "_";
                            groupIndex = Rhino.RhinoDoc.ActiveDoc.Groups.Find(name, false);
                        }
                        Rhino.RhinoDoc.ActiveDoc.Groups.Add(name, tkGuids);
                    }
                    return Guid.Empty;
                }
                else if (item is BooleanPart)
                {
                    return Guid.Empty;
                }
                else if (item is Tekla.Structures.Model.Connection)
                {
                    // Converts the primary object, then every secondary object, sharing one storey
                    // Guid variable across all of them, then groups the results under a unique
                    // name built from the connection name.
                    Tekla.Structures.Model.Connection cnn = item as Tekla.Structures.Model.Connection;

                    ModelObject primary = cnn.GetPrimaryObject();
                    System.Collections.Generic.List<Guid> tkGuids = new System.Collections.Generic.List<Guid>();
                    Guid strGuid = Guid.Empty;
                    Guid guid = ConvertModelObject(primary, sm, mod, ref strGuid, ref ident);
                    if (guid != Guid.Empty)
                        tkGuids.Add(guid);
                    if (strGuid != Guid.Empty)
                        tkGuids.Add(storeyGuid);
                    
                    foreach (object secondary in cnn.GetSecondaryObjects())
                    {
                        // A direct cast, so a secondary that is not a ModelObject throws here; the
                        // catch below then records the connection id and no group is made.
                        ModelObject p = (ModelObject)secondary;
                        guid = ConvertModelObject(p, sm, mod, ref strGuid, ref ident);
                        if (guid != Guid.Empty)
                            tkGuids.Add(guid);
                        if (strGuid != Guid.Empty)
                            tkGuids.Add(storeyGuid);
                    }
                    
                    if (tkGuids.Count > 0)
                    {
                        string name = cnn.Name;
                        int groupIndex = Rhino.RhinoDoc.ActiveDoc.Groups.Find(name, false);
                        while (groupIndex >= 0)
                        {
                            name = name + "_";
                            groupIndex = Rhino.RhinoDoc.ActiveDoc.Groups.Find(name, false);
                        }
                        Rhino.RhinoDoc.ActiveDoc.Groups.Add(name, tkGuids);
                    }
                    return Guid.Empty;
                }
                // Reached only when no type test above matched.
                valleBex.printMessage("Unable to import Tekla part of type " + item.ToString());
            }
            catch (Exception ex)
            {
                valleBex.printMessage("Error importing item, e.g. " + ex.Message + ", item id = " + id);
                ident = ident + ", " + id;
            }
            return Guid.Empty;
        }
        /// <summary>
        /// Returns false only when the session check or licence check fails; once writing begins,
        /// an exception is printed and the method still returns true. The steps run in a fixed
        /// order: prepare parts with chw, switch to the global plane, build GenerateOptions, write
        /// phases, delete redundant objects, prepare assemblies, write control geometry, shapes,
        /// beams, plates, items, single bars and connections, then set assembly main parts, restore
        /// the plane and commit.
        /// </summary>
        internal bool bakeToTekla(double maxRadiusChamfer, bool arcTangentIgnored, List<Guid> redundant, bool updateExisting)
        {
            if (!VerifyTeklaSession()) return false;
            string resultString = "";

            if (LicenseChecker.bel.bfv(ref resultString) != LicenseChecker.LicenseState.Valid)
            {
                valleBex.printMessage(resultString + "\n -  Upgrade " + ProgramInfo.ago + ".  ");
                return false;
            }
            
            valleBex.printMessage("\nWriting to TEKLA model, please wait ...");
            Tekla.Structures.Catalogs.CatalogHandler ch = new Tekla.Structures.Catalogs.CatalogHandler();
            // When the catalog handler is connected, searches the user property definitions for
            // the name held in resource string 25400 and, if no match is found, inserts it as a
            // unique double-valued property.
            if (ch.GetConnectionStatus())
            {
                bool found = false;
                Tekla.Structures.Catalogs.UserPropertyItemEnumerator userPropertyItemEnumerator = ch.GetUserPropertyItems();
                userPropertyItemEnumerator.Reset();
                while (userPropertyItemEnumerator.MoveNext())
                {
                    if (userPropertyItemEnumerator.Current.Name == ResourceStringTable.GetString(25400))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Tekla.Structures.Catalogs.UserPropertyItem userPropertyItem = new Tekla.Structures.Catalogs.UserPropertyItem
                    {
                        Name = ResourceStringTable.GetString(25400),
                        Type = Tekla.Structures.PropertyTypeEnum.TYPE_DOUBLE,
                        Unique = true
                    };
                    userPropertyItem.Insert();
                }
            }

            // Converts Rhino's absolute tolerance into Tekla units; a tolerance of 0.001 with a
            // scale of 1000 gives 1.
            double distTolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;

            // Counters are static, so they are zeroed before writing to keep the summary at the
            // end to this run only.
            SkippedCount = ChangedCount = CreatedCount = WarningCount = BeamCount = ModifiedCount = InsertedCount = ReplacedCount = 0;
            MaxChamferRadius = maxRadiusChamfer;
            ArcTangentIgnored = arcTangentIgnored;
            int nPlatesDeleted = 0, nBeamsDeleted = 0, nRodsDeleted=0;
            try {
                Model mod = new Model();

                // These collections are read from index 1 to Last inclusive, so slot 0 is passed
                // over; null slots are skipped.
                int num = Collections.bpb.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TEKLABeam tb = Collections.bpb[i];
                    if (tb != null)
                        tb.chw();
                }
                num = Collections.bpf.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TeklaContourPlate tp = Collections.bpf[i];
                    if (tp != null)
                        tp.chw();
                }
                TransformationPlane orig = mod.GetWorkPlaneHandler().GetCurrentTransformationPlane();
                TransformationPlane newPlane = new TransformationPlane();
                mod.GetWorkPlaneHandler().SetCurrentTransformationPlane(newPlane);
                
                // Built after the plane switch; its cie table maps phase numbers to Tekla phases
                // and its cic tables hold existing Tekla objects looked up below.
                TEKLAPart.GenerateOptions option = new TEKLAPart.GenerateOptions(mod, updateExisting, distTolerance);

                // Unlike the other collections, phases are read from index 0 up to and including
                // Last.
                num = Collections.bpk.Last;
                for (int i = 0; i <= num; i++)
                {
                    TEKLAPhase phase = Collections.bpk[i];
                    if (phase != null)
                    {
                        Phase pze = null;
                        // An existing phase with the same number is renamed and modified;
                        // otherwise a new Phase is added to cie before Insert, so a later entry
                        // with the same number modifies it instead of inserting again.
                        if (option.cie.TryGetValue(phase.bri, out pze))
                        {
                            pze.PhaseName = phase.Name;
                            pze.PhaseComment = phase.cja;
                            pze.Modify();
                        }
                        else
                        {
                            Tekla.Structures.Model.Phase t = new Tekla.Structures.Model.Phase(phase.bri, phase.Name, phase.cja, 0);
                            option.cie.Add(phase.bri, t);
                            t.Insert();
                            t.Modify();
                        }
                    }
                }

                // Each redundant Guid is tried against the cic tables in order and only the first
                // match is deleted; the first four tables are keyed by the Guid's string form, the
                // rest by the Guid itself. Only beams, plates and rods are counted, and a Guid
                // found in no table is ignored.
                num = redundant.Count;
                for (int i = 0; i < num; i++)
                {
                    Guid gui = redundant[i];
                    string guidStr = redundant[i].ToString();
                    if (option.cic.bgy.ContainsKey(guidStr))
                    {
                        option.cic.bgy[guidStr].Delete();
                        nBeamsDeleted++;
                    }
                    else if (option.cic.bha.ContainsKey(guidStr))
                    {
                        option.cic.bha[guidStr].Delete();
                        nPlatesDeleted++;
                    }
                    else if (option.cic.bgz.ContainsKey(guidStr))
                    {
                        option.cic.bgz[guidStr].Delete();
                        nRodsDeleted++;
                    }
                    else if (option.cic.bhb.ContainsKey(guidStr))
                        option.cic.bhb[guidStr].Delete();
                    else if (option.cic.bhc.ContainsKey(gui))
                        option.cic.bhc[gui].Delete();
                    else if (option.cic.bhd.ContainsKey(gui))
                        option.cic.bhd[gui].Delete();
                    else if (option.cic.bhe.ContainsKey(gui))
                        option.cic.bhe[gui].Delete();
                    else if (option.cic.bhf.ContainsKey(gui))
                        option.cic.bhf[gui].Delete();
                }
                // Clears each assembly's cil and fills it from bhg when the assembly's Guid is
                // found there; the last pass in this method reads cil and cin again, so this pass
                // must run first.
                num = Collections.bpg.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TeklaAssembly storey = Collections.bpg[i];
                    if (storey != null)
                    {
                        storey.cil = null;
                        if (option.cic.bhg.ContainsKey(storey.Guid))
                            storey.cil = option.cic.bhg[storey.Guid];
                        if (storey.cin != null)
                            storey.cin.__nffdd50dda2e596e1a951fe52(option);
                    }
                }
                num = Collections.bpl.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TEKLAControlGeometry tcg = Collections.bpl[i];
                    if (tcg != null)
                        tcg.__n42a0be5f7b8fe531de3052a9(option);

                }
                num = Collections.bpn.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TEKLAShape tshape = Collections.bpn[i];
                    if (tshape != null)
                        tshape.cij();
                }
                num = Collections.bpb.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TEKLABeam tb = Collections.bpb[i];
                    if (tb != null)
                        tb.__nffdd50dda2e596e1a951fe52(option);
                }
                num = Collections.bpf.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TeklaContourPlate tp = Collections.bpf[i];
                    try
                    {
                        if (tp != null)
                            tp.__nffdd50dda2e596e1a951fe52(option);

                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                num = Collections.bpm.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TEKLAItem tbar = Collections.bpm[i];
                    if (tbar != null)
                        tbar.__nffdd50dda2e596e1a951fe52(option);

                }
                // Single bars are written with the Model itself rather than the options object.
                num = Collections.bph.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TEKLASingleBar rb = Collections.bph[i];
                    if (rb != null)
                        rb.cjx(mod);
                }
                // Connections are written after all beams, plates, items and bars.
                num = Collections.bpj.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TEKLAConnection con = Collections.bpj[i];
                    if (con != null)
                        con.cfs(option);
                }
                // Sets each assembly's main part from the result of cin's
                // __nffdd50dda2e596e1a951fe52 call; a failed SetMainPart is printed but the name,
                // identifier and Modify still go ahead, and ModifiedCount rises only when Modify
                // succeeds.
                num = Collections.bpg.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TeklaAssembly st = Collections.bpg[i];
                    if (st != null)
                    {
                        if (!st.cil.SetMainPart(st.cin.__nffdd50dda2e596e1a951fe52(option)))
                            valleBex.printMessage("Unable to add Element to Assembly");
                        st.cil.Name = st.brk;
                        st.cil.Identifier = st.cio;
                        if (st.cil.Modify())
                            ModifiedCount++;
                    }
                }
                // The user's original plane is restored before committing; an exception earlier in
                // the try skips both of these calls.
                mod.GetWorkPlaneHandler().SetCurrentTransformationPlane(orig);
                mod.CommitChanges();


            }
            catch(Exception ex)
            {
                valleBex.printMessage("Error writing to Tekla model. Please provide error information on:\n https://support.example/issues/new");
                valleBex.printMessage(ex.Message + "  " + ex.StackTrace.ToString());

            }
            
            valleBex.printMessage(BeamCount.ToString() + " IFC Elements converted to Object Networks      " + CreatedCount.ToString() + " elements not element converted (segments allowed for assemblies)\n" + ReplacedCount.ToString() + " Tekla Physical Objects created        " + ModifiedCount.ToString() + " Tekla Assembly Main Parts updated        " + InsertedCount.ToString() + " Elements already up to date or existed\n" + SkippedCount.ToString() + " Erroneous Objects not written");
            // Printed only when something was deleted, listing only the nonzero kinds; 2 beams and
            // 1 rod give "Objects deleted: 2 beams, 1 rebars".
            if (nPlatesDeleted > 0 || nBeamsDeleted > 0 || nRodsDeleted > 0)
            {
                valleBex.printMessage("Objects deleted: " + (nBeamsDeleted > 0 ? (nBeamsDeleted.ToString() + " beams, ") : "") + (nPlatesDeleted > 0 ? (nPlatesDeleted.ToString() + " plates, ") : "") + (nRodsDeleted > 0 ? (nRodsDeleted.ToString() + " rebars") : ""));
            }
            if(ChangedCount>0)
                valleBex.printMessage("Warning: " + ChangedCount.ToString() + " polycurves that are not planar / degenerate beams converted.");
            if (WarningCount > 0)
                valleBex.printMessage("Warning: " + WarningCount.ToString() + " redundant duplicate objects not removed.");
            
            return true;
        }
        /// <summary>
        /// Asks for a target file first and returns false if the dialog is cancelled; otherwise it
        /// returns true even when the export throws, after printing the error. Sections and 2D
        /// properties are written before beams and plates, and each assembly receives its
        /// IfcElementAssembly first, named from the assembly.
        /// </summary>
        internal bool ExportToIfc()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Design Transfer Format|*.dtf";
            if (sfd.ShowDialog() != DialogResult.OK)
                return false;
            // Same conversion as in bakeToTekla, used as the IFC database tolerance.
            double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
            Ifc.DatabaseIfc prj = new Ifc.DatabaseIfc(true, (UseFullModelView ? Ifc.ModelView.Ifc2x3NotAssigned : Ifc.ModelView.Ifc4NotAssigned));
            FactoryIfc factIFC = new FactoryIfc(prj);
            Dictionary<string, Ifc.IfcMaterial> materials = new Dictionary<string, Ifc.IfcMaterial>();
            prj.Tolerance = tolerance;
            
            // The database takes the section and material layer collections directly rather than
            // copies of their entries.
            prj.mSections = Collections.bow;
            prj.mMaterialLayers = Collections.box;

            Ifc.IfcBuilding ib = new ZenviNia.Ifc.IfcBuilding(prj, "");
            // The project is created on the building with metre length units.
            Ifc.IfcProject ipr = new ZenviNia.Ifc.IfcProject(ib,"", Ifc.IfcUnitAssignment.Length.Metre);
            
            ModifiedCount = InsertedCount = ReplacedCount = MissingCount = SkippedCount = ChangedCount = CreatedCount= WarningCount = BeamCount = 0;
            try
            {

                int num = Collections.bpb.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TEKLABeam tb = Collections.bpb[i];
                    if (tb != null)
                        tb.chw();
                }
                num = Collections.bpf.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TeklaContourPlate tp = Collections.bpf[i];
                    if (tp != null)
                        tp.chw();
                }

                // Gives every assembly a new IfcElementAssembly on the building before any beam or
                // plate is exported.
                num = Collections.bpg.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TeklaAssembly st = Collections.bpg[i];
                    if (st != null)
                        st.cim = new ZenviNia.Ifc.IfcElementAssembly(ib, Ifc.IfcAssemblyPlaceEnum.NOTDEFINED, Ifc.IfcElementAssemblyTypeEnum.NOTDEFINED) { Name = st.Name };
                }
                num = Collections.bow.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    Props.StructPropSec ss = Collections.bow[i];
                    if (ss != null)
                        ss.bye(prj, factIFC);
                }
                num = Collections.box.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    Props.Struct2DProp pr = Collections.box[i];
                    if (pr != null)
                        factIFC.bjq(pr);
                }
                num = Collections.bpb.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    // An exception from one beam is caught and dropped without a message, so the
                    // remaining beams are still exported and the failed one goes unreported.
                    try
                    {
                        TEKLABeam tb = Collections.bpb[i];
                            if (tb != null)
                                tb.ccu(ib, factIFC);

                    }catch(Exception ex)
                    {

                    }
                }
                num = Collections.bpf.Last + 1;
                for (int i = 1; i < num; i++)
                {
                    TeklaContourPlate tp = Collections.bpf[i];
                    if (tp != null)
                        tp.cjj(ib, factIFC);

                }

                // The file is written only if every step above finished without an exception
                // reaching the outer catch.
                prj.WriteFile(sfd.FileName);

            }
            catch (Exception ex)
            {
                valleBex.printMessage("Error exporting Tekla model to IFC.");
                valleBex.printMessage(ex.Message + "  " + ex.StackTrace.ToString());

            }
            valleBex.printMessage("\n");
            return true;

        }
    }
}
