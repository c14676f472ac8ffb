/*
 * Declares two abstract subclasses of ggGuidComp that add no members; each only forwards the name,
 * nickname, description, category and subcategory to the base constructor, giving two distinct
 * base types.
 */
using GH_IO.Serialization;
using ZenviNia.Ifc;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Windows.Forms;

namespace ZenviNia.GH
{
    /// <summary>
    /// valroLixCompStructureElement builds on this type.
    /// </summary>
    public abstract class ggGuidCompIFC : ggGuidComp
    {
        public ggGuidCompIFC(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
    }
    public abstract class ggGuidCompBCF : ggGuidComp
    {
        public ggGuidCompBCF(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory) : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory) { }
    }
}
