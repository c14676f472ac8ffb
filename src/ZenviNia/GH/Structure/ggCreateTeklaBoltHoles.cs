/*
 * Turns a list of curves and diameters into Tekla bolt groups attached to one Tekla part. It
 * returns small sphere meshes at each curve start as a preview. Curves become straight lines in
 * model space. They are then grouped into planar bolt groups when they share diameter, length and
 * direction and their start points lie in a common plane. Groups are added straight to the part's
 * BoltGroups and recorded in mAddedGroups. ClearData removes them again before the next solution,
 * so repeated solving does not pile up groups on the part.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;

using Rhino.Geometry;
using Rhino;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaBoltHoles : valroLixComp
    {

        public ggCreateTeklaBoltHoles()
          : base(ModelStore.Prefix + "CreateTeklaBoltHoles", "cTBH", "Create Tekla Bolt Holes", ModelStore.Category,
                ModelStore.SubCategory)
        {
        }
        public override Grasshopper.Kernel.GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Part", "P", "Part", GH_ParamAccess.item);
            pManager.AddCurveParameter("Line", "L", "Line", GH_ParamAccess.list);
            pManager.AddNumberParameter("Diameter", "D", "Diameter", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "N", "Name ", GH_ParamAccess.item, "");
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Holes", "H", "Holes");
        }

        // Bolt groups added to parts during the last solution, so they can be taken off before the next one.
        private readonly List<KeyValuePair<TEKLAPart, TEKLABoltGroup>> mAddedGroups = new List<KeyValuePair<TEKLAPart, TEKLABoltGroup>>();

        /// <summary>
        /// Each part is detached from exactly the groups this component added to it, then the
        /// record is emptied; groups added elsewhere are left alone.
        /// </summary>
        public override void ClearData()
        {
            foreach (var added in mAddedGroups)
                added.Key.BoltGroups.Remove(added.Value);
            mAddedGroups.Clear();
            base.ClearData();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo tp = null;
            if (!DA.GetData(0, ref tp)) return;
            TEKLAPart prt = null;
            // Only TeklaBrepGoo and TeklaBeamGoo are recognised; any other geometry ends in the
            // error below.
            TeklaBrepGoo a_panel = tp as TeklaBrepGoo; if (a_panel != null) prt = a_panel.Value;
            else
            { TeklaBeamGoo a_beam = tp as TeklaBeamGoo; if (a_beam != null) prt = a_beam.Value; }
            if (prt == null)
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "TEKLA Part not provided");
                return;
            }

            List<GH_Curve> lines = new List<GH_Curve>();
            if (!DA.GetDataList(1, lines)) return;
            List<GH_Number> diameters = new List<GH_Number>();
            if (!DA.GetDataList(2, diameters)) return;


            GH_String name = null;
            DA.GetData(3, ref name);
            // lastdia holds the most recent diameter in model units, reused for lines that have no
            // matching diameter.
            double lastdia = 0; double scale = SolviFen.SolviFen.mScaleFromCAD;
            List<Line> lns = new List<Line>(lines.Count);
            List<double> dias = new List<double>(lines.Count);
            List<GH_Mesh> ghm = new List<GH_Mesh>();
            // Diameters pair with curves by index, including null curves, which are skipped but
            // still use up their index.
            for (int i = 0; i < lines.Count; i++)
                if (lines[i] != null)
                {
                    Curve cv = lines[i].Value;
                    Line ln = new Line(cv.PointAtStart, cv.PointAtEnd);
                    // For a curve past the end of the diameter list, the last model-unit diameter
                    // is divided back by scale to get CAD units for the preview. With diameters
                    // [12] and three curves, all three previews use 12.
                    double sphereDia = i < diameters.Count ? diameters[i].Value : lastdia / scale;
                    // The preview sphere is built in CAD coordinates before the line is moved to
                    // model space.
                    ghm.Add(new GH_Mesh(Mesh.CreateFromSphere(new Sphere(ln.From, sphereDia / 2), 4, 4)));
                    ln.Transform(SolviFen.SolviFen.mXformFromCAD);
                    lns.Add(ln);
                    if (i < diameters.Count)
                    {
                        lastdia = diameters[i].Value * scale; dias.Add(lastdia);
                    }
                    else dias.Add(lastdia);
                }
            double atol = 0.0001; double  ntol = 0.0017453292519943296;
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            if (doc != null)
            {
                // The absolute tolerance is scaled because the compared lines are already in model
                // units.
                atol = doc.ModelAbsoluteTolerance * scale;
                ntol = doc.ModelAngleToleranceRadians;
            }
            // Each pass seeds a group with the first remaining line and moves every matching line
            // into it. Everything else is carried to the next pass. The seed is never copied to
            // tlines, so the list shrinks every pass and the loop ends. For example, three lines
            // where one has a different diameter give two groups.
            while (lns.Count > 0)
            {
                double dia = dias[0];
                List<Point2d> pt2ds = new List<Point2d>();
                List<Line> tlines = new List<Line>(); List<double> tdias = new List<double>();
                Point3d pt = lns[0].From;
                double ln = lns[0].Length; Vector3d v = lns[0].To - lns[0].From; v.Unitize();
                // The plane's normal is the seed line's direction, so holes run along the lines,
                // and the seed's start becomes point (0,0).
                Plane pln = new Plane(pt, v);
                pt2ds.Add(new Point2d(0, 0));
                Transform xf = Transform.ChangeBasis(Plane.WorldXY, pln);
                for (int i = 1; i < lns.Count; i++)
                {
                    Line line = lns[i]; Vector3d v2 = line.From - line.To; v2.Unitize();
                    // v2 points from end to start, the reverse of v. IsParallelTo returns nonzero
                    // for both parallel and antiparallel vectors, so lines of either direction can
                    // match.
                    if (Math.Abs(dias[i] - dia) < atol && Math.Abs(lns[i].Length - ln) < atol && v.IsParallelTo(v2, ntol) != 0)
                    {
                        Point3d ptx = pln.ClosestPoint(line.From);
                        // A parallel line joins only if its start lies on the seed plane within
                        // atol; one offset along the bolt axis starts its own group.
                        if (ptx.DistanceTo(line.From) < atol)
                        {
                            // The matched start point is expressed in the seed plane's coordinates
                            // through xf, and its X and Y become the hole's 2D position.
                            ptx.Transform(xf);
                            pt2ds.Add(new Point2d(ptx.X, ptx.Y));
                        }
                        else { tlines.Add(lns[i]); tdias.Add(dias[i]); }
                    }
                    else { tlines.Add(lns[i]); tdias.Add(dias[i]); }
                }
                lns = tlines; dias = tdias;
                TEKLABoltGroup.TEKLABoltProperties blt = new TEKLABoltGroup.TEKLABoltProperties(dia, ln, name.Value);
                // No active flags and no connected parts are given; the group is tied to prt only
                // by being added below.
                TEKLABoltGroup bg = new PlanarBoltGroup(pln, pt2ds, blt, null, null);
                // The groups are added to the part object itself; those added by the previous
                // solution are removed when the next one starts.
                prt.BoltGroups.Add(bg);
                mAddedGroups.Add(new KeyValuePair<TEKLAPart, TEKLABoltGroup>(prt, bg));
            }
            // The output holds one preview mesh per non-null curve, not the bolt groups
            // themselves.
            DA.SetDataList(0, ghm);
        }
        public override Guid ComponentGuid { get { return new Guid("{fe7af516-bd1e-42cd-ba7c-2cc014a80c22}"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource14; } }
    }
}
