/*
 * Gathers static helpers used around the Rhino host: an options holder, assembly metadata, math
 * constants, number-format switching, tab and delimiter splitting, feet-inch and date parsing,
 * wildcard matching, colour ramps, name-based GUIDs and JSON settings files. Most literal text
 * comes from StringResources.LookupString by numeric id, looked up when a type initialises or a
 * method runs. valleBex keeps one shared NumberFormatInfo, ni, which setDot and setComma swap and
 * extractInitialNumber reads, so a caller that swaps it should later restore the value it got
 * back. The four Create overloads all end in one method that hashes namespace and name bytes into
 * a GUID.
 */
using System;

/// <summary>
/// Holds one options object; each constructor call makes the new holder the static Instance, so
/// Instance stays null until the first one is built and later ones replace it.
/// </summary>
internal class OptionsHolder
{
	internal ZenviNia.MelmeBexOptions Options = new ZenviNia.MelmeBexOptions();

	internal static OptionsHolder Instance = null;

	internal static string DefaultName = StringResources.LookupString(15538);

	public OptionsHolder()
	{
		Instance = this;
	}
}
internal class AppInfo
{
	/// <summary>
	/// Both strings are read from the resource table once, when the type first initialises;
	/// PrimaryText just returns Value.
	/// </summary>
	internal static string Placeholder = StringResources.LookupString(15424);

	internal static string Value = StringResources.LookupString(15464);

	internal static string PrimaryText => Value;

	/// <summary>
	/// The application keys the licence request's machine code is made from: none ship with the source.
	/// </summary>
	internal static string akey = "";

	internal static string pkey = "";

	/// <summary>
	/// Name and Version are read from the assembly's metadata on every access, not cached.
	/// </summary>
	internal static string Name => typeof(AppInfo).Assembly.GetName().Name;

	internal static string Version => typeof(AppInfo).Assembly.GetName().Version.ToString();

	public AppInfo()
	{
	}
}
namespace ZenviNia
{
	using System;

	public static class Timestamp
	{
		/// <summary>
		/// Built from a fixed tick count on every read, so the DateTime has Kind Unspecified.
		/// </summary>
		public static DateTime BuildAt => new DateTime(638828054683150579L);

