/*
 * Builds a TEKLAWeldLineProperties value from a label, a size, three enum choices (weld type,
 * contour and finish) and a set of gap, offset and pitch numbers. It outputs that value as a
 * single GH_WeldLineProperties item. The enum inputs take integer indices, and the numeric inputs
 * other than Length are multiplied by mScaleFromCAD before the properties object is built.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure.TEKLA;

using System.Windows.Forms;

namespace ZenviNia.GH.Structure
{
    public class meldaLixWeldLineProperty : GH_Component
    {
        public meldaLixWeldLineProperty() : base(ModelStore.Prefix + "Tekla Weld Property", "TWeldProp", "Create Tekla weld line property", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.senary; }
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(valroLixBasic.LabelSt, "L", valroLixBasic.LabelSt, GH_ParamAccess.item, "");
            // The default size is 0.006 scaled by mScaleToCAD, so it appears in CAD units;
            // SolveInstance scales it back with mScaleFromCAD.
            pManager.AddNumberParameter(valroLixBasic.SizeSt, "S", valroLixBasic.SizeSt + "ize", GH_ParamAccess.item, 0.006 * SolviFen.SolviFen.mScaleToCAD);
            // Each enum input stores an integer index that defaults to 0 and is given the enum's
            // names from Enum.GetNames, which returns them in value order, so each index lines up
            // with the value it casts to.
            ParameterTeklaWeldType type = new ParameterTeklaWeldType();
            type.SetPersistentData(new GH_Integer(0));
            valroLixBasic.AddIndexedNamedValues(type, Enum.GetNames(typeof(TEKLAWeldLineProperties.WeldType)));
            int iType = pManager.AddParameter(type, "WeldType", "Ty", "WeldType", GH_ParamAccess.item);
            pManager.AddNumberParameter("Length", "L", "Length", GH_ParamAccess.item);
            ParameterTeklaWeldContour iCont = new ParameterTeklaWeldContour();
            iCont.SetPersistentData(new GH_Integer(0));
            pManager.AddParameter(iCont, "Contour", "Ct", "Contour", GH_ParamAccess.item);
            valroLixBasic.AddIndexedNamedValues(iCont, Enum.GetNames(typeof(TEKLAWeldLineProperties.WeldContour)));
            ParameterTeklaWeldFinish iFinish = new ParameterTeklaWeldFinish();
            iFinish.SetPersistentData(new GH_Integer(0));
            valroLixBasic.AddIndexedNamedValues(iFinish, Enum.GetNames(typeof(TEKLAWeldLineProperties.WeldFinish)));
            pManager.AddParameter(iFinish, "Finish", "Fn", "Finish", GH_ParamAccess.item);

            pManager.AddNumberParameter(valroLixBasic.GapSt, "G", valroLixBasic.GapSt, GH_ParamAccess.item, 0);
            pManager.AddNumberParameter(valroLixBasic.OffsetSt, "L", valroLixBasic.OffsetSt, GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Weld " + valroLixBasic.OffsetSt, "Fn", "Weld " + valroLixBasic.OffsetSt, GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Pitch " + valroLixBasic.StaggerLengthSt, "Ty", "Pitch " + valroLixBasic.StaggerLengthSt, GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Pitch " + valroLixBasic.OffsetSt, "O2", "Pitch " + valroLixBasic.OffsetSt, GH_ParamAccess.item, 0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam(valroLixBasic.WeldLinePropertySt, "WLP", valroLixBasic.WeldLinePropertySt);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_String labelS = null;
            // Nothing is output unless the label can be read; the label defaults to an empty
            // string, so an unconnected label input still produces a result.
            if (DA.GetData(0, ref labelS))
            {
                // The weld offset and both pitch inputs start at zero, so they keep 0 if their
                // data cannot be read; the other numbers are read from their inputs.
                GH_Number gS = null, oneS = null, oneGS = null, oneLS = null, oneOS = new GH_Number(0), twoLS = new GH_Number(0), twoOS = new GH_Number(0);
                int iType = 0, iCont = 0, iFinish = 0;
                DA.GetData(1, ref gS);
                // Indices 2, 4 and 5 are integer indices that are cast directly to WeldType,
                // WeldContour and WeldFinish below.
                DA.GetData(2, ref iType);
                TEKLAWeldLineProperties.WeldType type = TEKLAWeldLineProperties.WeldType.NONE;
                try { type = (TEKLAWeldLineProperties.WeldType)iType; }
                catch (Exception) { }
                DA.GetData(3, ref oneLS);

                DA.GetData(4, ref iCont);
                TEKLAWeldLineProperties.WeldContour contour = TEKLAWeldLineProperties.WeldContour.NONE;
                try { contour = (TEKLAWeldLineProperties.WeldContour)iCont; }
                catch (Exception) { }
                DA.GetData(5, ref iFinish);
                TEKLAWeldLineProperties.WeldFinish finish = TEKLAWeldLineProperties.WeldFinish.NONE;
                try { finish = (TEKLAWeldLineProperties.WeldFinish)iFinish; }
                catch (Exception) { }
                DA.GetData(6, ref oneGS);
                DA.GetData(7, ref oneS);
                DA.GetData(8, ref oneOS);
                DA.GetData(9, ref twoLS);
                DA.GetData(10, ref twoOS);
                // Argument order follows the input order. Length (oneLS) is passed unchanged,
                // while size, gap, offset, weld offset and both pitch values are multiplied by
                // mScaleFromCAD.
                var temp = new GH_WeldLineProperties(new TEKLAWeldLineProperties(labelS.Value, gS.Value * SolviFen.SolviFen.mScaleFromCAD, type, oneLS.Value, contour, finish, oneGS.Value * SolviFen.SolviFen.mScaleFromCAD, oneS.Value * SolviFen.SolviFen.mScaleFromCAD, oneOS.Value * SolviFen.SolviFen.mScaleFromCAD, twoLS.Value * SolviFen.SolviFen.mScaleFromCAD, twoOS.Value * SolviFen.SolviFen.mScaleFromCAD));
                DA.SetData(0, temp);
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{1E25C88F-8965-424f-95F6-D7168577D4AC}"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.BitmapResource56; }
        }
    }
}
