/*
 * Declares a hidden Grasshopper component derived from valroLixComp. Its constructors only pass
 * text from aeh.ovf lookups, or the caller's arguments, through to the base.
 */
using System ;

using Grasshopper.Kernel ;


namespace ZenviNia.GH
{
  public class valroLixCompStructureAttribute : valroLixComp
  {
    override public Guid ComponentGuid => new Guid(aeh.ovf(23350));
    /// <summary>
    /// Hidden keeps the component off the Grasshopper toolbar.
    /// </summary>
    override public GH_Exposure Exposure => GH_Exposure.hidden ;
    public valroLixCompStructureAttribute() : base(aeh.ovf(23321), aeh.ovf(23314), aeh.ovf(23318), aeh.ovf(23352), aeh.ovf(23352))
    {
    }
    public valroLixCompStructureAttribute(GH_InstanceDescription description) : base(description) 
    {
    }
    /// <summary>
    /// The last base argument joins an ad member with a lookup string.
    /// </summary>
    public valroLixCompStructureAttribute(string sName, string sAbbreviation, string sDescription) 
       :base(sName, sAbbreviation, sDescription, ad.aob, ad.aof + aeh.ovf(23358))
    {
    }
   }
}
