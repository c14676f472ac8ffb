/*
 * Builds a Tekla profile section with a fixed BEAM type and PRECAST cast unit from a profile
 * string, material, name, guid and insert point. It adds the section to ModelStore.Model and
 * outputs it as SectionGoo. IDs of added sections go into mExistData, so ClearData can remove them
 * from the model before the base class clears its data.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using TEKLA = ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreatePropertyBeamSS_OBSOLETE : valroLixComp
    {
        public ggCreatePropertyBeamSS_OBSOLETE() : base(ModelStore.Prefix + "Create Tekla Property Beam SS", "PBTe", StringResources.LookupString(25490), ModelStore.Category, ModelStore.SubCategory) { }
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        public override void ClearData()
        {
            for (int i = 0; i < mExistData.Count; i++)
            {
                // RemoveByID is called for each recorded ID in the order they were added. The list
                // is then emptied so a later clear does not repeat the removals.
                StructPropSec s = ModelStore.Model.Data.Sections.RemoveByID(mExistData[i], false);
            }
            mExistData.Clear();
            base.ClearData();
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Profile", "P", "Profile of Beam", GH_ParamAccess.item);
            pManager.AddTextParameter("Material", "M", "Material of Beam", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "Name", GH_ParamAccess.item, "Unknown");
            pManager.AddTextParameter("Guid", "GUID", "Guid", GH_ParamAccess.item, "");

            ParameterInsertPoint param = new ParameterInsertPoint();
            // The insert point input carries the persistent value 6 as its default. The enum names
            // are attached as indexed named values before the parameter is registered.
            param.PersistentData.Append(new Grasshopper.Kernel.Types.GH_Integer(6));
            valroLixBasic.AddIndexedNamedValues(param, Enum.GetNames(typeof(InsertPoint)));
            pManager.AddParameter(param, "InsertPoint", "IP", "Structural Element InsertPoint", GH_ParamAccess.item);

            // Material and Name are optional. Guid defaults to an empty string and the insert
            // point to its persistent value.
            pManager[1].Optional = pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGenericParameter("BeamType", "BT", "Structural Element BeamType", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            String strProfile = "", strMat = "", strName = "", strGuid = "";
            InsertPoint ip = InsertPoint.MID;
            int iIndex = 0;
            if (DA.GetData(0, ref strProfile))
            {
                // Only profile text beginning with GGLinearPropertySimple is parsed. When Parse
                // returns null, the raw text is kept.
                if (strProfile.StartsWith("GGLinearPropertySimple"))
                {
                    StructBaseProperties sp = StructBaseProperties.Parse(strProfile);
                    if (sp != null)
                        strProfile = sp.ToString();
                }

                DA.GetData(1, ref strMat);
                DA.GetData(2, ref strName);
                DA.GetData(3, ref strGuid);
                ip = InsertPoint.MID;
                // With no value on input 4, iIndex keeps its initial 0, and the cast gives the
                // InsertPoint member numbered 0 rather than the MID set just above.
                DA.GetData(4, ref iIndex);
                try { ip = (InsertPoint)iIndex; }
                catch (Exception ) { ip = InsertPoint.MID; }
                // Beam type and cast unit are fixed to BEAM and PRECAST. Only the insert point
                // comes from the inputs.
                StructPropSec sp1 = new TEKLA.TeklaProfile(strProfile, strMat, strName, strGuid, TEKLA.TEKLABeam.TeklaType.BEAM, TEKLA.TEKLAPart.CastUnitTypeEnum.PRECAST, StructPropSec.convert(ip));
                if (sp1 != null)
                {
                    ModelStore.Model.Data.Sections.Add(sp1);
                    SectionGoo goo = new SectionGoo(sp1);
                    // The ID is recorded after Add, so ClearData removes this section at the next
                    // clear.
                    mExistData.Add(sp1.ID);
                    DA.SetData(0, goo);
                }
            }
        }
        public override Guid ComponentGuid { get { return new Guid("C1961D5E-40EA-41F2-B881-F69B892288A4"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource25; } }
    }
}
