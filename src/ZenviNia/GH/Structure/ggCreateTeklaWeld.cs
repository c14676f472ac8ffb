/*
 * Pairs one Tekla part with each part of a list and outputs one weld per pair, all sharing the
 * optional weld properties. Every weld made during a solution is also kept in mWelds. When
 * Grasshopper clears the component's data before recomputing, ClearData calls RemoveFromPrimary on
 * each kept weld and empties the list, and only then lets the base class clear the outputs.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Grasshopper.Kernel;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaWeld : GH_Component
    {
        /// <summary>
        /// Holds the welds made since the last ClearData; it grows on every SolveInstance run,
        /// including repeated runs over data trees, and is emptied only by ClearData.
        /// </summary>
        List<TEKLAWeld> mWelds = new List<TEKLAWeld>();
        public ggCreateTeklaWeld()
          : base(ModelStore.Prefix + "Create Tekla Weld", "TWeld",
              "Create a Tekla weld",
              ModelStore.Category, ModelStore.SubCategory)
        { }

        public override GH_Exposure Exposure => GH_Exposure.senary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("TeklaPart1", "TP1", "GH_PartGooValue Tekla Assembly", GH_ParamAccess.item);
            pManager.AddGeometryParameter("TeklaPart", "TP2", "GH_PartGooValue: Tekla Assembly/Connection", GH_ParamAccess.list);
            pManager.AddGenericParameter("Weld Property", "WP", "(Optional) TeklaWeldProperty", GH_ParamAccess.item);
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("TeklaWeld", "TW", "Tekla Weld", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Part p1 = null;
            List<GH_Part> p2 = new List<GH_Part>();
            // If the optional input is empty, GetData leaves this default instance in place, so
            // its Value is what the welds receive.
            GH_WeldProperties wp = new GH_WeldProperties();
            if (DA.GetData(0, ref p1))
            {
                if (DA.GetDataList(1, p2))
                {
                    DA.GetData(2, ref wp);
                    List<GH_Weld> l = new List<GH_Weld>(p2.Count);
                    // Example: TP1 = A and TP2 = [B, C, D] gives three welds A–B, A–C and A–D,
                    // output in that order.
                    for (int i = 0; i < p2.Count; i++)
                    {
                        TEKLAWeld w = new TEKLAWeld(p1.Value, p2[i].Value, (wp == null ? null : wp.Value));
                        mWelds.Add(w);
                        l.Add(new GH_Weld(w));
                    }
                    DA.SetDataList(0, l);
                }
            }
        }
        public override void ClearData()
        {
            for (int i = 0; i < mWelds.Count; i++)
                mWelds[i].RemoveFromPrimary();
            mWelds.Clear();
            base.ClearData();
        }
        public override Guid ComponentGuid => new Guid("{2ec745f6-77d3-43b0-b687-1b0a82bffae1}");
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource56;
    }
}
