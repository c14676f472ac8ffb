/*
 * Reads a brep from the active Rhino document by its GUID text and outputs its outer extents as
 * even integers, larger first. The brep is copied and its faces shrunk. Each planar face is then
 * paired with each planar neighbour, and the whole brep is boxed in a plane spanned by the two
 * face normals. The first pair whose scaled width is under Max supplies the result. If no pair
 * qualifies, both outputs are zero and an error is raised.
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
    public class BrepReverseEngineerOP:valroLixComp
    {
        public BrepReverseEngineerOP() : base("Rhino Plate Size", "RhinoPS", "Determine Plate size from single element", ModelStore.Category, ModelStore.SubCategory)
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>Provides an Icon for every component that will be visible in the User Interface.</summary>
        protected override System.Drawing.Bitmap Icon => ZenviNia.Properties.Resources.BitmapResource24;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("88D4FC20-9452-426a-8F95-07F5E1913C29");
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("ID", "ID", "ID of Rhino brep", GH_ParamAccess.item);
            // Max is compared with the scaled integer extents, the values after multiplying by
            // SolviFen.mScaleFromCAD and 1000, not with raw CAD lengths.
            pManager.AddNumberParameter("Max", "Max", "Maximum internal dimension of identification", GH_ParamAccess.item);
        }
        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_IntegerParam("Width", "Width", "Identified internal Width of element");
            pManager.Register_IntegerParam("Height", "Height", "Identified internal Height of element");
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
            // The Guid constructor throws a FormatException when the text is not in a GUID format.
            Guid guid = new Guid(ghID.Value);
            // With no active document, the null-conditional leaves r null, and the error branch
            // below reports it.
            Rhino.DocObjects.RhinoObject r = RhinoDoc.ActiveDoc?.Objects.Find(guid);
            if (r == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to find rhino object with id " + guid.ToString());
                return;
            }
            if (!(r.Geometry is Brep br))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to find rhino object with id " + guid.ToString() + " as a brep");
                return;
            }
            // The work is done on a copy, so ShrinkFaces does not change the object held by the
            // document.
            br = br.DuplicateBrep();
            // Shrinking trims each face's underlying surface towards its trimmed area, so the
            // domain midpoint used below for the plane origin comes from the shrunk surface.
            br.Faces.ShrinkFaces();
            GH_Number ghMax = null;
            if (!DA.GetData(1, ref ghMax))
                return;
            double max = ghMax.Value;
            // The absolute tolerance falls back to 0.0001 without a document; it decides whether
            // TryGetPlane treats a face as planar.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.0001;
            for(int i = 0; i < br.Faces.Count; ++i)
            {
                BrepFace face0 = br.Faces[i];
                int[] remaining = br.Faces[i].AdjacentFaces();
                for(int j = 0; j < remaining.Length; ++j)
                {
                    BrepFace face1 = br.Faces[remaining[j]];
                    if (face0.TryGetPlane(out Plane pln0, tol) && face1.TryGetPlane(out Plane pln1, tol))
                    {
                        // X runs along face0's normal and Y along face1's normal, which the Plane
                        // constructor makes perpendicular to X. The origin is face0's point at the
                        // middle of its parameter domain, so the box X extent spans the brep
                        // across face0 and Y across face1.
                        Plane pln2 = new Plane(face0.PointAt(face0.Domain(0).Mid, face0.Domain(1).Mid), pln0.ZAxis, pln1.ZAxis);
                        BoundingBox bbox = br.GetBoundingBox(pln2);
                        // The cast truncates, and an odd result is raised to the next even number;
                        // with a scale of 1, a 0.1234 extent gives 123.4, then 123, then 124.
                        int iWidth = (int)((bbox.Max.X - bbox.Min.X) * SolviFen.SolviFen.mScaleFromCAD * 1000);
                        if (iWidth % 2 == 1) ++iWidth;
                        int iHeight = (int)((bbox.Max.Y - bbox.Min.Y) * SolviFen.SolviFen.mScaleFromCAD * 1000);
                        if (iHeight % 2 == 1) ++iHeight;
                        // The larger value always goes to Width. For example, with Max 250, iWidth
                        // 200 and iHeight 100 output 200 and 100. iWidth 100 and iHeight 200
                        // output 200 and 100. iWidth 100 and iHeight 300 is skipped.
                        if (iWidth < max)
                        {
                            if (iWidth > iHeight)
                            {
                                DA.SetData(0, iWidth);
                                DA.SetData(1, iHeight);
                                return;
                            }
                            else if (iHeight < max)
                            {
                                DA.SetData(0, iHeight);
                                DA.SetData(1, iWidth);
                                return;
                            }
                        }
                    }
                }
            }
            // The zeros are passed as GH_Number into the integer outputs.
            DA.SetData(0, new GH_Number(0));
            DA.SetData(1, new GH_Number(0));
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to determine inside dimensions of RHS in Rhino model");
        }
    }
}
