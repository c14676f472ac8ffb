/*
 * Builds beams through the Grasshopper components and checks the resulting part, both in a fresh
 * document and in the shared model store. A catalogue section component feeds a beam component,
 * the document is solved, and the part is read from the beam's first output. Millimetre inputs
 * come out of the part a thousand times smaller, and decomposition hands them back in millimetres.
 * The store is shared by every test, so its counts are compared against values read during the
 * same test rather than against fixed numbers.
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
using ZenviNia.Ifc;
using ZenviNia.Structure.TEKLA;

public class BeamTests
{
    /// <summary>
    /// Makes a new active Rhino document, an HEA200 section in S355, and a beam wired to that
    /// section. The beam gets "B1" at input 4, which later asserts read back as its name. A curve
    /// goes to input 1 only when one is passed, so a null curve leaves the axis empty for the
    /// warning test. Nothing is solved here.
    /// </summary>
    static ggCreateBeam Beam(GH_Document doc, object curve)
    {
        // Set before any component is added, so each test works on a fresh document whose units
        // and tolerance it can change, as the curved-beam test does.
        RhinoDoc.ActiveDoc = new RhinoDoc();
        ggCreateProfileBeam section = Gh.Add(new ggCreateProfileBeam(), doc);
        Gh.Set(section, 0, "HEA200");
        Gh.Set(section, 1, "S355");
        ggCreateBeam beam = Gh.Add(new ggCreateBeam(), doc);
        // Inputs are wired by their labels, as a user wires them.
        beam.Params.Input[In(beam, "StructProperty")].AddSource(section.Params.Output[0]);
        if (curve != null)
            Gh.Set(beam, 1, curve);
        Gh.Set(beam, 4, "B1");
        return beam;
    }

    /// <summary>
    /// Finds an input's index by its Name. FindIndex gives -1 when no input has that name, and
    /// indexing Params.Input with -1 then throws.
    /// </summary>
    static int In(GH_Component c, string name) => c.Params.Input.FindIndex(p => p.Name == name);

    /// <summary>
    /// Single throws if the first output is empty or holds several items, and the cast throws if
    /// the part is not a TEKLABeam, so this also asserts that exactly one beam was made.
    /// </summary>
    static TEKLABeam Made(ggCreateBeam beam) => (TEKLABeam)((GH_Part)Gh.Out(beam, 0).Single()).Value;

    /// <summary>
    /// A 5000 mm line along X, built anew on each read so no two tests share a curve instance.
    /// </summary>
    static LineCurve Axis => new LineCurve(new Point3d(0, 0, 0), new Point3d(5000, 0, 0));

    [Fact]
    public void StraightBeamIsRegisteredOncePerSolveAndBakesAndPreviewsAtTheSectionsSize()
    {
        GH_Document doc = new GH_Document();
        ggCreateBeam beam = Beam(doc, Axis);
        // Read before the first solve, so the checks below count only this beam's registration.
        int count = ModelStore.Model.Data.Beams.Count;
        doc.NewSolution(true);
        TEKLABeam b = Made(beam);
        Assert.IsNotType<CurveBeam>(b);
        // The 5000 mm end arrives as 5, a thousandth of the input, while the name passes through
        // unchanged.
        Assert.Equal(new Point3d(5, 0, 0), b.EffectiveCurve.PointAtEnd);
        Assert.Equal("B1", b.Name);
        // The insert point's default is the section's middle.
        Assert.Equal(IfcCardinalPointReference.MID, b.cardinalRef);
        Assert.Equal(count + 1, ModelStore.Model.Data.Beams.Count);
        // Solving again must replace the earlier entry rather than add one, so the count stays at
        // count + 1.
        doc.NewSolution(true);
        Assert.Equal(count + 1, ModelStore.Model.Data.Beams.Count);

        // HEA200: 200 wide, 190 high, in the millimetre document.
        BoundingBox expected = new BoundingBox(0, -100, -95, 5000, 100, 95);
        // The preview box is centred on the axis in Y and Z, which is what the default MID insert
        // point gives, and it is measured in the document's millimetres.
        BoundingBox preview = ((GH_Part)Gh.Out(beam, 0).Single()).Value.MeshRep.GetBoundingBox(true);
        Assert.True(expected.Min.DistanceTo(preview.Min) < 1e-6 && expected.Max.DistanceTo(preview.Max) < 1e-6);
        // Baking must succeed and return the id of the object it added, which is then looked up in
        // the same document.
        Assert.True(((IGH_BakeAwareData)Gh.Out(beam, 0).Single()).BakeGeometry(RhinoDoc.ActiveDoc, new Rhino.DocObjects.ObjectAttributes(), out Guid id));
        BoundingBox baked = ((Brep)RhinoDoc.ActiveDoc.Objects.Find(id).Geometry).GetBoundingBox(true);
        // Only the box diagonal is compared, to 3 decimals: sqrt(5000² + 200² + 190²) ≈ 5007.6 for
        // both the expected box and the baked Brep.
        Assert.Equal(expected.Min.DistanceTo(expected.Max), baked.Min.DistanceTo(baked.Max), 3);
    }

    [Fact]
    public void BeamTypeFollowsTheCurveKind()
    {
        GH_Document doc = new GH_Document();
        // A three-point arc from 0 to 4000 mm along X, bulging 1000 mm in Y.
        ggCreateBeam arc = Beam(doc, new ArcCurve(new Arc(new Point3d(0, 0, 0), new Point3d(2000, 1000, 0), new Point3d(4000, 0, 0))));
        // A polyline with a right-angle corner is also expected to give a CurveBeam, not only a
        // true arc.
        ggCreateBeam poly = Beam(doc, new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(2000, 0, 0), new Point3d(2000, 2000, 0) }));
        ggCreateBeam segments = Beam(doc, new ArcCurve(new Arc(new Point3d(0, 0, 0), new Point3d(2000, 1000, 0), new Point3d(4000, 0, 0))));
        // This arc is the same as the first, but the value 4 at input 12 turns it into a beam that
        // is not a CurveBeam.
        Gh.Set(segments, 12, 4);
        doc.NewSolution(true);
        CurveBeam curved = Assert.IsType<CurveBeam>(Made(arc));
        // The arc's end at 4000 mm reads as 4 on the curved beam's effective curve.
        Assert.Equal(new Point3d(4, 0, 0), curved.EffectiveCurve.PointAtEnd);
        Assert.IsType<CurveBeam>(Made(poly));
        Assert.IsNotType<CurveBeam>(Made(segments));
    }

    [Fact]
    public void BeamTakesCutPlanesBoltGroupsAndABrepPlateAndDecomposesBack()
    {
        GH_Document doc = new GH_Document();
        ggCreateBeam beam = Beam(doc, Axis);
        // A 300 by 200 rectangle lying on the section's top face at Z = 95, which is half the 190
        // height.
        PolylineCurve rect = new PolylineCurve(new[] { new Point3d(0, -100, 95), new Point3d(300, -100, 95), new Point3d(300, 100, 95), new Point3d(0, 100, 95), new Point3d(0, -100, 95) });
        // Extruded 20 upward and capped into a closed plate.
        Brep plate = Surface.CreateExtrusion(rect, new Vector3d(0, 0, 20)).ToBrep().CapPlanarHoles(0.001);
        Gh.Set(beam, In(beam, "Profile"), new GH_Brep(plate));
        // Input 8 receives a plane at 4500 mm and input 9 one at 100 mm; the asserts read them
        // back as the beam's cut plane and fitting plane.
        Gh.Set(beam, 8, new Plane(new Point3d(4500, 0, 0), Vector3d.YAxis, Vector3d.ZAxis));
        Gh.Set(beam, 9, new Plane(new Point3d(100, 0, 0), Vector3d.YAxis, Vector3d.ZAxis));
        ggCreateTeklaBoltXY bolts = Gh.Add(new ggCreateTeklaBoltXY(), doc);
        Gh.Set(bolts, 0, Plane.WorldYZ);
        Gh.Set(bolts, 1, new Point3d(0, 50, 0), new Point3d(0, -50, 0));
        Gh.Set(bolts, 2, new GH_BoltArrangement());
        // The bolt group arrives through the input labelled Bolts, just as the section arrives
        // through StructProperty.
        beam.Params.Input[In(beam, "Bolts")].AddSource(bolts.Params.Output[0]);
        ggDecomposeBeam decompose = Gh.Add(new ggDecomposeBeam(), doc);
        decompose.Params.Input[0].AddSource(beam.Params.Output[0]);
        doc.NewSolution(true);

        TEKLABeam b = Made(beam);
        // The plate becomes the beam's only child part: its 20 mm thickness shows as elemLength
        // 0.02, and its 300 mm width as an outline 0.3 wide.
        ContourPlatePart child = Assert.IsType<ContourPlatePart>(b.ChildParts.Single());
        Assert.Equal(0.02, child.elemLength, 9);
        Assert.Equal(0.3, child.Outline.GetBoundingBox(true).Diagonal.X, 6);
        Assert.Equal(new Point3d(4.5, 0, 0), b.CutPlanes.Single().Origin);
        Assert.Equal(new Point3d(0.1, 0, 0), b.FittingPlanes.Single().Origin);
        Assert.Single(b.BoltGroups);

        // Decomposition returns document millimetres (5000, 4500, 100) where the part holds 5, 4.5
        // and 0.1. Outputs 5 and 8 must each hold one item.
        Assert.Equal("B1", ((GH_String)Gh.Out(decompose, 4).Single()).Value);
        Assert.Equal(new Point3d(5000, 0, 0), ((GH_Curve)Gh.Out(decompose, 1).Single()).Value.PointAtEnd);
        Assert.Equal(new Point3d(4500, 0, 0), ((GH_Plane)Gh.Out(decompose, 6).Single()).Value.Origin);
        Assert.Equal(new Point3d(100, 0, 0), ((GH_Plane)Gh.Out(decompose, 7).Single()).Value.Origin);
        Assert.Single(Gh.Out(decompose, 5));
        Assert.Single(Gh.Out(decompose, 8));
    }

    [Fact]
    public void CardinalPointAndBeamAttributesReachTheBeam()
    {
        GH_Document doc = new GH_Document();
        ggCreateBeam beam = Beam(doc, Axis);
        ggCardinalPoint cardinal = Gh.Add(new ggCardinalPoint(), doc);
        // TOPMID goes in as an int of the InsertPoint enum and comes back on the beam as the IFC
        // reference of the same name, replacing the MID default.
        Gh.Set(cardinal, 0, (int)ZenviNia.Structure.Props.InsertPoint.TOPMID);
        beam.Params.Input[2].AddSource(cardinal.Params.Output[0]);
        ggCreateTeklaPhase phase = Gh.Add(new ggCreateTeklaPhase(), doc);
        Gh.Set(phase, 0, 3);
        Gh.Set(phase, 1, "Erection");
        ggBeamAttributes attributes = Gh.Add(new ggBeamAttributes(), doc);
        attributes.Params.Input[2].AddSource(phase.Params.Output[0]);
        // The phase reaches the beam only through the attributes component: phase into attributes
        // input 2, attributes into beam input 5. Its number 3 is then read as the beam's Phase.
        beam.Params.Input[5].AddSource(attributes.Params.Output[0]);
        doc.NewSolution(true);
        TEKLABeam b = Made(beam);
        Assert.Equal(IfcCardinalPointReference.TOPMID, b.cardinalRef);
        Assert.Equal(3, b.Phase);
    }

    [Fact]
    public void BeamWithoutACurveGivesTheComponentsMessage()
    {
        GH_Document doc = new GH_Document();
        ggCreateBeam beam = Beam(doc, null);
        doc.NewSolution(true);
        // With no curve the beam gives no output, but it does give a warning rather than an error.
        Assert.Empty(Gh.Out(beam, 0));
        Assert.NotEmpty(beam.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        Gh.Set(beam, 1, new LineCurve(new Point3d(0, 0, 0), new Point3d(0.00001, 0, 0)));
        doc.NewSolution(true);
        Assert.Empty(Gh.Out(beam, 0));
        Assert.Contains("Curve has insufficient length", beam.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
    }

    [Fact]
    public void ACurvedBeamTheModelRefusesLeavesTheGlobalWorkPlane()
    {
        GH_Document doc = new GH_Document();
        // Bent within 1.5 mm, the axis gives a contour of one point, which the model refuses; at a
        // 0.01 mm tolerance it is neither a line nor an arc.
        ggCreateBeam beam = Beam(doc, new PolylineCurve(new[] { new Point3d(1000, 2000, 0), new Point3d(1001, 2000.5, 0), new Point3d(1001.2, 2000, 0) }));
        // The tolerance is lowered on the active document after the components are built and
        // before the solve.
        RhinoDoc.ActiveDoc.ModelAbsoluteTolerance = 0.00001;
        doc.NewSolution(true);
        // Resets the in-memory model so the point selected below is the only one inserted by this
        // test.
        Tekla.Structures.Model.InMemoryModel.Reset();
        Tekla.Structures.Model.Model model = new Tekla.Structures.Model.Model();
        // GetModelPart returns null for a part the model refuses.
        Assert.Null(Assert.IsType<CurveBeam>(Made(beam)).GetModelPart(new TEKLAPart.GenerateOptions(model, false, 0.0001)));
        // A point inserted next stands at the global origin, not at the beam's start.
        Tekla.Structures.Model.ControlPoint point = new Tekla.Structures.Model.ControlPoint();
        Assert.True(point.Insert());
        // The current plane is reset to a default TransformationPlane before reading back, so X of
        // 0 is a global coordinate and shows the refused beam left no local plane current.
        model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new Tekla.Structures.Model.TransformationPlane());
        point.Select();
        Assert.Equal(0, point.Point.X, 6);
    }

    [Fact]
    public void ObsoleteBeamComponentsStillBuildBeamsAndAttributes()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        GH_Document doc = new GH_Document();
        ggCreateProfileBeam section = Gh.Add(new ggCreateProfileBeam(), doc);
        Gh.Set(section, 0, "HEA200");
        Gh.Set(section, 1, "S355");
        // Seven obsolete beam components. Each takes the section at input 0 and the same 5000 mm
        // axis at input 1, and each must still give a beam ending at 5.
        List<GH_Component> beams = new List<GH_Component> { new ggCreateBeam5_OBSOLETE(), new ggCreateBeam6_OBSOLETE(), new ggCreateBeamSS2_OBSOLETE(), new ggCreateBeamSS3_OBSOLETE(), new ggCreateBeamSS4_OBSOLETE(), new ggCreateBeamSS_OLD_OBSOLETE(), new ggCreateBeamSS_OBSOLETE() };
        foreach (GH_Component beam in beams)
        {
            Gh.Add(beam, doc);
            beam.Params.Input[0].AddSource(section.Params.Output[0]);
            Gh.Set(beam, 1, Axis);
        }
        List<GH_Component> attributes = new List<GH_Component> { new ggBeamAttributesSS_OBSOLETE(), new ggBeamAttributesSS2_OBSOLETE() };
        foreach (GH_Component a in attributes)
            Gh.Set(Gh.Add(a, doc), 3, Vector3d.YAxis);
        doc.NewSolution(true);
        foreach (GH_Component beam in beams)
            Assert.Equal(new Point3d(5, 0, 0), ((TEKLABeam)((GH_Part)Gh.Out(beam, 0).Single()).Value).EffectiveCurve.PointAtEnd);
        foreach (GH_Component a in attributes)
            Assert.IsType<GH_TeklaBeamAttributes>(Gh.Out(a, 0).Single());
    }
}
