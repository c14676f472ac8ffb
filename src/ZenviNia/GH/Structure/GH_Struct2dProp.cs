/*
 * Wraps a Struct2DProp in the shared GH_StructProp goo and adds only its type strings. Duplicate
 * builds a fresh GH_Struct2dProp from other.Value, so a copy keeps the 2D type instead of falling
 * back to the base wrapper.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;

namespace ZenviNia.GH.Structure
{
    public class GH_Struct2dProp : GH_StructProp
    {
        public GH_Struct2dProp() : base() { }
        internal GH_Struct2dProp(Struct2DProp value) : base(value) { }
        internal GH_Struct2dProp(GH_Struct2dProp other) : base(other.Value) { }
        public override IGH_Goo Duplicate() { return new GH_Struct2dProp(this); }
        public override string TypeDescription { get { return "Contains a collection of ggShell references"; } }
        public override string TypeName { get { return "2DProperty"; } }
    }
}
