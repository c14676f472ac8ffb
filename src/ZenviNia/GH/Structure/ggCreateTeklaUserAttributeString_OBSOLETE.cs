/*
 * Adds a text user property directly to a part. Each solve appends a TEKLAUserProperty to the
 * part's UserProperties, tags it with a new Guid and returns the part name, property name and
 * value joined by a separator string. The tag and the owning part are kept in two parallel lists.
 * ClearData uses them to remove exactly the properties this component added, then empties the
 * lists before base.ClearData.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using ZenviNia.Structure.TEKLA;

namespace ZenviNia.GH.Structure
{
    public class ggCreateTeklaUserAttributeString_OBSOLETE : valroLixComp
    {
        public ggCreateTeklaUserAttributeString_OBSOLETE() : base(ModelStore.Prefix + StringResources.LookupString(13615), StringResources.LookupString(14051), StringResources.LookupString(13976), ModelStore.Category, ModelStore.SubCategory) { }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            int p = pManager.AddGeometryParameter(StringResources.LookupString(13025), StringResources.LookupString(12936), StringResources.LookupString(12961), GH_ParamAccess.item);
            pManager.AddTextParameter(StringResources.LookupString(12892), StringResources.LookupString(12915), StringResources.LookupString(12816), GH_ParamAccess.item);
            pManager.AddTextParameter(StringResources.LookupString(12860), StringResources.LookupString(12854), StringResources.LookupString(12860), GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddTextParameter(StringResources.LookupString(12852), StringResources.LookupString(13268), StringResources.LookupString(11836), GH_ParamAccess.item); }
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
                string v = "";
                // Unlike the numeric variants, an empty text value is also rejected, so a property
                // is added only when both the name and the value hold text.
                if (!DA.GetData(1, ref n) || !DA.GetData(2, ref v) || string.IsNullOrEmpty(n) || string.IsNullOrEmpty(v))
                    return;
                TEKLAUserProperty upr = new TEKLAUserProperty(n, v);
                p.Value.UserProperties.Add(upr);
                // ClearData matches on this Guid, so two properties with the same name and value
                // can still be told apart.
                upr.PropertyId = Guid.NewGuid();
                m_old_options.Add(upr.PropertyId);
                m_parent_obj.Add(p.Value);
                DA.SetData(0, p.Value.Name + StringResources.LookupString(11139) + n + StringResources.LookupString(11139) + v);
            }
        }
        public override void ClearData()
        {
            for (int i = 0; i < m_old_options.Count; ++i)
            {
                TEKLAPart tp = m_parent_obj[i];
                Guid g = m_old_options[i];
                // Matching by PropertyId instead of a stored index stays correct when other
                // properties were added or removed in the meantime. Only the first match is
                // removed; if none is found, the part is left as it is.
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

        public override Guid ComponentGuid => new Guid(StringResources.LookupString(11195));
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource10;
    }
}
