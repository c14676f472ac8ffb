/*
 * Grasshopper parameter derived from ggEnumParam for TEKLAWeldLineProperties.WeldFinish; saved
 * definitions locate it by the fixed ComponentGuid, so keep it unchanged.
 */
using System;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ParameterTeklaWeldFinish : ggEnumParam<TEKLAWeldLineProperties.WeldFinish>
    {
        public ParameterTeklaWeldFinish() : base() { }

        public override Guid ComponentGuid => new Guid("{42d64122-9a16-4bbd-80b1-9239af6357c8}");
    }
}
