/*
 * Builds a Tekla profile section from a profile string, material, name, guid, insert point, beam
 * type and cast unit type, adds it to ModelStore.Model and outputs it as SectionGoo. It records
 * each added section ID in mExistData and removes them all in ClearData before the base data is
 * cleared. The insert point, beam type and cast unit inputs use custom parameter types seeded with
 * persistent default values.
 */
using System;
using Grasshopper.Kernel;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using TEKLA = ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreatePropertyBeamSS2_OBSOLETE : valroLixComp
    {
        public ggCreatePropertyBeamSS2_OBSOLETE() : base(ModelStore.Prefix + "Create Tekla Property Beam SS2", "PBTe", StringResources.LookupString(27275), ModelStore.Category, ModelStore.SubCategory) { }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while instances already placed in a
        /// definition still load.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        public override void ClearData()
        {
            // Every recorded ID is removed from the model's sections before the list is emptied,
            // so the next solve starts without this component's earlier sections.
            for (int i = 0; i < mExistData.Count; i++)
            {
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
            // The insert point default, the persistent value 6, is stored in the parameter itself
            // rather than passed to AddParameter.
            ParameterInsertPoint param = new ParameterInsertPoint();
            param.PersistentData.Append(new Grasshopper.Kernel.Types.GH_Integer(6));
            pManager.AddParameter(param, "InsertPoint", "IP", "Structural Element InsertPoint", GH_ParamAccess.item);
            valroLixBasic.AddIndexedNamedValues(param, Enum.GetNames(typeof(InsertPoint)));
            ParameterTeklaBeamType param1 = new ParameterTeklaBeamType();
            param1.PersistentData.Append(new Grasshopper.Kernel.Types.GH_Integer((int)TEKLA.TEKLABeam.TeklaType.BEAM));
            valroLixBasic.AddIndexedNamedValues(param1, Enum.GetNames(typeof(TEKLA.TEKLABeam.TeklaType)));
            pManager.AddParameter(param1, "TeklaType", "TT", "Specification of Tekla Structure Beam", GH_ParamAccess.item);
            ParameterTeklaCastUnitType param2 = new ParameterTeklaCastUnitType();
            param2.PersistentData.Append(new Grasshopper.Kernel.Types.GH_Integer((int)TEKLA.TEKLAPart.CastUnitTypeEnum.PRECAST));
            valroLixBasic.AddIndexedNamedValues(param2, Enum.GetNames(typeof(TEKLA.TEKLAPart.CastUnitTypeEnum)));
            // Both enum inputs share the nickname TT. The cast unit input defaults to PRECAST
            // through its persistent data.
            pManager.AddParameter(param2, "TeklaUnitType", "TT", "Specification of Tekla Structure Beam", GH_ParamAccess.item);
            // Only Material and Name are optional. Guid has a default, and the three enum inputs
            // carry persistent data.
            pManager[1].Optional = pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGenericParameter("BeamType", "BT", "Structural Element Beam Type", GH_ParamAccess.item); }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            String strProfile = "", strMat = "", strName = "", strGuid = "";
            InsertPoint ip = InsertPoint.MID;
            int iIndex = 0;
            // Without a profile string on input 0, nothing is added to the model and nothing is
            // output.
            if (DA.GetData(0, ref strProfile))
            {
                // Only text with the StructPropSec: prefix is parsed back. A null Parse result
                // leaves the text as given.
                if (strProfile.StartsWith("StructPropSec:"))
                {
                    StructBaseProperties sp = StructBaseProperties.Parse(strProfile);
                    if (sp != null)
                        strProfile = sp.ToString();
                }

                DA.GetData(1, ref strMat);
                DA.GetData(2, ref strName);
                DA.GetData(3, ref strGuid);
                ip = InsertPoint.MID;
                // ip stays MID when input 4 has no data. Otherwise the index is cast to
                // InsertPoint.
                if (DA.GetData(4, ref iIndex))
                {
                    try { ip = (InsertPoint)iIndex; }
                    catch (Exception) { ip = InsertPoint.MID; }
                }
                TEKLA.TEKLABeam.TeklaType t = TEKLA.TEKLABeam.TeklaType.BEAM;
                // Unlike input 4, missing data on input 5 or 6 ends the solve early, before any
                // section is created or registered, so the output stays empty.
                if (!DA.GetData(5, ref iIndex))
                    return;
                try { t = (TEKLA.TEKLABeam.TeklaType)iIndex; }
                catch (Exception ) { }

                TEKLA.TEKLAPart.CastUnitTypeEnum cast = TEKLA.TEKLAPart.CastUnitTypeEnum.CAST_IN_PLACE;
                if (!DA.GetData(6, ref iIndex))
                    return;
                try { cast = (TEKLA.TEKLAPart.CastUnitTypeEnum)iIndex; }
                catch (Exception ) { }
                // StructPropSec.convert maps the InsertPoint value to the reference type that the
                // TeklaProfile constructor takes.
                StructPropSec sp1 = new TEKLA.TeklaProfile(strProfile, strMat, strName, strGuid, t, cast, StructPropSec.convert(ip));
                ModelStore.Model.Data.Sections.Add(sp1);
                SectionGoo goo = new SectionGoo(sp1);
                // The ID is recorded after Add, so ClearData removes exactly this section at the
                // next clear.
                mExistData.Add(sp1.ID);
                DA.SetData(0, goo);
            }
        }
        public override Guid ComponentGuid { get { return new Guid("AF30D86D-A962-4C61-B5B0-144A14F7962C"); } }
        protected override System.Drawing.Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource25; } }
    }
}
