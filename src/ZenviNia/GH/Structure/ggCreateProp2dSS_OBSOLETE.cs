/*
 * Hidden variant of the 2D design property component that takes the thickness as an integer and
 * has no cast unit type input. It follows the same cycle: a solve with a name creates a
 * Struct2DProp, adds it to the model, records its ID in mExistData and outputs it. ClearData
 * removes the recorded properties before the next solve.
 */
using System;
using Grasshopper.Kernel;
using ZenviNia.Structure;
using ZenviNia.Ifc;
using static ZenviNia.Ifc.IfcMaterialLayerSetUsage;
using ZenviNia.Structure.Props;
using System.Drawing;
using static ZenviNia.Ifc.IfcProfileDef;
using static ZenviNia.Ifc.IfcMaterialLayer;
using static ZenviNia.Structure.Collaboration;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH.Structure
{
    public class ggCreateProp2dSS_OBSOLETE : valroLixComp
    {
        public ggCreateProp2dSS_OBSOLETE() : base("ggCreateProp2dSS", "CP2DSS", "Create design 2d property.", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        public override void ClearData()
        { for (int i = 0; i < mExistData.Count; i++) { Struct2DProp p = ModelStore.Model.Data.Struct2DProps.RemoveByID(mExistData[i], false); } mExistData.Clear(); base.ClearData(); }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int index = pManager.AddIntegerParameter("Thickness", "T", "Thickness", GH_ParamAccess.item);
            // Name is optional; when it is missing, SolveInstance gives no output and adds nothing
            // to the model.
            int index1 = pManager.AddTextParameter("Name", "N", "Name of design property", GH_ParamAccess.item); pManager[1].Optional = true;
            pManager.AddTextParameter("Description", "D", "Description of design property", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Tag", "t", "Tag Value", GH_ParamAccess.item, "");
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GenericParam("Property Design", "PD", "2D Design Property"); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Integer gnT = null;
            if (!DA.GetData(0, ref gnT))
                return;
            ZenviNia.Structure.Props.Struct2DProp p = null;
            GH_String gsN = null, gsD;
            // Thickness must be present (checked above) and Name must be present here; only then
            // are Description and Tag read, both of which have registered defaults of an empty
            // string.
            if (DA.GetData(1, ref gsN))
            {
                gsD = new GH_String();
                DA.GetData(2, ref gsD);
                GH_String gsTag = new GH_String();
                DA.GetData(3, ref gsTag);
                p = new ZenviNia.Structure.Props.Struct2DProp(gnT.Value, gsN.Value, gsD.Value, gsTag.Value, true);
                ModelStore.Model.Data.Struct2DProps.Add(p);
            }
            if (p != null)
            {
                GH_Struct2dProp prop = new GH_Struct2dProp(p);
                mExistData.Add(p.ID);
                DA.SetData(0, prop);
            }
        }
        public override Guid ComponentGuid { get { return new Guid("7EB66E53-F9A8-461C-A599-37AB416A7B0B"); } }
        protected override Bitmap Icon { get { return Properties.Resources.BitmapResource17; } }
    }
}
