/*
 * Grasshopper parameter derived from ggEnumParam for TEKLAWeldProperties.NDTInspection, identified
 * in saved definitions by the fixed ComponentGuid, which must not change.
 */
using System;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ParameterTeklaNDTInspection : ggEnumParam<TEKLAWeldProperties.NDTInspection>
    {
        public ParameterTeklaNDTInspection() : base() { }
        public override Guid ComponentGuid => new Guid("{344309e0-694f-4179-9a05-bba713551cc4}");
    }
}
