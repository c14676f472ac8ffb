/*
 * Builds a single polygon weld between two Tekla parts from a planar curve. The curve is copied
 * and moved by SolviFen.SolviFen.mXformFromCAD, and it must then convert to a polyline; otherwise
 * the component reports an error and outputs nothing. Each weld created is kept in mWelds, a
 * TEKLAWeld list. ClearData calls RemoveFromPrimary on every kept weld and empties the list before
 * the base class clears the output.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Grasshopper.Kernel;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaWeldPolygon : GH_Component
    {
        List<TEKLAWeld> mWelds = new List<TEKLAWeld>();
        public ggCreateTeklaWeldPolygon()
          : base(ModelStore.Prefix + "Create TeklaWeldPolygon", "TWPolygon", "Create a Tekla weld based on a polygon", ModelStore.Category, ModelStore.SubCategory)
        { }

        public override GH_Exposure Exposure => GH_Exposure.senary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Weld Polygon (must be planar)", GH_ParamAccess.item);
            pManager.AddGeometryParameter("TeklaAssembly/Part 1", "TA1", "GH_PartGooValue Tekla part 1", GH_ParamAccess.item);
            // SolveInstance creates a weld only when this input yields a part; without one the
            // output stays empty and no message is added.
            pManager.AddGeometryParameter("TeklaPart 2", "TP2", "(Optional) GH_PartGooValue Tekla part 2", GH_ParamAccess.item);
            pManager.AddGenericParameter("Weld Property", "WP", "(Optional) GH_WeldProperties", GH_ParamAccess.item);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Weld", "W", "Tekla Weld");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Part p1 = null, p2 = null;
            GH_WeldProperties wp = new GH_WeldProperties();
            Curve crv = null;
            if (DA.GetData(0, ref crv))
            {
                if (DA.GetData(1, ref p1))
                {
                    // Transform changes a curve in place, so working on the copy keeps the
                    // upstream geometry from being moved.
                    crv = crv.DuplicateCurve();
                    crv.Transform(SolviFen.SolviFen.mXformFromCAD);
                    Polyline pline;
                    // TryGetPolyline succeeds only when the curve is made of straight segments; an
                    // arc or free-form curve stops here with an error.
                    if (!crv.TryGetPolyline(out pline))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Polyline required");
                        return;
                    }
                    // The polyline check runs before part 2 is read, so a bad curve is reported
                    // even when part 2 is missing.
                    if (DA.GetData(2, ref p2))
                    {
                        DA.GetData(3, ref wp);
                        // As in the single-weld component, an empty property input leaves the
                        // default GH_WeldProperties created above, and its Value is passed on.
                        TEKLAWeldPolygon w = new TEKLAWeldPolygon(p1.Value, p2.Value, (wp == null ? null : wp.Value), pline);
                        mWelds.Add(w);
                        DA.SetData(0, new GH_Weld(w));
                    }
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

        public override Guid ComponentGuid => new Guid("{f08da432-87b2-481d-892f-c262b54ad2b1}");

        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource56;
    }
}
