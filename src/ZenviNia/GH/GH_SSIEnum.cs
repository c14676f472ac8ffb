using System;
using Grasshopper.Kernel.Types;

namespace ZenviNia.GH
{
    /// <summary>
    /// Goo holding one enum value. It is valid when the value is a named member of the enum.
    /// </summary>
    public class GH_SSIEnum<T> : GH_Goo<T> where T : struct
    {
        public GH_SSIEnum() : base() { }
        public GH_SSIEnum(T value) : base(value) { }

        /// <summary>
        /// A shallow copy keeps the derived goo type; the value itself is a plain value.
        /// </summary>
        public override IGH_Goo Duplicate() { return (IGH_Goo)MemberwiseClone(); }
        public override bool IsValid { get { return !typeof(T).IsEnum || Enum.IsDefined(typeof(T), Value); } }
        public override string ToString() { return Value.ToString(); }
        public override string TypeName { get { return typeof(T).Name; } }
        public override string TypeDescription { get { return typeof(T).Name + " value"; } }
    }
}
