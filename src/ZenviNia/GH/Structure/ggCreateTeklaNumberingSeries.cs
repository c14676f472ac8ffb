/*
 * Grasshopper component that turns a prefix and a start number into a GH_TeklaNumberingSeries on
 * its one output. Both inputs have defaults, an empty prefix and 1, so a series is built unless a
 * read fails.
 */
using System;
using System.Drawing;
using System.Linq;

using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaNumberingSeries : valroLixComp
    {
        public ggCreateTeklaNumberingSeries()
          : base(string.Concat(ModelStore.Prefix, "TEKLASDSNumberingSeries"), "NumberingSeries","Create TEKLA Numbering Series", ModelStore.Category, ModelStore.SubCategory)
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Prefix", "P", "Prefix", GH_ParamAccess.item,"");
            pManager.AddIntegerParameter("Start Number", "S", "Start Number", GH_ParamAccess.item, 1);
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Numbering Series", "S", "Numbering Series");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Integer start = null;
            GH_String temp = null;
            // The null checks below decide success, not GetData's return value: a failed read
            // leaves its variable null and the output unset.
            DA.GetData<GH_String>(0, ref temp);
            DA.GetData<GH_Integer>(1, ref start);
            if (temp != null && start != null)
                DA.SetData(0, new GH_TeklaNumberingSeries(temp.Value, start.Value));
        }


        public override Guid ComponentGuid
        {
            // Saved documents find this component by this fixed identifier, so changing it breaks
            // files that already use the component.
            get { return new Guid("ED97E9D6-8CD2-4E1F-9860-78BE3F3173DE"); }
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
