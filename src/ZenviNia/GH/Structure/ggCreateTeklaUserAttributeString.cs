/*
 * Grasshopper component that pairs a name and a string value into a TEKLAUserProperty and outputs
 * it wrapped as GH_TeklaUserProperty. Parameter names and descriptions are looked up from
 * StringResources by number. Output is set only when both reads succeed and neither text is null
 * or empty; otherwise it stays unset.
 */
using System;

using ZenviNia.Structure;
using Grasshopper.Kernel;
using Rhino.Collections;
using ZenviNia.GH;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaUserAttributeString : valroLixComp
    {
        public ggCreateTeklaUserAttributeString() : base(string.Concat(ModelStore.Prefix, "CreateTeklaUserAttributeString"), "TUserString", "Create a string named for use in a numbering formaR", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Both inputs are registered without a default value.
            pManager.AddTextParameter(StringResources.LookupString(12682), StringResources.LookupString(12672), StringResources.LookupString(12678),GH_ParamAccess.item);
            pManager.AddTextParameter(StringResources.LookupString(12706), StringResources.LookupString(12637), StringResources.LookupString(12706),GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(StringResources.LookupString(12614), StringResources.LookupString(12649),StringResources.LookupString(12655), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "";
            string value = "";
            // The value is read only after the name read succeeds. For example, a name of "Grade"
            // with an empty value gives no output.
            if (DA.GetData(0, ref name))
            {
                if (DA.GetData<string>(1,ref value))
                {
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
                        DA.SetData(0, new GH_TeklaUserProperty(new TEKLAUserProperty(name, value)));
                }
            }
        }
        public override Guid ComponentGuid
        {
            // Saved documents find this component by this fixed identifier, so it must stay the
            // same.
            get { return new Guid("4359CAFF-2E65-4791-8EF2-18C4663142FA"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.BitmapResource10;
            }
        }
    }
}
