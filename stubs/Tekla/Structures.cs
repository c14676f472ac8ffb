// Stand-in for the Tekla Structures Open API (Tekla.Structures): object identifiers and property types.
using System;
using System.Globalization;

namespace Tekla.Structures
{
    /// <summary>Identifies a model object by GUID and by the number the model gives it on insert.</summary>
    public class Identifier
    {
        public int ID { get; set; }
        public Guid GUID { get; set; }
        internal Identifier() { }
        public Identifier(Guid guid) { GUID = guid; }
        /// <summary>Reads a GUID, or else a number; any other text gives an invalid identifier.</summary>
        public Identifier(string text)
        {
            if (Guid.TryParse(text, out Guid g))
                GUID = g;
            else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) && id > 0)
                ID = id;
        }
        public bool IsValid() { return ID > 0 || GUID != Guid.Empty; }
        public override string ToString() { return GUID != Guid.Empty ? GUID.ToString() : ID.ToString(CultureInfo.InvariantCulture); }
    }

    public enum PropertyTypeEnum { TYPE_STRING }
}
