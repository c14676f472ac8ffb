/*
 * Turns a set of 2D bolt offsets on a Rhino plane into three outputs: a Tekla bolt group, a
 * preview mesh and an IFC fastener. All three read WorkPlane and Points. generateTEKLAObject sets
 * Tekla's transformation plane to WorkPlane and adds each point as a bolt distance. GetMeshes
 * places a sphere at each point for display, and UpdateIfcElement draws each bolt as a line along
 * the plane normal. Coordinates sent to Tekla are multiplied by 1000, while the mesh uses the
 * SolviFen CAD scale and transform.
 */
using Grasshopper;
using ZenviNia;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using ZenviNia.SolviFen;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino.Geometry;
using Tekla.Structures.Model;

using Tekla.Structures.Geometry3d;
using Tekla.Structures;

internal class PlanarBoltGroup : TEKLABoltGroup
{
    internal Rhino.Geometry.Plane WorkPlane;
    /// <summary>
    /// Bolt positions in WorkPlane's own x/y coordinates, not world coordinates; an empty list
    /// gives a group with no bolt distances and no preview meshes.
    /// </summary>
    internal List<Point2d> Points = new List<Point2d>();
    public PlanarBoltGroup() { }
    internal PlanarBoltGroup(Rhino.Geometry.Plane plane, List<Point2d> basepts, TEKLABoltGroup.TEKLABoltProperties prop, TEKLABoltGroup.TEKLABoltActive an, List<TEKLAPart> hp) : base(prop, an, hp)
    {
        WorkPlane = plane;
        Points = basepts;
    }
    override internal BoltGroup generateTEKLAObject(Part part, TEKLAPart.GenerateOptions options)
    {
        Point3d origin = WorkPlane.Origin;
        // Only the origin is scaled, since the axes are direction vectors and pass unscaled; an
        // origin at (1.5, 0, 2) becomes (1500, 0, 2000).
        Transform xform = Transform.Scale(Point3d.Origin, 1000);
        origin.Transform(xform);
        Vector3d vx = WorkPlane.XAxis;
        Vector3d vy = WorkPlane.YAxis;

        BoltXYList list_holes = new BoltXYList();
        if (BoltActive != null)
            BoltActive.ApplyTo(list_holes);
        ApplyToBoltGroup(list_holes, part, options);
        // The handler is put back on the global plane before the local one is set. The local plane
        // is still current when this method returns, so later Tekla calls work in WorkPlane
        // coordinates.
        options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane());
        if (!(options.TeklaModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(new Tekla.Structures.Geometry3d.Point(origin.X, origin.Y, origin.Z), new Vector(vx.X, vx.Y, vx.Z), new Vector(vy.X, vy.Y, vy.Z)))))
            valleBex.printMessage("Model Plane could not be set to orig: " + origin.ToString() + StringResources.LookupString(17521) + vx.ToString() + StringResources.LookupString(17521) + vy.ToString());
        // Both positions lie on the local X axis, so the group's direction follows WorkPlane.XAxis
        // and the bolt distances read as plane coordinates.
        list_holes.FirstPosition = new Tekla.Structures.Geometry3d.Point(0, 0, 0);
        list_holes.SecondPosition = new Tekla.Structures.Geometry3d.Point(100, 0, 0);
        for (int i = 0; i < Points.Count; i++)
        {
            Point2d pt = Points[i];
            // X and Y are added in step, so the i-th DistX and DistY together form one bolt; a
            // point (0.1, 0.05) gives 100 and 50.
            list_holes.AddBoltDistX(pt.X * 1000);
            list_holes.AddBoltDistY(pt.Y * 1000);
        }
        if (!list_holes.Insert())
        {
            StructureModel.AssembliesCreated++;
            valleBex.printMessage("Failed to create Bolt Group in Tekla");
        }
        else
            StructureModel.ComponentsCreated++;
        // SetUserProperty runs only when BoltProperties exists and ExtraFlag is set; the message
        // prints only if that call then returns false.
        if ((BoltProperties == null) || (!BoltProperties.ExtraFlag) || (list_holes.SetUserProperty("ID", StringResources.LookupString(17467))))
        { }
        else
            valleBex.printMessage("Could not set Id of BoltGroup to corresponding IFC GUID");
        ApplyPhaseAndProperties(list_holes, options);
        return list_holes;
    }

    public override string ToString()
    {
        // Gives the plane followed by each point, each preceded by a comma.
        string str = "Plane: " + WorkPlane.ToString();
        for (int i = 0; i < Points.Count; i++)
            str += ", " + Points[i].ToString();
        return str;
    }
    override internal List<Mesh> GetMeshes()
    {
        List<Mesh> list = new List<Mesh>();
        if (BoltProperties != null)
        {
            // Half of the scaled bolt size, used as the sphere radius, so the sphere's diameter
            // equals the bolt size in CAD units.
            double dia = BoltProperties.BoltSize * ZenviNia.SolviFen.SolviFen.mScaleToCAD / 2;
            for (int i = 0; i < Points.Count; i++)
            {
                // PointAt maps plane coordinates to world, then mXformToCAD moves the point into
                // CAD space; the 6 by 6 sphere is only a coarse marker.
                Point3d locus = WorkPlane.PointAt(Points[i].X, Points[i].Y);
                locus.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
                list.Add(Mesh.CreateFromSphere(new Sphere(locus, dia), 6, 6));
            }
        }
        return list;
    }
    override internal bool UpdateIfcElement(IfcProduct host, IfcElement hostel)
    {
        // BoltProperties must not be null here because it is read without a check. Each bolt is
        // written as a polyline of CutLength along the work plane normal at its 2D offset on
        // WorkPlane, using the XY placement.
        base.UpdateIfcElement(host, hostel);
        DatabaseIfc model = hostel.Database;
        List<IfcGeometricSetSelect> list = new List<IfcGeometricSetSelect>();
        double length = BoltProperties.CutLength;
        foreach (Point2d pt in Points)
        {
            // The plane-local points are mapped through WorkPlane into world coordinates for the
            // world XY placement, and they are not scaled by 1000.
            IfcPolyline polyline = new IfcPolyline(model, new Rhino.Geometry.Line(WorkPlane.PointAt(pt.X, pt.Y, 0), WorkPlane.PointAt(pt.X, pt.Y, length)), new List<int>());
            list.Add(polyline);
        }
        IfcGeometricCurveSet gcs = new IfcGeometricCurveSet(list);

        IfcMechanicalFastener ifcbf = new IfcMechanicalFastener(host, new IfcLocalPlacement(model.Factory.XYPlanePlacement),
            IfcProductDefinitionShape.makeShape(gcs, new List<int>()));
        ifcbf.setRelatingType(BoltProperties.FastenerType);
        return true;
    }
}
