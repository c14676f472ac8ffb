/*
 * Stores structural objects in an array indexed by their own ID, with slot 0 never written by Add.
 * Add places each object at its ID, assigns the first free ID to objects whose ID is zero or less,
 * grows the array to about 115% of the ID and stamps the owning model. Name lookup first tries an
 * optional index built by BuildNameIndex, then a one-entry cache, then a linear scan. Count, Last
 * and the enumerators scan the array, so their cost grows with the highest ID and not with the
 * number of objects. Reset empties the array and drops the cache and the name index.
 */
using System.Collections.Generic;

namespace ZenviNia.Structure
{
    public class StructureArray<T> : System.Collections.IEnumerable, IEnumerable<T>, IStructureArray where T : class, IStructObj, System.IDisposable, new()
    {
        /// <summary>
        /// m_iMax is the highest usable ID; m_Data normally has m_iMax + 1 slots so that ID m_iMax
        /// is a valid index.
        /// </summary>
        private int m_iMax = 0, m_iIndex = 0;
        private T[] m_Data = new T[0];
        private T m_TcachedObj = null;
        /// <summary>
        /// Null until BuildNameIndex runs; Add does not insert into it, so objects added later are
        /// found only by the fallback scan.
        /// </summary>
        private Dictionary<string, T> m_MapNames = null;
        private StructureModel m_owner = ModelDefaults.DefaultModel;

