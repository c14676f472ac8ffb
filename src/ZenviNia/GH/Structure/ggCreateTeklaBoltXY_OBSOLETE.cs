/*
 * Builds one planar bolt group from a plane, a list of hole points, a bolt arrangement, optional
 * active flags and the parts to connect, and outputs it. When Use XY is true and at least two
 * points are given, the plane is reoriented from the points first. Hole positions become 2D plane
 * parameters scaled into model units, and the plane origin is moved with mXformFromCAD. Together
 * these give the same model-space frame the other bolt components produce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;

using Grasshopper;
using Grasshopper.Kernel;

using Rhino.Geometry;
using Rhino;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using ZenviNia.SolviFen;
using System.Windows.Forms;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaBoltXY_OBSOLETE : valroLixComp
    {

        public ggCreateTeklaBoltXY_OBSOLETE()
          : base(ModelStore.Prefix + "CreateTeklaBoltXY", "cTBXY", "Create Tekla Bolt XY", ModelStore.Category,
                ModelStore.SubCategory)
        {
        }
        public override Grasshopper.Kernel.GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "P", "Plane to Rotate about  ( Z-plane = normal axis, X-axis = first hole)", GH_ParamAccess.item);
            pManager.AddPointParameter("XY", "P", "X and Y points for bolt holes", GH_ParamAccess.list);
            pManager.AddGenericParameter("Type", "T", "Type", GH_ParamAccess.item);
            // Despite its name, this input is read into a GH_BoltActive; when it supplies nothing,
            // the default instance created before reading is used.
            pManager.AddGenericParameter("Name", "N", "Name ", GH_ParamAccess.item);
            pManager.AddGenericParameter("Parts", "Ps", "Parts to connect", GH_ParamAccess.list);

            pManager[3].Optional = pManager[4].Optional = true;
            pManager.AddBooleanParameter("Use XY", "UXY", "If true then bolt locations based on Structural Plane and X-Axis, otherwise calculated", GH_ParamAccess.item, true);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GeometryParam("Bolt", "Bolt", "Bolt"); }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Plane pln = null; if (!DA.GetData(0, ref pln)) return;

            List<GH_Point> pts = new List<GH_Point>(); if (!DA.GetDataList(1, pts)) return;
            GH_BoltArrangement lt = null; if (!DA.GetData(2, ref lt)) return;
            GH_BoltActive ba = new GH_BoltActive();
            DA.GetData(3, ref ba);

            List<GH_Part> prts = new List<GH_Part>();
            List<TEKLAPart> tps = new List<TEKLAPart>();
            // Invalid parts are skipped; with no parts the group gets an empty list.
            if (DA.GetDataList(4, prts))
                for (int i = 0; i < prts.Count; i++)
                    if (prts[i].IsValid)
                        tps.Add(prts[i].Value);

            GH_Boolean bXY = new GH_Boolean(true);
            DA.GetData(5, ref bXY);
            Plane p = pln.Value;
            // The origin moves to the first point's projection and X points toward the second
            // point's projection. Y is Z cross X, keeping the frame right-handed. For points
            // (0,0,0) and (10,0,0) on World XY, the origin stays at zero and X stays +X.
            if (bXY.Value && pts.Count > 1)
            {
                p.Origin = p.ClosestPoint(pts[0].Value);
                Vector3d v1 = p.ClosestPoint(pts[1].Value) - p.Origin;
                v1.Unitize();
                Vector3d v2 = Vector3d.CrossProduct(p.ZAxis, v1);
                p.XAxis = v1;
                p.YAxis = v2;
            }
            double scalef = SolviFen.SolviFen.mScaleFromCAD;
            List<Point2d> p2d = new List<Point2d>(pts.Count);
            for (int i = 0; i < pts.Count; i++)
                if (pts[i] != null && pts[i].IsValid)
                {
                    double s, t; Point3d pt = pts[i].Value;
                    // s and t are offsets along the plane's X and Y axes from its origin. A point
                    // whose projection fails is dropped, so p2d can be shorter than pts.
                    if (p.ClosestParameter(pt, out s, out t))
                        p2d.Add(new Point2d(s * scalef, t * scalef));
                }

            // Only the origin goes through mXformFromCAD. The axes are reused as they are, while
            // the hole offsets were scaled separately above.
            Point3d pt1 = p.Origin; pt1.Transform(SolviFen.SolviFen.mXformFromCAD);

            GH_BoltGroup bg = new GH_BoltGroup(new PlanarBoltGroup(new Plane(pt1, p.XAxis, p.YAxis), p2d, lt.Value, ba.Value, tps));
            DA.SetData(0, bg);
        }
        public override Guid ComponentGuid { get { return new Guid("a6066bed-6cc5-4e6b-ac07-63b7e0125a45"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource14; } }
    }
}
