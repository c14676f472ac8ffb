/*
 * Defines the IFC relationship entities that link model objects, and keeps the inverse lists on
 * both sides in step with them. A relationship is built in one of two ways. A public constructor
 * registers it with the relating side at once, and the related side is then filled through
 * addRelated where that method exists. Or parseFields fills it while a STEP file is read: it reads
 * the inherited fields first, then this type's attributes in their STEP order, resolving links
 * through extractObject and the dictionary passed in, and finally records the relationship in the
 * inverse collections of whichever entities resolved. BuildStringSTEP writes the attributes in the
 * same order parseFields reads them, so the two must change together.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    /// <summary>
    /// Each relationship holds both sides, and the entities on either side list it.
    /// </summary>
    [Serializable]
    public abstract class IfcRelationship : IfcRoot
    {
        protected IfcRelationship() : base() { }
        /// <summary>
        /// The public constructors of the subclasses call this one with the relating entity's
        /// Database, so a new relationship always joins the database of its relating side.
        /// </summary>
        protected IfcRelationship(DatabaseIfc db) : base(db) { }
    }

    /// <summary>
    /// The definitions (types, property sets, analysis models) a project or library holds.
    /// </summary>
    [Serializable]
    public class IfcRelDeclares : IfcRelationship
    {
        /// <summary>
        /// No field holds the relating project; the project knows this relationship only through
        /// its Declares list.
        /// </summary>
        public SET<IfcRoot> RelatedDefinitions { get; } = new SET<IfcRoot>();
        internal IfcRelDeclares() : base() { }
        /// <summary>
        /// RelatingContext (the project it is added to), RelatedDefinitions.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            // The base call must run first because it moves pos past the inherited fields, leaving
            // pos on the project link.
            base.parseFields(str, ref pos, release, len, dictionary);
            // When extraction yields null, the ?. below skips registration, so the relationship
            // keeps its definitions but no project lists it.
            IfcProject project = extractObject<IfcProject>(str, ref pos, len, dictionary);
            RelatedDefinitions.AddRange(extractObjects<IfcRoot>(str, ref pos, len, dictionary));
            project?.Declares.Add(this);
        }
    }

    /// <summary>
    /// The whole (RelatingObject) and its parts.
    /// </summary>
    [Serializable]
    public class IfcRelAggregates : IfcRelationship
    {
        public IfcObjectDefinition RelatingObject { get; private set; }
        public SET<IfcObjectDefinition> RelatedObjects { get; } = new SET<IfcObjectDefinition>();
        internal IfcRelAggregates() : base() { }
        /// <summary>
        /// Only the whole is registered here; parts must be attached afterwards through addRelated
        /// so that each one gets its back reference.
        /// </summary>
        public IfcRelAggregates(IfcObjectDefinition relatingObject) : base(relatingObject.Database)
        {
            RelatingObject = relatingObject;
            relatingObject.mIsDecomposedBy.Add(this);
        }
        internal void addRelated(IfcObjectDefinition related)
        {
            // mDecomposes holds a single relationship, so attaching a part to a second aggregation
            // overwrites the first and the last one added wins.
            RelatedObjects.Add(related);
            related.mDecomposes = this;
        }
        /// <summary>
        /// The STEP attribute order is the inherited fields, then RelatingObject, then the list of
        /// parts; parseFields reads them in this same order.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(RelatingObject) + "," + ParserSTEP.ListLinksToString(RelatedObjects); }
        /// <summary>
        /// Also lists this in the whole's IsDecomposedBy and sets each part's Decomposes.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // An unresolved or mismatched link leaves RelatingObject null, and the null check
            // below then skips the whole's inverse list.
            RelatingObject = extractObject<IfcObjectDefinition>(str, ref pos, len, dictionary);
            if (RelatingObject != null)
                RelatingObject.mIsDecomposedBy.Add(this);
            // Parts go through addRelated rather than straight into the set, so each parsed part
            // also gets its mDecomposes set.
            foreach (IfcObjectDefinition related in extractObjects<IfcObjectDefinition>(str, ref pos, len, dictionary))
                addRelated(related);
        }
    }
    /// <summary>
    /// An ordered whole and its parts (alignment layouts).
    /// </summary>
    [Serializable]
    public class IfcRelNests : IfcRelationship
    {
        public IfcObjectDefinition RelatingObject { get; private set; }
        public SET<IfcObjectDefinition> RelatedObjects { get; } = new SET<IfcObjectDefinition>();
        internal IfcRelNests() : base() { }
        /// <summary>
        /// As with aggregation, only the whole is registered with the new relationship.
        /// </summary>
        public IfcRelNests(IfcObjectDefinition relatingObject) : base(relatingObject.Database)
        {
            RelatingObject = relatingObject;
            relatingObject.mIsNestedBy.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(RelatingObject) + "," + ParserSTEP.ListLinksToString(RelatedObjects); }
        /// <summary>
        /// Also lists this in the whole's IsNestedBy.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            RelatingObject = extractObject<IfcObjectDefinition>(str, ref pos, len, dictionary);
            if (RelatingObject != null)
                RelatingObject.mIsNestedBy.Add(this);
            // The parts are only added to the set; no part receives a back reference to this
            // nesting.
            RelatedObjects.AddRange(extractObjects<IfcObjectDefinition>(str, ref pos, len, dictionary));
        }
    }
    /// <summary>
    /// Places products in a spatial element. The element lists this in mContainsElements, and each
    /// product points back through mContainedInStructure.
    /// </summary>
    [Serializable]
    public class IfcRelContainedInSpatialStructure : IfcRelationship
    {
        public IfcSpatialElement RelatingStructure { get; private set; }
        public SET<IfcProduct> RelatedElements { get; } = new SET<IfcProduct>();
        internal IfcRelContainedInSpatialStructure() : base() { }
        public IfcRelContainedInSpatialStructure(IfcSpatialElement relatingStructure) : base(relatingStructure.Database)
        {
            RelatingStructure = relatingStructure;
            relatingStructure.mContainsElements.Add(this);
        }
        /// <summary>
        /// mContainedInStructure is a single reference, so calling this for a product already
        /// contained elsewhere replaces its earlier containment.
        /// </summary>
        internal void addRelated(IfcProduct related)
        {
            RelatedElements.Add(related);
            related.mContainedInStructure = this;
        }
        /// <summary>
        /// Here the related list comes before the relating structure, which is the reverse of
        /// aggregation and nesting. parseFields must follow this order.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(RelatedElements) + "," + ParserSTEP.LinkToString(RelatingStructure); }
        /// <summary>
        /// Also lists this in the structure's ContainsElements and sets each product's containment.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // The products are held in a local list because their field comes first in the record,
            // and they are attached only after the structure field has also been read.
            List<IfcProduct> related = extractObjects<IfcProduct>(str, ref pos, len, dictionary);
            RelatingStructure = extractObject<IfcSpatialElement>(str, ref pos, len, dictionary);
            if (RelatingStructure != null)
                RelatingStructure.mContainsElements.Add(this);
            foreach (IfcProduct product in related)
                addRelated(product);
        }
    }
    /// <summary>
    /// Assigns a type object to occurrences. The type lists this in mObjectTypeOf, and each object
    /// points back through mIsTypedBy.
    /// </summary>
    [Serializable]
    public class IfcRelDefinesByType : IfcRelationship
    {
        public IfcTypeObject RelatingType { get; private set; }
        public SET<IfcObject> RelatedObjects { get; } = new SET<IfcObject>();
        internal IfcRelDefinesByType() : base() { }
        public IfcRelDefinesByType(IfcTypeObject relatingType) : base(relatingType.Database)
        {
            RelatingType = relatingType;
            relatingType.mObjectTypeOf.Add(this);
        }
        /// <summary>
        /// Written as the related list, then the relating type, matching the read order in
        /// parseFields.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(RelatedObjects) + "," + ParserSTEP.LinkToString(RelatingType); }
        /// <summary>
        /// Also lists this in the type's ObjectTypeOf and sets each object's IsTypedBy.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // The list field precedes the type field, so it is read straight into RelatedObjects
            // before RelatingType.
            RelatedObjects.AddRange(extractObjects<IfcObject>(str, ref pos, len, dictionary));
            RelatingType = extractObject<IfcTypeObject>(str, ref pos, len, dictionary);
            if (RelatingType != null)
                RelatingType.mObjectTypeOf.Add(this);
            // The back references are set after both fields are read. Any earlier mIsTypedBy on an
            // object is overwritten.
            foreach (IfcObject related in RelatedObjects)
                related.mIsTypedBy = this;
        }
    }
    /// <summary>
    /// Attaches one property set definition to many objects. Each object can carry several such
    /// relationships in its mIsDefinedBy list.
    /// </summary>
    [Serializable]
    public class IfcRelDefinesByProperties : IfcRelationship
    {
        public IfcPropertySetDefinition RelatingPropertyDefinition { get; private set; }
        public SET<IfcObjectDefinition> RelatedObjects { get; } = new SET<IfcObjectDefinition>();
        internal IfcRelDefinesByProperties() : base() { }
        public IfcRelDefinesByProperties(IfcPropertySetDefinition relatingPropertyDefinition) : base(relatingPropertyDefinition.Database)
        {
            RelatingPropertyDefinition = relatingPropertyDefinition;
            relatingPropertyDefinition.mDefinesOccurrence.Add(this);
        }
        internal void addRelated(IfcObjectDefinition related)
        {
            // The Contains check makes repeated calls for the same object a no-op, so neither
            // RelatedObjects nor the object's mIsDefinedBy receives this relationship twice.
            if (RelatedObjects.Contains(related))
                return;
            RelatedObjects.Add(related);
            related.mIsDefinedBy.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(RelatedObjects) + "," + ParserSTEP.LinkToString(RelatingPropertyDefinition); }
        /// <summary>
        /// Also lists this in the definition's DefinesOccurrence and in each object's IsDefinedBy.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Related objects are read first and kept locally, because STEP puts them before the
            // property definition.
            List<IfcObjectDefinition> related = extractObjects<IfcObjectDefinition>(str, ref pos, len, dictionary);
            RelatingPropertyDefinition = extractObject<IfcPropertySetDefinition>(str, ref pos, len, dictionary);
            if (RelatingPropertyDefinition != null)
                RelatingPropertyDefinition.mDefinesOccurrence.Add(this);
            // Parsing reuses addRelated, so a file that lists the same object twice still records
            // it once.
            foreach (IfcObjectDefinition o in related)
                addRelated(o);
        }
    }

    /// <summary>
    /// Abstract base for relationships that hang one relating item off many objects. It holds the
    /// related list and writes it first; each subclass appends its relating attribute after it.
    /// </summary>
    [Serializable]
    public abstract class IfcRelAssociates : IfcRelationship
    {
        public SET<IfcObjectDefinition> RelatedObjects { get; } = new SET<IfcObjectDefinition>();
        protected IfcRelAssociates() : base() { }
        /// <summary>
        /// The relationship starts with exactly one related object, which is registered in that
        /// object's mHasAssociations at once.
        /// </summary>
        protected IfcRelAssociates(DatabaseIfc db, IfcObjectDefinition related) : base(db)
        {
            RelatedObjects.Add(related);
            related.mHasAssociations.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(RelatedObjects); }
        /// <summary>
        /// Also lists this in each object's HasAssociations.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Unlike IfcRelDefinesByProperties, this loop does no Contains check, so a repeated
            // link is passed to Add again.
            foreach (IfcObjectDefinition related in extractObjects<IfcObjectDefinition>(str, ref pos, len, dictionary))
            {
                RelatedObjects.Add(related);
                related.mHasAssociations.Add(this);
            }
        }
    }
    [Serializable]
    public class IfcRelAssociatesClassification : IfcRelAssociates
    {
        public IfcClassificationSelect RelatingClassification { get; private set; }
        internal IfcRelAssociatesClassification() : base() { }
        /// <summary>
        /// The select value is cast to BaseClassIfc to reach its Database. If the value is not a
        /// BaseClassIfc the cast throws InvalidCastException. No inverse list on the classification
        /// side is updated.
        /// </summary>
        public IfcRelAssociatesClassification(IfcClassificationSelect classification, IfcObjectDefinition related) : base(((BaseClassIfc)classification).Database, related) { RelatingClassification = classification; }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString((BaseClassIfc)RelatingClassification); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // The link is extracted as any entity and then tested with as, so an entity that is
            // not a classification select gives null rather than an exception.
            RelatingClassification = extractObject<BaseClassIfc>(str, ref pos, len, dictionary) as IfcClassificationSelect;
        }
    }
    [Serializable]
    public class IfcRelAssociatesMaterial : IfcRelAssociates
    {
        public IfcMaterialSelect RelatingMaterial { get; private set; }
        internal IfcRelAssociatesMaterial() : base() { }
        public IfcRelAssociatesMaterial(IfcMaterialSelect material, IfcObjectDefinition related) : base(((BaseClassIfc)material).Database, related)
        {
            RelatingMaterial = material;
            // Only an IfcMaterialDefinition keeps an mAssociatedTo list. Any other material select
            // is stored in RelatingMaterial but is not told of the association.
            if (material is IfcMaterialDefinition definition)
                definition.mAssociatedTo.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString((BaseClassIfc)RelatingMaterial); }
        /// <summary>
        /// Also lists this in the material definition's AssociatedTo.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // Same pattern as the classification: the extracted entity becomes null here if it is
            // not a material select, and the type test below then registers nothing.
            RelatingMaterial = extractObject<BaseClassIfc>(str, ref pos, len, dictionary) as IfcMaterialSelect;
            if (RelatingMaterial is IfcMaterialDefinition definition)
                definition.mAssociatedTo.Add(this);
        }
    }

    /// <summary>
    /// Joins two elements in one direction. The relating element lists this in mConnectedTo, and
    /// the related element lists it in mConnectedFrom.
    /// </summary>
    [Serializable]
    public class IfcRelConnectsElements : IfcRelationship
    {
        public IfcElement RelatingElement { get; private set; }
        public IfcElement RelatedElement { get; private set; }
        internal IfcRelConnectsElements() : base() { }
        /// <summary>
        /// Both elements are registered immediately, so the connection is visible from either side
        /// as soon as it is constructed.
        /// </summary>
        public IfcRelConnectsElements(IfcElement relatingElement, IfcElement relatedElement) : base(relatingElement.Database)
        {
            RelatingElement = relatingElement;
            RelatedElement = relatedElement;
            relatingElement.mConnectedTo.Add(this);
            relatedElement.mConnectedFrom.Add(this);
        }
        /// <summary>
        /// ConnectionGeometry (none), RelatingElement, RelatedElement.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$," + ParserSTEP.LinkToString(RelatingElement) + "," + ParserSTEP.LinkToString(RelatedElement); }
        /// <summary>
        /// The connection geometry is not held; the elements list this in ConnectedTo and ConnectedFrom.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            // The ConnectionGeometry field is read and dropped only to advance pos to
            // RelatingElement. BuildStringSTEP writes "$" in that slot, so any geometry read from
            // a file is not written back.
            ParserSTEP.StripField(str, ref pos, len);
            RelatingElement = extractObject<IfcElement>(str, ref pos, len, dictionary);
            RelatedElement = extractObject<IfcElement>(str, ref pos, len, dictionary);
            // Each side is registered on its own, so a record with one unresolved element still
            // registers the other.
            if (RelatingElement != null)
                RelatingElement.mConnectedTo.Add(this);
            if (RelatedElement != null)
                RelatedElement.mConnectedFrom.Add(this);
        }
    }
    /// <summary>
    /// An opening or voiding feature cut from an element.
    /// </summary>
    [Serializable]
    public class IfcRelVoidsElement : IfcRelationship
    {
        public IfcElement RelatingBuildingElement { get; private set; }
        public IfcFeatureElementSubtraction RelatedOpeningElement { get; private set; }
        internal IfcRelVoidsElement() : base() { }
        /// <summary>
        /// The constructor registers both ends: the host element gains this in mHasOpenings, and
        /// the opening gets its single voids reference.
        /// </summary>
        public IfcRelVoidsElement(IfcElement relatingElement, IfcFeatureElementSubtraction opening) : base(relatingElement.Database)
        {
            RelatingBuildingElement = relatingElement;
            RelatedOpeningElement = opening;
            relatingElement.mHasOpenings.Add(this);
            // An opening voids one element at a time, so reusing an opening in a second
            // relationship replaces its earlier mVoidsElement.
            opening.mVoidsElement = this;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(RelatingBuildingElement) + "," + ParserSTEP.LinkToString(RelatedOpeningElement); }
        /// <summary>
        /// Also lists this in the element's HasOpenings and sets the opening's VoidsElement.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            RelatingBuildingElement = extractObject<IfcElement>(str, ref pos, len, dictionary);
            RelatedOpeningElement = extractObject<IfcFeatureElementSubtraction>(str, ref pos, len, dictionary);
            // As in the constructor, the element's list grows while the opening's reference is
            // overwritten; each side is skipped when its link did not resolve.
            if (RelatingBuildingElement != null)
                RelatingBuildingElement.mHasOpenings.Add(this);
            if (RelatedOpeningElement != null)
                RelatedOpeningElement.mVoidsElement = this;
        }
    }
}
