using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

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
        /// A link "#12", or "$" for none.
        /// </summary>
        public static string LinkToString(Ifc.BaseClassIfc entity) { return entity == null ? "$" : "#" + entity.StepId; }
        /// <summary>
        /// "(#1,#2)"; an empty list is "()".
        /// </summary>
        public static string ListLinksToString<T>(IEnumerable<T> entities) where T : Ifc.BaseClassIfc
        {
            List<string> links = new List<string>();
            foreach (T entity in entities)
                if (entity != null)
                    links.Add("#" + entity.StepId);
            return "(" + string.Join(",", links) + ")";
        }
        /// <summary>
        /// A quoted string with ' and \ doubled and characters beyond ASCII as \X2\hhhh\X0\; null
        /// or empty text is "$".
        /// </summary>
        public static string StringToString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "$";
            StringBuilder sb = new StringBuilder("'");
            foreach (char c in value)
            {
                if (c == '\'' || c == '\\')
                    sb.Append(c).Append(c);
                else if (c < 32 || c > 126)
                    sb.Append("\\X2\\").Append(((int)c).ToString("X4")).Append("\\X0\\");
                else
                    sb.Append(c);
            }
            return sb.Append('\'').ToString();
        }
        /// <summary>
        /// An enumeration value ".NAME.".
        /// </summary>
        public static string EnumToString(Enum value) { return "." + value.ToString() + "."; }
        public static string BoolToString(bool value) { return value ? ".T." : ".F."; }
        /// <summary>
        /// "(x,y,z)" of the numbers given.
        /// </summary>
        public static string ListDoubleToString(IEnumerable<double> values)
        {
            List<string> list = new List<string>();
            foreach (double value in values)
                list.Add(DoubleOptionalToString(value));
            return "(" + string.Join(",", list) + ")";
        }
        private const string GuidCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
        /// <summary>
        /// An IFC GlobalId: the 128 bits of the Guid (in its written byte order) as 22 characters of
        /// the IFC 64-character alphabet, 2 bits then 21 times 6 bits; quoted.
        /// </summary>
        public static string GuidToString(Guid guid)
        {
            byte[] bytes = Guid.Parse(guid.ToString()).ToByteArray();
            // ToByteArray gives the first three groups little-endian; the written form is big-endian.
            Array.Reverse(bytes, 0, 4);
            Array.Reverse(bytes, 4, 2);
            Array.Reverse(bytes, 6, 2);
            System.Numerics.BigInteger number = new System.Numerics.BigInteger(new byte[] { 0 }.Concat(bytes).Reverse().ToArray());
            char[] chars = new char[22];
            for (int i = 21; i >= 0; i--)
            {
                chars[i] = GuidCharacters[(int)(number % 64)];
                number /= 64;
            }
            return "'" + new string(chars) + "'";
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
        /// The records of a STEP section from start: each text up to its ';', trimmed, with
        /// quoted strings kept whole; reading stops at ENDSEC.
        /// </summary>
        public static List<string> SplitRecords(string s, int start)
        {
            List<string> records = new List<string>();
            bool quoted = false;
            int begin = start;
            for (int i = start; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\'')
                    quoted = !quoted;
                else if (c == ';' && !quoted)
                {
                    string record = s.Substring(begin, i - begin).Trim();
                    if (record == "ENDSEC")
                        break;
                    records.Add(record);
                    begin = i + 1;
                }
            }
            return records;
        }
        /// <summary>
        /// A quoted string field with '' and \\ undone and \\X2\\hhhh\\X0\\ decoded; "$" gives "".
        /// </summary>
        public static string StripString(string s, ref int pos, int len)
        {
            string field = StripField(s, ref pos, len);
            if (field.Length < 2 || field[0] != '\'')
                return "";
            string value = field.Substring(1, field.Length - 2).Replace("''", "'").Replace("\\\\", "\\");
            return System.Text.RegularExpressions.Regex.Replace(value, @"\\X2\\([0-9A-Fa-f]{4}(?:[0-9A-Fa-f]{4})*)\\X0\\", m =>
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < m.Groups[1].Value.Length; i += 4)
                    sb.Append((char)Convert.ToInt32(m.Groups[1].Value.Substring(i, 4), 16));
                return sb.ToString();
            });
        }
        /// <summary>
        /// An enumeration field ".NAME." as T; the default for "$" or an unknown name.
        /// </summary>
        public static T StripEnum<T>(string s, ref int pos, int len) where T : struct
        {
            return Enum.TryParse(StripField(s, ref pos, len).Trim('.'), true, out T value) ? value : default(T);
        }
        /// <summary>
        /// ".T." is true; anything else false.
        /// </summary>
        public static bool StripBool(string s, ref int pos, int len) { return StripField(s, ref pos, len) == ".T."; }
        /// <summary>
        /// "(1.,2.,3.)" gives its numbers.
        /// </summary>
        public static List<double> StripListDouble(string s, ref int pos, int len)
        {
            List<double> values = new List<double>();
            string field = StripField(s, ref pos, len);
            if (field.Length < 2 || field[0] != '(')
                return values;
            int inner = 1, innerLen = field.Length - 1;
            while (inner < innerLen)
                values.Add(StripDouble(field, ref inner, innerLen));
            return values;
        }
        /// <summary>
        /// The Guid of a quoted 22-character IFC GlobalId (see GuidToString); a Guid written out in
        /// full is read as it is; anything else gives Guid.Empty.
        /// </summary>
        public static Guid StripGuid(string s, ref int pos, int len)
        {
            string text = StripString(s, ref pos, len);
            if (Guid.TryParse(text, out Guid guid))
                return guid;
            if (text.Length != 22)
                return Guid.Empty;
            System.Numerics.BigInteger number = 0;
            foreach (char c in text)
            {
                int digit = GuidCharacters.IndexOf(c);
                if (digit < 0)
                    return Guid.Empty;
                number = number * 64 + digit;
            }
            byte[] little = number.ToByteArray();
            byte[] bytes = new byte[16];
            for (int i = 0; i < 16 && i < little.Length; i++)
                bytes[15 - i] = little[i];
            Array.Reverse(bytes, 0, 4);
            Array.Reverse(bytes, 4, 2);
            Array.Reverse(bytes, 6, 2);
            return new Guid(bytes);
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
