/*
 * Grasshopper parameter derived from ggEnumParam for TEKLAWeldProperties.Process; saved
 * definitions locate it by the fixed ComponentGuid, which must stay constant.
 */
using System;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ParameterTeklaWeldProcess : ggEnumParam<TEKLAWeldProperties.Process>
    {
        public ParameterTeklaWeldProcess() : base() { }
        public override Guid ComponentGuid => new Guid("{4bf31284-1210-478a-a8e2-c81f724072f4}");
    }
}
