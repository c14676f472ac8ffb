/*
 * Represents typed property values, properties and property sets, extended properties,
 * classification, and units, each of which is written to and read from STEP fields in matching
 * order. Property values are written as typed STEP values such as IFCLENGTHMEASURE(2.5).
 * IfcPropertySingleValue parses them back by matching the type name against IfcInteger,
 * IfcBoolean, and the concrete measure classes found by reflection, and falls back to a label for
 * any other type. Properties and sets are kept in dictionaries keyed by property name, so a later
 * property with the same name replaces an earlier one. Units report their size in SI base units
 * through SIFactor; IfcUnitAssignment uses this to set the database's ScaleSI from its length
 * unit, and derived units multiply their elements' factors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    #region Values
    /// <summary>
    /// A typed value held by a property.
    /// </summary>
    [Serializable]
    public abstract class IfcValue
    {
        public abstract string ValueString { get; }
        /// <summary>
        /// For example, an IfcInteger of 3 gives IFCINTEGER(3); this is the same text that the base
        /// ValueSTEP produces.
        /// </summary>
        public override string ToString() { return GetType().Name.ToUpper() + "(" + ValueString + ")"; }
        /// <summary>
        /// The typed value as a STEP attribute, e.g. IFCINTEGER(3).
        /// </summary>
        internal virtual string ValueSTEP() { return GetType().Name.ToUpper() + "(" + ValueString + ")"; }
    }
    [Serializable]
    public abstract class IfcMeasureValue : IfcValue
    {
        internal double mValue;
        public double Measure { get { return mValue; } }
        protected IfcMeasureValue(double value) { mValue = value; }
        /// <summary>
        /// Round-trip formatting with the invariant culture, so 0.2 reads back exactly and a comma
        /// is never used as the decimal mark.
        /// </summary>
        public override string ValueString { get { return mValue.ToString("R", CultureInfo.InvariantCulture); } }
        /// <summary>
        /// A STEP real, e.g. IFCLENGTHMEASURE(0.2) or IFCLENGTHMEASURE(2.).
        /// </summary>
        internal override string ValueSTEP() { return GetType().Name.ToUpper() + "(" + ParserSTEP.DoubleOptionalToString(mValue) + ")"; }
    }
    /// <summary>
    /// Each measure class needs a public constructor taking one double, because
    /// IfcPropertySingleValue finds the concrete subclasses by reflection and creates them with
    /// Activator.
    /// </summary>
    [Serializable] public class IfcLengthMeasure : IfcMeasureValue { public IfcLengthMeasure(double value) : base(value) { } }
    [Serializable] public class IfcMassDensityMeasure : IfcMeasureValue { public IfcMassDensityMeasure(double value) : base(value) { } }
    [Serializable] public class IfcDynamicViscosityMeasure : IfcMeasureValue { public IfcDynamicViscosityMeasure(double value) : base(value) { } }
    [Serializable] public class IfcModulusOfElasticityMeasure : IfcMeasureValue { public IfcModulusOfElasticityMeasure(double value) : base(value) { } }
    [Serializable] public class IfcPositiveRatioMeasure : IfcMeasureValue { public IfcPositiveRatioMeasure(double value) : base(value) { } }
    [Serializable] public class IfcThermalExpansionCoefficientMeasure : IfcMeasureValue { public IfcThermalExpansionCoefficientMeasure(double value) : base(value) { } }
    [Serializable] public class IfcPressureMeasure : IfcMeasureValue { public IfcPressureMeasure(double value) : base(value) { } }
    [Serializable]
    public class IfcLabel : IfcValue
    {
        public string Label { get; }
        /// <summary>
        /// A null label is stored as an empty string, so ValueSTEP never sees null.
        /// </summary>
        public IfcLabel(string label) { Label = label ?? ""; }
        public override string ValueString { get { return Label; } }
        /// <summary>
        /// A quoted STEP string; an empty label is ''.
        /// </summary>
        internal override string ValueSTEP() { return "IFCLABEL(" + (Label.Length == 0 ? "''" : ParserSTEP.StringToString(Label)) + ")"; }
    }
    [Serializable]
    public class IfcInteger : IfcValue
    {
        public int Magnitude { get; }
        public IfcInteger(int magnitude) { Magnitude = magnitude; }
        /// <summary>
        /// Uses the base ValueSTEP, so -5 is written as IFCINTEGER(-5).
        /// </summary>
        public override string ValueString { get { return Magnitude.ToString(CultureInfo.InvariantCulture); } }
    }
    [Serializable]
    public class IfcBoolean : IfcValue
    {
        public bool Boolean { get; }
        public IfcBoolean(bool value) { Boolean = value; }
        /// <summary>
        /// This lower-case text is only for display; the STEP form uses BoolToString instead.
        /// </summary>
        public override string ValueString { get { return Boolean ? "true" : "false"; } }
        internal override string ValueSTEP() { return "IFCBOOLEAN(" + ParserSTEP.BoolToString(Boolean) + ")"; }
    }
    #endregion

    #region Properties
    [Serializable]
    public abstract class IfcProperty : BaseClassIfc
    {
        internal string mName = "";
        /// <summary>
        /// Never null, because the setter maps null to an empty string; the dictionaries keyed by
        /// property name rely on this.
        /// </summary>
        public string Name { get { return mName; } set { mName = value ?? ""; } }
        protected IfcProperty() : base() { }
        protected IfcProperty(DatabaseIfc db, string name) : base(db) { Name = name; }
        /// <summary>
        /// Name, Description (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // The description is always written as unset.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.StringToString(mName) + ",$";
        }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            mName = ParserSTEP.StripString(str, ref pos, len);
            // Discards the description field, which is never held.
            ParserSTEP.StripField(str, ref pos, len);
        }
    }
    [Serializable]
    public class IfcPropertySingleValue : IfcProperty
    {
        public IfcValue NominalValue { get; set; }
        /// <summary>
        /// Built once when the type is first used, by scanning the assembly that holds
        /// IfcMeasureValue for concrete subclasses; parseFields matches these names against the
        /// STEP type name without regard to case.
        /// </summary>
        private static readonly Type[] mMeasureTypes = typeof(IfcMeasureValue).Assembly.GetTypes().Where(x => x.IsSubclassOf(typeof(IfcMeasureValue)) && !x.IsAbstract).ToArray();
        internal IfcPropertySingleValue() : base() { }
        public IfcPropertySingleValue(DatabaseIfc db, string name, IfcValue value, List<int> ids) : base(db, name)
        {
            NominalValue = value;
            if (ids != null)
                ids.Add(StepId);
        }
        /// <summary>
        /// NominalValue as a typed value, Unit (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + "," + (NominalValue == null ? "$" : NominalValue.ValueSTEP()) + ",$";
        }
        /// <summary>
        /// NominalValue as the value class of its type name (IFCLABEL, IFCINTEGER, IFCBOOLEAN or a
        /// measure held here); a value of any other type reads as a label of its text, e.g.
        /// IFCTEXT('a') as 'a' and IFCREAL(2.5) as '2.5'. "$" reads as null.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            string field = ParserSTEP.StripField(str, ref pos, len);
            int open = field.IndexOf('(');
            // The field must have a type name before '(' and end with ')'. Otherwise, for example
            // with "$", NominalValue is left as it was, which is null on a freshly read instance.
            if (open > 0 && field.EndsWith(")"))
            {
                // For IFCLENGTHMEASURE(2.5), open is 16, so typeName is "IFCLENGTHMEASURE" and
                // value is "2.5"; the slice drops the outer parentheses.
                string typeName = field.Substring(0, open).Trim(), value = field.Substring(open + 1, field.Length - open - 2).Trim();
                int p = 0;
                Type measure = mMeasureTypes.FirstOrDefault(x => string.Compare(x.Name, typeName, true) == 0);
                if (measure != null)
                    NominalValue = (IfcValue)Activator.CreateInstance(measure, ParserSTEP.StripDouble(value, ref p, value.Length));
                else if (string.Compare(typeName, "IFCINTEGER", true) == 0)
                    NominalValue = new IfcInteger(int.Parse(value, CultureInfo.InvariantCulture));
                else if (string.Compare(typeName, "IFCBOOLEAN", true) == 0)
                    NominalValue = new IfcBoolean(value == ".T.");
                else
                    NominalValue = new IfcLabel(value.StartsWith("'") ? ParserSTEP.StripString(value, ref p, value.Length) : value);
            }
            // Skips the Unit field, which is never held.
            ParserSTEP.StripField(str, ref pos, len);
        }
    }

    /// <summary>
    /// Named properties of a material or profile, looked up by name.
    /// </summary>
    [Serializable]
    public abstract class IfcExtendedProperties : BaseClassIfc
    {
        public string Name { get; set; } = "";
        public Dictionary<string, IfcProperty> Properties { get; } = new Dictionary<string, IfcProperty>();
        /// <summary>
        /// A missing name returns null instead of throwing.
        /// </summary>
        public IfcProperty this[string name] { get { return Properties.TryGetValue(name, out IfcProperty property) ? property : null; } }

        protected IfcExtendedProperties() : base() { }
        protected IfcExtendedProperties(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Copies each property through the database's factory and keys each copy by the source
        /// property's name.
        /// </summary>
        protected IfcExtendedProperties(DatabaseIfc db, IfcExtendedProperties p, DuplicateOptions options) : base(db, p)
        {
            Name = p.Name;
            foreach (IfcProperty property in p.Properties.Values)
                Properties[property.Name] = db.Factory.Duplicate(property, options) as IfcProperty;
        }
        protected IfcExtendedProperties(DatabaseIfc db, string name, IEnumerable<IfcProperty> properties) : base(db)
        {
            Name = name;
            // When two properties share a name, the later one replaces the earlier one.
            foreach (IfcProperty property in properties)
                Properties[property.Name] = property;
        }
    }

    [Serializable]
    public abstract class IfcPropertySetDefinition : IfcRoot
    {
        /// <summary>
        /// The relationships that attach this set to objects; RelateObjectDefinition reuses the
        /// first of them.
        /// </summary>
        internal SET<IfcRelDefinesByProperties> mDefinesOccurrence = new SET<IfcRelDefinesByProperties>();
        protected IfcPropertySetDefinition() : base() { }
        protected IfcPropertySetDefinition(DatabaseIfc db) : base(db) { }
    }
    /// <summary>
    /// Properties by name, attached to objects and types.
    /// </summary>
    [Serializable]
    public class IfcPropertySet : IfcPropertySetDefinition
    {
        public Dictionary<string, IfcProperty> HasProperties { get; } = new Dictionary<string, IfcProperty>();
        internal IfcPropertySet() : base() { }
        /// <summary>
        /// The set takes the database of the first property, so an empty list gives it no database.
        /// </summary>
        public IfcPropertySet(string name, List<IfcProperty> properties) : base(properties.Select(x => x.Database).FirstOrDefault())
        {
            Name = name;
            foreach (IfcProperty property in properties)
                HasProperties[property.Name] = property;
        }
        /// <summary>
        /// Attaches the set to the object through the set's one defining relationship.
        /// </summary>
        public void RelateObjectDefinition(IfcObjectDefinition related)
        {
            // Reuses an existing relationship when there is one, so relating several objects adds
            // them all to that one relationship instead of making one relationship per object.
            IfcRelDefinesByProperties rel = mDefinesOccurrence.FirstOrDefault() ?? new IfcRelDefinesByProperties(this);
            rel.addRelated(related);
        }
        /// <summary>
        /// IfcRoot's attributes, then HasProperties.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // The properties are written in the dictionary's enumeration order.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(HasProperties.Values);
        }
        /// <summary>
        /// The properties go in under their names, so they must have been read first (a property
        /// written after its set would still be nameless here).
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            foreach (IfcProperty property in extractObjects<IfcProperty>(str, ref pos, len, dictionary))
                HasProperties[property.Name] = property;
        }
    }
    #endregion

    #region Classification
    /// <summary>
    /// Lets a classification or a reference to one be used wherever either is accepted, through
    /// their shared Name.
    /// </summary>
    public interface IfcClassificationSelect
    {
        string Name { get; }
    }
    [Serializable]
    public class IfcClassification : BaseClassIfc, IfcClassificationSelect
    {
        public string Name { get; set; }
        public IfcClassification(DatabaseIfc db, string name) : base(db) { Name = name; }
    }
    [Serializable]
    public class IfcClassificationReference : BaseClassIfc, IfcClassificationSelect
    {
        public string Name { get; set; } = "";
        public IfcClassificationReference(DatabaseIfc db) : base(db) { }
    }
    #endregion

    #region Units
    /// <summary>
    /// The units of a project. Making it sets the database's ScaleSI to the metres in one length
    /// unit.
    /// </summary>
    [Serializable]
    public class IfcUnitAssignment : BaseClassIfc
    {
        /// <summary>
        /// Metre, and any value not named in the switch, falls to the default case, an unprefixed
        /// SI metre.
        /// </summary>
        public enum Length { Millimetre, Centimetre, Metre, Foot, Inch }
        public SET<BaseClassIfc> Units { get; } = new SET<BaseClassIfc>();
        /// <summary>
        /// The derived unit of this type, or null.
        /// </summary>
        public IfcDerivedUnit this[IfcDerivedUnitEnum unitType] { get { return Units.OfType<IfcDerivedUnit>().FirstOrDefault(x => x.UnitType == unitType); } }

        internal IfcUnitAssignment() : base() { }
        internal IfcUnitAssignment(DatabaseIfc db, Length length) : base(db)
        {
            IfcNamedUnit unit;
            // Centimetre gives an SI metre with the CENTI prefix, whose SIFactor is 0.01; Foot
            // gives a conversion unit of 0.3048.
            switch (length)
            {
                case Length.Millimetre: unit = new IfcSIUnit(db, IfcUnitEnum.LENGTHUNIT, IfcSIPrefix.MILLI, IfcSIUnitName.METRE); break;
                case Length.Centimetre: unit = new IfcSIUnit(db, IfcUnitEnum.LENGTHUNIT, IfcSIPrefix.CENTI, IfcSIUnitName.METRE); break;
                case Length.Foot: unit = new IfcConversionBasedUnit(db, IfcUnitEnum.LENGTHUNIT, "FOOT", 0.3048); break;
                case Length.Inch: unit = new IfcConversionBasedUnit(db, IfcUnitEnum.LENGTHUNIT, "INCH", 0.0254); break;
                default: unit = new IfcSIUnit(db, IfcUnitEnum.LENGTHUNIT, null, IfcSIUnitName.METRE); break;
            }
            Units.Add(unit);
            // For example, Millimetre sets ScaleSI to 0.001 and Inch sets it to 0.0254.
            db.ScaleSI = unit.SIFactor();
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(Units);
        }
        /// <summary>
        /// Units of types not read here are left out; the reader sets ScaleSI from the length unit.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Units are read as any entity type, so derived units and named units both land in
            // Units.
            Units.AddRange(extractObjects<BaseClassIfc>(str, ref pos, len, dictionary));
        }
    }
    [Serializable]
    public abstract class IfcNamedUnit : BaseClassIfc
    {
        public IfcUnitEnum UnitType { get; set; }
        protected IfcNamedUnit() : base() { }
        protected IfcNamedUnit(DatabaseIfc db, IfcUnitEnum unitType) : base(db) { UnitType = unitType; }
        /// <summary>
        /// The size of the unit in SI base units (metre, kilogram, second...).
        /// </summary>
        internal abstract double SIFactor();
        /// <summary>
        /// Dimensions, UnitType. The unit holds no dimensional exponents: an SI unit's are derived
        /// ("*"), any other unit's are left unset.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // For example, an SI length unit begins "*,.LENGTHUNIT.", and a conversion-based unit
            // begins "$,.LENGTHUNIT.".
            return base.BuildStringSTEP(release) + "," + (this is IfcSIUnit ? "*" : "$") + "," + ParserSTEP.EnumToString(UnitType);
        }
        /// <summary>
        /// A unit type not held here (e.g. SOLIDANGLEUNIT) reads as USERDEFINED, so it is never
        /// taken for the length unit.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ParserSTEP.StripField(str, ref pos, len);
            // Skips the Dimensions field, then removes the dots from a value such as .LENGTHUNIT.
            // before parsing it without regard to case.
            UnitType = Enum.TryParse(ParserSTEP.StripField(str, ref pos, len).Trim('.'), true, out IfcUnitEnum unitType) ? unitType : IfcUnitEnum.USERDEFINED;
        }
    }
    [Serializable]
    public class IfcSIUnit : IfcNamedUnit
    {
        public IfcSIPrefix? Prefix { get; set; }
        public IfcSIUnitName Name { get; set; }
        internal IfcSIUnit() : base() { }
        internal IfcSIUnit(DatabaseIfc db, IfcUnitEnum unitType, IfcSIPrefix? prefix, IfcSIUnitName name) : base(db, unitType)
        {
            Prefix = prefix;
            Name = name;
        }
        /// <summary>
        /// Prefix ("$" for none), Name.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + "," + (Prefix.HasValue ? ParserSTEP.EnumToString(Prefix.Value) : "$") + "," + ParserSTEP.EnumToString(Name);
        }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // "$" does not parse as a prefix, so an unprefixed unit reads back with a null Prefix.
            Prefix = Enum.TryParse(ParserSTEP.StripField(str, ref pos, len).Trim('.'), true, out IfcSIPrefix prefix) ? prefix : (IfcSIPrefix?)null;
            Name = ParserSTEP.StripEnum<IfcSIUnitName>(str, ref pos, len);
        }
        /// <summary>
        /// The prefix's power of ten; gram counts as 0.001 kilogram and square and cubic units take
        /// the prefix squared or cubed.
        /// </summary>
        internal override double SIFactor()
        {
            double factor = 1;
            if (Prefix.HasValue)
            {
                // The table is indexed by the prefix's ordinal, so the order of IfcSIPrefix's
                // members must match it; for example, ordinal 10 gives 10^-3.
                int[] powers = { 18, 15, 12, 9, 6, 3, 2, 1, -1, -2, -3, -6, -9, -12, -15, -18 };
                factor = Math.Pow(10, powers[(int)Prefix.Value]);
            }
            // With power -3, a square unit gives 1e-6 and a cubic unit gives 1e-9. Gram scales by
            // 0.001, so a gram with power 3 gives 1000 × 0.001 = 1, which is the kilogram.
            if (Name == IfcSIUnitName.SQUARE_METRE)
                factor *= factor;
            else if (Name == IfcSIUnitName.CUBIC_METRE)
                factor *= factor * factor;
            else if (Name == IfcSIUnitName.GRAM)
                factor *= 0.001;
            return factor;
        }
    }
    [Serializable]
    public class IfcConversionBasedUnit : IfcNamedUnit
    {
        public string Name { get; set; }
        /// <summary>
        /// SI base units in one of this unit, for example 0.3048 for FOOT; SIFactor returns it
        /// unchanged.
        /// </summary>
        internal double mFactor;
        internal IfcConversionBasedUnit(DatabaseIfc db, IfcUnitEnum unitType, string name, double factor) : base(db, unitType)
        {
            Name = name;
            mFactor = factor;
        }
        internal override double SIFactor() { return mFactor; }
    }
    /// <summary>
    /// A unit made of named units raised to powers, such as kg/m³.
    /// </summary>
    [Serializable]
    public class IfcDerivedUnit : BaseClassIfc
    {
        public IfcDerivedUnitEnum UnitType { get; set; }
        public SET<IfcDerivedUnitElement> Elements { get; } = new SET<IfcDerivedUnitElement>();
        internal IfcDerivedUnit(DatabaseIfc db, IfcDerivedUnitEnum unitType, IEnumerable<IfcDerivedUnitElement> elements) : base(db)
        {
            UnitType = unitType;
            Elements.AddRange(elements);
        }
        /// <summary>
        /// Multiplies each element's factor raised to its exponent, so no elements gives 1. For
        /// example, a kilogram element with exponent 1 and a millimetre element with exponent -3
        /// give 1 × 0.001^-3 = 1e9.
        /// </summary>
        internal double SIFactor()
        {
            double factor = 1;
            foreach (IfcDerivedUnitElement element in Elements)
                factor *= Math.Pow(element.Unit.SIFactor(), element.Exponent);
            return factor;
        }
    }
    [Serializable]
    public class IfcDerivedUnitElement : BaseClassIfc
    {
        public IfcNamedUnit Unit { get; set; }
        public int Exponent { get; set; }
        /// <summary>
        /// The element takes the database of its unit.
        /// </summary>
        internal IfcDerivedUnitElement(IfcNamedUnit unit, int exponent) : base(unit.Database)
        {
            Unit = unit;
            Exponent = exponent;
        }
    }
    #endregion
}
