/*
 * Grasshopper component that converts a planar curve or brep into a Tekla profile and writes its
 * LIS description to a file in a given folder. SolveInstance accepts geometry in the world YZ
 * plane, or in the world XY plane near Z = 0, which it remaps. It then applies the SolviFen CAD
 * transform and asks TeklaProfile to build the description. Each success outputs the text, writes
 * the file and appends the path and text to two parallel lists, which BakeGeometry writes again
 * and ClearData empties.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.IO;
using ZenviNia.Structure;
using ZenviNia.Structure.TEKLA;
using ZenviNia.Ifc;
using Grasshopper.Kernel.Types;
using ZenviNia.SolviFen;
using System.Windows.Forms;
using Rhino;
using static ZenviNia.Structure.TEKLA.TEKLABeam;
using static ZenviNia.Structure.TEKLA.TEKLAPart;

namespace ZenviNia.GH.Structure
{
    public class ggSaveLISProfile : valroLixComp
    {
        /// <summary>
        /// Parallel to FilePaths: entry i is the text written to FilePaths[i]. Both lists grow by
        /// one per successful solve and are emptied only by ClearData.
        /// </summary>
        internal List<string> ProfileTexts = new List<string>();
        internal List<string> FilePaths = new List<string>();
        public ggSaveLISProfile() : base("ggSaveLISProfile", "ggSaveLISProfile", "ggSaveLISProfile", ModelStore.Category, ModelStore.SubCategory)
        {
        }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder", "F", "Folder to save LIS", GH_ParamAccess.item);
            pManager.AddTextParameter("Filename", "N", "Filename", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Geometry", "F", "Profile Geometry", GH_ParamAccess.item);
            // The default tolerance is read from the active Rhino document when the inputs are
            // registered.
            pManager.AddNumberParameter("Tolerance", "T", "Tolerance", GH_ParamAccess.item, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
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
            DA.GetData(1, ref filename);
            IGH_GeometricGoo goo = null;
            DA.GetData(2, ref goo);
            Curve crv = null;
            // Falls back to the document's absolute tolerance when the Tolerance input gives no
            // value.
            GH_Number gnT = new GH_Number(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            DA.GetData(3, ref gnT);
            double tolerance = gnT.Value;
            Brep b = null;
            if(goo.CastTo(out crv))
            {
                // Working on a copy keeps the transforms below from moving the geometry held by
                // the upstream component.
                crv = crv.DuplicateCurve();
                Plane p = Plane.WorldXY;
                if(!crv.TryGetPlane(out p, tolerance))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ggSaveLISProfile Cuvre provided is not planar");
                    return;
                }
                // IsParallelTo returns 1 or -1 for parallel or opposite vectors and 0 otherwise,
                // so either normal direction is accepted. A plane through X = 0 with its normal
                // along X is left as is. Otherwise the plane must have |Z| below tolerance and a
                // normal along Z, or the solve stops with an error. Example: a rectangle at Z = 0
                // goes on to the change of basis, while the same rectangle at Z = 5 is rejected.
                if (Math.Abs(p.Origin.X) <= tolerance && p.ZAxis.IsParallelTo(Vector3d.XAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                { }
                else if (Math.Abs(p.Origin.Z) >= tolerance || p.ZAxis.IsParallelTo(Vector3d.ZAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ggSaveLISProfile Cuvre provided must either be parallel to YZ or XY plane");
                    return;
                }
                else
                    crv.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                // Only the first planar brep is kept, so any further regions made from the curve
                // are dropped; if none is made, b stays null and the check below reports it.
                Brep[] breps = Brep.CreatePlanarBreps(crv);
                if (breps != null && breps.Length > 0)
                    b = breps[0];
            }
            else if(goo.CastTo(out b))
            {
                b = b.DuplicateBrep();
                Plane p = Plane.WorldXY;
                // Only the first face is tested for planarity and placement; other faces are not
                // checked.
                if (!b.Faces[0].TryGetPlane(out p, tolerance))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ggSaveLISProfile Brep provided at least one face must be planar");
                    return;
                }
                if (Math.Abs(p.Origin.X) <= tolerance && p.ZAxis.IsParallelTo(Vector3d.XAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) != 0)
                { }
                else if (Math.Abs(p.Origin.Z) >= tolerance || p.ZAxis.IsParallelTo(Vector3d.ZAxis, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians) == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ggSaveLISProfile Brep provided must either be parallel to YZ or XY plane");
                    return;
                }
                else
                    b.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));

            }
            if (b == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ggSaveLISProfile No curve or brep provided");
                return;
            }
            // Applied after the plane check, so both accepted orientations get the same CAD
            // transform before the profile reads them.
            b.Transform(SolviFen.SolviFen.mXformFromCAD);
            TeklaProfile profile = new TeklaProfile(filename.Value, "", "", "", TeklaType.BEAM, CastUnitTypeEnum.PRECAST, IfcCardinalPointReference.MID);
            if (profile.TrySetFromGeometry(b, tolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians))
            {
                string LIS = profile.BuildDescription(tolerance, false);
                DA.SetData(0, LIS);
                string ff = Path.Combine(folder.Value, filename.Value);
                // The check is case sensitive: "beam" becomes "beam.lis", and "beam.LIS" becomes
                // "beam.LIS.lis".
                if (!ff.EndsWith(".lis"))
                    ff += ".lis";
                FilePaths.Add(ff);
                ProfileTexts.Add(LIS);

                // The file is written on every successful solve, not only on bake.
                StreamWriter writer = File.CreateText(ff);
                if (writer != null)
                {
                    writer.Write(LIS);
                    writer.Close();
                }
            }
            else AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ggSaveLISProfile could not create profile");
        }
        public override Guid ComponentGuid { get { return new Guid("32930488-C908-47F1-9089-888EB13964D7"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.BitmapResource25; } }
        public override void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
            try
            {
                // Rewrites each collected file from its stored text. An exception on one file ends
                // the loop, so later files are skipped, and one generic message is shown.
                for (int i = 0; i < ProfileTexts.Count; i++)
                {
                    StreamWriter sw = File.CreateText(FilePaths[i]);
                    if (sw == null)
                    {
                        MessageBox.Show("Could not save " + FilePaths[i], "Profile Save Fail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        continue;
                    }
                    sw.Write(ProfileTexts[i]);
                    sw.Close();
                }
                int count = ProfileTexts.Count;
                valleBex.printMessage(count.ToString() + " LIS files saved");
            }
            catch (Exception) { MessageBox.Show("Write to files failed", "Profile Save Fail", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
        public override void ClearData()
        {
            ProfileTexts.Clear(); FilePaths.Clear();
            base.ClearData();
        }
    }
}
