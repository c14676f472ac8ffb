/*
 * Reads a brep from the active Rhino document by its GUID text and estimates a rectangular tube.
 * It outputs the outer width and height as integers scaled by SolviFen.mScaleFromCAD and 1000,
 * larger first, plus a wall value in the same scale. A first pass pairs each planar face with its
 * planar neighbours, boxes the whole brep in a plane spanned by their normals, and takes the wall
 * as the gap between a reference face plane and a parallel face plane. A second pass repeats this
 * from manifold edges whose two faces are roughly rectangular.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino;
using ZenviNia.Structure;

using ZenviNia.SolviFen;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.NodeInCode;
using Newtonsoft.Json;

namespace ZenviNia.GH.Structure
{
    public class BrepReverseEngineerRHS:valroLixComp
    {
        public BrepReverseEngineerRHS() : base("Rhino Tube size", "RhinoTS", "Determine Tube size from single element \nDimensions (width, height) will be reversed if the closest plane parallel to the width is further from the intersecting plane than the parallel to the height\nIn that case width represents height and vice-versa", ModelStore.Category, ModelStore.SubCategory)
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>Provides an Icon for every component that will be visible in the User Interface.</summary>
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource24;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("61110A9C-696E-4f83-BEB2-19B3D993EF31"); 

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("ID", "ID", "ID of Rhino brep", GH_ParamAccess.item);
            // With the default 0, the wall search keeps the smallest positive gap instead of the
            // first gap below Max.
            pManager.AddNumberParameter("Max", "Max", "Maximum internal dimension of identification", GH_ParamAccess.item, 0);
        }
        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_IntegerParam("Width", "Width", "Identified internal Width of element");
            pManager.Register_IntegerParam("Height", "Height", "Identified internal Height of element");
            // Wall is a double in the same scaled units as Width and Height, but it is not
            // rounded.
            pManager.Register_DoubleParam("Wall", "Wall", "Identified thickness of element");
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);

            GH_String ghID = null;
            if (!DA.GetData(0, ref ghID))
                return;
            GH_Number ghMax = null;
            double max = 0;
            // If Max yields no data, max stays 0 and the smallest-gap search is used.
            if (DA.GetData(1, ref ghMax))
                max = ghMax.Value;
            // The Guid constructor throws a FormatException when the text is not in a GUID format.
            Guid guid = new Guid(ghID.Value);
            Rhino.DocObjects.RhinoObject r = RhinoDoc.ActiveDoc?.Objects.Find(guid);
            if (r == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to find rhino object with id " + guid.ToString());
                return;
            }
            if (!(r.Geometry is Brep br))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to find rhino object with id " + guid.ToString()+ " as a brep" );
                return;
            }
            // ShrinkFaces acts on a copy, so the object held by the document is not changed.
            br = br.DuplicateBrep();
            br.Faces.ShrinkFaces();
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.0001;
            // The angle tolerance, one degree in radians without a document, decides in
            // IsParallelTo whether two normals count as parallel.
            double angleTol = RhinoDoc.ActiveDoc?.ModelAngleToleranceRadians ?? Math.PI / 180;
            for (int i = 0; i < br.Faces.Count; ++i)
            {
                BrepFace face0 = br.Faces[i];
                // Adjacency is symmetric, so each neighbouring pair is tried twice, once from each
                // face, with the roles of face0 and face1 swapped.
                int[] remaining = br.Faces[i].AdjacentFaces();
                for (int j = 0; j < remaining.Length; ++j)
                {
                    BrepFace face1 = br.Faces[remaining[j]];
                    if (face0.TryGetPlane(out Plane pln0, tol) && face1.TryGetPlane(out Plane pln1, tol))
                    {
                        // X follows face0's normal and Y follows face1's normal, made
                        // perpendicular to X by the Plane constructor. The X extent of the box is
                        // therefore measured across face0 and the Y extent across face1.
                        Plane pln2 = new Plane(face0.PointAt(face0.Domain(0).Mid, face0.Domain(1).Mid), pln0.ZAxis, pln1.ZAxis);
                        // The box covers the whole brep, not only the two faces, and its corners
                        // are given in pln2 coordinates.
                        BoundingBox bbox = br.GetBoundingBox(pln2);
                        Brep b0 = face0.ToBrep();
                        Brep b1 = face1.ToBrep();
                        // Moves the faces into the coordinates of pln2, so that they can be compared
                        // with the bounding box points, which are in those coordinates.
                        b0.Transform(Transform.ChangeBasis(Plane.WorldXY, pln2));
                        b1.Transform(Transform.ChangeBasis(Plane.WorldXY, pln2));
                        // The pair is used only if the second face lies on the box's max-Y side at
                        // mid-X and the first face on its max-X side at mid-Y, with both points within
                        // tolerance.
                        Point3d p00 = new Point3d((bbox.Max.X + bbox.Min.X) / 2, bbox.Max.Y, 0);
                        Point3d p01 = b1.ClosestPoint(p00);
                        if (p01.DistanceTo(p00) <= tol)
                        {
                            Point3d p10 = new Point3d(bbox.Max.X, (bbox.Max.Y + bbox.Min.Y) / 2, 0);
                            Point3d p11 = b0.ClosestPoint(p10);
                            if (p11.DistanceTo(p10) <= tol)
                            {
                                // The cast truncates, and an odd value is raised to even; with a
                                // scale of 1, an extent of 0.1994 gives 199.4, then 199, then 200.
                                int iWidth = (int)((bbox.Max.X - bbox.Min.X) * SolviFen.SolviFen.mScaleFromCAD * 1000);
                                if (iWidth % 2 == 1) ++iWidth;
                                int iHeight = (int)((bbox.Max.Y - bbox.Min.Y) * SolviFen.SolviFen.mScaleFromCAD * 1000);
                                if (iHeight % 2 == 1) ++iHeight;
                                if (iWidth > iHeight)
                                {
                                    // The gap starts at the outer X extent in CAD units. If no
                                    // closer parallel plane is found, wall equals the outer width
                                    // and the check further down rejects the pair.
                                    double w = bbox.Max.X - bbox.Min.X;
                                    if (max > 0)
                                    {
                                        // The scan starts after face i and returns the first
                                        // planar face whose normal is parallel or antiparallel to
                                        // face0's normal, with a gap strictly between 0 and max.
                                        // IsParallelTo returns 1 or -1 for these and 0 otherwise.
                                        // Here max is compared with the raw CAD-unit gap, not a
                                        // scaled value.
                                        for (int k = i + 1; k < br.Faces.Count; ++k)
                                        {
                                            face0 = br.Faces[k];
                                            if (face0.TryGetPlane(out Plane pln, tol))
                                            {
                                                if (pln2.XAxis.IsParallelTo(pln.ZAxis, angleTol) != 0)
                                                {
                                                    // pln.Origin lies on face k's plane. Because the
                                                    // planes are parallel, its distance to face0's
                                                    // infinite plane is the gap between the two planes.
                                                    // A coplanar face, including face0 itself, gives 0
                                                    // and is excluded.
                                                    double val = pln0.ClosestPoint(pln.Origin).DistanceTo(pln.Origin);
                                                    if (val < max && val > 0)
                                                    {
                                                        w = val;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {

                                        // Without Max, the smallest positive gap found among the
                                        // later faces becomes the wall.
                                        for (int k = i + 1; k < br.Faces.Count; ++k)
                                        {
                                            face0 = br.Faces[k];
                                            if (face0.TryGetPlane(out Plane pln, tol))
                                            {
                                                if (pln2.XAxis.IsParallelTo(pln.ZAxis, angleTol) != 0)
                                                {
                                                    double val = pln0.ClosestPoint(pln.Origin).DistanceTo(pln.Origin);
                                                    if (val < w && val > 0)
                                                            w = val;
                                                }
                                            }
                                        }
                                    }
                                    // With a scale of 1, a gap of 0.008 gives a wall of 8.
                                    double wall = w * SolviFen.SolviFen.mScaleFromCAD* 1000;
                                    // The pair is kept only when the wall differs by more than 1
                                    // from both outer sizes. For a 200 by 100 box, a wall of 8
                                    // passes. A wall of 200, from no inner plane or the opposite
                                    // outer face, fails.
                                    if (Math.Abs(wall - iWidth) > 1 && Math.Abs(wall - iHeight) > 1)
                                    {
                                        DA.SetData(0, iWidth);
                                        DA.SetData(1, iHeight);
                                        DA.SetData(2, new GH_Number(wall));
                                        return;
                                    }
                                }
                                else
                                {
                                    // Starts from the smaller outer dimension, in CAD units like
                                    // the gaps compared with it.
                                    double h = bbox.Max.X - bbox.Min.X;
                                    if (max > 0)
                                    {
                                        // This branch scans from face i itself, looks for planes
                                        // parallel to face1's normal, and measures the gaps from
                                        // face1's plane pln1.
                                        for (int k = i; k < br.Faces.Count; ++k)
                                        {
                                            face0 = br.Faces[k];
                                            if (face0.TryGetPlane(out Plane pln, tol))
                                            {
                                                if (pln2.YAxis.IsParallelTo(pln.ZAxis, angleTol) != 0)
                                                {
                                                    double val = pln1.ClosestPoint(pln.Origin).DistanceTo(pln.Origin);
                                                    if (val < max && val > 0)
                                                    {
                                                        h = val;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {

                                        for (int k = i; k < br.Faces.Count; ++k)
                                        {
                                            face0 = br.Faces[k];
                                            if (face0.TryGetPlane(out Plane pln, tol))
                                            {
                                                if (pln2.YAxis.IsParallelTo(pln.ZAxis, angleTol) != 0)
                                                {
                                                    double val = pln1.ClosestPoint(pln.Origin).DistanceTo(pln.Origin);
                                                    if (val < h && val > 0)
                                                        h = val;
                                                }
                                            }
                                        }
                                    }
                                    double wall = h * SolviFen.SolviFen.mScaleFromCAD* 1000;
                                    // This is the same acceptance rule as above, so a wall equal
                                    // to either outer size, within 1, rejects the pair.
                                    if (Math.Abs(wall - iWidth) > 1 && Math.Abs(wall - iHeight) > 1)
                                    {
                                        // Height and width are swapped so that the Width output
                                        // stays the larger value.
                                        DA.SetData(0, iHeight);
                                        DA.SetData(1, iWidth);
                                        DA.SetData(2, new GH_Number(wall));
                                        return;
                                    }
                                }
                                // The wall check failed: the wall search moved face0, so it is
                                // set back to face i before the next pair is tried.
                                face0 = br.Faces[i];
                            }
                        }
                    }
                }
            }
            // Second pass, reached when no face pair passed the boundary and wall checks: tries
            // each manifold edge whose two adjacent faces are nearly rectangular.
            for (int i = 0; i < br.Edges.Count; i++)
            {
                // Only edges shared by exactly two faces are used; naked edges and non-manifold
                // edges are skipped.
                int[] adjFaces = br.Edges[i].AdjacentFaces();
                if (adjFaces.Length == 2)
                {
                    BrepFace face0 = br.Faces[adjFaces[0]];
                    BrepFace face1 = br.Faces[adjFaces[1]];
                    if (face0.TryGetPlane(out Plane pln0, tol))
                    {
                        Brep brT0 = face0.DuplicateFace(false);
                        Curve[] crvs = brT0.DuplicateEdgeCurves();
                        // The longest straight edge of face0 sets the box's X direction, and
                        // curved edges are ignored. If no edge is linear, v stays Unset and pln0
                        // keeps the orientation from TryGetPlane.
                        double edgeLength = double.MinValue;
                        Vector3d v = Vector3d.Unset;
                        foreach(Curve a in crvs)
                        {
                            if (a.IsLinear(tol))
                            {
                                double length = a.GetLength();
                                if (length > edgeLength)
                                {
                                    v = a.PointAtEnd - a.PointAtStart;
                                    edgeLength = length;
                                }
                            }
                        }
                        if (v.IsValid)
                            pln0 = new Plane(pln0.Origin, v, Vector3d.CrossProduct(pln0.ZAxis, v));
                        // A face whose edges join into more than one curve, such as a face with a
                        // hole, is skipped.
                        crvs = Curve.JoinCurves(crvs, tol);
                        if (crvs != null && crvs.Length <= 1)
                        {
                            BoundingBox bbox = brT0.GetBoundingBox(pln0);
                            // The face must fill at least half of its edge-aligned box. A 100 by
                            // 20 box holds 2000, so a face of area 1000 passes, while a face of
                            // area 900 fails because 2000 is greater than 1800.
                            if (((bbox.Max.X - bbox.Min.X) * (bbox.Max.Y - bbox.Min.Y) <= 2 * AreaMassProperties.Compute(brT0).Area))
                            {
                                // face1 gets the same loop and fill checks, but its box is taken
                                // in face0's edge-aligned plane, and its curves are joined without
                                // the model tolerance.
                                brT0 = face1.DuplicateFace(false);
                                crvs = Curve.JoinCurves(brT0.DuplicateEdgeCurves());
                                if (crvs != null && crvs.Length <= 1 && face1.TryGetPlane(out Plane pln1, tol))
                                {
                                    bbox = brT0.GetBoundingBox(pln0);
                                    if (((bbox.Max.X - bbox.Min.X) * (bbox.Max.Y - bbox.Min.Y) <= 2 * AreaMassProperties.Compute(brT0).Area))
                                    {
                                        // The origin combines face0's u-domain midpoint with
                                        // face1's v-domain midpoint. The axes follow face0's and
                                        // face1's normals as in the first pass.
                                        Plane pln = new Plane(face0.PointAt(face0.Domain(0).Mid, face1.Domain(1).Mid), pln0.ZAxis, pln1.ZAxis);
                                        bbox = br.GetBoundingBox(pln);
                                        // X and Y stay in CAD units, and the comparisons with the
                                        // millimetre wall value below, as well as the Width and
                                        // Height outputs, convert them to millimetres.
                                        var X = (bbox.Max.X - bbox.Min.X);
                                        var Y = (bbox.Max.Y - bbox.Min.Y);
                                        if (X > Y)
                                        {
                                            double w = X;
                                            if (max > 0)
                                            {
                                                // This scan covers every face from index 0 and keeps
                                                // the first gap strictly between 0 and max, measured
                                                // from face0's edge-aligned plane.
                                                for (int k = 0; k < br.Faces.Count; ++k)
                                                {
                                                    face0 = br.Faces[k];
                                                    if (face0.TryGetPlane(out Plane pln2, tol))
                                                    {
                                                        if (pln.XAxis.IsParallelTo(pln2.ZAxis, angleTol) != 0)
                                                        {
                                                            double val = pln0.ClosestPoint(pln2.Origin).DistanceTo(pln2.Origin);
                                                            if (val < max && val > 0)
                                                            {
                                                                w = val;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {

                                                for (int k = 0; k < br.Faces.Count; ++k)
                                                {
                                                    face0 = br.Faces[k];
                                                    if (face0.TryGetPlane(out Plane pln2, tol))
                                                    {
                                                        if (pln.XAxis.IsParallelTo(pln2.ZAxis, angleTol) != 0)
                                                        {
                                                            double val = pln0.ClosestPoint(pln2.Origin).DistanceTo(pln2.Origin);
                                                            if (val < w && val > 0)
                                                                w = val;
                                                        }
                                                    }
                                                }
                                            }
                                            double wall = w * SolviFen.SolviFen.mScaleFromCAD* 1000;
                                            // Here the wall is compared with X and Y scaled
                                            // directly, without the truncation and even rounding
                                            // of the first pass.
                                            if (Math.Abs(wall - X * SolviFen.SolviFen.mScaleFromCAD * 1000) > 1 && Math.Abs(wall - Y * SolviFen.SolviFen.mScaleFromCAD * 1000) > 1)
                                            {
                                                // These casts only truncate, so odd sizes are
                                                // possible here; with a scale of 1, an extent of
                                                // 0.1239 gives 123.
                                                DA.SetData(0, (int)(X * SolviFen.SolviFen.mScaleFromCAD * 1000));
                                                DA.SetData(1, (int)(Y * SolviFen.SolviFen.mScaleFromCAD * 1000));
                                                DA.SetData(2, new GH_Number(wall));
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            // As in the first pass, the starting gap is the X
                                            // extent, which is the smaller extent in this branch.
                                            double h = X;
                                            if (max > 0)
                                            {
                                                for (int k = 0; k < br.Faces.Count; ++k)
                                                {
                                                    face0 = br.Faces[k];
                                                    if (face0.TryGetPlane(out Plane pln2, tol))
                                                    {
                                                        if (pln.YAxis.IsParallelTo(pln2.ZAxis, angleTol) != 0)
                                                        {
                                                            // Gaps here are measured from face1's plane, for
                                                            // faces parallel to face1's normal.
                                                            double val = pln1.ClosestPoint(pln2.Origin).DistanceTo(pln2.Origin);
                                                            if (val < max && val > 0)
                                                            {
                                                                h = val;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {

                                                for (int k = 0; k < br.Faces.Count; ++k)
                                                {
                                                    face0 = br.Faces[k];
                                                    if (face0.TryGetPlane(out Plane pln2, tol))
                                                    {
                                                        if (pln.YAxis.IsParallelTo(pln2.ZAxis, angleTol) != 0)
                                                        {
                                                            double val = pln1.ClosestPoint(pln2.Origin).DistanceTo(pln2.Origin);
                                                            if (val < h&& val > 0)
                                                                h = val;
                                                        }
                                                    }
                                                }
                                            }
                                            double wall = h* SolviFen.SolviFen.mScaleFromCAD* 1000;
                                            if (Math.Abs(wall - X * SolviFen.SolviFen.mScaleFromCAD * 1000) > 1 && Math.Abs(wall - Y * SolviFen.SolviFen.mScaleFromCAD * 1000) > 1)
                                            {
                                                // Y is the larger extent here, so it goes to Width.
                                                DA.SetData(0, (int)(Y * SolviFen.SolviFen.mScaleFromCAD * 1000));
                                                DA.SetData(1, (int)(X * SolviFen.SolviFen.mScaleFromCAD * 1000));
                                                DA.SetData(2, new GH_Number(wall));
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Every output index receives a zero before the error is raised, whatever the order of
            // the calls.
            DA.SetData(2, new GH_Number(0));
            DA.SetData(0, new GH_Number(0));
            DA.SetData(1, new GH_Number(0));
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to determine inside dimensions of RHS in Rhino model");
        }
    }
}
