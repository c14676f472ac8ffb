/*
 * Wraps a Struct2DProp.Parameters value as Grasshopper goo so it can travel through parameters.
 * Duplicate builds a new wrapper from the current Value, and every instance reports itself valid
 * whatever its content.
 */
using System;

using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using RGB = System.Drawing.Color;

class GH_Struct2dPropParameters : GH_Goo<Struct2DProp.Parameters>
{
    public GH_Struct2dPropParameters(Struct2DProp.Parameters d) : base(d) { }

    public override IGH_Goo Duplicate() { return new GH_Struct2dPropParameters(Value); }
    public override bool IsValid { get { return true; } }
    public override string ToString() { return "Array"; }
    public override string TypeDescription { get { return "Represents geometry structure 2d property handler"; } }
    public override string TypeName { get { return "SHELLPROPERTIES"; } }
}
