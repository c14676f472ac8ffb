/*
 * Gathers weld line settings from eleven inputs into one TEKLAWeldLineProperties value and outputs
 * it wrapped as GH_WeldLineProperties. Weld type, contour and finish come from integer parameters
 * whose choices are the names of the matching enums, and the integer read is cast to that enum.
 * Size, start and end orientation, angle, root gap and root face are multiplied by mScaleFromCAD
 * before use. Effective throat is passed on as read.
 */
using Grasshopper;
using ZenviNia.Structure.TEKLA;
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace ZenviNia.GH.Structure
{
    public class ssiTeklaWeldLineProperty : GH_Component
    {
        public ssiTeklaWeldLineProperty()
            : base("Add Tekla Weld LineProperty", "TekWeldLineProperty", "add to weld",
                "ZenviNia", ModelStore.SubCategory)
        { }
        public override GH_Exposure Exposure { get { return GH_Exposure.senary; } }
        #region Public Overrides
        /// <summary>
        /// SolveInstance reads these by position 0 to 10, so adding or reordering parameters here
        /// changes which value lands in which constructor argument.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("PartMark", "PartMark", "PartMark", GH_ParamAccess.item, "");
            // The default size is 0.006 expressed through mScaleToCAD; SolveInstance multiplies
            // whatever arrives by mScaleFromCAD.
            pManager.AddNumberParameter("Size", "Size", "", GH_ParamAccess.item, 0.006 * SolviFen.SolviFen.mScaleToCAD);
            // Integer parameter defaulting to 0 whose choices are the WeldType names; contour and
            // finish below are set up the same way.
            ParameterTeklaWeldType parTWT = new ParameterTeklaWeldType();
            parTWT.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer(0));
            valroLixBasic.setListString(parTWT, Enum.GetNames(typeof(TEKLAWeldLineProperties.WeldType)));
            pManager.AddParameter(parTWT, "Weld Type", "WeldType", "Weld Type", GH_ParamAccess.item);
            // Effective throat has no default value, unlike every other input here.
            pManager.AddNumberParameter("Effective throat", "Effective throat", "Effective throat", GH_ParamAccess.item);
            ParameterTeklaWeldContour parContour = new ParameterTeklaWeldContour();
            parContour.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer(0));
            pManager.AddParameter(parContour, "Weld Contour", "WeldContour", "Weld Contour", GH_ParamAccess.item);
            valroLixBasic.setListString(parContour, Enum.GetNames(typeof(TEKLAWeldLineProperties.WeldContour)));
            ParameterTeklaWeldFinish parWeldFinish = new ParameterTeklaWeldFinish();
            parWeldFinish.SetPersistentData(new Grasshopper.Kernel.Types.GH_Integer(0));
            valroLixBasic.setListString(parWeldFinish, Enum.GetNames(typeof(TEKLAWeldLineProperties.WeldFinish)));
            pManager.AddParameter(parWeldFinish, "Weld Finish", "Weld Finish", "Weld Finish", GH_ParamAccess.item);
            pManager.AddNumberParameter("Start Orientation", "Start Orientation", "Start Orientation", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("End Orientation", "End Orientation", "End Orientation", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Angle", "Angle", "Angle", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("RootGap", "RootGap", "RootGap", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("RootFace", "RootFace", "RootFace", GH_ParamAccess.item, 0.0);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { pManager.Register_GenericParam("WeldProperty", "Weld Property", "WeldProperty"); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Grasshopper.Kernel.Types.GH_Number ghStartOrientation = null;
            Grasshopper.Kernel.Types.GH_Number ghEndOrientation = null;
            Grasshopper.Kernel.Types.GH_Number gh_dAngle = new Grasshopper.Kernel.Types.GH_Number(0);
            Grasshopper.Kernel.Types.GH_Number gh_dRootGap = new Grasshopper.Kernel.Types.GH_Number(0);
            Grasshopper.Kernel.Types.GH_Number gh_dRootFace = new Grasshopper.Kernel.Types.GH_Number(0);
            Grasshopper.Kernel.Types.GH_String gh_name = null;
            TEKLAWeldLineProperties.WeldType wType = TEKLAWeldLineProperties.WeldType.NONE;
            TEKLAWeldLineProperties.WeldContour wContour = TEKLAWeldLineProperties.WeldContour.NONE;
            int indx = 0;
            TEKLAWeldLineProperties.WeldFinish weldFinish = TEKLAWeldLineProperties.WeldFinish.NONE;
            // The part mark is the only input whose absence stops the solve; it defaults to an
            // empty string, so a value is normally present.
            if (!DA.GetData(0, ref gh_name))
                return;
            Grasshopper.Kernel.Types.GH_Number gh_Size = null;
            DA.GetData(1, ref gh_Size);
            // One integer buffer serves all three enum inputs, each cast to its enum right after
            // reading.
            DA.GetData(2, ref indx);
            try { wType = (TEKLAWeldLineProperties.WeldType)indx; } catch (Exception) { }
            Grasshopper.Kernel.Types.GH_Number gh_throat = null;
            DA.GetData(3, ref gh_throat);
            DA.GetData(4, ref indx);
            try { wContour = (TEKLAWeldLineProperties.WeldContour)indx; } catch (Exception) { }
            DA.GetData(5, ref indx);
            try { weldFinish = (TEKLAWeldLineProperties.WeldFinish)indx; } catch (Exception) { }
            DA.GetData(6, ref ghStartOrientation);
            DA.GetData(7, ref ghEndOrientation);
            DA.GetData(8, ref gh_dAngle);
            DA.GetData(9, ref gh_dRootGap);
            DA.GetData(10, ref gh_dRootFace);
            // Argument order follows the constructor: name, scaled size, type, unscaled throat,
            // contour, finish, then the five scaled numbers.
            TEKLAWeldLineProperties wlp = new TEKLAWeldLineProperties(gh_name.Value, gh_Size.Value * SolviFen.SolviFen.mScaleFromCAD,
                wType, gh_throat.Value, wContour, weldFinish,
                ghStartOrientation.Value * SolviFen.SolviFen.mScaleFromCAD, ghEndOrientation.Value * SolviFen.SolviFen.mScaleFromCAD,
                gh_dAngle.Value * SolviFen.SolviFen.mScaleFromCAD, gh_dRootGap.Value * SolviFen.SolviFen.mScaleFromCAD, gh_dRootFace.Value * SolviFen.SolviFen.mScaleFromCAD);
            DA.SetData(0, new GH_WeldLineProperties(wlp));
        }
        /// <summary>
        /// Grasshopper matches saved instances to this GUID, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("f06c2379-961d-4909-9228-62e7b447884e");
        protected override Bitmap Icon => Properties.Resources.BitmapResource56;

        #endregion
    }
}
