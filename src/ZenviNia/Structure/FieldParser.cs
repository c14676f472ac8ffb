using System;
using System.Globalization;

namespace ZenviNia.Structure
{
    /// <summary>
    /// Reads the fields of a comma-separated record. The keyword that starts a record may carry
    /// its format version after a full stop, as in "KEYWORD.3".
    /// </summary>
    public static class FieldParser
    {
        /// <summary>
        /// Returns the field that starts at pos, trimmed, and moves pos past the comma that ends it
        /// (to the end of the text for the last field). Null when pos is at or past the end.
        /// </summary>
        public static string Parse(string text, ref int pos)
        {
            if (text == null || pos < 0 || pos >= text.Length)
                return null;
            int end = text.IndexOf(',', pos);
            if (end < 0)
                end = text.Length;
            string field = text.Substring(pos, end - pos).Trim();
            pos = Math.Min(end + 1, text.Length);
            return field;
        }

        /// <summary>
        /// The keyword of a record field without its format version: "KEYWORD.3" gives "KEYWORD".
        /// </summary>
        public static string PropertyFormat(string field)
        {
            int pos = 0;
            string keyword = Parse(field, ref pos) ?? string.Empty;
            int dot = keyword.LastIndexOf('.');
            if (dot > 0 && int.TryParse(keyword.Substring(dot + 1), NumberStyles.None, CultureInfo.InvariantCulture, out _))
                keyword = keyword.Substring(0, dot);
            return keyword;
        }
    }
}
