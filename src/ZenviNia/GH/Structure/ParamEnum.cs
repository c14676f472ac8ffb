/*
 * Registers two Grasshopper parameter types on the generic ggEnumParam: one for
 * TEKLAPart.CastUnitTypeEnum and one for TEKLABeam.TeklaType, each with its own fixed Guid.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ParameterTeklaCastUnitType : ggEnumParam<TEKLAPart.CastUnitTypeEnum>
    {
        public ParameterTeklaCastUnitType() { }
        public override Guid ComponentGuid => new Guid("5F97094F-B668-4715-96C1-8CE8E0CA20C4");
    }
    public class ParameterTeklaBeamType : ggEnumParam<TEKLABeam.TeklaType>
    {
        public ParameterTeklaBeamType() { }
        public override Guid ComponentGuid => new Guid("8667651d-24bd-411e-8a77-718ae10b8e3e");
    }
}
