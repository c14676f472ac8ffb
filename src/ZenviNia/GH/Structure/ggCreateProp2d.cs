/*
 * Grasshopper component that turns a thickness, name, description and tag into a 2D design
 * property, adds it to the shared model's Struct2DProps collection and outputs it wrapped in
 * GH_Struct2dProp. Each successful solve records the new property's ID in mExistData. ClearData
 * removes every recorded ID from the model, so the model holds only the properties made by this
 * component's latest run.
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
    public class ggCreateProp2d : valroLixComp
    {
        public ggCreateProp2d() : base("ggCreateProp2d", "CP2D", "Create design 2d property.", ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }
        public override void ClearData()
        { for (int i = 0; i < mExistData.Count; i++) { Struct2DProp p = ModelStore.Model.Data.Struct2DProps.RemoveByID(mExistData[i], false); } mExistData.Clear(); base.ClearData(); }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int index = pManager.AddNumberParameter("Thickness", "T", "Thickness", GH_ParamAccess.item);
            int index1 = pManager.AddTextParameter("Name", "N", "Name of design property", GH_ParamAccess.item); pManager[index1].Optional = true;
            pManager.AddTextParameter("Description", "D", "Description of design property", GH_ParamAccess.item);
            pManager.AddTextParameter("Tag", "t", "Tag Value", GH_ParamAccess.item, "");
            ParameterTeklaCastUnitType param = new ParameterTeklaCastUnitType();
            param.SetPersistentData(new GH_Integer(0));
            valroLixBasic.AddIndexedNamedValues(param, Enum.GetNames(typeof(ZenviNia.Structure.TEKLA.TEKLAPart.CastUnitTypeEnum)));
            pManager.AddParameter(param);
            // Description, Tag and the cast unit type (indices 2 to 4) are optional, as is Name
            // through index1; only Thickness is required, so a solve without a thickness stops
            // before anything is created.
            pManager[2].Optional = pManager[3].Optional = pManager[4].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.Register_GenericParam("Property Design", "PD", "2D Design Property"); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Number gnT = null;
            if (!DA.GetData(0, ref gnT))
                return;
            ZenviNia.Structure.Props.Struct2DProp p = null;
            GH_String gsN = null, gsD;
            // Without a name no property is created, p stays null and the output is left empty; no
            // runtime message is raised.
            if (DA.GetData(1, ref gsN))
            {
                // Pre-set to an empty string so an unconnected Description still passes a value to
                // the constructor.
                gsD = new GH_String("");
                DA.GetData(2, ref gsD);
                GH_String gsTag = new GH_String();
                DA.GetData(3, ref gsTag);
                // A property is added to the database on every solve; its ID is stored so
                // ClearData can remove it again.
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
        public override Guid ComponentGuid { get { return new Guid("EB88BBA9-855D-43A2-BAB7-1A84142CEE17"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.BitmapResource17; } }
    }
}
