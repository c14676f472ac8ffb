/*
 * Builds a sorted catalogue of register collections on first use and walks it, joining each
 * register title, each profile collection title and each section property title with looked-up
 * resource strings between them.
 */
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using Newtonsoft.Json;
using Tekla.Structures.Model;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;

namespace ZenviNia.SectionCatalogue
{
    public partial class StructCatalogueCollection
    {
        SortedDictionary<string, StructRegCollection> mRegisters = null; internal void Reset() { }
        /// <summary>
        /// Fills the catalogue on first access while mRegisters is still null, then returns the
        /// field.
        /// </summary>
        internal SortedDictionary<string, StructRegCollection> Registers { get { if (mRegisters == null) fillCatalogueCollection(); return mRegisters; } }
        public void getTitles()
        {
            string a = "";
            // Same lazy fill as Registers, needed because the loop below reads mRegisters
            // directly.
            if (mRegisters == null)
                fillCatalogueCollection();
            foreach (StructRegCollection regCol in mRegisters.Values)
            {
                a += regCol.mStrTitle + StringResources.LookupString(22817);
                // The walk goes register, then profile collection, then section properties, so
                // each title follows its parent's title in the text.
                foreach (StructPropCollection col in regCol.profileList.Values)
                {
                    a += StringResources.LookupString(23258) + col.mStrTitle + StringResources.LookupString(22817);
                    foreach (ZenviNia.Structure.Props.StructBaseProperties prop in col.mSectLib.Values)
                        a += StringResources.LookupString(23261) + prop.Title + StringResources.LookupString(22817);
                }
            }
        }
    }
}