		public static string TimeStampedBy => StringResources.LookupString(15361);
	}



}
internal static class MathConstants
{
	/// <summary>
	/// 1 - 1/√2, about 0.2929.
	/// </summary>
	internal static double OneMinusInverseSqrt2 = 1 - 1 / Math.Sqrt(2);
}
namespace ZenviNia
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static class valleBex
    {
        public const string SS_Suffix = "SS";
        /// <summary>
        /// ni is the format used by extractInitialNumber; niDOT and niCOMMA are the two choices
        /// setDot and setComma put into it. All are public mutable statics shared by the whole
        /// process.
        /// </summary>
        public static NumberFormatInfo ni;
        public static NumberFormatInfo niDOT;
        public static NumberFormatInfo niCOMMA;

        /// <summary>
        /// These constants are filled in by the static constructor rather than at declaration, and
        /// stay writable.
        /// </summary>
        public static double DEGREES_TO_RADIANS;
        public static double RADIANS_TO_DEGREES;

        public static double TWOPI;
        public static double HALFPI;


        public static void warningsOLE(bool enable)
        {
            Rhino.Runtime.HostUtils.DisplayOleAlerts(enable);
        }
        public static string ASCII(string s)
        {
            // Round-trips through ASCII, so each character outside 7-bit ASCII comes back as '?',
            // e.g. "é" becomes "?".
            return System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(s));
        }

        /// <summary>
        /// Returns the format that was active so the caller can assign it back to ni when done;
        /// setComma works the same way.
        /// </summary>
        public static NumberFormatInfo setDot()
        {
            NumberFormatInfo tmp = ni;
            ni = niDOT;
            return tmp;
        }

        public static NumberFormatInfo setComma()
        {
            NumberFormatInfo tmp = ni;
            ni = niCOMMA;
            return tmp;
        }
        static valleBex()
        {
            DEGREES_TO_RADIANS = (Math.PI / 180.0);
            RADIANS_TO_DEGREES = (180.0 / Math.PI);
            TWOPI = Math.PI * 2;
            HALFPI = Math.PI / 2;
            // ni and niDOT are separate clones of the same culture's format, so they start equal
            // but are distinct writable objects; cloning also keeps edits from reaching the
            // culture itself.
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(StringResources.LookupString(15822));
            ni = (System.Globalization.NumberFormatInfo)ci.NumberFormat.Clone();
            niDOT = (System.Globalization.NumberFormatInfo)ci.NumberFormat.Clone();
            niCOMMA = (System.Globalization.NumberFormatInfo)new System.Globalization.CultureInfo(StringResources.LookupString(15862)).NumberFormat.Clone();
        }

        internal static System.Windows.Forms.IWin32Window MainWindow
        {
            get { return Rhino.RhinoApp.MainApplicationWindow; }
        }

        public static void SetClipboardText(string text)
        {
            System.Windows.Forms.Clipboard.SetText(text);
        }
        /// <summary>
        /// Appends a resource suffix to msg before writing it to the Rhino command line.
        /// </summary>
        public static void printMessage(string msg)
        {
            Rhino.RhinoApp.Write(msg + StringResources.LookupString(15848));
        }


        /// <summary>
        /// On false, date is left as passed in. Year, month and day are read from fixed character
        /// positions 0–3, 4–5 and 6–7 of the whole string, and the optional time part gives hour
        /// from its first two and minute from its next two characters. Non-digits or out-of-range
        /// values throw rather than return false.
        /// </summary>
        public static bool parseSSIDate(string dateString, ref DateTime date)
        {
            string[] dateParts = dateString.Split(StringResources.LookupString(15853).ToCharArray());
            string d = dateParts[0], t = "";
            if (dateParts.GetUpperBound(0) > 0)
                t = dateParts[1];
            // A date part shorter than 8 characters is the only case that returns false.
            if (d.Length < 8)
                return false;
            date = new DateTime(int.Parse(dateString.Substring(0, 4)), int.Parse(dateString.Substring(4, 2)), int.Parse(dateString.Substring(6, 2)));
            if (t != "")
                date = new DateTime(date.Year, date.Month, date.Day, int.Parse(t.Substring(0, 2)), int.Parse(t.Substring(2, 2)), 0);
            return true;
        }

        /// <summary>
        /// Writes year, month and day back to back, putting the resource pad string before a month
        /// or day under 10; with incTime a resource separator, then hour and minute, padded the
        /// same way, are appended.
        /// </summary>
        public static string ggDateToString(DateTime ggDate, Boolean incTime)
        {
            string d1 = "", d2 = "";
            if (ggDate.Month < 10) d1 = StringResources.LookupString(15761);
            if (ggDate.Day < 10) d2 = StringResources.LookupString(15761);
            string rc = ggDate.Year + d1 + ggDate.Month + d2 + ggDate.Day;
            if (incTime)
            {
                string h = "", min = "";
                if (ggDate.Hour < 10)
                    h = StringResources.LookupString(15761);
                if (ggDate.Minute < 10)
                    min = StringResources.LookupString(15761);
                rc = rc + StringResources.LookupString(15798) + h + ggDate.Hour + min + ggDate.Minute;
            }
            return rc;
        }

        /// <summary>
        /// Returns feet: whole feet before the apostrophe, then whole inches and an optional
        /// fraction, divided by 12. For 5 before the apostrophe and 6 inches after it, the result
        /// is 5 + 6/12 = 5.5. Any piece that fails to parse counts as 0.
        /// </summary>
        public static double FractionalFeetToNumber(string value) // get a double from a string in feet, inches and fractions
        {
            double whole = 0;
            double fraction = 0;
            double sign = 1;
            value = value.Trim().Replace(StringResources.LookupString(15684), "");
            if (string.IsNullOrEmpty(value))
                return 0;
            // Only a leading minus is a sign; it is stripped here so that a later '-' can act as
            // the inch-fraction separator.
            if (value[0] == '-')
            {
                sign = -1;
                value = value.Substring(1);
            }
            int index = value.IndexOf('\'');
            if (index >= 0)
            {
                if (index > 0)
                {
                    double.TryParse(value.Substring(0, index).Trim(), out whole);
                }
                value = value.Substring(index + 1);
            }
            double wholeInches = 0;
            string fractionPart = "";
            // After the feet, a '-' splits whole inches from the fraction, e.g. 6 then a fraction
            // part; without one, the text is either a bare fraction (separator after the first
            // character) or whole inches.
            index = value.IndexOf('-');
            if (index >= 0)
            {
                if (index > 0)
                {
                    double.TryParse(value.Substring(0, index).Trim(), out wholeInches);
                }
                fractionPart = value.Substring(index + 1);
            }
            else
            {
                index = value.IndexOf(StringResources.LookupString(15730));
                if (index > 0)
                    fractionPart = value;
                else
                    double.TryParse(value.Trim(), out wholeInches);

            }
            if (!string.IsNullOrEmpty(fractionPart))
            {
                index = fractionPart.IndexOf(StringResources.LookupString(15730));
                if (index > 0)
                {
                    double numerator = 0, denominator = 0;
                    // The fraction is only added when both sides parse; a zero denominator gives
                    // an infinite or NaN double rather than an exception.
                    if (double.TryParse(fractionPart.Substring(0, index).Trim(), out numerator) &&
                        double.TryParse(fractionPart.Substring(index + 1).Trim(), out denominator))
                        wholeInches += numerator / denominator;
                }
            }
            return sign * (whole + wholeInches / 12.0);
        }

        /// <summary>
        /// Skips ahead to the first character found in the resource digit set, then tries ever
        /// longer substrings from there and keeps the last value that parsed with NumberStyles.Any
        /// and ni. Returns 0 when nothing parses; index is set to the start position plus the
        /// length at which the loop stopped.
        /// </summary>
        public static double extractInitialNumber(string str, ref int index)
        {
            double d1 = 0, result = 0;
            string digits = StringResources.LookupString(15642);
            index = 0;
            while (index < str.Length && !digits.Contains(str[index].ToString()))
                index++;
            int end = index;
            // index is reused here as the substring length, starting at one character.
            index = 1;
            for (int i1 = str.Length - end; index <= i1; index++)
            {
                if (!double.TryParse(str.Substring(end, index), System.Globalization.NumberStyles.Any, ni, out d1))
                    break;
                result = d1;
            }
            index = end + index;
            return result;
        }

        /// <summary>
        /// Turns the wildcard pattern into a regular expression through successive resource-table
        /// replacements. Each step runs on the output of the one before, so their order matters.
        /// Regex.IsMatch then finds a match anywhere in text unless the converted pattern anchors
        /// it.
        /// </summary>
        public static bool WildCardMatch(string pattern, string text, bool caseSensitive)
        {
            string escaped = pattern.Replace(StringResources.LookupString(16000), StringResources.LookupString(16035));
            string converted = escaped.Replace(StringResources.LookupString(16037), StringResources.LookupString(16000));
            pattern = converted.Replace(StringResources.LookupString(15953), StringResources.LookupString(15956));
            pattern = pattern.Replace(StringResources.LookupString(16382), StringResources.LookupString(14866));
            pattern = pattern.Replace(StringResources.LookupString(13561), StringResources.LookupString(13567));
            System.Text.RegularExpressions.RegexOptions options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
            return System.Text.RegularExpressions.Regex.IsMatch(text, pattern, options);
        }

        /// <summary>
        /// Splits on tabs. A tab always ends a field, so two tabs in a row give an empty field,
        /// while an empty field after the last tab is dropped.
        /// </summary>
        public static string[] split(string text)
        {
            string str = "";
            System.Collections.Generic.List<string> rc = new System.Collections.Generic.List<string>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    // An opening quote discards what was collected so far and restarts the field
                    // from the resource string, then copies characters up to the closing quote,
                    // which the loop increment skips.
                    str = StringResources.LookupString(12754);
                    while (++i < text.Length && text[i] != '"')
                        str = str + text[i];
                }
                else if (text[i] == '\t')
                {
                    rc.Add(str);
                    str = "";
                }
                else if (text[i] == '\\')
                {
                    while (++i < text.Length && text[i] != '\n') ;
                    while (++i < text.Length && text[i] == '\t') ;
                    i--;
                }
                else
                    str = str + text[i];
            }
            if (str != "")
                rc.Add(str);
            return rc.ToArray();
        }
        /// <summary>
        /// Like split, but any character in delims ends a field and empty fields are never added,
        /// so runs of delimiters count as one.
        /// </summary>
        public static string[] splitIgnoreConsequtive(string text, char[] delims)
        {
            string str = "";
            System.Collections.Generic.List<string> rc = new System.Collections.Generic.List<string>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    str = StringResources.LookupString(11689);
                    while (++i < text.Length && text[i] != '"')
                        str = str + text[i];
                }
                else
                {
                    bool isDelim = false;
                    char c = text[i];
                    for (int j = 0; j < delims.Length; j++)
                    {
                        if (c == delims[j])
                        {
                            isDelim = true;
                            break;
                        }
                    }
                    if (isDelim)
                    {
                        if (str != "")
                        {
                            rc.Add(str);
                            str = "";
                        }
                    }
                    else
                        str = str + text[i];
                }
            }
            if (str != "")
                rc.Add(str);
            return rc.ToArray();
        }
        /// <summary>
        /// Looks up a method on type, by a resource-table name, that takes one string, and invokes
        /// it with a null target, so only a static method works. If the method throws, reflection
        /// wraps the error in a TargetInvocationException.
        /// </summary>
        public static object FromString(System.Type type, string value)
        {
            System.Reflection.MethodInfo method = type.GetMethod(StringResources.LookupString(11783), new System.Type[] { typeof(string) });
            if (method == null)
                throw new System.InvalidOperationException(StringResources.LookupString(9791));

            return method.Invoke(null, new object[] { value });
        }
        /// <summary>
        /// A path starting with '.' is resolved against f: if f has an extension it is taken as a
        /// file and its folder is used, otherwise f itself is the folder. GetFullPath then
        /// collapses any '..' steps. Other paths are returned unchanged, and an empty p gives "".
        /// </summary>
        internal static string ResolvePath(string p, string f)
        {
            if (string.IsNullOrEmpty(p))
                return "";
            if (p[0] == '.')
            {
                string folder = System.IO.Path.HasExtension(f) ? System.IO.Path.GetDirectoryName(f) : f;

                return System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, p));
            }
            return p;
        }

        /// <summary>
        /// Packs the colour as R·65536 + G·256 + B, e.g. (1, 2, 3) gives 65536 + 512 + 3 = 66051.
        /// An empty colour gives 0, the same as black.
        /// </summary>
        public static int ToRGB(System.Drawing.Color color)
        {
            if (color.IsEmpty) return 0;
            return color.R * 256 * 256 + color.G * 256 + color.B;
        }
        public static string colorString(System.Drawing.Color color)
        {
            return color == System.Drawing.Color.Empty ? StringResources.LookupString(10209) : StringResources.LookupString(10123) + string.Format(StringResources.LookupString(10126), color.R, color.G, color.B) + StringResources.LookupString(10154);
        }

        /// <summary>
        /// Maps 0..1 onto hue 270 down to 0 at full saturation and value. For example 0.5 gives hue
        /// 135, which HSVtoRGB turns into (0, 255, 63).
        /// </summary>
        public static System.Drawing.Color contourColour(Double percent)
        {
            if (percent <= 0)
                return HSVtoRGB(270, 100, 100);
            if (percent >= 1)
                return HSVtoRGB(0, 100, 100);
            return HSVtoRGB((1 - percent) * 270, 100, 100);
        }

        public static System.Drawing.Color contourGrey(Double percent)
        {
            if (percent <= 0)
                return System.Drawing.Color.FromArgb(0, 0, 0);
            if (percent >= 1)
                return System.Drawing.Color.FromArgb(255, 255, 255);
            // Channels are truncated, so 0.5 gives grey 127 (from 127.5).
            return System.Drawing.Color.FromArgb((int)(percent * 255), (int)(percent * 255), (int)(percent * 255));
        }

        /// <summary>
        /// H is in degrees and S and V in percent, each clamped first. H/60 gives the sector index
        /// i and the position f within it. p, q and t are the channel levels the sector switch
        /// picks from.
        /// </summary>
        public static System.Drawing.Color HSVtoRGB(double H, double S, double V)
        {
            H = Math.Max(0, Math.Min(360, H));
            S = Math.Max(0, Math.Min(100, S));
            V = Math.Max(0, Math.Min(100, V));

            S /= 100;
            V /= 100;

            double R, G, B;
            if (S == 0)
            {
                R = V;
                G = V;
                B = V;
            }
            else
            {
                H /= 60;

                int i = (int)Math.Floor(H);
                double f = H - i;
                double p = V * (1 - S);
                double q = V * (1 - S * f);
                double t = V * (1 - S * (1 - f));

                switch (i)
                {
                    case 0:
                        R = V;
                        G = t;
                        B = p;
                        break;
                    case 1:
                        R = q;
                        G = V;
                        B = p;
                        break;
                    case 2:
                        R = p;
                        G = V;
                        B = t;
                        break;
                    case 3:
                        R = p;
                        G = q;
                        B = V;
                        break;
                    case 4:
                        R = t;
                        G = p;
                        B = V;
                        break;
                    // The default case covers sector 5 and any index above it.
                    default:
                        R = V;
                        G = p;
                        B = q;
                        break;
                }
            }
            // Channels are truncated toward zero when scaled to 0–255.
            return System.Drawing.Color.FromArgb((int)(R * 255), (int)(G * 255), (int)(B * 255));
        }
        /// <summary>
        /// Name-based GUID as in RFC 4122; version 5 (SHA-1) is the default, and 3 selects MD5.
        /// </summary>
        public static Guid Create(Guid namespaceId, string name)
        {
            return Create(namespaceId, name, 5);
        }

        public static Guid Create(Guid namespaceId, string name, int version)
        {
            // The name is encoded as UTF-8 before hashing.
            if (name == null)
                throw new ArgumentNullException(StringResources.LookupString(10001));
            return Create(namespaceId, System.Text.Encoding.UTF8.GetBytes(name), version);
        }
        public static Guid Create(Guid namespaceId, byte[] nameBytes)
        {
            return Create(namespaceId, nameBytes, 5);
        }

        public static Guid Create(Guid namespaceId, byte[] nameBytes, int version)
        {
            if (version != 3 && version != 5)
                throw new ArgumentOutOfRangeException(StringResources.LookupString(9989), StringResources.LookupString(10019));
            byte[] namespaceBytes = namespaceId.ToByteArray();
            // Guid.ToByteArray stores its first three fields little-endian; reordering gives the
            // network byte order the hash must see. The same swap is applied again before building
            // the result.
            ReorderGuidBytes(namespaceBytes);
            byte[] data = namespaceBytes.Concat(nameBytes).ToArray();
            byte[] hash;
            using (System.Security.Cryptography.HashAlgorithm algorithm = version == 3 ? (System.Security.Cryptography.HashAlgorithm)System.Security.Cryptography.MD5.Create() : System.Security.Cryptography.SHA1.Create())
            {
                hash = algorithm.ComputeHash(data);
            }
            byte[] newGuid = new byte[16];
            // Only the first 16 hash bytes are kept; SHA-1 gives 20.
            System.Array.Copy(hash, 0, newGuid, 0, 16);

            // The high nibble of byte 6 becomes the version, e.g. 0xAB with version 5 gives 0x0B |
            // 0x50 = 0x5B. Byte 8 gets its top bits set to 10, so 0xFF becomes 0xBF.
            newGuid[6] = (byte)((newGuid[6] & 0x0F) | (version << 4));
            newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80);
            ReorderGuidBytes(newGuid);
            return new Guid(newGuid);
        }
        /// <summary>
        /// Reverses the 4-byte first field and the two 2-byte fields in place; calling it twice
        /// restores the original order.
        /// </summary>
        internal static void ReorderGuidBytes(byte[] guid)
        {
            SwapIndex(guid, 0, 3);
            SwapIndex(guid, 1, 2);
            SwapIndex(guid, 4, 5);
            SwapIndex(guid, 6, 7);
        }
        private static void SwapIndex(byte[] array, int index1, int index2)
        {
            byte temp = array[index1];
            array[index1] = array[index2];
            array[index2] = temp;
        }
    }

    public class AppSettings<T> where T : new()
    {
        /// <summary>
        /// Serializes this object itself, indented, so the runtime type's properties are written;
        /// the static overload writes the given settings unindented. Both create or overwrite the
        /// file.
        /// </summary>
        public void Save(string fileName)
        {
            System.IO.File.WriteAllText(fileName, Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented));
        }

        public static void Save(T settings, string fileName)
        {
            System.IO.File.WriteAllText(fileName, Newtonsoft.Json.JsonConvert.SerializeObject(settings));
        }

        /// <summary>
        /// A missing file yields a fresh T with its defaults; otherwise the file's JSON fully
        /// replaces that instance.
        /// </summary>
        public static T Load(string fileName)
        {
            T settings = new T();
            if (System.IO.File.Exists(fileName))
                settings = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(System.IO.File.ReadAllText(fileName));
            return settings;
        }
    }
}
