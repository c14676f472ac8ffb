/*
 * Builds a Tekla profile section from text and enum inputs, adds it to the shared ModelStore.Model
 * section list and outputs it as a SectionGoo. Each solve records the new section's ID in
 * mExistData. ClearData removes every recorded ID from the model before clearing base data, so
 * solving again replaces sections instead of adding more.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ZenviNia.Ifc;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using TEKLA = ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateProfileBeam : valroLixComp
    {
        public ggCreateProfileBeam() : base(ModelStore.Prefix + "Create Tekla Profile Beam", "Profile Beam", StringResources.LookupString(29443), ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        public override void ClearData()
        {
            // The sections added by the last solve are taken out of the model, then the ID list is
            // emptied before the base class clears its own data.
            for (int i = 0; i < mExistData.Count; i++)
            {
                StructPropSec s = ModelStore.Model.Data.Sections.RemoveByID(mExistData[i], false);
            }
            mExistData.Clear();
            base.ClearData();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Registration order fixes the input indices read in SolveInstance: 0 is the text read
            // into strType, 1 depth, 2 name, 3 guid, 4 Tekla beam type and 5 cast unit type.
            int index = 0;
            index = pManager.AddTextParameter("Width", "W", "Constant Width of Beam", GH_ParamAccess.item);
            index = pManager.AddTextParameter("Depth", "D", "Constant Depth of Beam", GH_ParamAccess.item);
            index = pManager.AddTextParameter("Name", "N", "Name", GH_ParamAccess.item, "Unknown");
            index = pManager.AddTextParameter("Guid", "GUID", "Guid", GH_ParamAccess.item, "");
            string[] s1 = Enum.GetNames(typeof(TEKLA.TEKLABeam.TeklaType));
            index = pManager.AddIntegerParameter("TeklaType", "TT", "Specification of Tekla Structure Beam" + valroLixBasic.JoinIndexedItems(s1), GH_ParamAccess.item, (int)TEKLA.TEKLABeam.TeklaType.BEAM);
            valroLixBasic.AddIndexedNamedValues(pManager[index] as Param_Integer, s1);
            s1 = Enum.GetNames(typeof(TEKLA.TEKLAPart.CastUnitTypeEnum));
            // This input lists the CastUnitTypeEnum names, but its default is the integer of
            // TeklaType.BEAM, which SolveInstance reads as a CastUnitTypeEnum value.
            index = pManager.AddIntegerParameter("TeklaType", "TT", "Specification of Tekla Structure Beam" + valroLixBasic.JoinIndexedItems(s1), GH_ParamAccess.item, (int)TEKLA.TEKLABeam.TeklaType.BEAM);
            valroLixBasic.AddIndexedNamedValues(pManager[index] as Param_Integer, s1);
            // Depth, Name and Guid may stay unconnected. Input 0 stays required, and inputs 4 and
            // 5 always have defaults.
            pManager[1].Optional = pManager[2].Optional = pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGenericParameter("BeamType", "BT", "Structural Element Beam Type", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string strDepth = "", strName = "", strGuid = "";
            string strType = "";
            int iIdx = 0;
            if (DA.GetData(0, ref strType))
            {
                // Text starting with the looked-up prefix is treated as serialized properties. A
                // successful Parse replaces it with the object's ToString form, while a null
                // result keeps the text unchanged.
                if (strType.StartsWith(StringResources.LookupString(24113)))
                {
                    StructBaseProperties sp = StructBaseProperties.Parse(strType);
                    if (sp != null)
                        strType = sp.ToString();
                }
                DA.GetData(1, ref strDepth);
                DA.GetData(2, ref strName);
                DA.GetData(3, ref strGuid);
                TEKLA.TEKLABeam.TeklaType t = TEKLA.TEKLABeam.TeklaType.BEAM;
                // Casting an int to an enum does not range-check in C#, so an index outside
                // TeklaType is kept as an unnamed value. BEAM remains only when input 4 has no
                // data.
                if (DA.GetData(4, ref iIdx))
                {
                    try { t = (TEKLA.TEKLABeam.TeklaType)iIdx; }
                    catch (Exception ) { }
                }

                TEKLA.TEKLAPart.CastUnitTypeEnum cast = TEKLA.TEKLAPart.CastUnitTypeEnum.PRECAST;
                if (DA.GetData(5, ref iIdx))
                {
                    try { cast = (TEKLA.TEKLAPart.CastUnitTypeEnum)iIdx; }
                    catch (Exception ) { }
                }
                // The cardinal point is fixed to MID. The text from input 0 becomes the profile
                // argument and input 1 the second string argument.
                StructPropSec sp1 = new TEKLA.TeklaProfile(strType, strDepth, strName, strGuid, t, cast, IfcCardinalPointReference.MID);
                // The section is added to the shared model before its ID is recorded, so ClearData
                // only removes sections that were actually added.
                ModelStore.Model.Data.Sections.Add(sp1);
                SectionGoo goo = new SectionGoo(sp1);
                // The ID is recorded so that ClearData can remove every section this component
                // added.
                mExistData.Add(sp1.ID);
                DA.SetData(0, goo);
            }
        }
        public override Guid ComponentGuid { get { return new Guid("86226C47-CB1E-4CB5-A7C2-506FB73651C4"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource25; } }
    }
}
