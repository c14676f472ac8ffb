/*
 * Defines three IFC entity classes that read and write their own trailing STEP fields after their
 * base class's fields: a mechanical fastener type, and two layered sets of mechanical material
 * properties, with the steel set extending the general one. In each class, parseFields consumes
 * fields in the order BuildStringSTEP emits them, after letting the base class consume its own.
 * The duplicating constructors copy the numeric fields into another database. The fastener type
 * can also build a profile shape from its diameter, and can turn its property sets and
 * classification into a bolt-properties object. The static helpers on the material classes convert
 * between raw numbers and named single-value properties, passing the caller's id list into each
 * property they create.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    /// <summary>
    /// IFC type object for fasteners such as bolts, holding a nominal diameter and length, a
    /// predefined type, and a profile shape that only the id-collecting constructor builds.
    /// </summary>
    [Serializable]
    public class IfcMechanicalFastenerType : IfcElementComponentType
    {
        /// <summary>
        /// Nominal sizes in model units; they are written to STEP only from IFC4 on.
        /// </summary>
        internal double mNominalDiameter, mNominalLength;
        /// <summary>
        /// Backing field for PredefinedType; the id-collecting constructor and parseFields write it
        /// directly, so they bypass the release check in the setter.
        /// </summary>
        private IfcMechanicalFastenerTypeEnum mPredefinedType;
        /// <summary>
        /// Set only by the id-collecting constructor when the diameter exceeds the database
        /// tolerance; it is not part of this entity's own STEP record.
        /// </summary>
        internal IfcShapeRepresentation mProfileRep;
        /// <summary>
        /// The setter passes the value through validPredefinedType against the owning database's
        /// release, or against IFC4X3 when the object has no database yet, so the stored value can
        /// differ from the one assigned.
        /// </summary>
        public IfcMechanicalFastenerTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, Database == null ? ReleaseVersion.IFC4X3 : Database.Release); } }

        internal IfcMechanicalFastenerType() : base() { }
        /// <summary>
        /// Copies through the PredefinedType property, so the type is validated again against the
        /// release of the database this copy belongs to.
        /// </summary>
        internal IfcMechanicalFastenerType(DatabaseIfc m, IfcMechanicalFastenerType p, DuplicateOptions options) : base(m, p, options) { mNominalDiameter = p.mNominalDiameter; mNominalLength = p.mNominalLength; PredefinedType = p.PredefinedType; }
        /// <summary>
        /// Name and PredefinedType are set after base(db) has run, so the setter can use
        /// Database.Release rather than the IFC4X3 fallback.
        /// </summary>
        public IfcMechanicalFastenerType(DatabaseIfc db, string name, IfcMechanicalFastenerTypeEnum type) : base(db)
        {
            Name = name;
            PredefinedType = type;
        }

        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Releases before IFC4 end the record after the base fields. From IFC4 on, the predefined
            // type in dot form, diameter and length are appended in that order (the IFC4 order).
            return base.BuildStringSTEP(release) + (release < ReleaseVersion.IFC4 ? "" : ",." + mPredefinedType.ToString() + ".," + ParserSTEP.DoubleOptionalToString(mNominalDiameter) + ',' + ParserSTEP.DoubleOptionalToString(mNominalLength));
        }

        internal override void parseFields(string line, ref int nLine, ReleaseVersion schema, int endPos, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(line, ref nLine, schema, endPos, dictionary);
            // IFC2x3 records end after the base fields; every other schema carries the predefined
            // type, diameter and length, read in the order BuildStringSTEP writes them.
            if (schema != ReleaseVersion.IFC2x3)
            {
                // The enum token arrives in dot form, such as .BOLT., so the dots are stripped
                // before a case-insensitive parse; when parsing fails, TryParse leaves the field
                // at the enum's default value.
                Enum.TryParse(ParserSTEP.StripField(line, ref nLine, endPos).Replace(".", ""), true, out mPredefinedType);
                mNominalDiameter = ParserSTEP.StripDouble(line, ref nLine, endPos);
                mNominalLength = ParserSTEP.StripDouble(line, ref nLine, endPos);
            }
        }

        /// <summary>
        /// Collects bolt settings for the TEKLA bolt group: a process flag, a grade taken from a
        /// classification association, and values read from single-value properties in every
        /// property set. Property names are matched ignoring case, and a later property set
        /// overrides an earlier one that has the same name.
        /// </summary>
        internal ZenviNia.Structure.TEKLA.TEKLABoltGroup.TEKLABoltProperties GetBoltProperties()
        {
            bool process = true, standardThread = false;
            double lPreset = 0, beamInterference = 0, bolt1Activation = 0;
            double nL = mNominalLength;
            ZenviNia.Structure.TEKLA.TEKLABoltGroup.BoltRotateSlots slotRotate = ZenviNia.Structure.TEKLA.TEKLABoltGroup.BoltRotateSlots.NONE;
            // Processing is switched off only when the type is not BOLT, the release is IFC2x3 or
            // the type is USERDEFINED, and ElementType equals HEX BOLT ignoring case; in every
            // other case process stays true.
            if (mPredefinedType != IfcMechanicalFastenerTypeEnum.BOLT && (Database.Release == ReleaseVersion.IFC2x3 || mPredefinedType == IfcMechanicalFastenerTypeEnum.USERDEFINED) && String.Compare(ElementType, "HEX BOLT", true) == 0)
                process = false;
            string grade = "";
            // Only the first classification association is used; when there is none, the grade
            // stays empty.
            foreach (IfcRelAssociatesClassification ac in mHasAssociations.OfType<IfcRelAssociatesClassification>())
            {
                grade = ac.RelatingClassification.Name;
                break;
            }
            List<IfcPropertySet> list = Extract<IfcPropertySet>();
            for (int i = 0; i < list.Count; i++)
            {
                IfcPropertySet pset = list[i];
                if (pset == null)
                    continue;
                List<IfcProperty> props = pset.HasProperties.Values.ToList();
                for (int k = 0; k < props.Count; k++)
                {
                    // An exception while reading one property, such as a value of another measure
                    // type making an as-cast yield null, is caught here, so that property is
                    // skipped and the remaining ones still load.
                    try
                    {
                        if (props[k] is IfcPropertySingleValue psv)
                        {
                            if (String.Compare("Threading Length", psv.mName, true) == 0)
                            {
                                // Threading Length is taken only when its value is an
                                // IfcLengthMeasure; any other value type leaves lPreset at 0.
                                if (psv.NominalValue is IfcLengthMeasure measure)
                                    lPreset = measure.mValue;
                            }
                            else if (String.Compare("Standard Thread", psv.mName, true) == 0)
                                standardThread = (psv.NominalValue as IfcBoolean).Boolean;
                            else if (String.Compare("Beam Interference", psv.mName, true) == 0)
                                beamInterference = (psv.NominalValue as IfcLengthMeasure).mValue;
                            else if (String.Compare("Bolt 1 Activation", psv.mName, true) == 0)
                                bolt1Activation = (psv.NominalValue as IfcLengthMeasure).mValue;
                            else if (String.Compare("Rotate Slots", psv.mName, true) == 0)
                            {
                                IfcLabel lab = psv.NominalValue as IfcLabel;
                                // Enum.Parse here is case-sensitive, and the label must match a
                                // BoltRotateSlots name exactly; a failed parse keeps the previous
                                // value, which is NONE by default.
                                try { slotRotate = (ZenviNia.Structure.TEKLA.TEKLABoltGroup.BoltRotateSlots)Enum.Parse(typeof(ZenviNia.Structure.TEKLA.TEKLABoltGroup.BoltRotateSlots), lab.Label); } catch (Exception) { }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            // The nominal length is passed twice, once from the field and once from the local copy
            // nL, and standardThread is set through the ExtraFlag initializer rather than through
            // the constructor.
            return new ZenviNia.Structure.TEKLA.TEKLABoltGroup.TEKLABoltProperties(process, true, true, mNominalDiameter, mNominalLength, nL, lPreset, grade, slotRotate, new ZenviNia.Structure.TEKLA.TEKLABoltGroup.TEKLABoltActive(), beamInterference, bolt1Activation, 0) { ExtraFlag = standardThread };
        }

        /// <summary>
        /// Id-collecting constructor: the step id of each entity it creates is appended to ints,
        /// with the profile curve and representation first and this object's own id last. A profile
        /// is built only when the diameter exceeds Database.Tolerance, so a zero diameter leaves
        /// mProfileRep null.
        /// </summary>
        internal IfcMechanicalFastenerType(DatabaseIfc m, string name, double nomDiam, double nomLength, IfcMechanicalFastenerTypeEnum pd, List<int> ints) : base(m)
        {
            Name = name;
            mNominalDiameter = nomDiam;
            if (mNominalDiameter > Database.Tolerance)
            {
                double w = 0, hf = 0;
                bool head = true;
                IfcCurve crv = null;
                double rad = mNominalDiameter / 2;
                IfcRepresentationItem.ConvertCurveOptions options = new IfcRepresentationItem.ConvertCurveOptions(Database.Tolerance, Database.Tolerance, valleBex.DEGREES_TO_RADIANS) { pmp = true };
                if (head && w > 0)
                {
                    double halfWidth = w / 2;
                    double w2 = halfWidth + rad, w3 = halfWidth;
                    Rhino.Geometry.PolyCurve pline = new Rhino.Geometry.PolyCurve();
                    pline.Append(new Rhino.Geometry.Arc(new Rhino.Geometry.Point3d(-w3, -rad, 0), new Rhino.Geometry.Point3d(-w2, 0, 0), new Rhino.Geometry.Point3d(-w3, rad, 0)));
                    pline.Append(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(-w3, rad, 0), new Rhino.Geometry.Point3d(w3, rad, 0)));
                    pline.Append(new Rhino.Geometry.Arc(new Rhino.Geometry.Point3d(w3, rad, 0), new Rhino.Geometry.Point3d(w2, 0, 0), new Rhino.Geometry.Point3d(w3, -rad, 0)));
                    pline.Append(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(w3, -rad, 0), new Rhino.Geometry.Point3d(-w3, -rad, 0)));
                    crv = new IfcCompositeCurve(m, pline, options, ints);
                }
                else if (head && hf > 0)
                {
                    double halfHeight = hf / 2;
                    double h2 = halfHeight + rad, h3 = halfHeight;
                    Rhino.Geometry.PolyCurve pline = new Rhino.Geometry.PolyCurve();
                    pline.Append(new Rhino.Geometry.Arc(new Rhino.Geometry.Point3d(-rad, -h3, 0), new Rhino.Geometry.Point3d(0, -h2, 0), new Rhino.Geometry.Point3d(rad, -h3, 0)));
                    pline.Append(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(rad, -h3, 0), new Rhino.Geometry.Point3d(rad, h3, 0)));
                    pline.Append(new Rhino.Geometry.Arc(new Rhino.Geometry.Point3d(rad, h3, 0), new Rhino.Geometry.Point3d(0, h2, 0), new Rhino.Geometry.Point3d(-rad, h3, 0)));
                    pline.Append(new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(-rad, h3, 0), new Rhino.Geometry.Point3d(-rad, -h3, 0)));
                    crv = new IfcCompositeCurve(m, pline, options, ints);
                }
                else
                {
                    // Circle profile whose radius is half the nominal diameter, so a diameter of
                    // 20 gives a radius of 10. Its id is added here because IfcCircle, unlike the
                    // composite-curve calls, is not given the list.
                    crv = new IfcCircle(m, rad);
                    ints.Add(crv.StepId);
                }
                // The shape representation is placed in the Profile subcontext obtained from the
                // factory, and its id follows the curve's id in ints.
                mProfileRep = new IfcShapeRepresentation(m.Factory.SubContext(IfcGeometricRepresentationSubContext.SubContextIdentifier.Profile), crv);
                ints.Add(mProfileRep.StepId);
            }
            mNominalLength = nomLength;
            // The type is written to the field directly, so no release validation applies to it in
            // this constructor.
            mPredefinedType = pd;
            ints.Add(StepId);
        }
    }
    /// <summary>
    /// Deprecated IFC4 entity holding five mechanical material values, where NaN marks a value that
    /// is not set; its static helpers convert between these values and named single-value
    /// properties.
    /// </summary>
    [Serializable, Obsolete("DEPRECATED IFC4")]
    public class IfcMechanicalMaterialProperties : IfcMaterialProperties
    {
        /// <summary>
        /// Property names shared by CreateMaterialProperties and ApplyMaterialProperties;
        /// MassDensity is read by ApplyMaterialProperties, but CreateMaterialProperties creates no
        /// property for it.
        /// </summary>
        internal static string mDynVisc = "DynamicViscosity", mYoungs = "YoungModulus", mShear = "ShearModulus", mPoisson = "PoissonRatio", mThermal = "ThermalExpansionCoefficient", mDensity = "MassDensity";
        /// <summary>
        /// Each value starts as NaN, so a value that is never assigned stays distinguishable from
        /// an explicit zero.
        /// </summary>
        internal double mDynamicViscosity = double.NaN, mYoungModulus = double.NaN, mShearModulus = double.NaN, mPoissonRatio = double.NaN, mThermalExpansionCoefficient = double.NaN;
        public double DynamicViscosity { get { return mDynamicViscosity; } set { mDynamicViscosity = value; } }
        public double YoungModulus { get { return mYoungModulus; } set { mYoungModulus = value; } }
        public double ShearModulus { get { return mShearModulus; } set { mShearModulus = value; } }
        public double PoissonRatio { get { return mPoissonRatio; } set { mPoissonRatio = value; } }
        public double ThermalExpansionCoefficient { get { return mThermalExpansionCoefficient; } set { mThermalExpansionCoefficient = value; } }

        internal IfcMechanicalMaterialProperties() : base() { }
        public IfcMechanicalMaterialProperties(IfcMaterial material) : base(material) { }
        internal IfcMechanicalMaterialProperties(DatabaseIfc m, IfcMechanicalMaterialProperties p, DuplicateOptions options) : base(m, p, options) { mDynamicViscosity = p.mDynamicViscosity; mYoungModulus = p.mYoungModulus; mShearModulus = p.mShearModulus; mPoissonRatio = p.mPoissonRatio; mThermalExpansionCoefficient = p.mThermalExpansionCoefficient; }
        public IfcMechanicalMaterialProperties(IfcMaterial mat, double dynVisc, double youngs, double shear, double poisson, double thermalExp) : base(mat)
        {
            mDynamicViscosity = dynVisc;
            mYoungModulus = youngs;
            mShearModulus = shear;
            mPoissonRatio = poisson;
            mThermalExpansionCoefficient = thermalExp;
        }

        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // The five values follow the base fields in a fixed order: viscosity, Young's modulus,
            // shear modulus, Poisson ratio, thermal expansion. parseFields reads them back in that
            // same order, so both methods must change together.
            return base.BuildStringSTEP(release) + ',' + ParserSTEP.DoubleOptionalToString(mDynamicViscosity) + ',' + ParserSTEP.DoubleOptionalToString(mYoungModulus) + ',' + ParserSTEP.DoubleOptionalToString(mShearModulus) + ',' + ParserSTEP.DoubleOptionalToString(mPoissonRatio) + ',' + ParserSTEP.DoubleOptionalToString(mThermalExpansionCoefficient);
        }
        internal override void parseFields(string line, ref int nLine, ReleaseVersion schema, int endPos, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(line, ref nLine, schema, endPos, dictionary);
            mDynamicViscosity = ParserSTEP.StripDouble(line, ref nLine, endPos);
            mYoungModulus = ParserSTEP.StripDouble(line, ref nLine, endPos);
            mShearModulus = ParserSTEP.StripDouble(line, ref nLine, endPos);
            mPoissonRatio = ParserSTEP.StripDouble(line, ref nLine, endPos);
            mThermalExpansionCoefficient = ParserSTEP.StripDouble(line, ref nLine, endPos);
        }

        /// <summary>
        /// Creates a single-value property for each value whose magnitude exceeds the database
        /// tolerance. Zero and NaN produce no property, because Math.Abs(NaN) &gt; tol is false.
        /// Every property receives the same ints list.
        /// </summary>
        internal static List<IfcProperty> CreateMaterialProperties(DatabaseIfc db, double dynVisc, double youngs, double shear, double poisson, double thermalExp, List<int> ints)
        {
            List<IfcProperty> properties = new List<IfcProperty>();
            double tol = db.Tolerance;
            if (Math.Abs(dynVisc) > tol)
                properties.Add(new IfcPropertySingleValue(db, mDynVisc, new IfcDynamicViscosityMeasure(dynVisc), ints));
            if (Math.Abs(youngs) > tol)
                properties.Add(new IfcPropertySingleValue(db, mYoungs, new IfcModulusOfElasticityMeasure(youngs), ints));
            if (Math.Abs(shear) > tol)
                properties.Add(new IfcPropertySingleValue(db, mShear, new IfcModulusOfElasticityMeasure(shear), ints));
            if (Math.Abs(poisson) > tol)
                properties.Add(new IfcPropertySingleValue(db, mPoisson, new IfcPositiveRatioMeasure(poisson), ints));
            // Thermal expansion uses a fixed 1e-12 threshold instead of the tolerance because such
            // coefficients are tiny; for example, 1.2e-5 would be dropped by a tolerance of 0.001.
            if (Math.Abs(thermalExp) > 1e-12)
                properties.Add(new IfcPropertySingleValue(db, mThermal, new IfcThermalExpansionCoefficientMeasure(thermalExp), ints));
            return properties;
        }
        /// <summary>
        /// Applies named properties to a StructMaterial and scales moduli, density and thermal
        /// expansion by the SI factor of the matching derived unit in the model's units. Every item
        /// must be an IfcPropertySingleValue, because the foreach casts each one. Names that match
        /// no label are ignored.
        /// </summary>
        internal static void ApplyMaterialProperties(ZenviNia.Structure.StructMaterial mat, IEnumerable<IfcProperty> properties)
        {
            if (properties.Count() == 0)
                return;
            // A factor stays 1 when the context has no units or lacks that derived unit, which
            // leaves values as read. For example, a modulus unit with SI factor 1e6 turns 210000
            // into 2.1e11.
            double feFactor = 1, denFactor = 1, thermalFactor = 1;
            // Units come from the first property's database, so the same three factors apply to
            // every property in the list.
            IfcUnitAssignment units = properties.First().Database.Context.UnitsInContext;
            if (units != null)
            {
                IfcDerivedUnit du = units[IfcDerivedUnitEnum.MODULUSOFELASTICITYUNIT];
                if (du != null)
                    feFactor = du.SIFactor();
                du = units[IfcDerivedUnitEnum.MASSDENSITYUNIT];
                if (du != null)
                    denFactor = du.SIFactor();
                du = units[IfcDerivedUnitEnum.THERMALEXPANSIONCOEFFICIENTUNIT];
                if (du != null)
                    thermalFactor = du.SIFactor();
            }
            foreach (IfcPropertySingleValue psv in properties)
            {
                if (psv == null)
                    continue;
                double val;
                if (String.Compare(psv.mName, mYoungs, true) == 0)
                {
                    if (ParserIfc.getValue(psv.NominalValue, out val))
                        mat.ElasticModulusValue = val * feFactor;
                }
                else if (String.Compare(psv.mName, mShear, true) == 0)
                {
                    if (ParserIfc.getValue(psv.NominalValue, out val))
                        mat.ShearModulusValue = val * feFactor;
                }
                else if (String.Compare(psv.mName, mPoisson, true) == 0)
                {
                    // Poisson's ratio is dimensionless, so it is taken without a unit factor.
                    if (ParserIfc.getValue(psv.NominalValue, out val))
                        mat.PoissonValue = val;
                }
                else if (String.Compare(psv.mName, mThermal, true) == 0)
                {
                    if (ParserIfc.getValue(psv.NominalValue, out val))
                        mat.ThermalValue = val * thermalFactor;
                }
                else if (String.Compare(psv.mName, mDensity, true) == 0)
                {
                    // A density measure is read through its Measure property; any other value type
                    // goes through ParserIfc.getValue.
                    if (psv.NominalValue is IfcMassDensityMeasure measure)
                    {
                        mat.DensityValue = measure.Measure * denFactor;
                    }
                    else if (ParserIfc.getValue(psv.NominalValue, out val))
                        mat.DensityValue = val * denFactor;
                }
                else if (String.Compare(psv.mName, IfcMechanicalSteelMaterialProperties.mYieldStressLabel, true) == 0)
                {
                    // The yield stress name comes from the steel subclass's label, and the value
                    // is stored without a unit factor.
                    if (ParserIfc.getValue(psv.NominalValue, out val))
                        mat.YieldValue = val;
                }
            }
            // When shear modulus is not positive once every property is read, it is derived from
            // E as G = E / (2(1 + ν)). For example, E = 210000 and ν = 0.3 give 210000 / 2.6 ≈ 80769.
            if (mat.ShearModulusValue <= 0)
                mat.ShearModulusValue = mat.ElasticModulusValue / (2 * (1 + mat.ν));
        }
    }
    /// <summary>
    /// Steel extension that adds six strength and strain values and a set of relaxation entities,
    /// written after the general mechanical values.
    /// </summary>
    [Serializable, Obsolete("DEPRECATED IFC4")]
    public class IfcMechanicalSteelMaterialProperties : IfcMechanicalMaterialProperties
    {
        internal static string mYieldStressLabel = "YieldStress", mUltimateStressLabel = "UltimateStress", mUltimateStrainLabel = "UltimateStrain", mHardeningModuleLabel = "HardeningModule",
            mProportionalStressLabel = "ProportionalStress", mPlasticStrainLabel = "PlasticStrain";
        internal double mYieldStress = double.NaN, mUltimateStress = double.NaN, mUltimateStrain = double.NaN, mHardeningModule = double.NaN, mProportionalStress = double.NaN, mPlasticStrain = double.NaN;
        /// <summary>
        /// Relaxations are referenced by step id in the STEP record; an empty set is written as $.
        /// </summary>
        internal SET<IfcRelaxation> mRelaxations = new SET<IfcRelaxation>();
        public double YieldStress { get { return mYieldStress; } set { mYieldStress = value; } }
        public double UltimateStress { get { return mUltimateStress; } set { mUltimateStress = value; } }
        public double HardeningModule { get { return mHardeningModule; } set { mHardeningModule = value; } }
        public double ProportionalStress { get { return mProportionalStress; } set { mProportionalStress = value; } }
        public double PlasticStrain { get { return mPlasticStrain; } set { mPlasticStrain = value; } }
        public SET<IfcRelaxation> Relaxations { get { return mRelaxations; } }

        internal IfcMechanicalSteelMaterialProperties() : base() { }
        internal IfcMechanicalSteelMaterialProperties(DatabaseIfc m, IfcMechanicalSteelMaterialProperties p, DuplicateOptions options) : base(m, p, options)
        {
            mYieldStress = p.mYieldStress; mUltimateStress = p.mUltimateStress; mUltimateStrain = p.mUltimateStrain; mHardeningModule = p.mHardeningModule; mProportionalStress = p.mProportionalStress; mPlasticStrain = p.mPlasticStrain;
            // Each relaxation is duplicated through the factory of the target database m, so the
            // copy refers to entities in m rather than in the source database.
            Relaxations.AddRange(p.Relaxations.Select(x => m.Factory.Duplicate(x) as IfcRelaxation));
        }
        public IfcMechanicalSteelMaterialProperties(IfcMaterial mat) : base(mat) { }
        public IfcMechanicalSteelMaterialProperties(IfcMaterial mat, double dynVisc, double youngs, double shear, double poisson, double thermalExp, double yieldStress, double ultimateStress, double ultimateStrain, double hardeningModule, double proportionalStress, double plasticStrain)
            : base(mat, dynVisc, youngs, shear, poisson, thermalExp)
        {
            mYieldStress = yieldStress;
            mUltimateStress = ultimateStress;
            mUltimateStrain = ultimateStrain;
            mHardeningModule = hardeningModule;
            mProportionalStress = proportionalStress;
            mPlasticStrain = plasticStrain;
        }

        /// <summary>
        /// Six values follow the inherited fields, then the relaxation list in the form (#id,#id),
        /// or $ when it is empty. For example, relaxations with ids 12 and 15 give ,(#12,#15).
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            return base.BuildStringSTEP(release) + ',' + ParserSTEP.DoubleOptionalToString(mYieldStress) + ',' + ParserSTEP.DoubleOptionalToString(mUltimateStress) +
                ',' + ParserSTEP.DoubleOptionalToString(mUltimateStrain) + ',' + ParserSTEP.DoubleOptionalToString(mHardeningModule) + ',' + ParserSTEP.DoubleOptionalToString(mProportionalStress) +
                ',' + ParserSTEP.DoubleOptionalToString(mPlasticStrain) + (mRelaxations.Count == 0 ? ",$" : ",(" + String.Join(",", mRelaxations.Select(x => "#" + x.StepId.ToString())) + ")");
        }
        internal override void parseFields(string line, ref int nLine, ReleaseVersion schema, int endPos, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parseFields(line, ref nLine, schema, endPos, dictionary);
            mYieldStress = ParserSTEP.StripDouble(line, ref nLine, endPos);
            mUltimateStress = ParserSTEP.StripDouble(line, ref nLine, endPos);
            mUltimateStrain = ParserSTEP.StripDouble(line, ref nLine, endPos);
            mHardeningModule = ParserSTEP.StripDouble(line, ref nLine, endPos);
            mProportionalStress = ParserSTEP.StripDouble(line, ref nLine, endPos);
            mPlasticStrain = ParserSTEP.StripDouble(line, ref nLine, endPos);
            // Relaxation ids are looked up in the dictionary of parsed entities, so each
            // referenced entity must already be there. The indexer throws KeyNotFoundException for
            // a missing id, and an entity of another type becomes null through the as-cast.
            mRelaxations.AddRange(ParserSTEP.StripListLink(line, ref nLine, endPos).Select(x => dictionary[x] as IfcRelaxation));
        }

        /// <summary>
        /// Works like CreateMaterialProperties for the six steel values: each is added only when
        /// its magnitude exceeds the database tolerance, so zero and NaN give no property. Stresses
        /// become pressure measures, strains become positive ratios, and the hardening module
        /// becomes a modulus measure.
        /// </summary>
        internal static List<IfcProperty> CreateSteelProperties(DatabaseIfc db, double yieldStress, double ultimateStress, double ultimateStrain, double hardeningModule,
            double proportionalStress, double plasticStrain, List<int> ints)
        {
            List<IfcProperty> properties = new List<IfcProperty>();
            double tol = db.Tolerance;
            if (Math.Abs(yieldStress) > tol)
                properties.Add(new IfcPropertySingleValue(db, mYieldStressLabel, new IfcPressureMeasure(yieldStress), ints));
            if (Math.Abs(ultimateStress) > tol)
                properties.Add(new IfcPropertySingleValue(db, mUltimateStressLabel, new IfcPressureMeasure(ultimateStress), ints));
            if (Math.Abs(ultimateStrain) > tol)
                properties.Add(new IfcPropertySingleValue(db, mUltimateStrainLabel, new IfcPositiveRatioMeasure(ultimateStrain), ints));
            if (Math.Abs(hardeningModule) > tol)
                properties.Add(new IfcPropertySingleValue(db, mHardeningModuleLabel, new IfcModulusOfElasticityMeasure(hardeningModule), ints));
            if (Math.Abs(proportionalStress) > tol)
                properties.Add(new IfcPropertySingleValue(db, mProportionalStressLabel, new IfcPressureMeasure(proportionalStress), ints));
            if (Math.Abs(plasticStrain) > tol)
                properties.Add(new IfcPropertySingleValue(db, mPlasticStrainLabel, new IfcPositiveRatioMeasure(plasticStrain), ints));
            return properties;
        }
    }
}
