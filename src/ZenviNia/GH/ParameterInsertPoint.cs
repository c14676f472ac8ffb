using Grasshopper.Kernel.Types;
using System;

namespace ZenviNia.GH
{
    /// <summary>
    /// Persistent parameter for insert point values; the fixed ComponentGuid identifies it in saved
    /// documents.
    /// </summary>
    public class ParameterInsertPoint : GH.ggEnumParam<ZenviNia.Structure.Props.InsertPoint>
    {
        public ParameterInsertPoint() { }
        public override Guid ComponentGuid => new Guid("26FFB551-34B0-4B7E-A154-28EBF2C5200E");
    }
    /// <summary>
    /// Cardinal point reference value, defaulting to DEFAULT.
    /// </summary>
    public class GH_StructPropInsertPoint : GH_SSIEnum<Ifc.IfcCardinalPointReference>
    {
        public GH_StructPropInsertPoint() : base(Ifc.IfcCardinalPointReference.DEFAULT) { }
        public GH_StructPropInsertPoint(Ifc.IfcCardinalPointReference bt) : base(bt) { }
        /// <summary>
        /// Hands on the insert point of the same name as an integer, the form in which the beam
        /// components read their insert point.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GH_Integer)) && Enum.TryParse(Value.ToString(), out ZenviNia.Structure.Props.InsertPoint ip))
            {
                target = (Q)(object)new GH_Integer((int)ip);
                return true;
            }
            return base.CastTo(ref target);
        }
    }
}
