/*
 * Checks geometry rules that other code relies on: the scale factors and transform between model
 * units and the active Rhino document's units, the merging of collinear segments and recovery of
 * arcs by CurveConverter, and how a TEKLABeam turns its axis and orientation vector into a plane
 * and a member type. The unit checks set RhinoDoc.ActiveDoc first, because the scale is taken from
 * that document's unit system. The curve checks pass their tolerances directly and need no
 * document.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Xunit;
using ZenviNia.Structure.Props;
using ZenviNia.Structure.TEKLA;

public class GeometryTests
{
    [Fact]
    public void ModelUnitsFollowTheDocumentUnits()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc { ModelUnitSystem = UnitSystem.Millimeters };
        // With the document in millimetres, one model unit is 1000 document units, so model
        // lengths are metres.
        Assert.Equal(1000.0, ZenviNia.SolviFen.SolviFen.mScaleToCAD, 9);
        Assert.Equal(0.001, ZenviNia.SolviFen.SolviFen.mScaleFromCAD, 12);
        Point3d p = new Point3d(1, 2, 3);
        // The transform scales by mScaleToCAD, so (1, 2, 3) becomes (1000, 2000, 3000).
        p.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
        Assert.Equal(new Point3d(1000, 2000, 3000), p);
        // Changing the units on the same document changes the factor at once, so the factor is
        // read from the document each time.
        RhinoDoc.ActiveDoc.ModelUnitSystem = UnitSystem.Meters;
        Assert.Equal(1.0, ZenviNia.SolviFen.SolviFen.mScaleToCAD, 9);
    }

    [Fact]
    public void SimplifyingMergesCollinearSegmentsAndKeepsArcs()
    {
        // Six points give five segments. The first two lie on one line along X, so merging leaves
        // four, and the perimeter stays 2 + 1 + 2 + 1 = 6.
        Polyline pl = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 1, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 0) });
        PolyCurve pc = CurveConverter.SimplifyCurve(new PolylineCurve(pl), 0.001, 0.001, 0.01, true) as PolyCurve;
        Assert.Equal(4, pc.SegmentCount);
        Assert.Equal(6.0, pc.GetLength(), 6);

        // A rational nurbs quarter circle comes back as an arc on the same circle.
        NurbsCurve quarter = new NurbsCurve(2, new[] { new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0) }, new[] { 1, Math.Sqrt(0.5), 1 }, new double[] { 0, 0, 1, 1 });
        // Weights 1, √0.5, 1 make a rational quadratic that is exactly the quarter of the unit
        // circle from (1,0) to (0,1), so the arc found must have radius 1.
        Curve simplified = CurveConverter.SimplifyCurve(quarter, 0.001, 0.001, 0.01, false);
        Assert.True(CurveConverter.TryGetArc(simplified, 0.001, out Arc back));
        Assert.Equal(1.0, back.Radius, 3);
        // A straight line yields no arc.
        Assert.False(CurveConverter.TryGetArc(new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), 0.001, out _));
    }

    [Fact]
    public void BeamOrientationPlaneRunsAlongTheAxisAndFollowsTheOrientation()
    {
        RhinoDoc.ActiveDoc = new RhinoDoc();
        TeklaProfile ps = new TeklaProfile("HEA200", "S355", "", "2", TEKLABeam.TeklaType.BEAM, TEKLAPart.CastUnitTypeEnum.PRECAST, ZenviNia.Ifc.IfcCardinalPointReference.MID);
        Line axis = new Line(new Point3d(0, 0, 0), new Point3d(5, 0, 0));
        // The axis runs along world X and the orientation vector is world Y.
        TEKLABeam beam = new TEKLABeam(Guid.NewGuid(), "B", axis, ps, new Vector3d(0, 1, 0), null, null, null);
        Plane pl = beam.OrientationPlane();
        // IsParallelTo returns 1 only for the same direction. So the plane's X runs from the start
        // to the end of the axis, and its Z points along the orientation, not against it.
        Assert.True(pl.XAxis.IsParallelTo(Vector3d.XAxis) == 1);
        Assert.True(pl.ZAxis.IsParallelTo(Vector3d.YAxis) == 1);

        // Without an orientation a horizontal member takes the default direction, world Z.
        TEKLABeam plain = new TEKLABeam(Guid.NewGuid(), "B", axis, ps, Vector3d.Unset, null, null, null);
        Assert.True(plain.OrientationPlane().ZAxis.IsParallelTo(Vector3d.ZAxis) == 1);
        // A vertical one becomes a column.
        TEKLABeam column = new TEKLABeam(Guid.NewGuid(), "C", new Line(Point3d.Origin, new Point3d(0, 0, 3)), ps, Vector3d.Unset, null, null, null);
        // The vertical axis overrides the BEAM type given in the profile.
        Assert.Equal(TEKLABeam.TeklaType.COLUMN, column.teklaType);
        // For the column the plane's X still follows the axis, here world Z.
        Assert.True(column.OrientationPlane().XAxis.IsParallelTo(Vector3d.ZAxis) == 1);
    }
}
