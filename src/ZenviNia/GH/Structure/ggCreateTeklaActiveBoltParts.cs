/*
 * Packs ten boolean inputs into a bolt-active value for Tekla bolt groups and outputs it. The
 * first input is required, and the solution stops without output if it is missing. Every input
 * defaults to true, so an unconnected component yields a value with all flags set.
 */
using System;

using Grasshopper;
using Grasshopper.Kernel;

using Rhino.Geometry;
using ZenviNia.Structure.TEKLA;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaActiveBoltParts : valroLixComp
    {

        public ggCreateTeklaActiveBoltParts()
          : base(ModelStore.Prefix + "CreateTeklaActiveParts", "cTAP", "Create Tekla Bolt Active Parts", ModelStore.Category,
                ModelStore.SubCategory)
        {
        }
        /// <summary>
        /// Senary exposure puts the component in the sixth group of its sub-category panel.
        /// </summary>
        public override Grasshopper.Kernel.GH_Exposure Exposure { get { return GH_Exposure.senary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Instance", "I", "Instance", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("RotatedGround", "RG", "RotatedGround", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Hole1", "H1", "Hole1", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Hole2", "H2", "Hole2", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Hole3", "H3", "Hole3", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Hole4", "H4", "Hole4 - Only valid if Instance or RotatedGround is true", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Hole5", "H5", "Hole5 - Only valid if Instance or RotatedGround is true", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Hole6", "H6", "Hole6 - Only valid if Instance or RotatedGround is true", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Hole7", "H7", "Hole7 - Only valid if Instance or RotatedGround is true", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Hole8", "H8", "Hole8 - Only valid if Instance or RotatedGround is true", GH_ParamAccess.item, true);

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GenericParam("BoltPartial", "BP", "BoltPartial"); }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Boolean onGround = null;
            // Only this input is checked; the other nine are read without testing the return value
            // and rely on their default of true.
            if (!DA.GetData(0, ref onGround)) return;

            GH_Boolean rotatedGround = null;
            DA.GetData(1, ref rotatedGround);
            GH_Boolean hole1 = null;
            DA.GetData(2, ref hole1);
            GH_Boolean hole2 = null;
            DA.GetData(3, ref hole2);
            GH_Boolean hole3 = null;
            DA.GetData(4, ref hole3);
            GH_Boolean hole4 = null;
            DA.GetData(5, ref hole4);
            GH_Boolean hole5 = null;
            DA.GetData(6, ref hole5);
            GH_Boolean hole6 = null;
            DA.GetData(7, ref hole6);
            GH_Boolean hole7 = null;
            DA.GetData(8, ref hole7);
            GH_Boolean hole8 = null;
            DA.GetData(9, ref hole8);
            // The constructor takes the flags in the order Instance, RotatedGround, Hole4 to
            // Hole8, then Hole1 to Hole3. Hole1 is therefore the eighth boolean argument, not the
            // third. Keep this order if inputs are added or reordered.
            GH_BoltActive bap = new GH_BoltActive(new TEKLABoltGroup.TEKLABoltActive(onGround.Value, rotatedGround.Value,
                hole4.Value, hole5.Value, hole6.Value, hole7.Value, hole8.Value, hole1.Value, hole2.Value, hole3.Value));
            DA.SetData(0, bap);
        }
        /// <summary>
        /// Grasshopper uses this GUID to find the component in saved definitions, so changing it
        /// breaks files that already contain it.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("db58231c-fe42-4ded-84bf-6a8b940d0b9b"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource14; } }
    }
}
