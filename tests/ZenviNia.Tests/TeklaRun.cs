/*
 * Replays the plug-in's Tekla write and read steps directly on a Tekla Model. Bake clears each
 * object's model links, switches to the global work plane, syncs phases, deletes the redundant
 * objects, creates parts, bars and connections in a fixed order, then binds assemblies to their
 * main parts, restores the plane and commits. Read goes the other way, turning the model's beams,
 * poly-beams and contour plates (or only the selected objects) into TEKLABeam, CurveBeam and
 * ContourPlatePart objects in a StructureModel. TeklaStandIn.Insert sets a new RhinoDoc.ActiveDoc,
 * whose tolerance Bake reads, and fills the emptied InMemoryModel with a fixed set of parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tekla.Structures.Model;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;

/// <summary>
/// What StructureModel.bakeToTekla and ExportTeklaModel do behind their environment and licence checks
/// (which refuse here), called in their order.
/// </summary>
static class TeklaRun
{
    public static TEKLAPart.GenerateOptions Bake(StructureModel sm, List<Guid> redundant, bool updateExisting)
    {
        // These statics are set on each call, so a value left by an earlier test doesn't change
        // the result.
        StructureModel.MaxChamferRadius = 0;
        StructureModel.IgnoreArcTangents = false;
        Model model = new Model();
        StructureCollections data = sm.Data;
        // Ids start at 1 and Last is the highest id in use, hence the bounds; ?. skips null slots
        // left by removed objects.
        for (int i = 1; i < data.Beams.Last + 1; ++i) data.Beams[i]?.ResetModelLinks();
        for (int i = 1; i < data.Nodes.Last + 1; ++i) data.Nodes[i]?.ResetModelLinks();
        // The current plane is kept and the global plane set so parts are made in global
        // coordinates; the kept plane is put back before the commit.
        TransformationPlane saved = model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
        model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
        // The tolerance is Rhino's absolute model tolerance multiplied by SolviFen.mScaleFromCAD.
        TEKLAPart.GenerateOptions options = new TEKLAPart.GenerateOptions(model, updateExisting, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * ZenviNia.SolviFen.SolviFen.mScaleFromCAD);
        // Phases are walked from 0, so a phase in slot 0 is included too.
        for (int p = 0; p <= data.Phases.Last; ++p)
        {
            TEKLAPhase tp = data.Phases[p];
            if (tp == null) continue;
            // A phase already in the model gets its name and comment updated; otherwise a new one
            // is inserted, then modified, and registered under its ID.
            if (options.PhasesByNumber.TryGetValue(p, out Phase phase)) { phase.PhaseName = tp.Name; phase.PhaseComment = tp.Comment; phase.Modify(); }
            else { Phase np = new Phase(tp.ID, tp.Name, tp.Comment, 0); options.PhasesByNumber.Add(tp.ID, np); np.Insert(); np.Modify(); }
        }
        // Each guid is deleted from the first dictionary that holds it: parts are keyed by the
        // guid's text, control geometry by the Guid itself, and a guid in none of them is skipped.
        foreach (Guid guid in redundant)
        {
            string key = guid.ToString();
            if (options.TeklaParts.Beams.ContainsKey(key)) options.TeklaParts.Beams[key].Delete();
            else if (options.TeklaParts.ContourPlates.ContainsKey(key)) options.TeklaParts.ContourPlates[key].Delete();
            else if (options.TeklaParts.PolyBeams.ContainsKey(key)) options.TeklaParts.PolyBeams[key].Delete();
            else if (options.TeklaParts.Breps.ContainsKey(key)) options.TeklaParts.Breps[key].Delete();
            else if (options.TeklaParts.ControlPoints.ContainsKey(guid)) options.TeklaParts.ControlPoints[guid].Delete();
            else if (options.TeklaParts.ControlCircles.ContainsKey(guid)) options.TeklaParts.ControlCircles[guid].Delete();
            else if (options.TeklaParts.ControlLines.ContainsKey(guid)) options.TeklaParts.ControlLines[guid].Delete();
            else if (options.TeklaParts.ControlPlanes.ContainsKey(guid)) options.TeklaParts.ControlPlanes[guid].Delete();
        }
        // This first pass gives each item the assembly already in the model under its Guid, or
        // none, before any part is made.
        for (int i = 1; i < data.Items.Last + 1; ++i)
        {
            PartAssembly pa = data.Items[i];
            if (pa == null) continue;
            pa.Assembly = null;
            if (options.TeklaParts.Assemblies.ContainsKey(pa.Guid)) pa.Assembly = options.TeklaParts.Assemblies[pa.Guid];
            pa.Part?.GetModelPart(options);
        }
        // Control geometry and shapes come first, then beams, nodes and Tekla items, then single
        // bars, and connections only after all of those exist.
        for (int i = 1; i < data.ControlGeometries.Last + 1; ++i) data.ControlGeometries[i]?.ApplyToModel(options);
        for (int i = 1; i < data.Shapes.Last + 1; ++i) data.Shapes[i]?.SendToTekla();
        for (int i = 1; i < data.Beams.Last + 1; ++i) data.Beams[i]?.GetModelPart(options);
        for (int i = 1; i < data.Nodes.Last + 1; ++i) data.Nodes[i]?.GetModelPart(options);
        for (int i = 1; i < data.TeklaItems.Last + 1; ++i) data.TeklaItems[i]?.GetModelPart(options);
        for (int i = 1; i < data.SingleBars.Last + 1; ++i) data.SingleBars[i]?.CreateRebar(model);
        for (int i = 1; i < data.Connections.Last + 1; ++i) data.Connections[i]?.CreateConnection(options);
        // The second pass sets each assembly's main part to the model part of its part, then
        // writes the name and identifier.
        for (int i = 1; i < data.Items.Last + 1; ++i)
        {
            PartAssembly pa = data.Items[i];
            if (pa == null) continue;
            pa.Assembly.SetMainPart(pa.Part.GetModelPart(options));
            pa.Assembly.Name = pa.Name;
            pa.Assembly.Identifier = pa.TeklaId;
            pa.Assembly.Modify();
        }
        model.GetWorkPlaneHandler().SetCurrentTransformationPlane(saved);
        // All changes go to the model in one commit at the end.
        model.CommitChanges();
        return options;
    }
}

static class TeklaRead
{
    /// <summary>ExportTeklaModel's work behind its environment check, in its order.</summary>
    public static void Read(StructureModel sm, bool selected)
    {
        Model model = new Model();
        model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
        model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
        // The profile files' pattern is a hidden string, empty here: .NET Framework finds no file for it,
        // Mono refuses it, so the search is left out when it is empty.
        string pattern = StringResources.LookupString(20654);
        if (pattern != "")
            foreach (string file in Directory.GetFiles(model.GetInfo().ModelPath, pattern))
                ZenviNia.Structure.Props.StructPropSec.LoadFromFile(file, string.Empty, string.Empty, string.Empty, sm);
        // ganged and problems go by reference into every ProcessModelObject call, so the selected
        // objects share them; their values are dropped on return.
        Guid ganged = Guid.Empty;
        string problems = "";
        // With selected set, only the selected objects are processed and the full scan below is
        // skipped.
        if (selected)
        {
            ModelObjectEnumerator e = new Tekla.Structures.Model.UI.ModelObjectSelector().GetSelectedObjects();
            while (e.MoveNext())
                if (e.Current != null) StructureModel.ProcessModelObject(e.Current, sm, model, ref ganged, ref problems);
            return;
        }
        // Beams and poly-beams share one numbering: with Insert's two beams and one poly-beam they
        // get ids 1, 2 and 3. Plates are numbered from 1 again, in Nodes.
        int beamNumber = 1;
        ModelObjectEnumerator beams = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.BEAM);
        while (beams.MoveNext())
            if (beams.Current != null) { TEKLABeam b = new TEKLABeam(beams.Current as Beam, sm, model); b.ID = beamNumber++; sm.Data.Beams.Add(b); }
        ModelObjectEnumerator polyBeams = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.POLYBEAM);
        while (polyBeams.MoveNext()) { CurveBeam c = new CurveBeam(polyBeams.Current as PolyBeam, sm, model); c.ID = beamNumber++; sm.Data.Beams.Add(c); }
        ModelObjectEnumerator plates = model.GetModelObjectSelector().GetAllObjectsWithType(ModelObject.ModelObjectEnum.CONTOURPLATE);
        int plateNumber = 1;
        while (plates.MoveNext())
            if (plates.Current is ContourPlate cp) { ContourPlatePart p = new ContourPlatePart(cp, sm, model); p.ID = plateNumber++; sm.Data.Nodes.Add(p); }
    }
}

static class TeklaStandIn
{
    /// <summary>
    /// Fills the emptied Tekla stand-in with HEA200 and IPE300 beams (6 m along X, at y 0 and 2 m, class 3,
    /// finish PAINT), a HEA200 poly-beam and a 1000 x 600 x 12 plate at z 500, all S355; returns them in that order.
    /// </summary>
    public static List<ModelObject> Insert()
    {
        // A new active document and a reset model make every call start from an empty state.
        Rhino.RhinoDoc.ActiveDoc = new Rhino.RhinoDoc();
        InMemoryModel.Reset();
        List<ModelObject> objects = new List<ModelObject>();
        foreach (var b in new[] { Tuple.Create("HEA200", 0.0), Tuple.Create("IPE300", 2000.0) })
        {
            // Coordinates are in millimetres: 6000 is the 6 m length along X, and Item2 the y of 0
            // or 2000.
            Beam beam = new Beam(Beam.BeamTypeEnum.BEAM) { StartPoint = new Tekla.Structures.Geometry3d.Point(0, b.Item2, 0), EndPoint = new Tekla.Structures.Geometry3d.Point(6000, b.Item2, 0), Class = "3", Finish = "PAINT" };
            beam.Profile.ProfileString = b.Item1;
            objects.Add(beam);
        }
        PolyBeam poly = new PolyBeam(PolyBeam.PolyBeamTypeEnum.BEAM);
        poly.Profile.ProfileString = "HEA200";
        // The poly-beam's three points give two 3 m legs, along X from (0, 5000) and then along Y
        // to (3000, 8000).
        foreach (double[] p in new[] { new[] { 0.0, 5000, 0 }, new[] { 3000.0, 5000, 0 }, new[] { 3000.0, 8000, 0 } })
            poly.Contour.AddContourPoint(new ContourPoint(new Tekla.Structures.Geometry3d.Point(p[0], p[1], p[2]), null));
        objects.Add(poly);
        ContourPlate plate = new ContourPlate();
        plate.Profile.ProfileString = "PL12";
        // The four corners make a 1000 by 600 rectangle at z 500, with profile PL12.
        foreach (double[] p in new[] { new[] { 0.0, 0, 500 }, new[] { 1000.0, 0, 500 }, new[] { 1000.0, 600, 500 }, new[] { 0.0, 600, 500 } })
            plate.Contour.AddContourPoint(new ContourPoint(new Tekla.Structures.Geometry3d.Point(p[0], p[1], p[2]), null));
        objects.Add(plate);
        // Every part gets S355 before it is inserted; a part that fails to insert throws with its
        // profile in the message.
        foreach (Part part in objects)
        {
            part.Material.MaterialString = "S355";
            if (!part.Insert())
                throw new InvalidOperationException("not inserted: " + part.Profile.ProfileString);
        }
        return objects;
    }
}
