/*
 * Adds create-on-demand lookups to the ID-indexed array and defines a BindingList-based collection
 * whose positions mirror 1-based object IDs. In BindListStructProp, Add pads any gap before an
 * item's ID with new objects flagged Dummy, so that list position ID − 1 always holds the object
 * with that ID. NextFreeId treats these Dummy placeholders as free. Name lookup uses an optional
 * index, a cached last hit and a case-insensitive scan.
 */
using System;
using System.Collections.Generic;

namespace ZenviNia.Structure
{
    public class StructureArrayAdvanced<T> : StructureArray<T> where T : class, IStructObj, System.IDisposable, new()
    {

        #region constructors
        internal StructureArrayAdvanced(StructureModel m, int initSize) : base(m, initSize)
        {
        }
        internal StructureArrayAdvanced(int initSize) : base(initSize)
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// A missing ID gets a new default T with that ID. An ID of zero or less is replaced by Add
        /// with the first free ID.
        /// </summary>
        public T establishByID(int ID)
        {
            T myObj = getByID(ID);
            if (myObj == null)
            {
                myObj = new T();
                myObj.ID = ID;
                Add(myObj);
            }
            return myObj;
        }

        public T establishByName(string name)
        {
            T myObj = getByName(name);
            if (myObj == null)
            {
                myObj = new T();
                // The ID is reserved before Add, so Add keeps it instead of assigning one.
                myObj.ID = NextFreeId(1);
                myObj.Name = name;
                Add(myObj);
            }
            return myObj;
        }
        #endregion
    }
    /// <summary>
    /// The Add, indexer and NextFreeId members hide the base members with new, so code that holds
    /// this object as a BindingList&lt;T&gt; calls the base versions and skips the ID placement.
    /// </summary>
    public class BindListStructProp<T> : System.ComponentModel.BindingList<T> where T : class, IStructObj, new()
    {
        public event EventHandler OnAdd;
        private Dictionary<string, T> m_MapNames = null;
        private StructureModel m_owner = ModelDefaults.DefaultModel;
        private T m_TcachedObj = null;
        private int m_TcachedObjIndex = 0;
        public new void Add(T item)
        {
            if (item == null)
                return;
            if (item.ID <= 0)
            {
                IStructObj temp = item;
                temp.ID = NextFreeId(1);
            }
            // The loop body runs at most once because of the break, placing the item at list index
            // ID − 1. Example: Count 2 and ID 5 appends dummies with IDs 3 and 4, then the item
            // becomes the fifth entry. ID 2 with Count 2 replaces the entry at index 1.
            for (int i = item.ID - 1; i >= 0; --i)
            {
                int count = this.Count;
                if (i < count)
                    base[i] = item;
                else
                {
                    while(count < i)
                    {
                        T obj = new T();
                        obj.ID = count + 1;
                        obj.Dummy = true;
                        base.Add(obj);
                        count++;
                    }
                    base.Add(item);
                }
                // Raised after each placement, with null event args.
                if (OnAdd != null)
                    OnAdd(this, null);
                break;

            }
            StructObj sObj = item as StructObj;
            if (sObj != null)
                sObj.m_owner = m_owner;
        }
        #region properties
        /// <summary>
        /// Equals Count, which includes Dummy placeholders.
        /// </summary>
        public int Last
        {
            get { return this.Count; }
        }
        public T getByID(int ID)
        {
            return this[ID];
        }
        /// <summary>
        /// Dummy entries count as free, so placeholders are reused before the list grows. Example:
        /// Count 3 with ID 2 a dummy returns 2.
        /// </summary>
        internal int NextFreeId(int iStart)
        {
            int length = this.Count;
            if (length < 1)
                return System.Math.Max(1, iStart);
            for (int i = iStart; i <= length; i++)
            {
                T t = this[i];
                if (t == null || t.Dummy)
                    return i;
            }
            return System.Math.Max(length + 1, iStart);
        }
        /// <summary>
        /// 1-based: index 1 is Items[0]; 0, negative values or values past Count return null. The
        /// setter ignores the index and places the value by its ID.
        /// </summary>
        public new T this[int index]
        {
            get
            {
                if (index < 1)
                    return null;
                if (index > this.Count)
                    return null;
                return this.Items[index - 1];
            }
            set { Add(value); }
        }

        public T establishByName(string name)
        {
            T myObj = getByName(name);
            if (myObj == null)
            {
                myObj = new T();
                myObj.ID = NextFreeId(1);
                myObj.Name = name;
                // The cache is set before Add, so an immediate getByName for the same name is
                // answered from the cache.
                m_TcachedObj = myObj;
                m_TcachedObjIndex = myObj.ID;
                Add(myObj);
            }
            return myObj;
        }

        /// <summary>
        /// For duplicate names the lowest ID wins; null or empty names are skipped.
        /// </summary>
        internal void BuildNameIndex()
        {
            m_MapNames = new Dictionary<string, T>();
            int max = this.Count;
            for (int i = 1; i <= max; ++i)
            {
                T obj = this[i];
                if (obj == null || string.IsNullOrEmpty(obj.Name))
                    continue;
                if (m_MapNames.ContainsKey(obj.Name))
                    continue;
                m_MapNames.Add(obj.Name, obj);
            }
        }
        /// <summary>
        /// The index lookup uses the exact key, while the cache check and the scan ignore case. A
        /// scan hit becomes the new cache entry.
        /// </summary>
        public T getByName(string name)
        {
            if (m_MapNames != null)
            {
                if (m_MapNames.ContainsKey(name))
                    return m_MapNames[name];
            }
            if (m_TcachedObj != null && string.Compare(name, m_TcachedObj.Name, true) == 0)
                return m_TcachedObj;
            int max = this.Count;
            for (int i = 1; i <= max; ++i)
            {
                T obj = this[i];
                if (obj != null && string.Compare(obj.Name, name, true) == 0)
                {
                    m_TcachedObjIndex = i;
                    m_TcachedObj = obj;
                    return obj;
                }
            }
            return null;
        }
        #endregion
    }
}
