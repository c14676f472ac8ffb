/*
 * Grasshopper value type for an area unit, set to m2 when no unit is given.
 */
namespace ZenviNia.GH
{
    public class GH_AreaUnit : GH_SSIEnum<Units.Area>
    {
        public GH_AreaUnit():base(Units.Area.m2) { }
        public GH_AreaUnit(Units.Area bt) : base(bt) { }
    }
}
