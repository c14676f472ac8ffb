// Stand-in for the Tekla Structures Open API (Tekla.Structures.Catalogs): the user property
// definitions of the in-memory model's catalog.
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Model;

namespace Tekla.Structures.Catalogs
{
    public class CatalogHandler
    {
        /// <summary>The in-memory catalog is always reachable.</summary>
        public bool GetConnectionStatus() { return true; }
        public UserPropertyItemEnumerator GetUserPropertyItems() { return new UserPropertyItemEnumerator(InMemoryModel.UserPropertyItems.ToList()); }
    }

    public class UserPropertyItem
    {
        public string Name = "";
        public PropertyTypeEnum Type;
        public bool Unique;
        /// <summary>Adds the definition; false for an empty name or a name the catalog already has.</summary>
        public bool Insert()
        {
            if (string.IsNullOrEmpty(Name) || InMemoryModel.UserPropertyItems.Any(i => i.Name == Name))
                return false;
            InMemoryModel.UserPropertyItems.Add(this);
            return true;
        }
    }

    public class UserPropertyItemEnumerator
    {
        private readonly List<UserPropertyItem> mItems;
        private int mIndex = -1;
        internal UserPropertyItemEnumerator(List<UserPropertyItem> items) { mItems = items; }
        public void Reset() { mIndex = -1; }
        public bool MoveNext() { return ++mIndex < mItems.Count; }
        public UserPropertyItem Current { get { return mIndex >= 0 && mIndex < mItems.Count ? mItems[mIndex] : null; } }
    }
}
