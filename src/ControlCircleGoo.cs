/*
 * Wraps a TEKLA control circle so Grasshopper can carry, preview and bake it, holding two copies
 * of the circle: the one inside Value and a CAD-space copy in CircleGeometry made with
 * mXformToCAD. Bounds, preview, baking and outgoing casts all read the CAD-space copy. CastFrom
 * updates both copies, scaling the incoming circle by mScaleFromCAD before writing it into Value.
 * Outgoing casts can also hand out the wrapped object's ID as an integer.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;

class ControlCircleGoo : GH_GeometricGoo<ZenviNia.Structure.TEKLA.TEKLAControlCircle>, IGH_BakeAwareData, IGH_PreviewData
{
    /// <summary>
    /// CAD-space copy of Value.Circle; after the parameterless constructor it stays Circle.Unset
    /// until CastFrom assigns it.
    /// </summary>
    internal Circle CircleGeometry = Circle.Unset;
    internal ControlCircleGoo() { }
    /// <summary>
    /// Rebuilds the CAD-space copy from the source's Value instead of copying its CircleGeometry,
    /// so the result depends on the wrapped circle and the current mXformToCAD.
    /// </summary>
    internal ControlCircleGoo(ControlCircleGoo beam) : base(beam.Value)
    {
        // Circle is a struct, so this is a copy and the Transform below moves only CircleGeometry,
        // never Value.Circle.
        CircleGeometry = beam.Value.Circle;
        CircleGeometry.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
    }
    internal ControlCircleGoo(ZenviNia.Structure.TEKLA.TEKLAControlCircle beam) : base(beam)
    {
        CircleGeometry = beam.Circle;
        CircleGeometry.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
    }
    public override BoundingBox GetBoundingBox(Transform xform)
    {
        // The body returns on its first pass, so this runs once; arcT is a struct copy, so
        // CircleGeometry is left unmoved.
        for (Circle arcT = CircleGeometry; true;)
        {
            bool ce = arcT.Transform(xform);
            BoundingBox bb = arcT.BoundingBox;
            bb.MakeValid();
            return bb;
        }
    }

    public override IGH_GeometricGoo DuplicateGeometry()
    {
        return new ControlCircleGoo(this);
    }
    public override IGH_GeometricGoo Transform(Transform xform)
    {
        return null;
    }
    public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
    {
        return null;
    }
    public override bool LoadGeometry() { return false; }
    public override bool LoadGeometry(Rhino.RhinoDoc doc) { return false; }

    public BoundingBox GetBounds()
    {
        return Boundingbox;
    }
    public override BoundingBox Boundingbox
    {
        get
        {
            return CircleGeometry.BoundingBox;
        }
    }

    public override bool IsGeometryLoaded
    {
        get
        {
            return true;
        }
    }

    public override bool IsReferencedGeometry
    {
        get
        {
            return false;
        }
    }

    public override System.Guid ReferenceID
    {
        get
        {
            return System.Guid.Empty;
        }
        set
        {
        }
    }
    public override bool CastFrom(object o)
    {
        GH_Circle gh = new GH_Circle();
        // Accepts anything Grasshopper can turn into a circle by primary or secondary conversion;
        // Value must already hold an object, since the circle is written into it.
        if (GH_Convert.ToGHCircle(o, GH_Conversion.Both, ref gh))
        {
            CircleGeometry = gh.Value;
            // Only the origin and radius are multiplied by mScaleFromCAD and the axes are kept:
            // with a factor k, origin (100,0,0) and radius 20 become (100k,0,0) and 20k, while
            // CircleGeometry keeps the unscaled input.
            this.Value.Circle = new Circle(new Plane(CircleGeometry.Plane.Origin * ZenviNia.SolviFen.SolviFen.mScaleFromCAD, CircleGeometry.Plane.XAxis, CircleGeometry.Plane.YAxis), CircleGeometry.Radius * ZenviNia.SolviFen.SolviFen.mScaleFromCAD);
            return true;
        }
        return false;
    }
    public override bool CastTo<T>(out T target)
    {
        // Branches are tried in order and match when T is the offered type or a base of it, so
        // asking for object or IGH_Goo yields a GH_Circle, not the ID.
        if (typeof(T).IsAssignableFrom(GH_TypeLib.t_gh_circle))
        {
            object voL = new GH_Circle(CircleGeometry);
            target = (T)voL;
            return true;
        }
        if (typeof(T).IsAssignableFrom(GH_TypeLib.t_rc_circle))
        {
            object voL = CircleGeometry;
            target = (T)voL;
            return true;
        }
        if (typeof(T).IsAssignableFrom(GH_TypeLib.t_gh_int))
        {
            object voL = new GH_Integer(Value.ID);
            target = (T)voL;
            return true;
        }
        if (typeof(T).IsAssignableFrom(GH_TypeLib.t_int32))
        {
            object voL = Value.ID;
            target = (T)voL;
            return true;
        }
        target = default(T);
        return false;
    }
    public override IGH_Goo Duplicate()
    {
        return new ControlCircleGoo(this);
    }
    public override bool IsValid
    {
        get
        {
            return true;
        }
    }
    public override string TypeDescription
    {
        get
        {
            return StringResources.LookupString(24519);
        }
    }
    public override string TypeName
    {
        get
        {
            return StringResources.LookupString(24474);
        }
    }
    public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out System.Guid guid)
    {
        // Adds the circle to doc with att; success is reported only when the add gives an id.
        guid = doc.Objects.AddCircle(CircleGeometry, att);
        return guid != System.Guid.Empty;
    }
    public BoundingBox ClippingBox
    {
        get
        {
            return Boundingbox;
        }
    }

    public override string ToString()
    {
        if (Value == null)
            return StringResources.LookupString(24483);
        return Value.ToString();
    }

    void IGH_PreviewData.DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    void IGH_PreviewData.DrawViewportWires(GH_PreviewWireArgs args)
    {
        // Only wires are drawn; the mesh pass above draws nothing for a circle.
        args.Pipeline.DrawCircle(CircleGeometry, args.Color);
    }
}
