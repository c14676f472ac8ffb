/*
 * Keeps per-database caches that turn structural property records into IFC material, beam, slab
 * and plate type objects. Materials are shared by name, and beam types are created once per
 * property ID. Layered types are rebuilt on each call and filed under slab or plate by the first
 * letter of the material name. All objects are created against the single DatabaseIfc passed to
 * the constructor.
 */
using ZenviNia.Ifc;
using ZenviNia.Structure.Props;
using System.Collections.Generic;

namespace ZenviNia.Structure
{
    public class FactoryIfc
    {
        /// <summary>
        /// Keyed by exact material name (ordinal, case-sensitive), so "Steel" and "steel" become
        /// two separate materials.
        /// </summary>
        private Dictionary<string, IfcMaterial> mapMat = new Dictionary<string, IfcMaterial>();
        private Dictionary<int, IfcBeamType> mapBeamType = new Dictionary<int, IfcBeamType>();
        private DatabaseIfc m_db;
        /// <summary>
        /// Written only by CreateLayeredType; a property ID lands in this map or in slabTypesById,
        /// depending on its material name.
        /// </summary>
        internal Dictionary<int, IfcPlateType> plateTypesById = new Dictionary<int, IfcPlateType>();
        internal Dictionary<int, IfcSlabType> slabTypesById = new Dictionary<int, IfcSlabType>();
        internal FactoryIfc(DatabaseIfc db)
        {
            m_db = db;
        }

        internal void CreateLayeredType(Struct2DProp plate)
        {
            IfcMaterial mat;
            string name = plate.mMaterialName;

            // Shares one IfcMaterial per name with GetOrCreateMaterial, because both use mapMat.
            if (!mapMat.TryGetValue(name, out mat))
                mapMat[name] = mat = new IfcMaterial(m_db, name);
            IfcMaterialLayerSet ls = new IfcMaterialLayerSet(new IfcMaterialLayer(mat, plate.mThickness, plate.m_type), plate.m_type);
            // Names starting with "C" or "F" (case-sensitive) become FLOOR slab types; every other
            // name, such as "S235", becomes a user-defined plate type. A repeated plate.ID
            // replaces the earlier entry.
            if ((name.StartsWith("C") || name.StartsWith("F")))
                slabTypesById[plate.ID] = new IfcSlabType(plate.m_type, ls, IfcSlabTypeEnum.FLOOR);
            else
                plateTypesById[plate.ID] = new IfcPlateType(plate.m_type, ls, IfcPlateTypeEnum.USERDEFINED);
        }

        internal IfcMaterial GetOrCreateMaterial(string s)
        {
            IfcMaterial m;
            if (mapMat.TryGetValue(s, out m) == false)
                mapMat[s] = m = new IfcMaterial(m_db, s);
            return m;
        }
        /// <summary>
        /// Returns the cached type for a property ID even if the property's fields have changed
        /// since the first call.
        /// </summary>
        internal IfcBeamType GetOrCreateBeamType(StructPropSec prop)
        {
            IfcBeamType beamType;
            if (mapBeamType.TryGetValue(prop.ID, out beamType))
                return beamType;
            IfcMaterial material = GetOrCreateMaterial(prop.mMaterialName);
            IfcMaterialProfile profile = prop.GetMaterialProfile(m_db, material);
            // With no profile, the type is built from the database and name alone, so it carries
            // no material profile.
            if (profile == null)
                beamType = new IfcBeamType(m_db, prop.m_type, IfcBeamTypeEnum.NOTDEFINED);
            else
                beamType = new IfcBeamType(prop.m_type, profile, IfcBeamTypeEnum.NOTDEFINED);
            mapBeamType[prop.ID] = beamType;
            return beamType;
        }
    }
}
