/*
 * Defines a hidden persistent Grasshopper parameter holding GH_Part values; its set-one prompt
 * stores a fresh GH_Part, and its set-multiple prompt does nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
namespace ZenviNia.GH.Structure
{  
    public class ParamGHPart : GH_PersistentParam<GH_Part>
    {
        public ParamGHPart() : base(new GH_InstanceDescription(StringResources.LookupString(14262), StringResources.LookupString(14249), StringResources.LookupString(14262), ModelStore.Category, ModelStore.SubCategory)){ }
        public override Guid ComponentGuid => new Guid(StringResources.LookupString(14161));
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BitmapResource71;
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected List<GH_Part> m_old_options = new List<GH_Part>();
        protected void Menu_LoftOptionsClosed(object sender, EventArgs e) { m_old_options.Clear(); }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Part> values)
        {
            // Returning cancel leaves the stored values unchanged, so the set-multiple menu entry
            // has no effect on this parameter.
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Part value)
        {
            // No user interaction takes place: a default-constructed GH_Part is stored and
            // reported as a success.
            value = new GH_Part();
            return GH_GetterResult.success;
        }
    }
}
