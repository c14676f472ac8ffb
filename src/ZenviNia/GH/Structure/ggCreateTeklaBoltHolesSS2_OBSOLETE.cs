/*
 * Creates bolt groups on a contour plate part from lists of hole points and diameters, and outputs
 * sphere meshes that preview each hole. A fifth boolean input is copied into ThreadInMaterial on
 * every group. SolveInstance maps each point from CAD units onto the plate's work plane as a 2D
 * point, then builds one PlanarBoltGroup per distinct diameter. Each group added to the part is
 * kept in mAddedGroups so that ClearData can remove it before the next solution.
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
    public class ggCreateTeklaBoltHolesSS2_OBSOLETE : valroLixComp
    {
        public ggCreateTeklaBoltHolesSS2_OBSOLETE()
          : base(ModelStore.Prefix + "Create Bolt Holes MOD", "BHolesSS", "Create bolt holes in shop Tekla part", ModelStore.Category, ModelStore.SubCategory) { }

        // Bolt groups added by the previous solution, removed again before the next one.
        private readonly List<Tuple<TEKLAPart, PlanarBoltGroup>> mAddedGroups = new List<Tuple<TEKLAPart, PlanarBoltGroup>>();

        /// <summary>
        /// Runs before Grasshopper recomputes; taking the previously added groups off the parts
        /// keeps repeated solutions from piling up copies on the same part.
        /// </summary>
        public override void ClearData()
        {
            foreach (var added in mAddedGroups)
                added.Item1.BoltGroups.Remove(added.Item2);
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
            pManager.AddBooleanParameter("Bolt " + valroLixBasic.RotatedSt, "Rt", "Bolt " + valroLixBasic.RotatedSt, GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Holes", "H", "Holes");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Shared tolerance for the outline planarity test and the diameter grouping: the
            // model's absolute tolerance scaled by mScaleFromCAD, falling back to 0.0001 with no
            // active document.
            double tol = RhinoDoc.ActiveDoc != null ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * SolviFen.SolviFen.mScaleFromCAD : 0.0001;

            IGH_GeometricGoo assembly = null;
            if (!DA.GetData(0, ref assembly))
                return;
            TEKLAPart part = null;
            TeklaBrepGoo brepGoo = assembly as TeklaBrepGoo;
            double diam = 0;
            double length = 0;
            Plane plane = new Plane();
            // Only a ContourPlatePart inside a TeklaBrepGoo is handled; for other geometry part
            // stays null and the "No input assembly" error ends the solve.
            ContourPlatePart plate = brepGoo != null ? brepGoo.Value as ContourPlatePart : null;
            if (plate != null)
            {
                // Bolt length for every group is four times the plate's elemLength.
                length = 4 * plate.elemLength;
                part = plate;
                plane = plate.ComputeWorkPlane();
                // An invalid work plane falls back to a plane fitted to the outline within tol;
                // when neither exists, the solve stops with a not-planar error.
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
            // Starts as false so that, with the default input, ThreadInMaterial is false on every
            // group.
            GH_Boolean rotated = new GH_Boolean(false);
            DA.GetData(4, ref rotated);
            List<Point2d> pts = new List<Point2d>(locs.Count);
            List<double> ds = new List<double>(locs.Count);
            List<GH_Mesh> outMesh = new List<GH_Mesh>();
            // Maps world coordinates into the plate plane's local frame; after this transform X
            // and Y are positions on the plate.
            Transform tx = Transform.ChangeBasis(Plane.WorldXY, plane);
            // diamLast carries the most recent in-range diameter, so points beyond the end of the
            // diameter list are previewed with the last diameter given.
            double diamLast = diams[0].Value;
            for (int i = 0; i < locs.Count; ++i)
            {
                if (locs[i] == null)
                    continue;
                var p = locs[i].Value;
                if (i < diams.Count == true)
                    diamLast = diams[i].Value;
                double d = diamLast;

                // The preview sphere is made before the unit conversion, so it sits at the input
                // point in CAD units.
                outMesh.Add(new GH_Mesh(Mesh.CreateFromSphere(new Sphere(p, d / 2), 4, 4)));
                p.Transform(SolviFen.SolviFen.mXformFromCAD);
                p.Transform(tx);

                pts.Add(new Point2d(p.X, p.Y));
                // The bolt diameters in ds are scaled by mScaleFromCAD; beyond the diameter list,
                // diam repeats the last scaled value.
                if (i < diams.Count == true)
                {
                    diam = diams[i].Value * SolviFen.SolviFen.mScaleFromCAD;
                    ds.Add(diam);
                }
                else
                    ds.Add(diam);
            }
            // Splits the points by diameter: each pass groups every point within tol of the first
            // remaining diameter and carries the rest forward. Example: diameters 16, 16, 22 give
            // one group of two points at 16, then one group of a single point at 22.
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
                // Every group built in this solve takes the same Rt value.
                p.ThreadInMaterial = rotated.Value;
                var temp = new PlanarBoltGroup(plane, pt2d, p, null, null);
                // The part passed in is modified directly; the recorded tuple lets ClearData
                // reverse this.
                part.BoltGroups.Add(temp);
                mAddedGroups.Add(Tuple.Create(part, temp));
            }
            DA.SetDataList(0, outMesh);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{BC154DC0-6A2B-40AA-BE27-AD78C4BC445B}"); }
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.BitmapResource14; }
        }
    }
}
