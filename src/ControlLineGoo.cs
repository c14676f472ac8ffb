/*
 * Wraps a TEKLA control line so Grasshopper can carry, preview and bake it, keeping Value's line
 * plus a CAD-space copy in Segment made with mXformToCAD. Bounds, preview, baking and outgoing
 * casts read Segment. CastFrom replaces Segment with the incoming line and writes a copy scaled by
 * mScaleFromCAD into Value. Casts out give the line or the wrapped object's ID.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;

class ControlLineGoo : GH_GeometricGoo<ZenviNia.Structure.TEKLA.TEKLAControlLine>, IGH_BakeAwareData, IGH_PreviewData
{
    /// <summary>
    /// CAD-space copy of Value.Line; stays Line.Unset after the parameterless constructor until
    /// CastFrom assigns it.
    /// </summary>
    internal Line Segment = Line.Unset;
    internal ControlLineGoo() { }
    internal ControlLineGoo(ControlLineGoo beam) : base(beam.Value)
    {
        // Line is a struct, so transforming this copy leaves Value.Line as it was.
        Segment = beam.Value.Line;
        Segment.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
    }
    internal ControlLineGoo(ZenviNia.Structure.TEKLA.TEKLAControlLine beam) : base(beam)
    {
        Segment = beam.Line;
        Segment.Transform(ZenviNia.SolviFen.SolviFen.mXformToCAD);
    }
    public override BoundingBox GetBoundingBox(Transform xform)
    {
        // Returns on the first pass, so this runs once, transforming a struct copy and leaving
        // Segment unmoved.
        for (Line arcT = Segment; true;)
        {
            bool ce = arcT.Transform(xform);
            BoundingBox bb = arcT.BoundingBox;
            bb.MakeValid();
            return bb;
        }
    }

    public override IGH_GeometricGoo DuplicateGeometry()
    {
        return new ControlLineGoo(this);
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
            return Segment.BoundingBox;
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
        GH_Line gh = new GH_Line();
        // Value must already hold an object, because the converted line is stored into it.
        if (GH_Convert.ToGHLine(o, GH_Conversion.Both, ref gh))
        {
            Segment = gh.Value;
            // Both endpoints are multiplied by mScaleFromCAD: with a factor k, From (10,0,0) and
            // To (10,20,0) become (10k,0,0) and (10k,20k,0).
            this.Value.Line = new Line(Segment.From * ZenviNia.SolviFen.SolviFen.mScaleFromCAD, Segment.To * ZenviNia.SolviFen.SolviFen.mScaleFromCAD);
            return true;
        }
        return false;
    }
    public override bool CastTo<T>(out T target)
    {
        // First match wins and T only has to be a base of the offered type, so object or IGH_Goo
        // receive a GH_Line; the integer branches return Value.ID.
        if (typeof(T).IsAssignableFrom(GH_TypeLib.t_gh_line))
        {
            object voL = new GH_Line(Segment);
            target = (T)voL;
            return true;
        }
        if (typeof(T).IsAssignableFrom(GH_TypeLib.t_rc_line))
        {
            object voL = Segment;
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
        return new ControlLineGoo(this);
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
            return StringResources.LookupString(23023);
        }
    }
    public override string TypeName
    {
        get
        {
            return StringResources.LookupString(22940);
        }
    }
    public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out System.Guid guid)
    {
        // Adds to the doc argument using the given attributes.
        guid = doc.Objects.AddLine(Segment, att);
        // A bake counts as done only when the add returned a non-empty id.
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
            return StringResources.LookupString(22827);
        return Value.ToString();
    }

    void IGH_PreviewData.DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    void IGH_PreviewData.DrawViewportWires(GH_PreviewWireArgs args)
    {
        // Wire pass only; the mesh pass draws nothing for a line.
        args.Pipeline.DrawLine(Segment, args.Color);
    }
}
