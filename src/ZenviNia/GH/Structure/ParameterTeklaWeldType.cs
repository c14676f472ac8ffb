/*
 * Grasshopper parameter derived from ggEnumParam for TEKLAWeldLineProperties.WeldType; its fixed
 * ComponentGuid identifies it in saved definitions and must not change.
 */
using System;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ParameterTeklaWeldType : ggEnumParam<TEKLAWeldLineProperties.WeldType>
    {
        public ParameterTeklaWeldType() : base() { }

        public override Guid ComponentGuid => new Guid("{3475989c-b0b9-4b7e-96b9-af88934b2812}");
    }
}
