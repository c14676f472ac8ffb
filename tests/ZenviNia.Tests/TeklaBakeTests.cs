/*
 * Tests baking a Grasshopper definition into the in-memory Tekla model and reading a Tekla model
 * back into a StructureModel. Structure wires the components of one steel detail, solves the
 * document and fills the static ModelStore.Model, which TeklaRun.Bake then writes out together
 * with the guids gathered by Redundant. Each bake test builds and solves its document first, then
 * resets TM.InMemoryModel so the Single calls see only objects from this bake. A second bake with
 * the update flag set must modify or remove what the first one inserted. All and Items turn Tekla
 * enumerators into lists for the assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Xunit;
using ZenviNia.GH;
using ZenviNia.GH.Structure;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using TM = Tekla.Structures.Model;

public class TeklaBakeTests
{
    /// <summary>
    /// Asks a new TM.Model for every object of the given kind and casts each to T, so a wrong T
    /// throws on the first item; when nothing matches, the list is empty.
    /// </summary>
    static List<T> All<T>(TM.ModelObject.ModelObjectEnum kind) where T : TM.ModelObject
    {
        List<T> list = new List<T>();
        TM.ModelObjectEnumerator e = new TM.Model().GetModelObjectSelector().GetAllObjectsWithType(kind);
        while (e.MoveNext()) list.Add((T)e.Current);
        return list;
    }

    /// <summary>
    /// Drains an enumerator the caller already holds, such as GetBolts or GetBooleans, without
    /// casting.
    /// </summary>
    static List<TM.ModelObject> Items(TM.ModelObjectEnumerator e)
    {
        List<TM.ModelObject> list = new List<TM.ModelObject>();
        while (e.MoveNext()) list.Add(e.Current);
        return list;
    }

    /// <summary>A beam with a cut plane, a bolt group, a phase and a user property; a plate welded to it; both in an assembly.</summary>
    static GH_Document Structure(out ggCreateBeam beam, out ggCreatePlate plate)
    {
        // Fresh RhinoDoc and StructureModel, tolerance 0.0001, so static state from another test
        // cannot leak into this solution.
        RhinoDoc.ActiveDoc = new RhinoDoc();
        ModelStore.Model = new StructureModel(0.0001);
        GH_Document doc = new GH_Document();
        ggCreateProfileBeam section = Gh.Add(new ggCreateProfileBeam(), doc);
        Gh.Set(section, 0, "HEA200");
        Gh.Set(section, 1, "S355");
        beam = Gh.Add(new ggCreateBeam(), doc);
        beam.Params.Input[0].AddSource(section.Params.Output[0]);
        Gh.Set(beam, 1, new LineCurve(new Point3d(0, 0, 0), new Point3d(5000, 0, 0)));
        Gh.Set(beam, 4, "B1");
        // Input 8 gives the cut plane at x 4800 and input 9 the fitting at x 100, as the
        // assertions on the booleans confirm.
        Gh.Set(beam, 8, new Plane(new Point3d(4800, 0, 0), Vector3d.XAxis));
        Gh.Set(beam, 9, new Plane(new Point3d(100, 0, 0), Vector3d.XAxis));
        // A closed 300 by 200 rectangle at z 80, extruded 20 up and capped: a solid box over x
        // 1000..1300, baked as a boolean cut.
        PolylineCurve notch = new PolylineCurve(new[] { new Point3d(1000, -100, 80), new Point3d(1300, -100, 80), new Point3d(1300, 100, 80), new Point3d(1000, 100, 80), new Point3d(1000, -100, 80) });
        Gh.Set(beam, 7, new GH_Brep(Surface.CreateExtrusion(notch, new Vector3d(0, 0, 20)).ToBrep().CapPlanarHoles(0.001)));
        ggCreateTeklaBoltXY bolts = Gh.Add(new ggCreateTeklaBoltXY(), doc);
        // Bolt plane at x 200 spanned by Y and Z, with the two points 50 above and below the axis;
        // one bolt group is expected.
        Gh.Set(bolts, 0, new Plane(new Point3d(200, 0, 0), Vector3d.YAxis, Vector3d.ZAxis));
        Gh.Set(bolts, 1, new Point3d(200, 0, 50), new Point3d(200, 0, -50));
        Gh.Set(bolts, 2, new GH_BoltArrangement());
        beam.Params.Input[11].AddSource(bolts.Params.Output[0]);
        ggCreateTeklaPhase phase = Gh.Add(new ggCreateTeklaPhase(), doc);
        Gh.Set(phase, 0, 2);
        Gh.Set(phase, 1, "Steel");
        ggBeamAttributes attributes = Gh.Add(new ggBeamAttributes(), doc);
        attributes.Params.Input[2].AddSource(phase.Params.Output[0]);
        // Part series "b" and group series "B" come back as the beam's PartNumber and
        // AssemblyNumber prefixes.
        ggCreateTeklaNumberingSeries partSeries = Gh.Add(new ggCreateTeklaNumberingSeries(), doc), groupSeries = Gh.Add(new ggCreateTeklaNumberingSeries(), doc);
        Gh.Set(partSeries, 0, "b");
        Gh.Set(groupSeries, 0, "B");
        attributes.Params.Input[0].AddSource(partSeries.Params.Output[0]);
        attributes.Params.Input[1].AddSource(groupSeries.Params.Output[0]);
        beam.Params.Input[5].AddSource(attributes.Params.Output[0]);
        ggCreateTeklaUserAttributeString uda = Gh.Add(new ggCreateTeklaUserAttributeString(), doc);
        Gh.Set(uda, 0, "COMMENT");
        Gh.Set(uda, 1, "made here");
        // The user property input is found by name rather than by index.
        beam.Params.Input.Single(p => p.Name == "User Properties").AddSource(uda.Params.Output[0]);

        ggCreateProp2d prop = Gh.Add(new ggCreateProp2d(), doc);
        // Thickness 10 with prefix "PL" is read back as profile string "PL10".
        Gh.Set(prop, 0, 10.0);
        Gh.Set(prop, 1, "PL");
        Gh.Set(prop, 2, "Plate");
        plate = Gh.Add(new ggCreatePlate(), doc);
        plate.Params.Input[0].AddSource(prop.Params.Output[0]);
        // A closed 200 by 190 outline in the plane x 5000, the beam's end.
        Gh.Set(plate, 1, new PolylineCurve(new[] { new Point3d(5000, -100, -95), new Point3d(5000, 100, -95), new Point3d(5000, 100, 95), new Point3d(5000, -100, 95), new Point3d(5000, -100, -95) }));
        ggCreateTeklaWeld weld = Gh.Add(new ggCreateTeklaWeld(), doc);
        // The beam goes in first and is expected as the weld's MainObject.
        weld.Params.Input[0].AddSource(beam.Params.Output[0]);
        weld.Params.Input[1].AddSource(plate.Params.Output[0]);
        ggCreateAssembly assembly = Gh.Add(new ggCreateAssembly(), doc);
        Gh.Set(assembly, 0, "A1");
        // Both parts go into input 1; the beam becomes the assembly's main part.
        assembly.Params.Input[1].AddSource(beam.Params.Output[0]);
        assembly.Params.Input[1].AddSource(plate.Params.Output[0]);
        ggConnection connection = Gh.Add(new ggConnection(), doc);
        connection.Params.Input[0].AddSource(beam.Params.Output[0]);
        connection.Params.Input[1].AddSource(plate.Params.Output[0]);
        Gh.Set(connection, 2, "Shear tab");
        Gh.Set(connection, 3, 144);
        ggCreateLine line = Gh.Add(new ggCreateLine(), doc);
        Gh.Set(line, 0, new Line(new Point3d(0, -1000, 0), new Point3d(5000, -1000, 0)));
        Gh.Set(line, 3, 200.0);
        // True recomputes every object; later calls pass false so only expired objects are
        // recomputed.
        doc.NewSolution(true);
        return doc;
    }

    /// <summary>
    /// Collects the guids each ggGuidComp reports as used; after the second bake in
    /// ARedundantBeamIsDeletedOnTheNextBake, a beam its component no longer outputs is gone.
    /// </summary>
    static List<Guid> Redundant(GH_Document doc) => doc.Objects.OfType<ggGuidComp>().SelectMany(c => c.GetUsedGuids()).ToList();

    [Fact]
    public void BakeGivesTheTeklaObjectsAndUpdatesThemOnASecondBake()
    {
        GH_Document doc = Structure(out ggCreateBeam beam, out ggCreatePlate plate);
        // Reset comes after the solution and before the bake, so the model holds only this bake's
        // objects.
        TM.InMemoryModel.Reset();
        // False on the first bake: nothing exists yet to update.
        TeklaRun.Bake(ModelStore.Model, Redundant(doc), false);

        TM.Beam b = All<TM.Beam>(TM.ModelObject.ModelObjectEnum.BEAM).Single();
        Assert.Equal("HEA200", b.Profile.ProfileString);
        // Checked as a difference with start X at 0, so the 5000 mm line is baked unshifted and
        // unscaled.
        Assert.Equal(5000, b.EndPoint.X - b.StartPoint.X, 6);
        Assert.Equal(0, b.StartPoint.X, 6);
        // GetUserProperty fills a ref string, so it needs an initial value; the bool result shows
        // the property exists.
        string comment = "";
        Assert.True(b.GetUserProperty("COMMENT", ref comment));
        Assert.Equal("made here", comment);
        Assert.True(b.GetPhase(out TM.Phase phase));
        Assert.Equal(2, phase.PhaseNumber);
        Assert.Equal(("b", "B"), (b.PartNumber.Prefix, b.AssemblyNumber.Prefix));
        Assert.Single(Items(b.GetBolts()));
        // The boolean list holds the cut plane, the fitting and the notch's boolean part, one of
        // each type.
        List<TM.ModelObject> booleans = Items(b.GetBooleans());
        Assert.Equal(4800, booleans.OfType<TM.CutPlane>().Single().Plane.Origin.X, 6);
        Assert.Equal(100, booleans.OfType<TM.Fitting>().Single().Plane.Origin.X, 6);
        Assert.Equal(TM.BooleanPart.BooleanTypeEnum.BOOLEAN_CUT, booleans.OfType<TM.BooleanPart>().Single().Type);
        TM.Connection joint = All<TM.Connection>(TM.ModelObject.ModelObjectEnum.CONNECTION).Single();
        Assert.Equal(144, joint.Number);
        Assert.Equal(b.Identifier.GUID, joint.GetPrimaryObject().Identifier.GUID);
        TM.ControlLine control = All<TM.ControlLine>(TM.ModelObject.ModelObjectEnum.CONTROL_LINE).Single();
        Assert.Equal(-1000, control.Line.Point1.Y, 6);
        Assert.Equal(200, control.Extension, 6);
        // The child plate stays in the model as the cut's operative part, in the boolean class.
        Assert.Equal(StructureModel.STR_BOOLEAN, Items(b.GetBooleans()).OfType<TM.BooleanPart>().Single().OperativePart.Class);
        // The plate in STR_BOOLEAN is the cut's operative part; filtering it out leaves the plate
        // from ggCreatePlate.
        TM.ContourPlate p = All<TM.ContourPlate>(TM.ModelObject.ModelObjectEnum.CONTOURPLATE).Single(x => x.Class != StructureModel.STR_BOOLEAN);
        Assert.Equal("PL10", p.Profile.ProfileString);
        // (5000, 100, 95) is a corner of the plate outline, compared within 1e-6.
        Assert.Contains(p.Contour.ContourPoints.Cast<TM.ContourPoint>(), c => Math.Abs(c.X - 5000) < 1e-6 && Math.Abs(c.Y - 100) < 1e-6 && Math.Abs(c.Z - 95) < 1e-6);
        TM.BaseWeld weld = All<TM.BaseWeld>(TM.ModelObject.ModelObjectEnum.WELD).Single();
        Assert.Equal(b.Identifier.GUID, weld.MainObject.Identifier.GUID);
        // Selected by the name "A1", which ggCreateAssembly was given.
        TM.Assembly assembly = All<TM.Assembly>(TM.ModelObject.ModelObjectEnum.ASSEMBLY).Single(a => a.Name == "A1");
        Assert.Equal(b.Identifier.GUID, assembly.GetMainPart().Identifier.GUID);
        Assert.Equal("A1", p.GetAssembly().Name);

        // Moved and baked again with "Update Existing Elements": the beam is modified, not inserted again.
        Gh.Set(beam, 1, new LineCurve(new Point3d(0, 1000, 0), new Point3d(5000, 1000, 0)));
        // Only the beam whose curve changed is recomputed before the update bake.
        doc.NewSolution(false);
        TeklaRun.Bake(ModelStore.Model, Redundant(doc), true);
        TM.Beam moved = All<TM.Beam>(TM.ModelObject.ModelObjectEnum.BEAM).Single();
        // Same GUID as before the move: the beam was modified in place.
        Assert.Equal(b.Identifier.GUID, moved.Identifier.GUID);
        Assert.Equal(1000, moved.StartPoint.Y, 6);
    }

    [Fact]
    public void ARedundantBeamIsDeletedOnTheNextBake()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        ModelStore.Model = new StructureModel(0.0001);
        GH_Document doc = new GH_Document();
        ggCreateProfileBeam section = Gh.Add(new ggCreateProfileBeam(), doc);
        Gh.Set(section, 0, "IPE300");
        Gh.Set(section, 1, "S355");
        ggCreateBeam beam = Gh.Add(new ggCreateBeam(), doc);
        beam.Params.Input[0].AddSource(section.Params.Output[0]);
        // Two curves on one component give two beams, at y 0 and y 2000.
        Gh.Set(beam, 1, new LineCurve(new Point3d(0, 0, 0), new Point3d(4000, 0, 0)), new LineCurve(new Point3d(0, 2000, 0), new Point3d(4000, 2000, 0)));
        doc.NewSolution(true);
        TM.InMemoryModel.Reset();
        TeklaRun.Bake(ModelStore.Model, Redundant(doc), false);
        Assert.Equal(2, All<TM.Beam>(TM.ModelObject.ModelObjectEnum.BEAM).Count);
        // Dropping the second curve leaves one beam in the solution.
        Gh.Set(beam, 1, new LineCurve(new Point3d(0, 0, 0), new Point3d(4000, 0, 0)));
        doc.NewSolution(false);
        TeklaRun.Bake(ModelStore.Model, Redundant(doc), true);
        // Single proves the y 2000 beam was deleted, and the survivor is the one at y 0.
        Assert.Equal(0, All<TM.Beam>(TM.ModelObject.ModelObjectEnum.BEAM).Single().StartPoint.Y, 6);
    }

    [Fact]
    public void ReadingATeklaModelGivesItsPartsAllOrSelected()
    {
        List<TM.ModelObject> inserted = TeklaStandIn.Insert();
        // The IPE300 is bent in its XZ plane through 10 m at its left side, which lies half the
        // section's 150 mm width from its axis.
        inserted[1].SetUserProperty("USER_FIELD_1", "000000000" + "1" + "10000");
        ((TM.Beam)inserted[1]).Position.Depth = TM.Position.DepthEnum.BEHIND;
        StructureModel all = new StructureModel(0.0001);
        // The command itself stops at the Tekla environment check (it asks Windows for the process owner).
        Assert.False(StructureModel.ExportTeklaModel(all, false));
        // False reads the whole model: three beams and the contour plate.
        TeklaRead.Read(all, false);
        // Beams is indexed from 1 to Last and may hold null gaps, which are skipped.
        List<TEKLABeam> beams = Enumerable.Range(1, all.Data.Beams.Last).Select(i => all.Data.Beams[i]).Where(x => x != null).ToList();
        Assert.Equal(3, beams.Count);
        // The straight HEA200 is told apart from the curved beam by type and section name.
        TEKLABeam hea = beams.First(x => !(x is CurveBeam) && all.Data.Sections[x.propId].Name == "HEA200");
        // Read geometry is in metres: the HEA200 ends at x 6.
        Assert.Equal(new Point3d(6, 0, 0), hea.EffectiveCurve.PointAtEnd);
        Assert.Equal("3", all.Data.Sections[hea.propId].mClass);
        Assert.Equal(new Point3d(3, 8, 0), beams.OfType<CurveBeam>().Single().EffectiveCurve.PointAtEnd);
        ContourPlatePart read = all.Data.Nodes[1];
        // The plate outline lies flat at z 0.5, spanning 1 by 0.6.
        Assert.Equal(new BoundingBox(0, 0, 0.5, 1, 0.6, 0.5), read.Outline.GetBoundingBox(true));
        Assert.Equal(0.012, read.elemLength, 9);

        // Selecting items 1 and 3 in the Tekla UI makes the next Read with true take only those.
        new TM.UI.ModelObjectSelector().Select(new System.Collections.ArrayList { inserted[1], inserted[3] });
        StructureModel chosen = new StructureModel(0.0001);
        TeklaRead.Read(chosen, true);
        // Only one beam survives the selection; all other slots are null.
        TEKLABeam ipe = Enumerable.Range(1, chosen.Data.Beams.Last).Select(i => chosen.Data.Beams[i]).Single(x => x != null);
        Assert.Equal("IPE300", chosen.Data.Sections[ipe.propId].Name);
        Assert.Equal(new Point3d(0, 2, 0), ipe.EffectiveCurve.PointAtStart);
        // The bend radius of 10 applies to the left side, and the axis lies 0.15 / 2 = 0.075
        // inside it, so the arc radius is 10 - 0.075 = 9.925.
        Assert.Equal(10 - 0.075, ((ArcCurve)ipe.EffectiveCurve).Radius, 6);
        // The selection also yields exactly one entry in Nodes.
        Assert.Equal(1, chosen.Data.Nodes.Count);
    }
}
