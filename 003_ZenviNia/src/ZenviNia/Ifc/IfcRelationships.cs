using System;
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
        protected IfcRelationship(DatabaseIfc db) : base(db) { }
    }

    /// <summary>
    /// The whole (RelatingObject) and its parts.
    /// </summary>
    [Serializable]
    public class IfcRelAggregates : IfcRelationship
    {
        public IfcObjectDefinition RelatingObject { get; }
        public SET<IfcObjectDefinition> RelatedObjects { get; } = new SET<IfcObjectDefinition>();
        public IfcRelAggregates(IfcObjectDefinition relatingObject) : base(relatingObject.Database)
        {
            RelatingObject = relatingObject;
            relatingObject.mIsDecomposedBy.Add(this);
        }
        internal void addRelated(IfcObjectDefinition related)
        {
            RelatedObjects.Add(related);
            related.mDecomposes = this;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(RelatingObject) + "," + ParserSTEP.ListLinksToString(RelatedObjects); }
    }
    /// <summary>
    /// An ordered whole and its parts (alignment layouts).
    /// </summary>
    [Serializable]
    public class IfcRelNests : IfcRelationship
    {
        public IfcObjectDefinition RelatingObject { get; }
        public SET<IfcObjectDefinition> RelatedObjects { get; } = new SET<IfcObjectDefinition>();
        public IfcRelNests(IfcObjectDefinition relatingObject) : base(relatingObject.Database)
        {
            RelatingObject = relatingObject;
            relatingObject.mIsNestedBy.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(RelatingObject) + "," + ParserSTEP.ListLinksToString(RelatedObjects); }
    }
    [Serializable]
    public class IfcRelContainedInSpatialStructure : IfcRelationship
    {
        public IfcSpatialElement RelatingStructure { get; }
        public SET<IfcProduct> RelatedElements { get; } = new SET<IfcProduct>();
        public IfcRelContainedInSpatialStructure(IfcSpatialElement relatingStructure) : base(relatingStructure.Database)
        {
            RelatingStructure = relatingStructure;
            relatingStructure.mContainsElements.Add(this);
        }
        internal void addRelated(IfcProduct related)
        {
            RelatedElements.Add(related);
            related.mContainedInStructure = this;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(RelatedElements) + "," + ParserSTEP.LinkToString(RelatingStructure); }
    }
    [Serializable]
    public class IfcRelDefinesByType : IfcRelationship
    {
        public IfcTypeObject RelatingType { get; }
        public SET<IfcObject> RelatedObjects { get; } = new SET<IfcObject>();
        public IfcRelDefinesByType(IfcTypeObject relatingType) : base(relatingType.Database)
        {
            RelatingType = relatingType;
            relatingType.mObjectTypeOf.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(RelatedObjects) + "," + ParserSTEP.LinkToString(RelatingType); }
    }
    [Serializable]
    public class IfcRelDefinesByProperties : IfcRelationship
    {
        public IfcPropertySetDefinition RelatingPropertyDefinition { get; }
        public SET<IfcObjectDefinition> RelatedObjects { get; } = new SET<IfcObjectDefinition>();
        public IfcRelDefinesByProperties(IfcPropertySetDefinition relatingPropertyDefinition) : base(relatingPropertyDefinition.Database)
        {
            RelatingPropertyDefinition = relatingPropertyDefinition;
            relatingPropertyDefinition.mDefinesOccurrence.Add(this);
        }
        internal void addRelated(IfcObjectDefinition related)
        {
            if (RelatedObjects.Contains(related))
                return;
            RelatedObjects.Add(related);
            related.mIsDefinedBy.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(RelatedObjects) + "," + ParserSTEP.LinkToString(RelatingPropertyDefinition); }
    }

    [Serializable]
    public abstract class IfcRelAssociates : IfcRelationship
    {
        public SET<IfcObjectDefinition> RelatedObjects { get; } = new SET<IfcObjectDefinition>();
        protected IfcRelAssociates(DatabaseIfc db, IfcObjectDefinition related) : base(db)
        {
            RelatedObjects.Add(related);
            related.mHasAssociations.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ListLinksToString(RelatedObjects); }
    }
    [Serializable]
    public class IfcRelAssociatesClassification : IfcRelAssociates
    {
        public IfcClassificationSelect RelatingClassification { get; }
        public IfcRelAssociatesClassification(IfcClassificationSelect classification, IfcObjectDefinition related) : base(((BaseClassIfc)classification).Database, related) { RelatingClassification = classification; }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString((BaseClassIfc)RelatingClassification); }
    }
    [Serializable]
    public class IfcRelAssociatesMaterial : IfcRelAssociates
    {
        public IfcMaterialSelect RelatingMaterial { get; }
        public IfcRelAssociatesMaterial(IfcMaterialSelect material, IfcObjectDefinition related) : base(((BaseClassIfc)material).Database, related)
        {
            RelatingMaterial = material;
            if (material is IfcMaterialDefinition definition)
                definition.mAssociatedTo.Add(this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString((BaseClassIfc)RelatingMaterial); }
    }

    [Serializable]
    public class IfcRelConnectsElements : IfcRelationship
    {
        public IfcElement RelatingElement { get; }
        public IfcElement RelatedElement { get; }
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
    }
    /// <summary>
    /// An opening or voiding feature cut from an element.
    /// </summary>
    [Serializable]
    public class IfcRelVoidsElement : IfcRelationship
    {
        public IfcElement RelatingBuildingElement { get; }
        public IfcFeatureElementSubtraction RelatedOpeningElement { get; }
        public IfcRelVoidsElement(IfcElement relatingElement, IfcFeatureElementSubtraction opening) : base(relatingElement.Database)
        {
            RelatingBuildingElement = relatingElement;
            RelatedOpeningElement = opening;
            relatingElement.mHasOpenings.Add(this);
            opening.mVoidsElement = this;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(RelatingBuildingElement) + "," + ParserSTEP.LinkToString(RelatedOpeningElement); }
    }
}
