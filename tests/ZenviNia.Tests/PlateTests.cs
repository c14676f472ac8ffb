/*
 * Builds plates through the plate components in a Grasshopper document and checks the parts they
 * output and the nodes they add to ModelStore.Model. Plate wires a ggCreateProp2d with thickness
 * 12 into a new ggCreatePlate and sets its curve and depth. Made unwraps the ContourPlatePart from
 * the single output item after a solve. Inputs are in millimetres and part outlines come back in
 * model units a thousandth the size, while breps from GetBrep(true) and from baking are at the
 * input's size. NewDoc gives each test a fresh Rhino document first.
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
using ZenviNia.Structure.Props;
using ZenviNia.Structure.TEKLA;

public class PlateTests
{
    static GH_Document NewDoc() { RhinoDoc.ActiveDoc = new RhinoDoc(); return new GH_Document(); }

    /// <summary>
    /// The section reaches the plate by a wire from the prop component, so solving the document
    /// computes the prop first.
    /// </summary>
    static ggCreatePlate Plate(GH_Document doc, object curve, int depth = 0)
    {
        ggCreateProp2d prop = Gh.Add(new ggCreateProp2d(), doc);
        Gh.Set(prop, 0, 12.0);
        Gh.Set(prop, 1, "PL");
        Gh.Set(prop, 2, "Plate");
        ggCreatePlate plate = Gh.Add(new ggCreatePlate(), doc);
        plate.Params.Input[0].AddSource(prop.Params.Output[0]);
        Gh.Set(plate, 1, curve);
        Gh.Set(plate, 2, depth);
        return plate;
    }

    /// <summary>
    /// Single throws unless the plate gave exactly one item.
    /// </summary>
    static ContourPlatePart Made(ggCreatePlate plate) => (ContourPlatePart)((GH_Part)Gh.Out(plate, 0).Single()).Value;

    /// <summary>
    /// Extrudes the x by y rectangle up by z and caps it, giving a closed box from the origin to
    /// (x, y, z).
    /// </summary>
    static Brep Box(double x, double y, double z) =>
        Surface.CreateExtrusion(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(x, 0, 0), new Point3d(x, y, 0), new Point3d(0, y, 0), new Point3d(0, 0, 0) }), new Vector3d(0, 0, z)).ToBrep().CapPlanarHoles(0.001);

    [Fact]
    public void PlateFromPolylineCircleAndPolycurveIsRegisteredOncePerSolveInModelUnits()
    {
        GH_Document doc = NewDoc();
        // A 1000 x 500 outline becomes a 1 x 0.5 box in model units.
        ggCreatePlate square = Plate(doc, new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 500, 0), new Point3d(0, 500, 0), new Point3d(0, 0, 0) }), (int)DepthEnum.FRONT);
        // Radius 300 around (2000, 0, 0) comes back as radius 0.3.
        ggCreatePlate round = Plate(doc, new ArcCurve(new Circle(new Plane(new Point3d(2000, 0, 0), Vector3d.ZAxis), 300)));
        PolyCurve pc = new PolyCurve();
        pc.Append(new Line(new Point3d(0, 0, 0), new Point3d(2000, 0, 0)));
        // The arc through (2500, 500) bulges to x 2500, so the outline's greatest X is 2.5.
        pc.Append(new Arc(new Point3d(2000, 0, 0), new Point3d(2500, 500, 0), new Point3d(2000, 1000, 0)));
        pc.Append(new Line(new Point3d(2000, 1000, 0), new Point3d(0, 1000, 0)));
        pc.Append(new Line(new Point3d(0, 1000, 0), new Point3d(0, 0, 0)));
        ggCreatePlate curved = Plate(doc, pc);
        // The node count is taken before solving, to measure what the solve adds.
        int count = ModelStore.Model.Data.Nodes.Count;
        doc.NewSolution(true);

        ContourPlatePart s = Made(square), r = Made(round), c = Made(curved);
        Assert.Equal(new BoundingBox(0, 0, 0, 1, 0.5, 0), s.Outline.GetBoundingBox(true));
        Assert.Equal(DepthEnum.FRONT, s.Depth);
        // elemLength carries the 12 mm thickness as 0.012.
        Assert.Equal(0.012, s.elemLength, 9);
        Assert.Equal(0.3, ((ArcCurve)r.Outline).Arc.Radius, 9);
        Assert.Equal(2.5, c.Outline.GetBoundingBox(true).Max.X, 6);
        // Three plates add three nodes.
        Assert.Equal(count + 3, ModelStore.Model.Data.Nodes.Count);
        doc.NewSolution(true);
        // Solving again leaves the count at three more, so each solve replaces its plates instead
        // of adding them again.
        Assert.Equal(count + 3, ModelStore.Model.Data.Nodes.Count);
    }

    static PolylineCurve Rectangle(double x, double y) => new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(x, 0, 0), new Point3d(x, y, 0), new Point3d(0, y, 0), new Point3d(0, 0, 0) });

    [Fact]
    public void PlateTakesAnOpeningBrepACutPlaneAndABoltGroup()
    {
        GH_Document doc = NewDoc();
        ggCreatePlate plate = Plate(doc, Rectangle(1000, 500));
        // A 200 x 100 x 12 box, moved to start at (100, 100), is the opening in the 12 mm plate.
        Brep opening = Box(200, 100, 12);
        opening.Translate(new Vector3d(100, 100, 0));
        Gh.Set(plate, 8, new GH_Brep(opening));
        // The cut plane's origin is at x 900 and its axes are Y and Z, so its normal runs along X.
        Gh.Set(plate, 10, new Plane(new Point3d(900, 0, 0), Vector3d.YAxis, Vector3d.ZAxis));
        ggCreateTeklaBoltXY bolts = Gh.Add(new ggCreateTeklaBoltXY(), doc);
        Gh.Set(bolts, 0, Plane.WorldXY);
        // Two bolt points on world XY, wired into input 11.
        Gh.Set(bolts, 1, new Point3d(500, 100, 0), new Point3d(500, 400, 0));
        Gh.Set(bolts, 2, new GH_BoltArrangement());
        plate.Params.Input[11].AddSource(bolts.Params.Output[0]);
        doc.NewSolution(true);

        ContourPlatePart part = Made(plate);
        ContourPlatePart child = (ContourPlatePart)part.ChildParts.Single();
        // The opening becomes a child part. Its outline spans 0.1 to 0.3 by 0.1 to 0.2 and sits at
        // z 0.006, half the plate's thickness.
        Assert.Equal(new BoundingBox(0.1, 0.1, 0.006, 0.3, 0.2, 0.006), child.Outline.GetBoundingBox(true));
        Assert.Equal(0.012, child.elemLength, 9);
        // The child's body comes back at the input size, from z 0 to 12.
        BoundingBox body = child.GetBrep(true).GetBoundingBox(true);
        Assert.Equal(0, body.Min.Z, 6);
        Assert.Equal(12, body.Max.Z, 6);
        Assert.Equal(new Point3d(0.9, 0, 0), part.CutPlanes.Single().Origin);
        Assert.Equal(2, ((PlanarBoltGroup)part.BoltGroups.Single()).Points.Count);
    }

    [Fact]
    public void PlateFromAnOpenCurveGivesTheComponentsErrorAndNoPlate()
    {
        GH_Document doc = NewDoc();
        ggCreatePlate plate = Plate(doc, new LineCurve(new Point3d(0, 0, 0), new Point3d(1000, 0, 0)));
        int count = ModelStore.Model.Data.Nodes.Count;
        doc.NewSolution(true);
        Assert.Empty(Gh.Out(plate, 0));
        Assert.Contains("Curve should be closed", Gh.Errors(plate));
        // The failed solve adds no node.
        Assert.Equal(count, ModelStore.Model.Data.Nodes.Count);
    }

    [Fact]
    public void FacetedPlateFromTwoFacesGivesTwoPlatesAndOneWeld()
    {
        GH_Document doc = NewDoc();
        ggCreateProp2d prop = Gh.Add(new ggCreateProp2d(), doc);
        Gh.Set(prop, 0, 10.0);
        Gh.Set(prop, 1, "PL");
        Gh.Set(prop, 2, "Plate");
        Mesh mesh = new Mesh();
        // Two quad faces share the edge from (1000,0,0) to (1000,1000,0). The first lies flat, and
        // the second rises to z 500 at x 2000.
        mesh.Vertices.Add(0, 0, 0); mesh.Vertices.Add(1000, 0, 0); mesh.Vertices.Add(1000, 1000, 0); mesh.Vertices.Add(0, 1000, 0); mesh.Vertices.Add(2000, 0, 500); mesh.Vertices.Add(2000, 1000, 500);
        mesh.Faces.AddFace(0, 1, 2, 3);
        mesh.Faces.AddFace(1, 4, 5, 2);
        ggCreateFacetedPlate faceted = Gh.Add(new ggCreateFacetedPlate(), doc);
        faceted.Params.Input[0].AddSource(prop.Params.Output[0]);
        Gh.Set(faceted, 1, mesh);
        Gh.Set(faceted, 3, new GH_WeldProperties());
        int count = ModelStore.Model.Data.Nodes.Count;
        doc.NewSolution(true);
        List<ContourPlatePart> plates = Gh.Out(faceted, 0).Select(g => (ContourPlatePart)((GH_Part)g).Value).ToList();
        Assert.Equal(2, plates.Count);
        // The flat face gives a 1 x 1 outline in model units.
        Assert.Equal(new BoundingBox(0, 0, 0, 1, 1, 0), plates[0].Outline.GetBoundingBox(true));
        // The weld is held by the first plate only.
        TEKLAWeld weld = plates[0].Welds.Single();
        Assert.Empty(plates[1].Welds);
        doc.NewSolution(true);
        // After two solves the count is two higher, one node per plate.
        Assert.Equal(count + 2, ModelStore.Model.Data.Nodes.Count);
    }

    [Fact]
    public void ReverseEngineerGivesOutlineNormalAndThicknessFromABrepOrItsId()
    {
        GH_Document doc = NewDoc();
        BrepPlateReverseEngineer re = Gh.Add(new BrepPlateReverseEngineer(), doc);
        Brep box = Box(1000, 400, 15);
        Gh.Set(re, 0, new GH_Brep(box));
        Gh.Set(re, 3, new Vector3d(0, 0, 1));
        doc.NewSolution(true);
        Assert.Equal(CurveOrientation.CounterClockwise, ((GH_Curve)Gh.Out(re, 0).Single()).Value.ClosedCurveOrientation(Plane.WorldXY));
        // Flipping the vector flips the outline's winding in world XY.
        Gh.Set(re, 3, new Vector3d(0, 0, -1));
        doc.NewSolution(true);
        Curve outline = ((GH_Curve)Gh.Out(re, 0).Single()).Value;
        Assert.Equal(1000, outline.GetBoundingBox(true).Diagonal.X, 6);
        Assert.Equal(400, outline.GetBoundingBox(true).Diagonal.Y, 6);
        // The outline lies at z 7.5, midway through the 15 mm box.
        Assert.Equal(7.5, outline.PointAtStart.Z, 6);
        // The normal is checked only up to its sign.
        Assert.Equal(1, Math.Abs(((GH_Vector)Gh.Out(re, 1).Single()).Value.Z), 9);
        Assert.Equal(15, ((GH_Integer)Gh.Out(re, 2).Single()).Value);
        // The outline runs anticlockwise about the vertical input.
        Assert.Equal(CurveOrientation.Clockwise, outline.ClosedCurveOrientation(Plane.WorldXY));

        // The brep can also be given as the id string of a document object, whose name then comes
        // out at output 3.
        Guid id = RhinoDoc.ActiveDoc.Objects.AddBrep(box, new Rhino.DocObjects.ObjectAttributes { Name = "P1" });
        Gh.Set(re, 0, id.ToString());
        doc.NewSolution(true);
        Assert.Equal(15, ((GH_Integer)Gh.Out(re, 2).Single()).Value);
        Assert.Equal("P1", ((GH_String)Gh.Out(re, 3).Single()).Value);

        // An id that matches no object gives no outline and one error.
        Gh.Set(re, 0, Guid.NewGuid().ToString());
        doc.NewSolution(true);
        Assert.Empty(Gh.Out(re, 0));
        Assert.Single(Gh.Errors(re));
    }

    [Fact]
    public void BakingAPlateGivesABrepOfItsSizeInTheDocument()
    {
        GH_Document doc = NewDoc();
        ggCreatePlate plate = Plate(doc, Rectangle(1000, 500));
        doc.NewSolution(true);
        // The baked brep is at the input size, 1000 x 500 x 12.
        Assert.True(((Grasshopper.Kernel.IGH_BakeAwareData)Gh.Out(plate, 0).Single()).BakeGeometry(RhinoDoc.ActiveDoc, new Rhino.DocObjects.ObjectAttributes(), out Guid id));
        BoundingBox bb = ((Brep)RhinoDoc.ActiveDoc.Objects.Find(id).Geometry).GetBoundingBox(true);
        Assert.Equal(1000, bb.Diagonal.X, 6);
        Assert.Equal(500, bb.Diagonal.Y, 6);
        Assert.Equal(12, bb.Diagonal.Z, 6);
        // Without a thickness the plate's brep is its flat face, at the same size.
        Made(plate).elemLength = 0;
        Assert.Equal(1000, Made(plate).GetBrep(true).GetBoundingBox(true).Diagonal.X, 6);
    }

    [Fact]
    public void ObsoletePlateComponentsStillBuildPlatesAndReadThickness()
    {
        GH_Document doc = NewDoc();
        ggCreateProp2d prop = Gh.Add(new ggCreateProp2d(), doc);
        Gh.Set(prop, 0, 8.0);
        Gh.Set(prop, 1, "PL");
        Gh.Set(prop, 2, "Plate");
        // Each obsolete plate component gets the same section and a 600 x 300 rectangle.
        List<GH_Component> plates = new List<GH_Component> { new ggCreatePlateSS2_OBSOLETE(), new ggCreatePlateSS3_OBSOLETE(), new ggCreatePlateSS4_OBSOLETE(), new ggCreatePlate5_OBSOLETE(), new ggCreatePlateSS_OBSOLETE() };
        foreach (GH_Component plate in plates)
        {
            Gh.Add(plate, doc);
            plate.Params.Input[0].AddSource(prop.Params.Output[0]);
            Gh.Set(plate, 1, Rectangle(600, 300));
        }
        List<GH_Component> engineers = new List<GH_Component> { new BrepPlateReverseEngineerSS3_OBSOLETE(), new BrepPlateReverseEngineerSS2_OBSOLETE(), new BrepPlateReverseEngineerSS_OBSOLETE() };
        // Each obsolete reverse engineer gets an 8 mm box of the same plan size.
        foreach (GH_Component re in engineers)
            Gh.Set(Gh.Add(re, doc), 0, new GH_Brep(Box(600, 300, 8)));
        // One solve computes all eight components.
        doc.NewSolution(true);
        foreach (GH_Component plate in plates)
            Assert.Equal(0.6, ((ContourPlatePart)((GH_Part)Gh.Out(plate, 0).Single()).Value).Outline.GetBoundingBox(true).Diagonal.X, 9);
        foreach (GH_Component re in engineers)
            Assert.Equal(8, ((GH_Integer)Gh.Out(re, 2).Single()).Value);
    }
}
