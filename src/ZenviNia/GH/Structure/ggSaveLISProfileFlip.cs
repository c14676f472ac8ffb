/*
 * Hidden Grasshopper component that turns a planar curve or brep into a Tekla profile and writes
 * its description to a file, as the LIS save component does. The geometry must lie in the world YZ
 * plane or in the world XY plane near Z = 0. This component differs in requiring a filename, using
 * the DEFAULT cardinal point, saving with a .lis3 extension and passing a Revert flag to the
 * description builder. Successful solves output the text, write the file and record the path and
 * text in two parallel lists, which BakeGeometry writes again and ClearData empties.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.IO;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using Grasshopper.Kernel.Types;
using ZenviNia.SolviFen;
using System.Windows.Forms;
using static ZenviNia.Structure.TEKLA.TEKLABeam;
using static ZenviNia.Structure.TEKLA.TEKLAPart;
using ZenviNia.Ifc;
using Rhino;

namespace ZenviNia.GH.Structure
{
    public class ggSaveLISProfileFlip : valroLixComp
    {
        /// <summary>
        /// Index-matched with FlipFilePaths; each list gains one entry per successful solve.
        /// </summary>
        internal List<string> FlipProfileTexts = new List<string>();
        internal List<string> FlipFilePaths = new List<string>();
        public ggSaveLISProfileFlip() : base("ggSaveLISProfileFlip", "SLISPF", "Save Profile LIS dispalying flipped version of profile in layout", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder", "F", "Folder to save LIS", GH_ParamAccess.item);
            pManager.AddTextParameter("Filename", "N", "Filename", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Geometry", "F", "Profile Geometry", GH_ParamAccess.item);
            // When no Rhino document is active at registration, 0.0001 is used as the default
            // tolerance.
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.0001);
            pManager.AddBooleanParameter("Revert", "r", "Revert", GH_ParamAccess.item, false);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("LIS", "LIS", "LIS definition");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_String folder = null;
            GH_String filename = new GH_String("");
            if (!DA.GetData(0, ref folder))
                return;
            // Unlike the non-flip component, a missing filename ends the solve with no output or
            // message.
            if (!DA.GetData(1, ref filename))
            {
                return;
            }
            IGH_GeometricGoo goo = null;
            DA.GetData(2, ref goo);
            Curve crv = null;
            // Used as the tolerance when the Tolerance input yields no value.
            GH_Number gnT = new GH_Number(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            DA.GetData(3, ref gnT);
            double tolerance = gnT.Value;
            Brep b = null;
            if (goo.CastTo(out crv))
            {
                // The copy is transformed, so the curve held upstream is left in place.
                crv = crv.DuplicateCurve();
                Plane p = Plane.WorldXY;
                if (!crv.TryGetPlane(out p, tolerance))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Curve provided is not planar");
                    return;
                }
                // A plane through X = 0 whose normal points along X, in either direction, is
                // accepted as already in place. Failing that, the plane must sit within tolerance
                // of Z = 0 with its normal along Z, or the solve stops with an error. Example: a
                // curve on Z = 0 goes on to the change of basis, while the same curve raised to Z
                // = 2 is rejected.
                if (Math.Abs(p.Origin.X) <= tolerance && p.ZAxis.IsParallelTo(Vector3d.XAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                { }
                else if (Math.Abs(p.Origin.Z) >= tolerance || p.ZAxis.IsParallelTo(Vector3d.ZAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Cuvre provided must either be parallel to YZ or XY plane");
                    return;
                }
                else
                    crv.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                // Only the first brep made from the curve is used; when none is made, b stays null
                // and is reported below.
                Brep[] breps = Brep.CreatePlanarBreps(crv);
                if (breps != null && breps.Length > 0)
                    b = breps[0];
            }
            else if (goo.CastTo(out b))
            {
                b = b.DuplicateBrep();
                Plane p = Plane.WorldXY;
                // Planarity and placement are judged from the first face alone.
                if (!b.Faces[0].TryGetPlane(out p, tolerance))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Brep provided at least one face must be planar");
                    return;
                }
                if (Math.Abs(p.Origin.X) <= tolerance && p.ZAxis.IsParallelTo(Vector3d.XAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                { }
                else if (Math.Abs(p.Origin.Z) >= tolerance || p.ZAxis.IsParallelTo(Vector3d.ZAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Brep provided must either be parallel to YZ or XY plane");
                    return;
                }
                else
                    b.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));

            }
            if (b == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No curve or brep provided");
                return;
            }
            // The CAD transform is applied only after the plane check and any remap.
            b.Transform(SolviFen.SolviFen.mXformFromCAD);
            TeklaProfile profile = new TeklaProfile(filename.Value, "", "", "", TeklaType.BEAM, CastUnitTypeEnum.PRECAST, IfcCardinalPointReference.DEFAULT);
            if (profile.TrySetFromGeometry(b, tolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians))
            {
                // Revert is read only after the profile builds; its value is passed to
                // BuildDescription and changes only the text, not the geometry checks.
                GH_Boolean gghRevert = new GH_Boolean(false);
                DA.GetData(4, ref gghRevert);
                string LIS = profile.BuildDescription(tolerance, gghRevert.Value);
                DA.SetData(0, LIS);
                string ff = Path.Combine(folder.Value, filename.Value);
                // Case-sensitive check: "slab" becomes "slab.lis3", while "slab.lis" becomes
                // "slab.lis.lis3".
                if (!ff.EndsWith(".lis3"))
                    ff += ".lis3";
                FlipFilePaths.Add(ff);
                FlipProfileTexts.Add(LIS);
                // The file is written here during the solve; baking writes it again from the
                // stored text.
                StreamWriter writer = File.CreateText(ff);
                if (writer != null)
                {
                    writer.Write(LIS);
                    writer.Close();
                }
            }
            else AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not create profile");
        }
        public override Guid ComponentGuid { get { return new Guid("A9F4FCB8-9C29-46DB-B748-7456830BE2DB"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.BitmapResource25; } }
        public override void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
            try
            {
                // Writes each stored text to its matching path. One exception ends the loop for
                // the remaining files and shows a single failure message.
                for (int i = 0; i < FlipProfileTexts.Count; i++)
                {
                    StreamWriter sw = File.CreateText(FlipFilePaths[i]);
                    if (sw == null)
                    {
                        MessageBox.Show("Could not save " + FlipFilePaths[i], "LIS Save Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue;
                    }
                    sw.Write(FlipProfileTexts[i]);
                    sw.Close();
                }
                int count = FlipProfileTexts.Count;
                valleBex.printMessage(count.ToString() + " LIS files saved");
            }
            catch(Exception) { MessageBox.Show("Write to files failed", "LIS Save Fail", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
        public override void ClearData()
        {
            // Emptying both lists together keeps their indices matched for the next solve.
            FlipProfileTexts.Clear(); FlipFilePaths.Clear();
            base.ClearData();
        }
    }
}
