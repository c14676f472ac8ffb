/*
 * Grasshopper parameter for the TEKLABoltGroup.BoltRotateSlots enum, registered under a fixed
 * GUID; ggEnumParam supplies everything else.
 */
using System;
using Grasshopper.Kernel;
using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ParameterTeklaBoltSlotted : ggEnumParam<TEKLABoltGroup.BoltRotateSlots>
    {
        public ParameterTeklaBoltSlotted() : base() { }

        public override Guid ComponentGuid
        {
            get { return new Guid("{9459E972-ACA1-40BD-B7CF-F16DFDEAD1F8}"); }
        }
    }
}
