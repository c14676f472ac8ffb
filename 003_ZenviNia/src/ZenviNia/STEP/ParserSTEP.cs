using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZenviNia.STEP
{
    /// <summary>
    /// Reads and writes the fields of one STEP (ISO 10303-21) record. Each Strip call reads the
    /// field that starts at pos, stops at the comma or closing bracket that ends it (never past
    /// len), and leaves pos just after that delimiter.
    /// </summary>
    public static class ParserSTEP
    {
        /// <summary>
        /// NaN is written as "$" (an unset optional value); any other value in the shortest
        /// round-trip form with a decimal point, e.g. 2 → "2.", 0.5 → "0.5", 1E-05 → "1.E-05".
        /// </summary>
        public static string DoubleOptionalToString(double value)
        {
            if (double.IsNaN(value))
                return "$";
            string str = value.ToString("R", CultureInfo.InvariantCulture);
            if (str.IndexOf('.') >= 0)
                return str;
            int exponent = str.IndexOf('E');
            return exponent < 0 ? str + "." : str.Substring(0, exponent) + "." + str.Substring(exponent);
        }

        /// <summary>
        /// The raw text of the field, trimmed of white space. Nested brackets and quoted strings
        /// (with '' as an escaped quote) are kept whole.
        /// </summary>
        public static string StripField(string s, ref int pos, int len)
        {
            int end = Math.Min(len, s.Length);
            while (pos < end && char.IsWhiteSpace(s[pos]))
                pos++;
            int start = pos, depth = 0;
            bool quoted = false;
            for (; pos < end; pos++)
            {
                char c = s[pos];
                if (quoted)
                {
                    if (c == '\'')
                    {
                        if (pos + 1 < end && s[pos + 1] == '\'')
                            pos++;
                        else
                            quoted = false;
                    }
                }
                else if (c == '\'')
                    quoted = true;
                else if (c == '(')
                    depth++;
                else if (c == ')')
                {
                    if (depth == 0)
                        break;
                    depth--;
                }
                else if (c == ',' && depth == 0)
                    break;
            }
            string field = s.Substring(start, pos - start).Trim();
            if (pos < end)
                pos++;
            return field;
        }

        /// <summary>
        /// "$", "*" or an empty field give NaN.
        /// </summary>
        public static double StripDouble(string s, ref int pos, int len)
        {
            string field = StripField(s, ref pos, len);
            if (field.Length == 0 || field == "$" || field == "*")
                return double.NaN;
            return double.Parse(field, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "#12" gives 12; an unset or derived field gives 0.
        /// </summary>
        public static int StripLink(string s, ref int pos, int len)
        {
            return parseLink(StripField(s, ref pos, len));
        }

        /// <summary>
        /// "(#1,#2)" gives 1 and 2; an unset field gives an empty list.
        /// </summary>
        public static List<int> StripListLink(string s, ref int pos, int len)
        {
            List<int> links = new List<int>();
            string field = StripField(s, ref pos, len);
            if (field.Length < 2 || field[0] != '(')
                return links;
            int inner = 1, innerLen = field.Length - 1;
            while (inner < innerLen)
            {
                int link = parseLink(StripField(field, ref inner, innerLen));
                if (link > 0)
                    links.Add(link);
            }
            return links;
        }

        private static int parseLink(string field)
        {
            if (field.Length < 2 || field[0] != '#')
                return 0;
            return int.Parse(field.Substring(1), CultureInfo.InvariantCulture);
        }
    }
}
