/*
 * Builds a standalone user property from a name and an integer and outputs it wrapped as a
 * GH_TeklaUserProperty. The property goes to no part, and the component keeps no state of its own,
 * so it needs no ClearData override.
 */
using System;

using Grasshopper.Kernel;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaUserAttributeInt : valroLixComp
    {
        public ggCreateTeklaUserAttributeInt() : base(ModelStore.Prefix + StringResources.LookupString(13680), StringResources.LookupString(13621), StringResources.LookupString(14029), ModelStore.Category, ModelStore.SubCategory) { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager){pManager.AddTextParameter(StringResources.LookupString(14053),StringResources.LookupString(14015), StringResources.LookupString(13994), GH_ParamAccess.item);pManager.AddIntegerParameter(StringResources.LookupString(14299), StringResources.LookupString(13118), StringResources.LookupString(14299), GH_ParamAccess.item);}

        protected override void RegisterOutputParams(GH_OutputParamManager pManager){pManager.AddGenericParameter(StringResources.LookupString(10368), StringResources.LookupString(10323), StringResources.LookupString(10321), GH_ParamAccess.item);}

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string n = "";
            int v = 0;
            // Both inputs must deliver data, and the name must be neither null nor empty;
            // otherwise the solve sets no output. A value of 0 is accepted like any other integer.
            if (DA.GetData(0, ref n) && DA.GetData(1, ref v) && !string.IsNullOrEmpty(n))
                DA.SetData(0, new GH_TeklaUserProperty(new TEKLAUserProperty(n, v)));
        }
        public override Guid ComponentGuid => new Guid(StringResources.LookupString(10709));
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource10;
    }
}
