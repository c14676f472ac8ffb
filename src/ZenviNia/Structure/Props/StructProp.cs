using System;

namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// A design property of a member or plate: its profile (Name), material, Tekla class and finish.
    /// </summary>
    [Serializable]
    public class StructProp : StructObj
    {
        internal string mMaterial = "";
        internal string mMaterialName = "";
        internal string mMaterialPrefix = "";
        internal string mClass = "";
        internal string mFinish = "";
        /// <summary>
        /// The IFC type name.
        /// </summary>
        internal string m_type = "";
        internal int mMatIndex;
        internal int mInd3DLayer;
        protected string mPrefix = "";
        public string Description { get; set; } = "";

        public StructProp() { }
        public StructProp(StructProp p) : base(p)
        {
            mMaterial = p.mMaterial;
            mMaterialName = p.mMaterialName;
            mMaterialPrefix = p.mMaterialPrefix;
            mClass = p.mClass;
            mFinish = p.mFinish;
            m_type = p.m_type;
            mMatIndex = p.mMatIndex;
            mInd3DLayer = p.mInd3DLayer;
            mPrefix = p.mPrefix;
            Description = p.Description;
        }
        public StructProp(int id) : base(id) { }
        public StructProp(int id, string name) : base(id, name) { }
        public StructProp(int id, string name, string material) : base(id, name) { mMaterial = mMaterialName = material; }
        public StructProp(string name, string material, string tclass, string finish)
        {
            Name = name;
            mMaterial = mMaterialName = mMaterialPrefix = material;
            mClass = tclass;
            mFinish = finish;
        }
    }

    /// <summary>
    /// A plate (2D) property: a thickness, given in millimetres and kept in metres. Its name, the plate's
    /// profile, is the prefix followed by the thickness in millimetres, e.g. PL12.
    /// </summary>
    [Serializable]
    public class Struct2DProp : StructProp
    {
        internal const string NAME = "Struct 2D Prop", ABREV = "S2P", DESC = "Struct 2D Prop";
        internal double mThickness;

        public Struct2DProp() { }
        public Struct2DProp(double thickness, string materialPrefix, string desc, string tag, bool layer)
            : base(materialPrefix + thickness.ToString(System.Globalization.CultureInfo.InvariantCulture), materialPrefix, "", desc)
        {
            mThickness = thickness / 1000.0;
            Description = desc;
            m_type = tag;
        }

        /// <summary>
        /// Parameters of a shell property, handed on by Grasshopper goo.
        /// </summary>
        public class Parameters { }
    }
}
