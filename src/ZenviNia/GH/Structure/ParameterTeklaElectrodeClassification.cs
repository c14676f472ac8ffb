/*
 * Grasshopper parameter built on ggEnumParam over TEKLAWeldProperties.ElectrodeClassification;
 * saved definitions find it by its fixed ComponentGuid, so that value must stay unchanged.
 */
using System;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ParameterTeklaElectrodeClassification : ggEnumParam<TEKLAWeldProperties.ElectrodeClassification>
    {
        public ParameterTeklaElectrodeClassification() : base() { }
        public override Guid ComponentGuid => new Guid("{399c5b8c-2d3f-4544-96df-65ed9eb5c2ed}");
    }
}
