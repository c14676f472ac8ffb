/*
 * Defines the IFC materials: single materials, layers and layer sets, profiles and profile sets,
 * usages that say how an element applies a set, and material property sets. Each class writes its
 * STEP attributes by appending to its base class's string in BuildStringSTEP, and reads them back
 * in parseFields by taking fields in the same order from a shared position, so the two lists must
 * stay in step. Attributes that are not held are written as "$" and skipped with StripField when
 * read. Sets link to their layers or profiles, usages link to sets, and IfcMaterialProperties adds
 * itself to its material's HasProperties.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    /// <summary>
    /// A material, a layer or profile build-up, or the use of one by an element.
    /// </summary>
    public interface IfcMaterialSelect { }

    /// <summary>
    /// Common base of materials and their layer and profile build-ups, as opposed to
    /// IfcMaterialUsageDefinition, which says how an element uses a set; both implement
    /// IfcMaterialSelect, so either can be the material of an association.
    /// </summary>
    [Serializable]
    public abstract class IfcMaterialDefinition : BaseClassIfc, IfcMaterialSelect
    {
        /// <summary>
        /// Held in memory only: no method here writes or reads it in STEP.
        /// </summary>
        internal SET<IfcRelAssociatesMaterial> mAssociatedTo = new SET<IfcRelAssociatesMaterial>();
        /// <summary>
        /// Filled by the IfcMaterialProperties constructors that take a material; it is not written
        /// in any BuildStringSTEP here.
        /// </summary>
        public SET<IfcMaterialProperties> HasProperties { get; } = new SET<IfcMaterialProperties>();
        protected IfcMaterialDefinition() : base() { }
        protected IfcMaterialDefinition(DatabaseIfc db) : base(db) { }
    }

    /// <summary>
    /// mStructMaterial is the structure-model material this one stands for, where known.
    /// </summary>
    [Serializable]
    public class IfcMaterial : IfcMaterialDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; } = "";
        public string Category { get; set; } = "";
        internal Structure.StructMaterial mStructMaterial;

        internal IfcMaterial() : base() { }
        public IfcMaterial(DatabaseIfc db, string name) : base(db) { Name = name; }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Three attributes follow the base's; Description and Category start as "", so they
            // are never null unless set to null.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.StringToString(Name) + "," + ParserSTEP.StringToString(Description) + "," + ParserSTEP.StringToString(Category);
        }
        /// <summary>
        /// Name, Description, Category (an IFC2x3 material has only the name; the others read as "").
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Each Strip call moves pos past one field, so the reads must follow the write order
            // exactly; a missing or extra read shifts every later attribute.
            Name = ParserSTEP.StripString(str, ref pos, len);
            Description = ParserSTEP.StripString(str, ref pos, len);
            Category = ParserSTEP.StripString(str, ref pos, len);
        }

        /// <summary>
        /// Adds the mechanical values as the property set Pset_MaterialMechanical, under the names
        /// that IfcMechanicalMaterialProperties reads back (MassDensity included). Values within
        /// the tolerance of zero are left out; created ids go to ids.
        /// </summary>
        internal IfcMaterialProperties SetMechanical(double dynamicViscosity, double youngModulus, double shearModulus, double poissonRatio, double thermalExpansion, double massDensity, List<int> ids)
        {
            DatabaseIfc db = Database;
            // The five mechanical values come from IfcMechanicalMaterialProperties, which gets the
            // same ids list, so its created ids are recorded too.
            List<IfcProperty> properties = IfcMechanicalMaterialProperties.CreateMaterialProperties(db, dynamicViscosity, youngModulus, shearModulus, poissonRatio, thermalExpansion, ids);
            // Math.Abs is used, so a negative density beyond the tolerance is kept. Example: with
            // a tolerance of 0.001, 7850 is added and 0.0005 is not.
            if (Math.Abs(massDensity) > db.Tolerance)
                properties.Add(new IfcPropertySingleValue(db, IfcMechanicalMaterialProperties.mDensity, new IfcMassDensityMeasure(massDensity), ids));
            // This constructor also adds the set to HasProperties, so calling SetMechanical twice
            // leaves two Pset_MaterialMechanical sets on the material.
            IfcMaterialProperties materialProperties = new IfcMaterialProperties("Pset_MaterialMechanical", this, properties);
            // ids is optional; with null, nothing is recorded.
            if (ids != null)
                ids.Add(materialProperties.StepId);
            return materialProperties;
        }
    }

    [Serializable]
    public class IfcMaterialLayer : IfcMaterialDefinition
    {
        public IfcMaterial Material { get; set; }
        public double LayerThickness { get; set; }
        public string Name { get; set; }
        internal IfcMaterialLayer() : base() { }
        /// <summary>
        /// The database comes from the material, so material must not be null.
        /// </summary>
        public IfcMaterialLayer(IfcMaterial material, double thickness, string name) : base(material.Database)
        {
            Material = material;
            LayerThickness = thickness;
            Name = name;
        }
        /// <summary>
        /// Material, LayerThickness, IsVentilated, Name, Description, Category, Priority; the layer
        /// holds no ventilation, description, category or priority.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // IsVentilated is always written as "$", so a value read from a file is not written
            // back.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(Material) + "," + formatDouble(LayerThickness) + ",$," + ParserSTEP.StringToString(Name) + ",$,$,$";
        }
        /// <summary>
        /// IFC2x3 layers end after IsVentilated; their name reads as "".
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // extractObject resolves the "#id" link through dictionary, which maps step ids to the
            // entities already read.
            Material = extractObject<IfcMaterial>(str, ref pos, len, dictionary);
            LayerThickness = ParserSTEP.StripDouble(str, ref pos, len);
            // Skips IsVentilated; Description, Category and Priority after Name are left unread.
            ParserSTEP.StripField(str, ref pos, len);
            Name = ParserSTEP.StripString(str, ref pos, len);
        }
    }
    [Serializable]
    public class IfcMaterialLayerSet : IfcMaterialDefinition
    {
        public SET<IfcMaterialLayer> MaterialLayers { get; } = new SET<IfcMaterialLayer>();
        public string LayerSetName { get; set; }
        /// <summary>
        /// Recomputed on each read; an empty set gives 0. Example: layers of 0.2 and 0.05 give
        /// 0.25, which IfcSlab uses as its extrusion depth.
        /// </summary>
        internal double TotalThickness { get { return MaterialLayers.Sum(x => x.LayerThickness); } }
        internal IfcMaterialLayerSet() : base() { }
        /// <summary>
        /// Starts with one layer; more can be added through MaterialLayers.
        /// </summary>
        public IfcMaterialLayerSet(IfcMaterialLayer layer, string name) : base(layer.Database)
        {
            MaterialLayers.Add(layer);
            LayerSetName = name;
        }
        /// <summary>
        /// MaterialLayers, LayerSetName, Description (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(MaterialLayers) + "," + ParserSTEP.StringToString(LayerSetName) + ",$";
        }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // AddRange appends, so the parsed layers are added after any layers the set already
            // holds.
            MaterialLayers.AddRange(extractObjects<IfcMaterialLayer>(str, ref pos, len, dictionary));
            LayerSetName = ParserSTEP.StripString(str, ref pos, len);
        }
    }
    [Serializable]
    public class IfcMaterialProfile : IfcMaterialDefinition
    {
        public string Name { get; set; } = "";
        public IfcMaterial Material { get; set; }
        public IfcProfileDef Profile { get; set; }
        /// <summary>
        /// Either the material or the profile may be null, not both.
        /// </summary>
        public IfcMaterialProfile(string name, IfcMaterial material, IfcProfileDef profile) : base(material != null ? material.Database : profile.Database)
        {
            Name = name;
            Material = material;
            Profile = profile;
        }
        internal IfcMaterialProfile() : base() { }
        public IfcMaterialProfile(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Name, Description, Material, Profile, Priority, Category; the profile holds no
        /// description, priority or category.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // The "$" after Name stands for Description, and the last two for Priority and
            // Category.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.StringToString(Name) + ",$," + ParserSTEP.LinkToString(Material) + "," + ParserSTEP.LinkToString(Profile) + ",$,$";
        }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            Name = ParserSTEP.StripString(str, ref pos, len);
            // Skips Description; Priority and Category after Profile are left unread.
            ParserSTEP.StripField(str, ref pos, len);
            Material = extractObject<IfcMaterial>(str, ref pos, len, dictionary);
            Profile = extractObject<IfcProfileDef>(str, ref pos, len, dictionary);
        }
    }
    [Serializable]
    public class IfcMaterialProfileSet : IfcMaterialDefinition
    {
        public string Name { get; set; }
        public SET<IfcMaterialProfile> MaterialProfiles { get; } = new SET<IfcMaterialProfile>();
        internal IfcMaterialProfileSet() : base() { }
        /// <summary>
        /// The database is taken from the profile, which must not be null.
        /// </summary>
        public IfcMaterialProfileSet(string name, IfcMaterialProfile profile) : base(profile.Database)
        {
            Name = name;
            MaterialProfiles.Add(profile);
        }
        /// <summary>
        /// Name, Description (none), MaterialProfiles, CompositeProfile (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + "," + ParserSTEP.StringToString(Name) + ",$," + ParserSTEP.ListLinksToString(MaterialProfiles) + ",$";
        }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            Name = ParserSTEP.StripString(str, ref pos, len);
            // Skips Description; CompositeProfile after the profile list is left unread.
            ParserSTEP.StripField(str, ref pos, len);
            MaterialProfiles.AddRange(extractObjects<IfcMaterialProfile>(str, ref pos, len, dictionary));
        }
    }

    /// <summary>
    /// Adds no attributes of its own; subclasses write theirs after the base fields.
    /// </summary>
    [Serializable]
    public abstract class IfcMaterialUsageDefinition : BaseClassIfc, IfcMaterialSelect
    {
        protected IfcMaterialUsageDefinition() : base() { }
        protected IfcMaterialUsageDefinition(DatabaseIfc db) : base(db) { }
    }
    /// <summary>
    /// How an element uses a layer set: layers build up along its local axis in the given sense,
    /// starting offset from the element's reference plane.
    /// </summary>
    [Serializable]
    public class IfcMaterialLayerSetUsage : IfcMaterialUsageDefinition
    {
        public IfcMaterialLayerSet ForLayerSet { get; set; }
        public IfcLayerSetDirectionEnum LayerSetDirection { get; set; }
        public IfcDirectionSenseEnum DirectionSense { get; set; }
        public double OffsetFromReferenceLine { get; set; }
        internal IfcMaterialLayerSetUsage() : base() { }
        /// <summary>
        /// The database is taken from the layer set, which must not be null.
        /// </summary>
        public IfcMaterialLayerSetUsage(IfcMaterialLayerSet forLayerSet, IfcLayerSetDirectionEnum direction, IfcDirectionSenseEnum sense, double offset) : base(forLayerSet.Database)
        {
            ForLayerSet = forLayerSet;
            LayerSetDirection = direction;
            DirectionSense = sense;
            OffsetFromReferenceLine = offset;
        }
        /// <summary>
        /// ForLayerSet, LayerSetDirection, DirectionSense, OffsetFromReferenceLine, ReferenceExtent
        /// (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Both enums are written with EnumToString, and ReferenceExtent is always written as
            // "$".
            return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(ForLayerSet) + "," + ParserSTEP.EnumToString(LayerSetDirection) + "," + ParserSTEP.EnumToString(DirectionSense) + "," + formatDouble(OffsetFromReferenceLine) + ",$";
        }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ForLayerSet = extractObject<IfcMaterialLayerSet>(str, ref pos, len, dictionary);
            LayerSetDirection = ParserSTEP.StripEnum<IfcLayerSetDirectionEnum>(str, ref pos, len);
            DirectionSense = ParserSTEP.StripEnum<IfcDirectionSenseEnum>(str, ref pos, len);
            // ReferenceExtent after the offset is left unread.
            OffsetFromReferenceLine = ParserSTEP.StripDouble(str, ref pos, len);
        }
    }
    /// <summary>
    /// How a member uses a profile set: the cardinal point of the section on its axis.
    /// </summary>
    [Serializable]
    public class IfcMaterialProfileSetUsage : IfcMaterialUsageDefinition
    {
        public IfcMaterialProfileSet ForProfileSet { get; set; }
        public IfcCardinalPointReference CardinalPoint { get; set; }
        internal IfcMaterialProfileSetUsage() : base() { }
        public IfcMaterialProfileSetUsage(IfcMaterialProfileSet forProfileSet, IfcCardinalPointReference cardinalPoint) : base(forProfileSet.Database)
        {
            ForProfileSet = forProfileSet;
            CardinalPoint = cardinalPoint;
        }
        /// <summary>
        /// ForProfileSet, CardinalPoint as its number 1 to 10 ("$" for DEFAULT), ReferenceExtent
        /// (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // A non-default point is written as its enum number; for example, a point whose value
            // is 7 is written as 7.
            return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(ForProfileSet) + "," + (CardinalPoint == IfcCardinalPointReference.DEFAULT ? "$" : ((int)CardinalPoint).ToString()) + ",$";
        }
        /// <summary>
        /// A cardinal point number outside 1 to 10, or "$", reads as DEFAULT.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ForProfileSet = extractObject<IfcMaterialProfileSet>(str, ref pos, len, dictionary);
            // "$" fails TryParse and gives DEFAULT; "11" parses but is out of range and also gives
            // DEFAULT; "3" is cast to the enum value 3. ReferenceExtent is left unread.
            CardinalPoint = int.TryParse(ParserSTEP.StripField(str, ref pos, len), out int point) && point >= 1 && point <= 10 ? (IfcCardinalPointReference)point : IfcCardinalPointReference.DEFAULT;
        }
    }

    /// <summary>
    /// Named properties of a material.
    /// </summary>
    [Serializable]
    public class IfcMaterialProperties : IfcExtendedProperties
    {
        /// <summary>
        /// Typed as the general definition, although the public constructors take an IfcMaterial;
        /// the duplicating constructor can hold any definition the factory returns.
        /// </summary>
        public IfcMaterialDefinition Material { get; set; }
        internal IfcMaterialProperties() : base() { }
        public IfcMaterialProperties(IfcMaterial material) : base(material.Database)
        {
            Material = material;
            // The back-link lets the material list its property sets.
            material.HasProperties.Add(this);
        }
        /// <summary>
        /// The material is duplicated into db; if the duplicate is not an IfcMaterialDefinition,
        /// the "as" cast leaves Material null. Unlike the other constructors, this one does not add
        /// itself to the material's HasProperties.
        /// </summary>
        internal IfcMaterialProperties(DatabaseIfc db, IfcMaterialProperties p, DuplicateOptions options) : base(db, p, options) { Material = db.Factory.Duplicate(p.Material, options) as IfcMaterialDefinition; }
        internal IfcMaterialProperties(string name, IfcMaterial material, IEnumerable<IfcProperty> properties) : base(material.Database, name, properties)
        {
            Material = material;
            // Same back-link as the public constructor, so SetMechanical's set is registered on
            // its material.
            material.HasProperties.Add(this);
        }
    }
    /// <summary>
    /// Relaxation of a steel at one initial stress (IFC2x3).
    /// </summary>
    [Serializable]
    public class IfcRelaxation : BaseClassIfc
    {
    }
}
