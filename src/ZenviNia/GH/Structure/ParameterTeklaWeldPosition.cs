/*
 * Grasshopper parameter derived from ggEnumParam for TEKLAWeldProperties.Position; its fixed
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
    public class ParameterTeklaWeldPosition : ggEnumParam<TEKLAWeldProperties.Position>
    {
        public ParameterTeklaWeldPosition() : base() { }
        public override Guid ComponentGuid => new Guid("{2cf0beda-00b9-41ad-9447-049dc24f9a97}");
    }
}
