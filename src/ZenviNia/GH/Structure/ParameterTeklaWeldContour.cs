/*
 * Grasshopper parameter derived from ggEnumParam for TEKLAWeldLineProperties.WeldContour; the
 * fixed ComponentGuid identifies it in saved definitions and must stay.
 */
using System;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ParameterTeklaWeldContour : ggEnumParam<TEKLAWeldLineProperties.WeldContour>
    {
        public ParameterTeklaWeldContour() : base() { }

        public override Guid ComponentGuid => new Guid("{fa5b2760-137b-4c76-96b5-e348afb1b9bc}");
    }
}
