using Grasshopper.Kernel.Parameters;

namespace ZenviNia.GH
{
    /// <summary>
    /// Shared parameter labels and helpers for integer pickers whose values index a list of names.
    /// </summary>
    public static class valroLixBasic
    {
        public const string LabelSt = "Label";
        /// <summary>
        /// Callers write SizeSt + "ize" for the description.
        /// </summary>
        public const string SizeSt = "S";
        public const string GapSt = "Gap";
        public const string OffsetSt = "Offset";
        /// <summary>
        /// Used as "Pitch " + StaggerLengthSt, the length of each stagger pitch.
        /// </summary>
        public const string StaggerLengthSt = "Length";
        public const string WeldLinePropertySt = "Weld Line Property";
        public const string RotatedSt = "Rotated";

        /// <summary>
        /// Each name picks the integer of its index, so names taken from an enum pick the enum's
        /// values.
        /// </summary>
        public static void AddIndexedNamedValues(Param_Integer param, string[] names)
        {
            for (int i = 0; i < names.Length; ++i)
                param.AddNamedValue(names[i], i);
        }

        public static void setListString(Param_Integer param, string[] names)
        {
            AddIndexedNamedValues(param, names);
        }

        /// <summary>
        /// One line per name, each after a line break: "\n0: A\n1: B".
        /// </summary>
        public static string JoinIndexedItems(string[] names)
        {
            string text = "";
            for (int i = 0; i < names.Length; ++i)
                text += "\n" + i + ": " + names[i];
            return text;
        }
    }
}