        #region Constructors
        public StructureArray(int initSize)
        {
            m_iMax = System.Math.Max(0, initSize);
            m_Data = new T[m_iMax + 1];
        }
        internal StructureArray(StructureModel owner)
        {
            m_owner = owner;
            m_iMax = 0;
            m_Data = new T[0];
        }
        public StructureArray(StructureModel m, int initSize)
        {
            m_owner = m;
            m_iMax = System.Math.Max(0, initSize);
            m_Data = new T[m_iMax + 1];
        }
        #endregion
        #region properties
        public T this[int index]
        {
            get { return getByID(index); }
            // The index is ignored: Add stores the value at its own ID.
            set { Add(value); }
        }
        public T this[string name]
        {
            get
            {
                // The upper bound includes m_iMax, so the last slot is searched here.
                for (int index = 1; index <= m_iMax; ++index)
                {
                    T obj = m_Data[index];
                    if (obj != null && string.Compare(obj.Name, name, true) == 0)
                        return obj;
                }
                return null;
            }
            set
            {
                // Matching is case-insensitive; each matching slot triggers an Add of the value,
                // which stores it under its own ID.
                for (int index = 1; index <= m_iMax; index++)
                {
                    T sObj = m_Data[index];
                    if (sObj != null && string.Compare(sObj.Name, name, true) == 0)
                        Add(value);
                }
            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Only grows. Example: m_iMax 5, newSize 10 gives 11 slots, and slots 0..5 are copied; a
        /// newSize of 5 or less returns false and keeps the array.
        /// </summary>
        public bool resize(int newSize)
        {
            if (newSize <= m_iMax)
                return false;
            T[] temp = new T[newSize + 1];
            if (Last > 0)
                System.Array.Copy(m_Data, temp, m_iMax + 1);
            m_Data = temp;
            m_iMax = newSize;
            return true;
        }
        public T getByID(int ID)
        {
            if (ID < 0 || ID > m_iMax)
                return null;
            return m_Data[ID];
        }
        /// <summary>
        /// The index lookup uses the exact key, while the cache check and the scan use
        /// string.Compare without ignoreCase; the string indexer, in contrast, ignores case.
        /// </summary>
        public T getByName(string name)
        {
            if (m_MapNames != null)
            {
                if (m_MapNames.ContainsKey(name))
                    return m_MapNames[name];
            }
            if (m_TcachedObj != null && string.Compare(m_TcachedObj.Name, name) == 0)
                return m_TcachedObj;
            int max = m_iMax;
            for (int i = 1; i <= max; ++i)
            {
                T obj = m_Data[i];
                if (obj != null && string.Compare(obj.Name, name) == 0)
                {
                    m_TcachedObj = obj;
                    return obj;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first empty slot at or after iStart, which is raised to at least 1. If none
        /// is empty, it returns the slot past the end. Example: m_iMax 5, slots 1–2 filled and slot
        /// 3 empty gives 3; with all five filled it gives 6.
        /// </summary>
        internal int NextFreeId(int iStart)
        {
            int length = System.Math.Max(0, m_iMax);
            iStart = System.Math.Max(1, iStart);
            for (int i = iStart; i <= length; i++)
            {
                if (m_Data[i] == null)
                    return i;
            }
            return System.Math.Max(length + 1, iStart);
        }
        public T establishByID(int ID, T newObj)
        {
            T obj = getByID(ID);
            if (obj == null)
            {
                obj = newObj;
                Add(obj);
            }
            return obj;
        }
        internal void AddAll(StructureArray<T> rhs)
        {
            foreach (T entry in rhs)
            {
                if (entry == null)
                    continue;
                Add(entry);
            }
        }
        /// <summary>
        /// A null object returns false and nothing is stored. An object already stored under the
        /// same ID is overwritten, and the old object stays in the cache or name index if it was
        /// there.
        /// </summary>
        public bool Add(T obj)
        {
            if (obj == null)
                return false;
            if (obj.ID <= 0)
            {
                IStructObj temp = (IStructObj)obj;
                // This changes the object's own ID, so the caller sees the assigned value
                // afterwards.
                temp.ID = NextFreeId(1);
            }
            if (obj.ID > m_iMax)
            {
                // Grows with headroom, so rising IDs do not resize on every add. Example: ID 20
                // gives newSize 23 (24 slots). For ID 1 the product truncates to 1, which still
                // fits the slot.
                int newSize = (int)(obj.ID * 1.15);
                resize(newSize);
            }
            m_Data[obj.ID] = obj;
            StructObj sObj = obj as StructObj;
            if (sObj != null)
                sObj.m_owner = m_owner;
            return true;
        }
        internal T RemoveByID(int iID, bool deleteObjs)
        {
            if (iID < 0 || iID > m_iMax)
                return null;
            T sObj = m_Data[iID];
            // Clears the cache and the name-index entry only when they refer to this exact object,
            // so another object with the same name keeps its index entry.
            if (sObj != null && sObj == m_TcachedObj)
                m_TcachedObj = null;
            if (sObj != null && m_MapNames != null && sObj.Name != null && m_MapNames.ContainsKey(sObj.Name) && m_MapNames[sObj.Name] == sObj)
                m_MapNames.Remove(sObj.Name);
            if (sObj != null && deleteObjs)
            {
                sObj.deleteObj();
            }
            m_Data[iID] = null;
            return sObj;
        }
        #endregion
        /// <summary>
        /// Counts non-null slots 1..m_iMax on each call, so the cost grows with the highest ID.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                for (int i = 1; i <= m_iMax; ++i)
                {
                    if (m_Data[i] != null)
                        count++;
                }
                return count;
            }
        }
        /// <summary>
        /// The highest occupied ID, or 0 when empty; resize uses it to skip copying an empty array.
        /// </summary>
        public int Last
        {
            get
            {
                for (int i = m_iMax; i > 0; --i)
                {
                    if (m_Data[i] != null)
                        return i;
                }
                return 0;
            }
        }
        /// <summary>
        /// Yields only non-null objects in ascending ID order, skipping slot 0.
        /// </summary>
        System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator()
        {
            for (int i = 1; i <= m_iMax; ++i)
            {
                T obj = m_Data[i];
                if (obj == null)
                    continue;
                yield return obj;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Data.GetEnumerator();
        }

        /// <summary>
        /// Rebuilds the index from scratch. Objects with a null or empty name are skipped, and for
        /// duplicate names the lowest ID wins.
        /// </summary>
        internal void BuildNameIndex()
        {

            m_MapNames = new Dictionary<string, T>();
            for (int i = 1; i <= m_iMax; ++i)
            {
                T obj = m_Data[i];
                if (obj != null && !string.IsNullOrEmpty(obj.Name))
                {
                    if (m_MapNames.ContainsKey(obj.Name))
                        continue;
                    m_MapNames.Add(obj.Name, obj);
                }
            }
        }
        /// <summary>
        /// With deleteObjs, each object gets deleteObj(true) before Dispose; otherwise it is only
        /// disposed. After Reset, m_iMax 0 and a one-slot array leave the collection empty and
        /// ready for Add.
        /// </summary>
        public void Reset(StructureModel owner, bool deleteObjs)
        {
            m_owner = owner;
            m_iIndex = 0;
            if (deleteObjs)
            {
                for (int w = 1; w <= m_iMax; ++w)
                {
                    T obj = m_Data[w];
                    if (obj != null)
                    {
                        obj.deleteObj(true);
                        obj.Dispose();
                    }
                }
            }
            else
            {
                for (int t = 1; t <= m_iMax; ++t)
                {
                    T obj = m_Data[t];
                    if (obj != null)
                        obj.Dispose();
                }
            }
            m_TcachedObj = null;
            m_MapNames = null;
            m_iMax = 0;
            m_Data = new T[1];
        }
        /// <summary>
        /// Walks the full array length, which is m_iMax + 1 after any resize or Reset, and collects
        /// objects in ID order.
        /// </summary>
        public List<T> GetAll()
        {
            List<T> myList = new List<T>();
            for (int i = 1; i < m_Data.Length; i++)
            {
                if (m_Data[i] == null)
                    continue;
                myList.Add(m_Data[i]);
            }
            return myList;
        }
        public List<int> GetAllIDs()
        {
            List<int> myList = new List<int>();
            for (int i = 1; i < m_Data.Length; i++)
            {
                if (m_Data[i] == null)
                    continue;
                myList.Add(m_Data[i].ID);
            }
            return myList;
        }
    }
}
