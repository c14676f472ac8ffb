/*
 * Turns a contour plate part and lists of hole points and diameters into bolt groups attached to
 * that part, and outputs sphere meshes that preview each hole. SolveInstance takes the plate's
 * work plane, converts each point out of CAD units into 2D coordinates on that plane, then splits
 * the points into one PlanarBoltGroup per distinct diameter. The groups are added to the part
 * itself, so each part and group pair is recorded in mAddedGroups, and ClearData removes them
 * before the part is solved again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using ZenviNia.Structure.TEKLA;
using System.Windows.Forms;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaBoltHolesSS : valroLixComp
    {
        public ggCreateTeklaBoltHolesSS()
          : base(ModelStore.Prefix + "Create Bolt Holes", "BHolesSS", "Create bolt holes in shop Tekla part", ModelStore.Category, ModelStore.SubCategory) { }

        // Bolt groups added to parts during the last solution, so they can be taken off before the next one.
        private readonly List<KeyValuePair<TEKLAPart, PlanarBoltGroup>> mAddedGroups = new List<KeyValuePair<TEKLAPart, PlanarBoltGroup>>();

        /// <summary>
        /// Grasshopper calls ClearData before recomputing, so removing the recorded groups here
        /// undoes the previous solution's additions before new ones are made.
        /// </summary>
        public override void ClearData()
        {
            foreach (var added in mAddedGroups)
                added.Key.BoltGroups.Remove(added.Value);
            mAddedGroups.Clear();
            base.ClearData();
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int iDiam = pManager.AddGeometryParameter("Assembly", "As", "Assembly", GH_ParamAccess.item);
            pManager.AddPointParameter("Hole Location", "Pt", "Hole Location", GH_ParamAccess.list);
            pManager.AddNumberParameter("Hole Diameter", "Dia", "Hole Diameter", GH_ParamAccess.list);
            pManager.AddTextParameter("Bolt Standard", "Ty", "Bolt standard. i.e. M24, S7/8, M20, ...", GH_ParamAccess.item, "M24");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Holes", "H", "Holes");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Tolerance for the planarity test and for treating two diameters as equal: the
            // document's absolute tolerance scaled by mScaleFromCAD, or 0.0001 when no Rhino
            // document is open.
            double tol = RhinoDoc.ActiveDoc != null ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * SolviFen.SolviFen.mScaleFromCAD : 0.0001;

            IGH_GeometricGoo assembly = null;
            if (!DA.GetData(0, ref assembly))
                return;
            TEKLAPart part = null;
            TeklaBrepGoo brepGoo = assembly as TeklaBrepGoo;
            double diam = 0;
            double length = 0;
            Plane plane = new Plane();
            // Only a TeklaBrepGoo holding a ContourPlatePart is accepted; anything else leaves
            // part null and ends with the "No input assembly" error.
            ContourPlatePart plate = brepGoo != null ? brepGoo.Value as ContourPlatePart : null;
            if (plate != null)
            {
                // Every group created below gets a bolt length of four times the plate's
                // elemLength.
                length = 4 * plate.elemLength;
                part = plate;
                plane = plate.ComputeWorkPlane();
                // When the computed work plane is invalid, a plane fitted to the outline within
                // tol is used instead; if that fails too, the part is reported as not planar.
                if (!plane.IsValid)
                {
                    if (!plate.Outline.TryGetPlane(out plane, tol))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Part " + plate.Name + " is not planar!");
                        return;
                    }
                }
                else
                {
                    plane = new Plane(plane.Origin, plane.XAxis, plane.YAxis);
                    Point3d p = plane.Origin;
                    p.Transform(SolviFen.SolviFen.mXformToCAD);
                }
            }
            if (part == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No input assembly");
                return;
            }

            List<GH_Point> locs = new List<GH_Point>();
            if (!DA.GetDataList(1, locs))
                return;
            List<GH_Number> diams = new List<GH_Number>();
            if (!DA.GetDataList(2, diams))
                return;
            GH_String type = null;
            DA.GetData(3, ref type);
            List<Point2d> pts = new List<Point2d>(locs.Count);
            List<double> ds = new List<double>(locs.Count);
            List<GH_Mesh> outMesh = new List<GH_Mesh>();
            // Re-expresses world points in the plate plane's own coordinates, so X and Y become
            // in-plane positions and Z is dropped when the Point2d is built.
            Transform tx = Transform.ChangeBasis(Plane.WorldXY, plane);
            for (int i = 0; i < locs.Count; ++i)
            {
                if (locs[i] == null)
                    continue;
                var p = locs[i].Value;
                // When the diameter list is shorter than the point list, the preview sphere reuses
                // the last diameter given, so a single diameter serves every point.
                double d = i < diams.Count ? diams[i].Value : diams[diams.Count - 1].Value;

                outMesh.Add(new GH_Mesh(Mesh.CreateFromSphere(new Sphere(p, d / 2), 4, 4)));
                p.Transform(SolviFen.SolviFen.mXformFromCAD);
                p.Transform(tx);

                pts.Add(new Point2d(p.X, p.Y));
                // ds gets diameters scaled by mScaleFromCAD; past the end of the diameter list,
                // diam still holds the last scaled value and is repeated.
                if (i < diams.Count == true)
                {
                    diam = diams[i].Value * SolviFen.SolviFen.mScaleFromCAD;
                    ds.Add(diam);
                }
                else
                    ds.Add(diam);
            }
            // Each pass takes the first remaining point's diameter, collects every point within
            // tol of it and keeps the rest; pts[0] always leaves, so the loop ends. Example:
            // diameters 20, 24, 20 give a group of points 0 and 2, then one of point 1.
            while (pts.Count > 0)
            {
                double d = ds[0];
                List<Point2d> pt2d = new List<Point2d>();
                List<Point2d> reduced = new List<Point2d>();
                List<double> reducedD = new List<double>();
                pt2d.Add(pts[0]);
                for (int i = 1; i < pts.Count; ++i)
                {
                    if (Math.Abs(ds[i] - d) < tol)
                        pt2d.Add(pts[i]);
                    else
                    {
                        reduced.Add(pts[i]);
                        reducedD.Add(ds[i]);
                    }
                }
                pts = reduced;
                ds = reducedD;
                var p = new TEKLABoltGroup.TEKLABoltProperties(d, length, type.Value);
                var temp = new PlanarBoltGroup(plane, pt2d, p, null, null);
                // This modifies the input part itself; the pair recorded next is what ClearData
                // removes.
                part.BoltGroups.Add(temp);
                mAddedGroups.Add(new KeyValuePair<TEKLAPart, PlanarBoltGroup>(part, temp));
            }
            DA.SetDataList(0, outMesh);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{C5C3BA09-93A8-4B70-9F64-EDC9A1752D3A}"); }
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.BitmapResource14; }
        }
    }
}
