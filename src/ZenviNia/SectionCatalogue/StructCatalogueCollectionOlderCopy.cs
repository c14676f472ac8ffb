/*
 * Keeps a sorted map of registries that is filled on first use, and walks it as a three-level tree
 * of registry, profile and section titles.
 */
using System.Collections.Generic;
using ZenviNia.Structure.Props;

namespace ZenviNia.SectionCatalogue
{
    public partial class StructCatalogueCollection
    {
        private SortedDictionary<string, StructRegCollection> mSortedSuppliers;
        internal void EmptyHook()
        {
        }
        /// <summary>
        /// The map is filled on first read, and later reads reuse the same map.
        /// </summary>
        internal SortedDictionary<string, StructRegCollection> Registries
        { get { if (mSortedSuppliers == null) fillCatalogueCollection(); return mSortedSuppliers; } }
        public void getTitles()
        {
            string sRet = @"";
            if (mSortedSuppliers == null) fillCatalogueCollection();
            foreach (var rc in mSortedSuppliers.Values)
            {
                // Each level gets one more tab of indent: registry titles have none, profile
                // titles one, section titles two.
                sRet += rc.mStrTitle + "\n";
                foreach (var pc in rc.profileList.Values)
                {
                    sRet += "\t" + pc.mStrTitle + "\n";
                    foreach (var p in pc.mSectLib.Values)
                        sRet += "\t\t" + p.Title + "\n";
                }
            }
        }
    }
}
