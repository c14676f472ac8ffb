/*
 * Builds small Grasshopper documents from the ZenviNia components, solves them and checks the bolt
 * groups, holes and welds they produce. Plate wires a property component into a plate component
 * over a rectangle, and Made reads back the one plate part that component outputs; holes and welds
 * wired to that plate are found afterwards on that same part object. Each test first replaces the
 * active Rhino document, then sets or wires inputs by index and solves. Lengths come back divided
 * by 1000, so a bolt size of 20.0 reads 0.02. Solving a hole or weld component again is checked to
 * replace what it put on the plate rather than add to it.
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
using ZenviNia.Structure.TEKLA;

public class BoltAndWeldTests
{
    /// <summary>
    /// Returns the plate component with its property component already wired into input 0. The
    /// rectangle runs from x0 to x0 + 1000 and from 0 to 500, and it repeats its first point to
    /// close. Plates made with x0 = 0 and x0 = 1000 therefore share the edge x = 1000.
    /// </summary>
    static ggCreatePlate Plate(GH_Document doc, double x0)
    {
        ggCreateProp2d prop = Gh.Add(new ggCreateProp2d(), doc);
        Gh.Set(prop, 0, 10.0);
        Gh.Set(prop, 1, "PL");
        Gh.Set(prop, 2, "Plate");
        ggCreatePlate plate = Gh.Add(new ggCreatePlate(), doc);
        plate.Params.Input[0].AddSource(prop.Params.Output[0]);
        Gh.Set(plate, 1, new PolylineCurve(new[] { new Point3d(x0, 0, 0), new Point3d(x0 + 1000, 0, 0), new Point3d(x0 + 1000, 500, 0), new Point3d(x0, 500, 0), new Point3d(x0, 0, 0) }));
        return plate;
    }

    /// <summary>
    /// Single throws unless output 0 holds exactly one item, so every call also checks that the
    /// plate component made exactly one part.
    /// </summary>
    static ContourPlatePart Made(GH_Component plate) => (ContourPlatePart)((GH_Part)Gh.Out(plate, 0).Single()).Value;

    [Fact]
    public void BoltPropertiesReachTheBoltGroup()
    {
        // A new active document for each test, so nothing from an earlier test's document carries
        // over.
        RhinoDoc.ActiveDoc = new RhinoDoc();
        GH_Document doc = new GH_Document();
        ggCreateTeklaBoltProperty props = Gh.Add(new ggCreateTeklaBoltProperty(), doc);
        Gh.Set(props, 1, 20.0);
        Gh.Set(props, 2, "8.8XOX");
        ggCreateTeklaActiveBoltParts active = Gh.Add(new ggCreateTeklaActiveBoltParts(), doc);
        Gh.Set(active, 1, false);
        ggCreateTeklaBoltXY bolts = Gh.Add(new ggCreateTeklaBoltXY(), doc);
        Gh.Set(bolts, 0, Plane.WorldXY);
        // The second point (100, 0, 0) comes out as Point2d(0.1, 0). The plane is WorldXY, so the
        // only change is the scale by 1/1000.
        Gh.Set(bolts, 1, new Point3d(0, 0, 0), new Point3d(100, 0, 0));
        bolts.Params.Input[2].AddSource(props.Params.Output[0]);
        bolts.Params.Input[4].AddSource(active.Params.Output[0]);
        // With true, Grasshopper expires every object before solving, so all components run.
        doc.NewSolution(true);
        PlanarBoltGroup group = (PlanarBoltGroup)((GH_BoltGroup)Gh.Out(bolts, 0).Single()).Value;
        Assert.Equal(0.02, group.BoltProperties.BoltSize, 9);
        Assert.Equal("8.8XOX", group.BoltProperties.BoltStandard);
        Assert.False(group.BoltActive.Nut2);
        Assert.Equal(new Point2d(0.1, 0), group.Points[1]);
    }

    [Fact]
    public void HolesOfTwoDiametersGiveTwoBoltGroupsOnThePlate()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        GH_Document doc = new GH_Document();
        ggCreatePlate plate = Plate(doc, 0);
        ggCreateTeklaBoltHolesSS holes = Gh.Add(new ggCreateTeklaBoltHolesSS(), doc);
        holes.Params.Input[0].AddSource(plate.Params.Output[0]);
        Gh.Set(holes, 1, new Point3d(100, 100, 0), new Point3d(200, 100, 0), new Point3d(300, 100, 0));
        // Diameters pair with the points in order: 22 for the first and third point, 18 for the
        // second. The three holes therefore give two groups, 2 points at 0.022 listed before 1
        // point at 0.018, while the hole component still outputs all three holes.
        Gh.Set(holes, 2, 22.0, 18.0, 22.0);
        doc.NewSolution(true);
        List<PlanarBoltGroup> groups = Made(plate).BoltGroups.Cast<PlanarBoltGroup>().ToList();
        Assert.Equal(2, groups.Count);
        Assert.Equal(new[] { 2, 1 }, groups.Select(g => g.Points.Count));
        Assert.Equal(new[] { 0.022, 0.018 }, groups.Select(g => Math.Round(g.BoltProperties.BoltSize, 9)));
        Assert.Equal(3, Gh.Out(holes, 0).Count);
        // Solving the holes again replaces their groups on the plate.
        holes.ExpireSolution(true);
        // Two groups rather than four shows that the first solution's groups were removed before
        // the new ones were added.
        Assert.Equal(2, Made(plate).BoltGroups.Count);
    }

    [Fact]
    public void WeldBetweenTwoPlatesIsOnTheFirstPlateOnceAfterResolving()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        GH_Document doc = new GH_Document();
        ggCreatePlate first = Plate(doc, 0), second = Plate(doc, 1000);
        ggCreateTeklaWeld weld = Gh.Add(new ggCreateTeklaWeld(), doc);
        weld.Params.Input[0].AddSource(first.Params.Output[0]);
        weld.Params.Input[1].AddSource(second.Params.Output[0]);
        doc.NewSolution(true);
        // The weld is stored on the first plate's part and refers to the second plate's part, the
        // very same object, as its secondary.
        Assert.Same(Made(second), Made(first).Welds.Single().Secondary);
        weld.ExpireSolution(true);
        // After the weld solves again, the first plate still has only one weld and the second
        // plate has none.
        Assert.Single(Made(first).Welds);
        Assert.Empty(Made(second).Welds);

        ggCreateTeklaWeldPolygon polygon = Gh.Add(new ggCreateTeklaWeldPolygon(), doc);
        // The weld line runs along the edge x = 1000 that the two plates share. Its end point
        // (1000, 500, 0) comes back as (1, 0.5, 0).
        Gh.Set(polygon, 0, new PolylineCurve(new[] { new Point3d(1000, 0, 0), new Point3d(1000, 500, 0) }));
        polygon.Params.Input[1].AddSource(first.Params.Output[0]);
        polygon.Params.Input[2].AddSource(second.Params.Output[0]);
        // With false, only expired objects solve, here the newly added polygon component. The
        // plates keep their parts and the weld already on the first one.
        doc.NewSolution(false);
        // Single among the polygon welds, next to the plain weld from above, so the polygon
        // component added exactly one.
        TEKLAWeldPolygon along = Made(first).Welds.OfType<TEKLAWeldPolygon>().Single();
        Assert.Equal(new Point3d(1, 0.5, 0), along.Outline[1]);

        // Without a part there is no weld, only the missing-input message.
        ggCreateTeklaWeld alone = Gh.Add(new ggCreateTeklaWeld(), doc);
        doc.NewSolution(false);
        Assert.Empty(Gh.Out(alone, 0));
        Assert.NotEmpty(alone.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
    }

    [Fact]
    public void WeldPropertiesHandOnThePickedEnumsToTekla()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        GH_Document doc = new GH_Document();
        meldaLixWeldLineProperty line = Gh.Add(new meldaLixWeldLineProperty(), doc);
        // Enum inputs are given by their names. FILLET, CONVEX and GRIND arrive on the Tekla weld
        // as the type, contour and finish of the side above.
        Gh.Set(line, 0, "A");
        Gh.Set(line, 1, 6.0);
        Gh.Set(line, 2, "FILLET");
        Gh.Set(line, 3, 100.0);
        Gh.Set(line, 4, "CONVEX");
        Gh.Set(line, 5, "GRIND");
        meldaLixWeldProperty weld = Gh.Add(new meldaLixWeldProperty(), doc);
        Gh.Set(weld, 0, "W1");
        // Integer inputs 4, 6 and 11 are given 2, 4 and 3. The asserts below pin the NDT
        // inspection, position and process that these values select.
        Gh.Set(weld, 4, 2);
        Gh.Set(weld, 6, 4);
        Gh.Set(weld, 11, 3);
        weld.Params.Input[12].AddSource(line.Params.Output[0]);
        doc.NewSolution(true);
        TEKLAWeldProperties props = ((GH_WeldProperties)Gh.Out(weld, 0).Single()).Value;
        Tekla.Structures.Model.Weld tekla = new Tekla.Structures.Model.Weld();
        // The properties are written onto a plain Tekla weld, so the asserts check exactly what
        // Tekla would receive.
        props.ApplyToBaseWeld(tekla);
        Assert.Equal(Tekla.Structures.Model.BaseWeld.WeldTypeEnum.FILLET, tekla.TypeAbove);
        Assert.Equal(Tekla.Structures.Model.BaseWeld.WeldContourEnum.CONVEX, tekla.ContourAbove);
        Assert.Equal(Tekla.Structures.Model.BaseWeld.WeldFinishEnum.GRIND, tekla.FinishAbove);
        Assert.Equal(Tekla.Structures.Model.BaseWeld.WeldNDTInspectionEnum.B, tekla.NDTInspection);
        Assert.Equal(Tekla.Structures.Model.Weld.WeldPositionEnum.PLUS_Z, tekla.Position);
        Assert.Equal(Tekla.Structures.Model.BaseWeld.WeldProcessTypeEnum.GMAW, tekla.ProcessType);
        // The text set on input 0, W1, ends up as the weld's reference text.
        Assert.Equal("W1", tekla.ReferenceText);
    }

    [Fact]
    public void OlderBoltAndWeldComponentsStillGiveTheirValues()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        GH_Document doc = new GH_Document();
        ggCreatePlate plate = Plate(doc, 0);
        ggCreateTeklaBoltHoles lines = Gh.Add(new ggCreateTeklaBoltHoles(), doc);
        lines.Params.Input[0].AddSource(plate.Params.Output[0]);
        Gh.Set(lines, 1, new Line(new Point3d(100, 100, 0), new Point3d(100, 100, 10)), new Line(new Point3d(300, 100, 0), new Point3d(300, 100, 10)));
        // Two hole lines at diameter 20 become one group of 2 at 0.02. The obsolete point
        // component below adds one group of 1 at 0.026, listed after it.
        Gh.Set(lines, 2, 20.0, 20.0);
        ggCreateTeklaBoltHolesSS2_OBSOLETE points = Gh.Add(new ggCreateTeklaBoltHolesSS2_OBSOLETE(), doc);
        points.Params.Input[0].AddSource(plate.Params.Output[0]);
        Gh.Set(points, 1, new Point3d(500, 200, 0));
        Gh.Set(points, 2, 26.0);
        ggCreateTeklaBoltXY_OBSOLETE xy = Gh.Add(new ggCreateTeklaBoltXY_OBSOLETE(), doc);
        Gh.Set(xy, 0, Plane.WorldXY);
        Gh.Set(xy, 1, new Point3d(0, 0, 0));
        // An empty bolt arrangement still gives one planar bolt group.
        Gh.Set(xy, 2, new GH_BoltArrangement());
        meldaLixWeldProperty_OBSOLETE weld = Gh.Add(new meldaLixWeldProperty_OBSOLETE(), doc);
        Gh.Set(weld, 0, "W2");
        ssiTeklaWeldLineProperty line = Gh.Add(new ssiTeklaWeldLineProperty(), doc);
        Gh.Set(line, 0, "B");
        Gh.Set(line, 3, 5.0);
        doc.NewSolution(true);
        List<PlanarBoltGroup> groups = Made(plate).BoltGroups.Cast<PlanarBoltGroup>().ToList();
        Assert.Equal(new[] { 2, 1 }, groups.Select(g => g.Points.Count));
        Assert.Equal(new[] { 0.02, 0.026 }, groups.Select(g => Math.Round(g.BoltProperties.BoltSize, 9)));
        Assert.IsType<PlanarBoltGroup>(((GH_BoltGroup)Gh.Out(xy, 0).Single()).Value);
        // On the obsolete weld property component, the text on input 0 comes back as
        // ClassificationName.
        Assert.Equal("W2", ((GH_WeldProperties)Gh.Out(weld, 0).Single()).Value.ClassificationName);
        // This older weld line component is only checked to give a single output.
        Assert.Single(Gh.Out(line, 0));
    }
}
