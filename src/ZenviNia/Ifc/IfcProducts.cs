using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    #region Roots and contexts
    /// <summary>
    /// An entity with identity: a Guid (new for each) and a name.
    /// </summary>
    [Serializable]
    public abstract class IfcRoot : BaseClassIfc
    {
        public Guid Guid { get; set; } = System.Guid.NewGuid();
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        protected IfcRoot() : base() { }
        protected IfcRoot(DatabaseIfc db) : base(db) { }
        protected IfcRoot(DatabaseIfc db, IfcRoot r, DuplicateOptions options) : base(db, r)
        {
            Guid = r.Guid;
            Name = r.Name;
            Description = r.Description;
        }
        /// <summary>
        /// GlobalId, OwnerHistory (none), Name, Description.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + "," + ParserSTEP.GuidToString(Guid) + ",$," + ParserSTEP.StringToString(Name) + "," + ParserSTEP.StringToString(Description);
        }
        /// <summary>
        /// The OwnerHistory (a link in IFC2x3, optional in IFC4) is not held and is skipped.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            Guid = ParserSTEP.StripGuid(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
            Name = ParserSTEP.StripString(str, ref pos, len);
            Description = ParserSTEP.StripString(str, ref pos, len);
        }
    }

    [Serializable]
    public abstract class IfcObjectDefinition : IfcRoot
    {
        internal SET<IfcRelAssociates> mHasAssociations = new SET<IfcRelAssociates>();
        internal SET<IfcRelAggregates> mIsDecomposedBy = new SET<IfcRelAggregates>();
        internal IfcRelAggregates mDecomposes = null;
        internal SET<IfcRelNests> mIsNestedBy = new SET<IfcRelNests>();
        internal SET<IfcRelDefinesByProperties> mIsDefinedBy = new SET<IfcRelDefinesByProperties>();

        public SET<IfcRelNests> IsNestedBy { get { return mIsNestedBy; } }

        protected IfcObjectDefinition() : base() { }
        protected IfcObjectDefinition(DatabaseIfc db) : base(db) { }
        protected IfcObjectDefinition(DatabaseIfc db, IfcObjectDefinition o, DuplicateOptions options) : base(db, o, options) { }

        /// <summary>
        /// Makes part a part of this object through this object's aggregation.
        /// </summary>
        internal void addAggregated(IfcObjectDefinition part)
        {
            IfcRelAggregates rel = mIsDecomposedBy.FirstOrDefault() ?? new IfcRelAggregates(this);
            rel.addRelated(part);
        }
    }

    [Serializable]
    public abstract class IfcObject : IfcObjectDefinition
    {
        internal IfcRelDefinesByType mIsTypedBy = null;
        protected IfcObject() : base() { }
        protected IfcObject(DatabaseIfc db) : base(db) { }

        /// <summary>
        /// Types the object through the type's relationship; setting the same type again changes
        /// nothing, and another type replaces the first.
        /// </summary>
        public void setRelatingType(IfcTypeObject type)
        {
            if (type == null || (mIsTypedBy != null && mIsTypedBy.RelatingType == type))
                return;
            if (mIsTypedBy != null)
                mIsTypedBy.RelatedObjects.Remove(this);
            mIsTypedBy = type.mObjectTypeOf.FirstOrDefault() ?? new IfcRelDefinesByType(type);
            mIsTypedBy.RelatedObjects.Add(this);
        }
        /// <summary>
        /// ObjectType (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$"; }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ParserSTEP.StripField(str, ref pos, len);
        }
    }

    [Serializable]
    public abstract class IfcContext : IfcObjectDefinition
    {
        public IfcUnitAssignment UnitsInContext { get; set; }
        protected IfcContext() : base() { }
        protected IfcContext(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Generates the context's beams, plates and slabs into the Tekla model of the options: a beam
        /// with an extruded body becomes a Tekla beam along the extrusion (its section found or added
        /// in model by the profile's and material's names), a plate or slab a contour plate through
        /// IfcExtrudedAreaSolid.ToTeklaPart. Lengths are taken to metres by ScaleSI. False when
        /// nothing was generated.
        /// </summary>
        internal bool generate(Structure.StructureModel model, Structure.TEKLA.TEKLAPart.GenerateOptions options)
        {
            Transform scale = Transform.Scale(Point3d.Origin, Database.ScaleSI);
            int generated = 0;
            foreach (IfcProduct product in Database.Entities.OfType<IfcProduct>().Where(x => x is IfcBeam || x is IfcPlate || x is IfcSlab).ToList())
            {
                IfcExtrudedAreaSolid solid = product.Representation == null ? null : product.Representation.Extract<IfcExtrudedAreaSolid>().FirstOrDefault();
                if (solid == null)
                    continue;
                // An element whose geometry can't be used is skipped and the rest go on, as the
                // export does for beams.
                try
                {
                Transform t = scale * PlacementTransform(product.ObjectPlacement);
                if (product is IfcBeam)
                {
                    LineCurve axis = solid.GetCurve(t, Database.Tolerance) as LineCurve;
                    IfcMaterial material = product.mHasAssociations.OfType<IfcRelAssociatesMaterial>().Select(x => x.RelatingMaterial).Select(m => m as IfcMaterial ?? (m as IfcMaterialProfileSetUsage)?.ForProfileSet?.MaterialProfiles.Select(p => p.Material).FirstOrDefault()).FirstOrDefault(m => m != null);
                    // The section is found or added by profile and material name (GetOrAddSection
                    // replaces text by hidden strings, which String.Replace refuses when empty).
                    Structure.Props.StructPropSec section = model.Data.FindOrAddProfile(solid.SweptArea.Name, material == null ? "" : material.Name, "", "", Structure.TEKLA.TEKLABeam.TeklaType.BEAM, Structure.TEKLA.TEKLAPart.CastUnitTypeEnum.PRECAST);
                    if (model.Data.Sections[section.ID] != section)
                        model.Data.Sections.Add(section);
                    Vector3d up = Vector3d.YAxis;
                    up.Transform(t * solid.PlacementTransform());
                    Structure.TEKLA.TEKLABeam beam = new Structure.TEKLA.TEKLABeam(product.Guid, product.Name, axis.Line, section, up, null, null, null);
                    model.Data.Beams.Add(beam);
                    if (beam.GetModelPart(options) != null)
                        generated++;
                }
                else if (solid.ToTeklaPart(product.Guid, product.Name, null, new List<Plane>(), t, options) != null)
                    generated++;
                }
                catch (Exception)
                {
                }
            }
            options.TeklaModel.CommitChanges();
            return generated > 0;
        }
        /// <summary>
        /// A local placement as a transform: its relative placement within the placement it is
        /// relative to.
        /// </summary>
        private static Transform PlacementTransform(IfcObjectPlacement placement)
        {
            IfcLocalPlacement local = placement as IfcLocalPlacement;
            if (local == null || local.RelativePlacement == null)
                return Transform.Identity;
            return PlacementTransform(local.PlacementRelTo) * Transform.PlaneToPlane(Plane.WorldXY, local.RelativePlacement.Plane());
        }
        /// <summary>
        /// ObjectType, LongName and Phase (none), RepresentationContexts (the database's geometric
        /// representation contexts that are not sub contexts; none when there is none yet),
        /// UnitsInContext.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            List<IfcGeometricRepresentationContext> contexts = Database.Entities.OfType<IfcGeometricRepresentationContext>().Where(x => !(x is IfcGeometricRepresentationSubContext)).ToList();
            return base.BuildStringSTEP(release) + ",$,$,$," + (contexts.Count == 0 ? "$" : ParserSTEP.ListLinksToString(contexts)) + "," + ParserSTEP.LinkToString(UnitsInContext);
        }
        /// <summary>
        /// The representation contexts are not held (they are written from the database's).
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ParserSTEP.StripField(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
            UnitsInContext = extractObject<IfcUnitAssignment>(str, ref pos, len, dictionary);
        }
    }
    /// <summary>
    /// The project of a database: it becomes the database's Context, aggregates the root spatial
    /// element and sets the units (and so ScaleSI).
    /// </summary>
    [Serializable]
    public class IfcProject : IfcContext
    {
        internal IfcProject() : base() { }
        public IfcProject(IfcSpatialElement rootElement, string name, IfcUnitAssignment.Length length) : base(rootElement.Database)
        {
            Name = name;
            Database.Context = this;
            UnitsInContext = new IfcUnitAssignment(Database, length);
            addAggregated(rootElement);
        }
        public SET<IfcRelDeclares> Declares { get; } = new SET<IfcRelDeclares>();
        /// <summary>
        /// The first spatial element aggregated by the project, or null.
        /// </summary>
        public IfcSpatialElement RootElement() { return mIsDecomposedBy.SelectMany(x => x.RelatedObjects).OfType<IfcSpatialElement>().FirstOrDefault(); }
        /// <summary>
        /// Generates the project's elements into model and the Tekla model of the options.
        /// </summary>
        internal bool generateModel(Structure.StructureModel model, Structure.TEKLA.TEKLAPart.GenerateOptions options) { return generate(model, options); }
    }
    /// <summary>
    /// A library of definitions (types, profiles) in place of a project.
    /// </summary>
    [Serializable]
    public class IfcProjectLibrary : IfcContext
    {
        internal IfcProjectLibrary() : base() { }
        /// <summary>
        /// Generates the library's elements into the structure model and the Tekla model of the
        /// options.
        /// </summary>
        internal bool generateStructModel(Structure.TEKLA.TEKLAPart.GenerateOptions options) { return generate(ModelStore.Model, options); }
    }
    #endregion

    #region Products
    /// <summary>
    /// A thing with a place and shape. Made in a host, it is contained in the host when that is a
    /// spatial element and a part of the host otherwise.
    /// </summary>
    [Serializable]
    public abstract class IfcProduct : IfcObject
    {
        internal IfcRelContainedInSpatialStructure mContainedInStructure = null;
        public IfcObjectPlacement ObjectPlacement { get; set; }
        public IfcProductDefinitionShape Representation { get; set; }

        protected IfcProduct() : base() { }
        protected IfcProduct(DatabaseIfc db, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(db)
        {
            ObjectPlacement = placement;
            Representation = shape;
        }
        protected IfcProduct(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : this(host.Database, placement, shape)
        {
            if (host is IfcSpatialElement spatial)
                spatial.addElement(this);
            else
                host.addAggregated(this);
        }
        /// <summary>
        /// Also takes the product out of its container, whole, type and property sets.
        /// </summary>
        protected override bool DisposeWorker(bool children)
        {
            if (mContainedInStructure != null)
                mContainedInStructure.RelatedElements.Remove(this);
            if (mDecomposes != null)
                mDecomposes.RelatedObjects.Remove(this);
            if (mIsTypedBy != null)
                mIsTypedBy.RelatedObjects.Remove(this);
            foreach (IfcRelDefinesByProperties rel in mIsDefinedBy)
                rel.RelatedObjects.Remove(this);
            mContainedInStructure = null;
            mDecomposes = null;
            mIsTypedBy = null;
            mIsDefinedBy.Clear();
            return base.DisposeWorker(children);
        }
        public override List<T> Extract<T>()
        {
            List<T> result = base.Extract<T>();
            if (Representation != null)
                result.AddRange(Representation.Extract<T>());
            return result;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.LinkToString(ObjectPlacement) + "," + ParserSTEP.LinkToString(Representation); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ObjectPlacement = extractObject<IfcObjectPlacement>(str, ref pos, len, dictionary);
            Representation = extractObject<IfcProductDefinitionShape>(str, ref pos, len, dictionary);
        }
    }

    [Serializable]
    public abstract class IfcSpatialElement : IfcProduct
    {
        internal SET<IfcRelContainedInSpatialStructure> mContainsElements = new SET<IfcRelContainedInSpatialStructure>();
        protected IfcSpatialElement() : base() { }
        protected IfcSpatialElement(DatabaseIfc db, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(db, placement, shape) { }
        public SET<IfcRelAggregates> IsDecomposedBy { get { return mIsDecomposedBy; } }
        /// <summary>
        /// A structural analysis model that is part of this element; when strict is false, the
        /// first one of the database otherwise. Null when there is none.
        /// </summary>
        public IfcStructuralAnalysisModel FindStructAnalysisModel(bool strict)
        {
            IfcStructuralAnalysisModel model = mIsDecomposedBy.SelectMany(x => x.RelatedObjects).OfType<IfcStructuralAnalysisModel>().FirstOrDefault();
            if (model == null && !strict && Database != null)
                model = Database.Entities.OfType<IfcStructuralAnalysisModel>().FirstOrDefault();
            return model;
        }
        internal void addElement(IfcProduct product)
        {
            IfcRelContainedInSpatialStructure rel = mContainsElements.FirstOrDefault() ?? new IfcRelContainedInSpatialStructure(this);
            rel.addRelated(product);
        }
        /// <summary>
        /// LongName (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$"; }
    }
    /// <summary>
    /// Placed at the world origin.
    /// </summary>
    [Serializable]
    public class IfcBuilding : IfcSpatialElement
    {
        internal IfcBuilding() : base() { }
        public IfcBuilding(DatabaseIfc db, string name) : base(db, new IfcLocalPlacement(db.Factory.XYPlanePlacement), null) { Name = name; }
        /// <summary>
        /// CompositionType of IfcSpatialStructureElement (no class of its own here), then
        /// ElevationOfRefHeight, ElevationOfTerrain and BuildingAddress: all none.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$,$,$,$"; }
    }

    [Serializable]
    public abstract class IfcElement : IfcProduct
    {
        internal SET<IfcRelVoidsElement> mHasOpenings = new SET<IfcRelVoidsElement>();
        internal SET<IfcRelConnectsElements> mConnectedTo = new SET<IfcRelConnectsElements>();
        internal SET<IfcRelConnectsElements> mConnectedFrom = new SET<IfcRelConnectsElements>();
        protected IfcElement() : base() { }
        protected IfcElement(DatabaseIfc db, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(db, placement, shape) { }
        protected IfcElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(host, placement, shape) { }
        /// <summary>
        /// Tag (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$"; }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ParserSTEP.StripField(str, ref pos, len);
        }
    }
    [Serializable]
    public abstract class IfcBuiltElement : IfcElement
    {
        protected IfcBuiltElement() : base() { }
        protected IfcBuiltElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(host, placement, shape) { }
    }

    /// <summary>
    /// A member along an axis curve. Its placement has X along the axis at the start and Z towards
    /// the orientation vector (world Z when unset or along the axis; world X for a vertical axis).
    /// Its shape holds the axis and, when the type has a profile, a body: the profile in the local
    /// YZ plane with the cardinal point on the axis, extruded along a straight axis or swept along
    /// a curved one (without the cardinal offset), less the half spaces beyond each cut plane
    /// (cut plane normals point away from the member).
    /// </summary>
    [Serializable]
    public class IfcBeam : IfcBuiltElement
    {
        internal IfcBeam() : base() { }
        public IfcBeam(IfcObjectDefinition host, IfcBeamType type, Curve axis, Vector3d orientation, IfcCardinalPointReference cardinalPoint, List<Plane> cutPlanes, IfcRepresentationItem.ConvertCurveOptions options, List<int> ids) : base(host, null, null)
        {
            DatabaseIfc db = Database;
            double tol = options.Tolerance;
            Plane frame = axisFrame(axis, orientation, options.AngleTolerance);
            ObjectPlacement = new IfcLocalPlacement(new IfcAxis2Placement3D(db, frame, ids));
            if (ids != null)
                ids.Add(ObjectPlacement.StepId);
            Transform toLocal = Transform.ChangeBasis(Plane.WorldXY, frame);
            Curve localAxis = axis.DuplicateCurve();
            localAxis.Transform(toLocal);
            IfcCurve axisCurve = IfcCurve.ConvertCurve(db, localAxis, options, ids);
            List<IfcShapeRepresentation> representations = new List<IfcShapeRepresentation>();
            if (axisCurve != null)
                representations.Add(new IfcShapeRepresentation(db.Factory.SubContext(IfcGeometricRepresentationSubContext.SubContextIdentifier.Axis), axisCurve));

            setRelatingType(type);
            IfcMaterialProfileSet profileSet = type == null ? null : type.mHasAssociations.OfType<IfcRelAssociatesMaterial>().Select(x => x.RelatingMaterial).OfType<IfcMaterialProfileSet>().FirstOrDefault();
            if (profileSet != null)
                new IfcRelAssociatesMaterial(new IfcMaterialProfileSetUsage(profileSet, cardinalPoint), this);
            IfcProfileDef profile = profileSet == null ? null : profileSet.MaterialProfiles.Select(x => x.Profile).FirstOrDefault(x => x != null);
            if (profile != null)
            {
                IfcSweptAreaSolid solid;
                if (axis.IsLinear(tol) || axisCurve == null)
                {
                    Point3d anchor = cardinalAnchor(profile.GetBoundingBox(true, Transform.Identity, tol), cardinalPoint);
                    Plane section = new Plane(new Point3d(0, -anchor.X, -anchor.Y), Vector3d.YAxis, Vector3d.ZAxis);
                    solid = new IfcExtrudedAreaSolid(profile, section, axis.PointAtStart.DistanceTo(axis.PointAtEnd), ids);
                }
                else
                    solid = new IfcFixedReferenceSweptAreaSolid(profile, axisCurve, IfcDirection.FindOrCreate(db, Vector3d.ZAxis, ids), ids);
                IfcBooleanOperand body = solid;
                if (cutPlanes != null)
                {
                    foreach (Plane cut in cutPlanes)
                    {
                        Plane local = cut;
                        local.Transform(toLocal);
                        IfcBooleanClippingResult clipping = new IfcBooleanClippingResult(body, new IfcHalfSpaceSolid(db, local, false, ids));
                        if (ids != null)
                            ids.Add(clipping.StepId);
                        body = clipping;
                    }
                }
                representations.Add(new IfcShapeRepresentation(db.Factory.SubContext(IfcGeometricRepresentationSubContext.SubContextIdentifier.Body), (IfcRepresentationItem)body));
            }
            if (representations.Count > 0)
            {
                Representation = new IfcProductDefinitionShape(representations[0]);
                Representation.Representations.AddRange(representations.Skip(1));
                if (ids != null)
                {
                    ids.AddRange(representations.Select(x => x.StepId));
                    ids.Add(Representation.StepId);
                }
            }
        }

        private static Plane axisFrame(Curve axis, Vector3d orientation, double angleTolerance)
        {
            Vector3d x = axis.TangentAtStart;
            x.Unitize();
            Vector3d up = orientation.IsValid && !orientation.IsZero ? orientation : Vector3d.ZAxis;
            if (up.IsParallelTo(x, angleTolerance) != 0)
                up = Vector3d.ZAxis.IsParallelTo(x, angleTolerance) != 0 ? Vector3d.XAxis : Vector3d.ZAxis;
            return new Plane(axis.PointAtStart, x, Vector3d.CrossProduct(up, x));
        }
        /// <summary>
        /// The cardinal point on the profile's box (left = least X, bottom = least Y); the origin
        /// for DEFAULT, the box centre for CENTROID.
        /// </summary>
        private static Point3d cardinalAnchor(BoundingBox box, IfcCardinalPointReference cardinalPoint)
        {
            if (cardinalPoint == IfcCardinalPointReference.DEFAULT || !box.IsValid)
                return Point3d.Origin;
            Point3d centre = box.Center;
            if (cardinalPoint == IfcCardinalPointReference.CENTROID)
                return centre;
            int column = ((int)cardinalPoint - 1) % 3, row = ((int)cardinalPoint - 1) / 3;
            return new Point3d(column == 0 ? box.Min.X : column == 1 ? centre.X : box.Max.X, row == 0 ? box.Min.Y : row == 1 ? centre.Y : box.Max.Y, 0);
        }
        /// <summary>
        /// PredefinedType (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$"; }
    }
    /// <summary>
    /// A beam on a straight or circular axis.
    /// </summary>
    [Serializable]
    public class IfcBeamStandardCase : IfcBeam
    {
        internal IfcBeamStandardCase() : base() { }
        public IfcBeamStandardCase(IfcObjectDefinition host, IfcBeamType type, Arc arc, Vector3d orientation, IfcCardinalPointReference cardinalPoint, List<Plane> cutPlanes, List<int> ids)
            : base(host, type, new ArcCurve(arc), orientation, cardinalPoint, cutPlanes, new IfcRepresentationItem.ConvertCurveOptions(host.Database), ids) { }
        public IfcBeamStandardCase(IfcObjectDefinition host, IfcBeamType type, Line line, Vector3d orientation, IfcCardinalPointReference cardinalPoint, List<Plane> cutPlanes, List<int> ids)
            : base(host, type, new LineCurve(line), orientation, cardinalPoint, cutPlanes, new IfcRepresentationItem.ConvertCurveOptions(host.Database), ids) { }
    }
    [Serializable]
    public class IfcPlate : IfcBuiltElement
    {
        internal IfcPlate() : base() { }
        public IfcPlate(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(host, placement, shape) { }
        /// <summary>
        /// PredefinedType (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$"; }
    }
    /// <summary>
    /// A slab on a planar outline, placed in the world. Its type's layer set is used from the
    /// outline's plane along the plane normal (against it when positiveSense is false), starting
    /// offset along that direction; the body is the outline extruded by the layer set's
    /// thickness, less the half spaces beyond each cut plane.
    /// </summary>
    [Serializable]
    public class IfcSlab : IfcBuiltElement
    {
        internal IfcSlab() : base() { }
        public IfcSlab(IfcObjectDefinition host, IfcSlabType type, Curve perimeter, double offset, bool positiveSense, List<Plane> cutPlanes, IfcRepresentationItem.ConvertCurveOptions options, List<int> ids) : base(host, null, null)
        {
            DatabaseIfc db = Database;
            double tol = options.Tolerance;
            ObjectPlacement = new IfcLocalPlacement(db.Factory.XYPlanePlacement);
            if (ids != null)
                ids.Add(ObjectPlacement.StepId);
            setRelatingType(type);
            IfcMaterialLayerSet layerSet = type == null ? null : type.mHasAssociations.OfType<IfcRelAssociatesMaterial>().Select(x => x.RelatingMaterial).OfType<IfcMaterialLayerSet>().FirstOrDefault();
            if (layerSet == null)
                return;
            new IfcRelAssociatesMaterial(new IfcMaterialLayerSetUsage(layerSet, IfcLayerSetDirectionEnum.AXIS3, positiveSense ? IfcDirectionSenseEnum.POSITIVE : IfcDirectionSenseEnum.NEGATIVE, offset), this);
            double thickness = layerSet.TotalThickness;
            if (perimeter == null || thickness <= tol || !perimeter.TryGetPlane(out Plane plane, tol))
                return;
            Vector3d normal = plane.ZAxis;
            normal.Unitize();
            if (!positiveSense)
                normal = -normal;
            Curve outline = perimeter.DuplicateCurve();
            outline.Translate(normal * offset);
            IfcExtrudedAreaSolid solid = IfcExtrudedAreaSolid.CreateFromProfileCurve(db, outline, normal * thickness, "", ids, tol);
            if (solid == null)
                return;
            IfcBooleanOperand body = solid;
            if (cutPlanes != null)
            {
                foreach (Plane cut in cutPlanes)
                {
                    IfcBooleanClippingResult clipping = new IfcBooleanClippingResult(body, new IfcHalfSpaceSolid(db, cut, false, ids));
                    if (ids != null)
                        ids.Add(clipping.StepId);
                    body = clipping;
                }
            }
            Representation = IfcProductDefinitionShape.createFromRep((IfcRepresentationItem)body, ids);
        }
        /// <summary>
        /// PredefinedType (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$"; }
    }
    [Serializable]
    public class IfcElementAssembly : IfcElement
    {
        public IfcAssemblyPlaceEnum AssemblyPlace { get; set; }
        public IfcElementAssemblyTypeEnum PredefinedType { get; set; }
        internal IfcElementAssembly() : base() { }
        public IfcElementAssembly(IfcObjectDefinition host, IfcAssemblyPlaceEnum assemblyPlace, IfcElementAssemblyTypeEnum type) : base(host, null, null)
        {
            AssemblyPlace = assemblyPlace;
            PredefinedType = type;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.EnumToString(AssemblyPlace) + "," + ParserSTEP.EnumToString(PredefinedType); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            AssemblyPlace = ParserSTEP.StripEnum<IfcAssemblyPlaceEnum>(str, ref pos, len);
            PredefinedType = ParserSTEP.StripEnum<IfcElementAssemblyTypeEnum>(str, ref pos, len);
        }
    }

    [Serializable]
    public abstract class IfcElementComponent : IfcElement
    {
        protected IfcElementComponent() : base() { }
        protected IfcElementComponent(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(host, placement, shape) { }
    }
    [Serializable]
    public class IfcMechanicalFastener : IfcElementComponent
    {
        internal IfcMechanicalFastener() : base() { }
        public IfcMechanicalFastener(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(host, placement, shape) { }

        /// <summary>
        /// The property set Pset_MechanicalFastenerBolt with those of the values that are given
        /// (positive numbers, non-empty texts); null when none is.
        /// </summary>
        internal static IfcPropertySet createPropertySet(DatabaseIfc db, double threadDiameter, double threadLength, double nutsCount, double washersCount, string headShape, string keyShape, string nutShape, string washerShape, List<int> ids)
        {
            List<IfcProperty> properties = new List<IfcProperty>();
            if (threadDiameter > 0)
                properties.Add(new IfcPropertySingleValue(db, "ThreadDiameter", new IfcLengthMeasure(threadDiameter), ids));
            if (threadLength > 0)
                properties.Add(new IfcPropertySingleValue(db, "ThreadLength", new IfcLengthMeasure(threadLength), ids));
            if (nutsCount > 0)
                properties.Add(new IfcPropertySingleValue(db, "NutsCount", new IfcInteger((int)Math.Round(nutsCount)), ids));
            if (washersCount > 0)
                properties.Add(new IfcPropertySingleValue(db, "WashersCount", new IfcInteger((int)Math.Round(washersCount)), ids));
            if (!string.IsNullOrEmpty(headShape))
                properties.Add(new IfcPropertySingleValue(db, "HeadShape", new IfcLabel(headShape), ids));
            if (!string.IsNullOrEmpty(keyShape))
                properties.Add(new IfcPropertySingleValue(db, "KeyShape", new IfcLabel(keyShape), ids));
            if (!string.IsNullOrEmpty(nutShape))
                properties.Add(new IfcPropertySingleValue(db, "NutShape", new IfcLabel(nutShape), ids));
            if (!string.IsNullOrEmpty(washerShape))
                properties.Add(new IfcPropertySingleValue(db, "WasherShape", new IfcLabel(washerShape), ids));
            if (properties.Count == 0)
                return null;
            IfcPropertySet propertySet = new IfcPropertySet("Pset_MechanicalFastenerBolt", properties);
            if (ids != null)
                ids.Add(propertySet.StepId);
            return propertySet;
        }
        /// <summary>
        /// NominalDiameter, NominalLength and PredefinedType (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$,$,$"; }
    }

    [Serializable]
    public abstract class IfcFeatureElement : IfcElement
    {
        protected IfcFeatureElement() : base() { }
        protected IfcFeatureElement(DatabaseIfc db, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(db, placement, shape) { }
    }
    /// <summary>
    /// A cut made in the host element, related to it by a voids relationship.
    /// </summary>
    [Serializable]
    public abstract class IfcFeatureElementSubtraction : IfcFeatureElement
    {
        internal IfcRelVoidsElement mVoidsElement = null;
        protected IfcFeatureElementSubtraction() : base() { }
        protected IfcFeatureElementSubtraction(IfcElement host, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(host.Database, placement, shape) { new IfcRelVoidsElement(host, this); }
    }
    [Serializable]
    public class IfcOpeningElement : IfcFeatureElementSubtraction
    {
        internal IfcOpeningElement() : base() { }
        public IfcOpeningElement(IfcElement host, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(host, placement, shape) { }
        /// <summary>
        /// PredefinedType (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$"; }
    }
    [Serializable]
    public class IfcVoidingFeature : IfcFeatureElementSubtraction
    {
        public IfcVoidingFeatureTypeEnum PredefinedType { get; set; } = IfcVoidingFeatureTypeEnum.NOTDEFINED;
        internal IfcVoidingFeature() : base() { }
        public IfcVoidingFeature(IfcElement host, IfcObjectPlacement placement, IfcProductDefinitionShape shape) : base(host, placement, shape) { }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.EnumToString(PredefinedType); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            PredefinedType = ParserSTEP.StripEnum<IfcVoidingFeatureTypeEnum>(str, ref pos, len);
        }
    }

    [Serializable]
    public class IfcLinearPositioningElement : IfcProduct { }
    [Serializable]
    public class IfcAlignment : IfcLinearPositioningElement { }
    /// <summary>
    /// A product along a curve (an alignment layout).
    /// </summary>
    [Serializable]
    public class IfcLinearElement : IfcProduct
    {
        /// <summary>
        /// The point at a distance along the first curve of the representation, with X along the
        /// curve and Y level to its left; Unset when there is none.
        /// </summary>
        internal Rhino.Geometry.Plane Plane(double distanceAlong, double tol)
        {
            IfcCurve axis = Representation == null ? null : Representation.Extract<IfcCurve>().FirstOrDefault();
            Curve curve = axis == null ? null : axis.CreateCurve(tol, tol);
            if (curve == null || !curve.LengthParameter(distanceAlong, out double t))
                return Rhino.Geometry.Plane.Unset;
            Vector3d tangent = curve.TangentAt(t);
            return new Rhino.Geometry.Plane(curve.PointAt(t), tangent, Vector3d.CrossProduct(Vector3d.ZAxis, tangent));
        }
    }
    [Serializable]
    public class IfcAlignmentHorizontal : IfcLinearElement { }
    [Serializable]
    public class IfcAlignmentVertical : IfcLinearElement { }
    [Serializable]
    public class IfcAlignmentCant : IfcLinearElement { }
    [Serializable]
    public class IfcGroup : IfcObject
    {
        public IfcGroup() : base() { }
        protected IfcGroup(DatabaseIfc db) : base(db) { }
    }
    /// <summary>
    /// The members, loads and results of a structural analysis.
    /// </summary>
    [Serializable]
    public class IfcStructuralAnalysisModel : IfcGroup
    {
        internal IfcStructuralAnalysisModel() : base() { }
        /// <summary>
        /// How an analysis model is read: lengths are multiplied by ScaleSI to give metres;
        /// AnalysisMembersOnly reads the analysis members and not the physical elements.
        /// </summary>
        public class ConvertFromIfcOptions
        {
            public double ScaleSI { get; set; }
            public bool AnalysisMembersOnly { get; set; } = false;
            public ConvertFromIfcOptions(double scaleSI) { ScaleSI = scaleSI; }
        }
    }
    #endregion

    #region Types
    /// <summary>
    /// A type shared by objects, with its own property sets.
    /// </summary>
    [Serializable]
    public abstract class IfcTypeObject : IfcObjectDefinition
    {
        internal SET<IfcRelDefinesByType> mObjectTypeOf = new SET<IfcRelDefinesByType>();
        public SET<IfcPropertySetDefinition> HasPropertySets { get; } = new SET<IfcPropertySetDefinition>();
        protected IfcTypeObject() : base() { }
        protected IfcTypeObject(DatabaseIfc db) : base(db) { }
        protected IfcTypeObject(DatabaseIfc db, IfcTypeObject t, DuplicateOptions options) : base(db, t, options) { }
        public override List<T> Extract<T>()
        {
            List<T> result = base.Extract<T>();
            foreach (IfcPropertySetDefinition propertySet in HasPropertySets)
                result.AddRange(propertySet.Extract<T>());
            return result;
        }
        /// <summary>
        /// ApplicableOccurrence (none), HasPropertySets ("$" when there is none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$," + (HasPropertySets.Count == 0 ? "$" : ParserSTEP.ListLinksToString(HasPropertySets)); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ParserSTEP.StripField(str, ref pos, len);
            HasPropertySets.AddRange(extractObjects<IfcPropertySetDefinition>(str, ref pos, len, dictionary));
        }
    }
    [Serializable]
    public abstract class IfcTypeProduct : IfcTypeObject
    {
        protected IfcTypeProduct() : base() { }
        protected IfcTypeProduct(DatabaseIfc db) : base(db) { }
        protected IfcTypeProduct(DatabaseIfc db, IfcTypeProduct t, DuplicateOptions options) : base(db, t, options) { }
        /// <summary>
        /// RepresentationMaps and Tag (none).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",$,$"; }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ParserSTEP.StripField(str, ref pos, len);
            ParserSTEP.StripField(str, ref pos, len);
        }
    }
    [Serializable]
    public abstract class IfcElementType : IfcTypeProduct
    {
        public string ElementType { get; set; } = "";
        protected IfcElementType() : base() { }
        protected IfcElementType(DatabaseIfc db) : base(db) { }
        protected IfcElementType(DatabaseIfc db, IfcElementType t, DuplicateOptions options) : base(db, t, options) { ElementType = t.ElementType; }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.StringToString(ElementType); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            ElementType = ParserSTEP.StripString(str, ref pos, len);
        }
    }
    [Serializable]
    public abstract class IfcBuiltElementType : IfcElementType
    {
        protected IfcBuiltElementType() : base() { }
        protected IfcBuiltElementType(DatabaseIfc db) : base(db) { }
    }
    /// <summary>
    /// With a material profile, the type is associated with a profile set holding it.
    /// </summary>
    [Serializable]
    public class IfcBeamType : IfcBuiltElementType
    {
        public IfcBeamTypeEnum PredefinedType { get; set; }
        internal IfcBeamType() : base() { }
        public IfcBeamType(DatabaseIfc db, string name, IfcBeamTypeEnum type) : base(db)
        {
            Name = name;
            PredefinedType = type;
        }
        public IfcBeamType(string name, IfcMaterialProfile profile, IfcBeamTypeEnum type) : this(profile.Database, name, type) { new IfcRelAssociatesMaterial(new IfcMaterialProfileSet(name, profile), this); }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.EnumToString(PredefinedType); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            PredefinedType = ParserSTEP.StripEnum<IfcBeamTypeEnum>(str, ref pos, len);
        }
    }
    /// <summary>
    /// Associated with its layer set.
    /// </summary>
    [Serializable]
    public class IfcPlateType : IfcBuiltElementType
    {
        public IfcPlateTypeEnum PredefinedType { get; set; }
        internal IfcPlateType() : base() { }
        public IfcPlateType(string name, IfcMaterialLayerSet layerSet, IfcPlateTypeEnum type) : base(layerSet.Database)
        {
            Name = name;
            PredefinedType = type;
            new IfcRelAssociatesMaterial(layerSet, this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.EnumToString(PredefinedType); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            PredefinedType = ParserSTEP.StripEnum<IfcPlateTypeEnum>(str, ref pos, len);
        }
    }
    /// <summary>
    /// Associated with its layer set.
    /// </summary>
    [Serializable]
    public class IfcSlabType : IfcBuiltElementType
    {
        public IfcSlabTypeEnum PredefinedType { get; set; }
        internal IfcSlabType() : base() { }
        public IfcSlabType(string name, IfcMaterialLayerSet layerSet, IfcSlabTypeEnum type) : base(layerSet.Database)
        {
            Name = name;
            PredefinedType = type;
            new IfcRelAssociatesMaterial(layerSet, this);
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.EnumToString(PredefinedType); }
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            PredefinedType = ParserSTEP.StripEnum<IfcSlabTypeEnum>(str, ref pos, len);
        }
    }
    [Serializable]
    public class IfcColumnType : IfcBuiltElementType { }
    [Serializable]
    public class IfcMemberType : IfcBuiltElementType { }
    [Serializable]
    public class IfcWallType : IfcBuiltElementType { }

    [Serializable]
    public abstract class IfcElementComponentType : IfcElementType
    {
        protected IfcElementComponentType() : base() { }
        protected IfcElementComponentType(DatabaseIfc db) : base(db) { }
        protected IfcElementComponentType(DatabaseIfc db, IfcElementComponentType t, DuplicateOptions options) : base(db, t, options) { }
    }
    [Serializable]
    public class IfcFastenerType : IfcElementComponentType
    {
        public IfcFastenerTypeEnum PredefinedType { get; set; }
        internal IfcFastenerType() : base() { }
        public IfcFastenerType(DatabaseIfc db, string name, IfcFastenerTypeEnum type) : base(db)
        {
            Name = name;
            PredefinedType = type;
        }
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.EnumToString(PredefinedType); }
        /// <summary>
        /// An IFC2x3 fastener type has no PredefinedType; it reads as the default.
        /// </summary>
        internal override void parseFields(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(str, ref pos, release, len, dictionary);
            if (release != ReleaseVersion.IFC2x3)
                PredefinedType = ParserSTEP.StripEnum<IfcFastenerTypeEnum>(str, ref pos, len);
        }
    }
    #endregion
}
