/*
 * Base class and shared interfaces for the objects of a structure model. An object carries an ID,
 * name, Guid, dummy flag, color, group, comment and a reference to the model that owns it.
 * Subclasses that read comma-separated records split them with getFields and take the fields in an
 * override of initFromFields. When Name is empty, genName, and so ToString, build a name from the
 * type name and the ID. deleteObj only drops the owner reference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace ZenviNia.Structure
{
    /// <summary>
    /// Base of every object held in a StructureModel: an ID (its 1-based slot in a StructureArray, 0 or less
    /// until it is added), a name, a Guid and the model that owns it.
    /// </summary>
    [Serializable]
    public class StructObj : IStructObj, IDisposable, ISerializable
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public Guid Guid { get; set; } = Guid.NewGuid();
        public bool Dummy { get; set; }
        public Color Color { get; set; } = Color.Empty;
        internal StructureModel m_owner;
        internal int mGroup;
        internal string mComment = "";

        public StructObj() { }
        public StructObj(int id) { ID = id; }
        public StructObj(int id, string name) : this(id) { Name = name; }
        /// <summary>
        /// Every field is copied, the Guid and owner included, so the copy and its source share one
        /// Guid and one model until either is changed.
        /// </summary>
        public StructObj(StructObj copy)
        {
            ID = copy.ID;
            Name = copy.Name;
            Guid = copy.Guid;
            Dummy = copy.Dummy;
            Color = copy.Color;
            m_owner = copy.m_owner;
            mGroup = copy.mGroup;
            mComment = copy.mComment;
        }

        /// <summary>
        /// Splits a record into its fields at commas, trimmed; null for an empty record.
        /// </summary>
        protected static List<string> getFields(string str)
        {
            // Empty fields are kept: " a , b ,," gives "a", "b" and two empty strings. Only a null
            // or empty record gives null, which callers must check for.
            if (string.IsNullOrEmpty(str))
                return null;
            List<string> fields = new List<string>();
            foreach (string s in str.Split(','))
                fields.Add(s.Trim());
            return fields;
        }
        protected virtual void initFromFields(List<string> fields) { }
        public virtual string genName() { return genName(0); }
        protected virtual string genName(int prefixLength)
        {
            // With no Name, the first prefixLength characters of the runtime type name are dropped
            // and the ID is appended: a type named TeklaProfile with ID 12 and prefixLength 5
            // gives "Profile12". Math.Min stops a longer prefix from throwing and leaves only the
            // ID.
            return string.IsNullOrEmpty(Name) ? GetType().Name.Substring(Math.Min(prefixLength, GetType().Name.Length)) + ID : Name;
        }
        /// <summary>
        /// Detaches the object from its model; the array that holds it clears its slot.
        /// </summary>
        public virtual bool deleteObj()
        {
            // The ID is left as it is. The base never fails, so it always returns true, and the
            // removeHigher overload below ignores its flag.
            m_owner = null;
            return true;
        }
        public virtual bool deleteObj(bool removeHigher) { return deleteObj(); }
        public void Dispose() { GC.SuppressFinalize(this); }
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only these four values are written; the color, group, comment and owner are not.
            info.AddValue("ID", ID);
            info.AddValue("Name", Name);
            info.AddValue("Guid", Guid);
            info.AddValue("Dummy", Dummy);
        }
        public override string ToString() { return genName(); }

        /// <summary>
        /// Attributes shared by the element attribute sets.
        /// </summary>
        public class StructAtts
        {
            public Color mColor = Color.Empty;
            public int mGroup;
            public string Name = "";
            public bool mDummy;
            public int mLowID = 1;
            public StructAtts() { }
            public StructAtts(StructAtts atts)
            {
                mColor = atts.mColor;
                mGroup = atts.mGroup;
                Name = atts.Name;
                mDummy = atts.mDummy;
                mLowID = atts.mLowID;
            }
            public StructAtts(int lowID, string name, int group, Color col, bool dummy)
            {
                mLowID = lowID;
                Name = name;
                mGroup = group;
                mColor = col;
                mDummy = dummy;
            }
        }
    }

    public interface IStructObj
    {
        int ID { get; set; }
        string Name { get; set; }
        bool Dummy { get; set; }
        bool deleteObj();
        bool deleteObj(bool removeHigher);
    }

    public interface IStructureArray
    {
        void Reset(StructureModel owner, bool deleteObjs);
    }

    public interface IStructElement
    {
        int PropID { get; }
        int NodeA { get; }
        int NodeB { get; }
    }

    public interface IStructBeam : IStructElement { }

    public interface IStructArea { }
}
