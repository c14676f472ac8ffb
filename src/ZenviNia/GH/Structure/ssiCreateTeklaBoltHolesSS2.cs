/*
 * Turns a Tekla concrete part, a list of points and their diameters into bolt-hole groups attached
 * to that part. It also outputs small sphere meshes at the points for preview. SolveInstance maps
 * each point into the part's plane as 2D coordinates and scales its diameter. It then splits the
 * points into sets of equal diameter, one TEKLABoltHoleGroup per set. Groups are added directly to
 * the part's mlBoltGroups list and recorded in mAddedGroups, so ClearData can take them off before
 * the next solution instead of letting copies pile up on the same part object.
 */
using Grasshopper.Kernel;
using ZenviNia.SolviFen;
using ZenviNia.Structure.TEKLA;
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using System.Drawing;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.Structure
{
    public class ssiCreateTeklaBoltHolesSS2 : valroLixComp
    {
        public ssiCreateTeklaBoltHolesSS2()
            : base("Create Tekla Bolt Holes ss2", "TBoltHoleSS2", "create Tekla",
                "ZenviNia", valroLix.ccTab)
        { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        #region Public Overrides
        // Bolt groups added to parts during the last solution, so they can be taken off before the next one.
        private readonly List<KeyValuePair<TEKLAPart, TEKLABoltGroup>> mAddedGroups = new List<KeyValuePair<TEKLAPart, TEKLABoltGroup>>();

        /// <summary>
        /// Undoes the previous solution's change to the parts: each recorded group is removed from
        /// the part it was added to, and the record is emptied so no group is removed twice.
        /// </summary>
        public override void ClearData()
        {
            foreach (var added in mAddedGroups)
                added.Key.mlBoltGroups.Remove(added.Value);
            mAddedGroups.Clear();
            base.ClearData();
        }
        /// <summary>
        /// SolveInstance reads these inputs by index 0 to 4, so their order matters. The footnote
        /// becomes the third bolt-property argument, and Negative Mesh sets the mbMirror flag.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Part", "Part", "Part", GH_ParamAccess.item);
            pManager.AddPointParameter("punten", "punten", "punten", GH_ParamAccess.list);
            pManager.AddNumberParameter("Diameter", "diameter", "Diameter", GH_ParamAccess.list);
            pManager.AddTextParameter("FootNotes", "footnote", "footnote", GH_ParamAccess.item, "");
            pManager.AddBooleanParameter("Negative Mesh", "Negative Mesh", "Negative Mesh", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("testMesh", "Mesh", "testMesh");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double actScaleddiam = 0;

            double dimConversion = SolviFen.SolviFen.mScaleFromCAD;

            // Fallback when no Rhino document is open; otherwise the document tolerance is scaled
            // like the diameters. It serves both the plane fit and the equal-diameter test below.
            double tol = 0.0001;
            if (RhinoDoc.ActiveDoc != null)
                tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * dimConversion;

            IGH_GeometricGoo geoG = null;
            if (!DA.GetData(0, ref geoG)) return;

            TEKLAPart part = null;
            GH_TeklaPart ghPart = geoG as GH_TeklaPart;
            double dDiameter = 0;
            Plane pl = new Plane();
            // Only a GH_TeklaPart wrapping a TEKLAConcretePart is accepted; other geometry leaves
            // part null and is rejected below.
            if (ghPart != null)
            {
                TEKLAConcretePart region = ghPart.Value as TEKLAConcretePart;
                if (region == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "input is not a part");
                    return;
                }
                // Four times the part's msNotch, passed as the second bolt-property argument for
                // every group.
                dDiameter = 4 * region.msNotch;
                part = region;

                pl = region.mPlane;
                // An invalid stored plane falls back to a plane fitted through the part's polyline
                // within tol; a non-planar polyline stops the solve with an error.
                if (!pl.IsValid)
                {
                    if (!region.mPolyline.TryGetPlane(out pl, tol))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Polyline is Invalid: " + region.mAssemblyPosition + " is not planar");
                        return;
                    }
                }
                else
                {
                    pl = new Plane(pl.Origin, pl.XAxis, pl.YAxis);
                    Point3d origin = pl.Origin;
                    origin.Transform(SolviFen.SolviFen.mXformToCAD);
                }

            }

            if (part == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "input is not a part");
                return;
            }
            List<GH_Point> pts = new List<GH_Point>();
            if (!DA.GetDataList(1, pts)) return;
            List<GH_Number> diams = new List<GH_Number>();
            if (!DA.GetDataList(2, diams)) return;
            GH_String gstrBoltStandard = null;
            DA.GetData(3, ref gstrBoltStandard);

            GH_Boolean gmNegative = new GH_Boolean(false);
            DA.GetData(4, ref gmNegative);

            List<Point2d> l2DPts = new List<Point2d>(pts.Count);
            List<double> dd = new List<double>(pts.Count);
            List<GH_Mesh> refMesh = new List<GH_Mesh>();
            // Maps world coordinates into the plane's own frame, so a point's local X and Y become
            // its 2D hole position and its offset from the plane is dropped.
            Transform xForm = Transform.ChangeBasis(Plane.WorldXY, pl);
            // Each point takes the diameter at its own index while one exists, else the last one
            // read; with diameters [10, 12] and three points the holes get 10, 12 and 12.
            double actdiam = diams[0].Value;
            for (int i = 0; i < pts.Count; i++)
            {
                // Null points are skipped, so l2DPts and dd stay aligned with each other but no
                // longer with the input indices.
                if (pts[i] != null)
                {
                    Point3d localPt = pts[i].Value;
                    if (i < diams.Count)
                        actdiam = diams[i].Value;
                    // The preview sphere uses the untransformed point and half the unscaled
                    // diameter as radius.
                    refMesh.Add(new GH_Mesh(Mesh.CreateFromSphere(new Sphere(localPt, actdiam / 2), 4, 4)));
                    localPt.Transform(SolviFen.SolviFen.mXformFromCAD);
                    localPt.Transform(xForm);
                    l2DPts.Add(new Point2d(localPt.X, localPt.Y));

                    if (i < diams.Count)
                    {
                        actScaleddiam = diams[i].Value * dimConversion;
                        dd.Add(actScaleddiam);
                    }
                    else dd.Add(actScaleddiam);
                }

            }

            // Each pass takes the first remaining diameter, moves every point within tol of it
            // into one set and keeps the rest for the next pass; the first point always leaves, so
            // the loop ends. Scaled diameters [10, 12, 10] give a set of points 0 and 2, then a
            // set of point 1.
            while (l2DPts.Count > 0)
            {

                double val = dd[0];
                List<Point2d> cptGoo = new List<Point2d>();
                List<Point2d> remainingptGoo = new List<Point2d>();
                List<double> remainingDiams = new List<double>();

                cptGoo.Add(l2DPts[0]);
                for (int i = 1; i < l2DPts.Count; i++)
                {
                    if (Math.Abs(dd[i] - val) < tol)
                    {
                        cptGoo.Add(l2DPts[i]);
                        continue;

                    }
                    else
                    {
                        remainingptGoo.Add(l2DPts[i]);
                        remainingDiams.Add(dd[i]);
                    }

                }
                l2DPts = remainingptGoo;
                dd = remainingDiams;

                TEKLABoltGroup.TEKLABoltProperties boltProps = new TEKLABoltGroup.TEKLABoltProperties(val, dDiameter, gstrBoltStandard.Value);
                boltProps.mbMirror = gmNegative.Value;

                // One hole group per distinct diameter, laid out in the part's plane with points
                // in input order, then recorded for removal by ClearData.
                TEKLABoltGroup blt = new TEKLABoltHoleGroup(pl, cptGoo, boltProps, null, null);
                part.mlBoltGroups.Add(blt);
                mAddedGroups.Add(new KeyValuePair<TEKLAPart, TEKLABoltGroup>(part, blt));
            }

            DA.SetDataList(0, refMesh);

        }
        /// <summary>
        /// Grasshopper matches saved instances to this GUID, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{7b0d92c0-8b3d-413f-9a87-663b13b0371e}");
        protected override Bitmap Icon => Properties.Resources.oyl;
        #endregion
    }
}
