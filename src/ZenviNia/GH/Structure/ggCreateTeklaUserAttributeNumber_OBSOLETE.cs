/*
 * Adds a floating-point user property directly to a part. Each solve appends a TEKLAUserProperty
 * to the part's UserProperties, tags it with a new Guid and returns a text line of part name,
 * property name and value joined by a separator string. The tag and the owning part are kept in
 * two parallel lists. ClearData uses them to find and remove the properties this component added,
 * then empties the lists before base.ClearData.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaUserAttributeNumber_OBSOLETE : valroLixComp
    {
        public ggCreateTeklaUserAttributeNumber_OBSOLETE() : base(ModelStore.Prefix + StringResources.LookupString(13926), StringResources.LookupString(12921), StringResources.LookupString(12913), ModelStore.Category, ModelStore.SubCategory) { }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int p = pManager.AddGeometryParameter(StringResources.LookupString(13279), StringResources.LookupString(13185), StringResources.LookupString(13191), GH_ParamAccess.item);
            pManager.AddTextParameter(StringResources.LookupString(13244), StringResources.LookupString(13239), StringResources.LookupString(13237), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringResources.LookupString(13137), StringResources.LookupString(13131), StringResources.LookupString(13137), GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddTextParameter(StringResources.LookupString(13129), StringResources.LookupString(13083), StringResources.LookupString(13081), GH_ParamAccess.item); }
        /// <summary>
        /// Entry i holds the PropertyId of a property added to the part at entry i of m_parent_obj;
        /// the two lists grow together and are cleared together.
        /// </summary>
        List<Guid> m_old_options = new List<Guid>();
        List<TEKLAPart> m_parent_obj = new List<TEKLAPart>();
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Part p = null;
            if (DA.GetData(0, ref p))
            {
                string n = "";
                double v = 0;
                if (!DA.GetData(1, ref n) || !DA.GetData(2, ref v) || string.IsNullOrEmpty(n))
                    return;
                TEKLAUserProperty upr = new TEKLAUserProperty(n, v);
                p.Value.UserProperties.Add(upr);
                // ClearData matches on this Guid, so each added property gets a new one even when
                // the name and value repeat.
                upr.PropertyId = Guid.NewGuid();
                m_old_options.Add(upr.PropertyId);
                m_parent_obj.Add(p.Value);
                // v.ToString() uses the current culture, so 2.5 may appear as "2,5" where a comma
                // is the decimal mark.
                DA.SetData(0, p.Value.Name + StringResources.LookupString(13112) + n + StringResources.LookupString(13112) + v.ToString());
            }
        }
        public override void ClearData()
        {
            for (int i = 0; i < m_old_options.Count; ++i)
            {
                TEKLAPart tp = m_parent_obj[i];
                Guid g = m_old_options[i];
                // Matching by PropertyId instead of a stored index stays correct when other
                // properties changed in between. With [X, P, Y], where P is recorded, index 1 is
                // removed and the scan stops; if nothing matches, the part keeps its properties.
                for (int j = 0; j < tp.UserProperties.Count; ++j)
                {
                    if (tp.UserProperties[j].PropertyId == g)
                    {
                        tp.UserProperties.RemoveAt(j);
                        break;
                    }
                }
            }
            m_old_options.Clear(); m_parent_obj.Clear();
            base.ClearData();
        }

        public override Guid ComponentGuid => new Guid(StringResources.LookupString(11486));
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource10;
    }
}
