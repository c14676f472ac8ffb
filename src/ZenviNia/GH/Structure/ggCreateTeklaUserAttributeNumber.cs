/*
 * Builds a standalone user property from a name and a floating-point number and outputs it wrapped
 * as a GH_TeklaUserProperty. No part receives it, and the component keeps no state between solves.
 */
using System;

using Grasshopper.Kernel;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaUserAttributeNumber : valroLixComp
    {
        public ggCreateTeklaUserAttributeNumber() : base(ModelStore.Prefix + StringResources.LookupString(13823), StringResources.LookupString(13857), StringResources.LookupString(14301), ModelStore.Category, ModelStore.SubCategory) { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringResources.LookupString(14174), StringResources.LookupString(14189), StringResources.LookupString(12435), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringResources.LookupString(12458), StringResources.LookupString(12327), StringResources.LookupString(12458), GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager){pManager.AddGenericParameter(StringResources.LookupString(12738), StringResources.LookupString(12692), StringResources.LookupString(11662), GH_ParamAccess.item);}

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string n = "";
            double v = 0;
            // Both inputs must deliver data, and the name must be neither null nor empty;
            // otherwise the solve sets no output. A value of 0 is accepted like any other number.
            if (DA.GetData(0, ref n) && DA.GetData(1, ref v) && !string.IsNullOrEmpty(n))
                DA.SetData(0, new GH_TeklaUserProperty(new TEKLAUserProperty(n, v)));
        }
        public override Guid ComponentGuid => new Guid(StringResources.LookupString(10595));
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource10;
    }
}
