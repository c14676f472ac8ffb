/*
 * Wraps a TEKLA control plane for Grasshopper, keeping a CAD-space plane whose origin is scaled by
 * mScaleToCAD while the axes are reused unchanged. Unlike the circle and line wrappers it offers
 * no bake or preview, accepts no incoming casts, and its bounds collapse to the single point at
 * the plane origin. Outgoing casts give the plane or the wrapped object's ID.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;

class ControlPlaneGoo : GH_GeometricGoo<ZenviNia.Structure.TEKLA.TEKLAControlPlane>
{
    /// <summary>
    /// Set only by the two value-taking constructors; after the parameterless one it stays
    /// Plane.Unset, as CastFrom never assigns it.
    /// </summary>
    internal Plane PlaneGeometry = Plane.Unset;
    internal ControlPlaneGoo() { }
    internal ControlPlaneGoo(ControlPlaneGoo beam) : base(beam.Value)
    {
        // Only the origin is scaled: with a factor k, origin (5,5,0) becomes (5k,5k,0), and the X
        // and Y axes pass through, so orientation is unchanged.
        PlaneGeometry = new Plane(beam.Value.Plane.Origin * ZenviNia.SolviFen.SolviFen.mScaleToCAD, beam.Value.Plane.XAxis, beam.Value.Plane.YAxis);
    }
    internal ControlPlaneGoo(ZenviNia.Structure.TEKLA.TEKLAControlPlane beam) : base(beam)
    {
        PlaneGeometry = new Plane(beam.Plane.Origin * ZenviNia.SolviFen.SolviFen.mScaleToCAD, beam.Plane.XAxis, beam.Plane.YAxis);
    }
    public override BoundingBox GetBoundingBox(Transform xform)
    {
        // Returns on its first pass; pt is a copy of the origin, so the transform moves only that
        // point and the box holds just it.
        for (Point3d pt = PlaneGeometry.Origin; true;)
        {
            Transform xf = xform;
            pt.Transform(xf);
            BoundingBox bb = new BoundingBox(pt, pt);
            bb.MakeValid();
            return bb;
        }
    }

    public override IGH_GeometricGoo DuplicateGeometry()
    {
        return new ControlPlaneGoo(this);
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
            // A plane has no extent, so the box is degenerate, with minimum and maximum both at
            // the origin.
            Point3d a = PlaneGeometry.Origin, b = PlaneGeometry.Origin;
            BoundingBox bounds = new BoundingBox(a, b);
            bounds.MakeValid();
            return bounds;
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
        // Nothing converts into this type, so PlaneGeometry only ever comes from Value.
        return false;
    }
    public override bool CastTo<T>(out T target)
    {
        // Same first-match order as the other wrappers: a request for object or IGH_Goo gets a
        // GH_Plane, never the ID.
        if (typeof(T).IsAssignableFrom(GH_TypeLib.t_gh_plane))
        {
            object voL = new GH_Plane(PlaneGeometry);
            target = (T)voL;
            return true;
        }
        if (typeof(T).IsAssignableFrom(GH_TypeLib.t_rc_plane))
        {
            object voL = PlaneGeometry;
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
        return new ControlPlaneGoo(this);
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
            return StringResources.LookupString(22717);
        }
    }
    public override string TypeName
    {
        get
        {
            return StringResources.LookupString(21750);
        }
    }
    public BoundingBox ClippingBox
    {
        get
        {
            // Gives the same single-point box as Boundingbox.
            return Boundingbox;
        }
    }

    public override string ToString()
    {
        if (Value == null)
            return StringResources.LookupString(20657);
        return Value.ToString();
    }
}
