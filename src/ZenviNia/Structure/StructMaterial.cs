using System;
using System.Collections.Generic;
using ZenviNia.Ifc;

namespace ZenviNia.Structure
{
    /// <summary>
    /// A class used to represent material properties for a one-dimensional or area element
    /// </summary>
    public class StructMaterial : StructObj  {
        /// <summary>
        /// The overall material types to categorise material CATEGORY
        /// </summary>
        public enum MaterialTypes {
            /// <summary>
            /// Material is steel
            /// </summary>
            STEEL,
            /// <summary>
            /// Material is concrete
            /// </summary>
            CONCRETE,
            /// <summary>
            /// Material is aluminium
            /// </summary>
            ALUMINIUM,
            /// <summary>
            /// Material is glass
            /// </summary>
            GLASS,
            /// <summary>
            /// Material is timber
            /// </summary>
            TIMBER,
            /// <summary>
            /// Material is undefined
            /// </summary>
            UNDEF,
            /// <summary>
            /// Material is FRP
            /// </summary>
            FRP,
            /// <summary>
            /// Material is Rebar
            /// </summary>
            REBAR };
        /// <summary>
        /// The MaterialTypes associated to this StructMaterial
        /// </summary>
        internal MaterialTypes MaterialType = MaterialTypes.UNDEF;
        /// <summary>
        /// A pre-defined set of standard materials that can be added to a model as needed when converting to analysis objects.
        /// </summary>
        public enum StandardMaterials {
            /// <summary>
            /// Material is steel
            /// </summary>
            STEEL,
            /// <summary>
            /// Material is concrete with short medium term strength
            /// </summary>
            CONC_SHORT,
            /// <summary>
            /// Material is concrete with long term strength
            /// </summary>
            CONC_LONG,
            /// <summary>
            /// Material is aluminium
            /// </summary>
            ALUMINIUM,
            /// <summary>
            /// Material is glass
            /// </summary>
            GLASS,
            /// <summary>
            /// Material is timber
            /// </summary>
            TIMBER };
        /// <summary>
        /// Indicates this is built from a catalouge definition
        /// </summary>
        public bool IsCatalouge = false;
        /// <summary>
        /// Modulus of Elasticity
        /// </summary>
        internal double ElasticModulusValue = 0;
        /// <summary>
        /// Poisson rate
        /// </summary>
        internal double PoissonValue = 0.3;
        /// <summary>
        /// Modulus of Shear, should equate to E / 2(1 + ν)
        /// </summary>
        internal double ShearModulusValue = 0;
        /// <summary>
        /// Mass Denstiy
        /// </summary>
        internal double DensityValue = 0;
        /// <summary>
        /// Coeffcient of Thermal Expansion
        /// </summary>
        internal double ThermalValue = 0;
        /// <summary>
        /// Ultimate strength
        /// </summary>
        internal double UltimateValue = 0;
        /// <summary>
        /// Strain hardening ratio
        /// </summary>
        internal double HardeningModulusValue = 0;
        /// <summary>
        /// Kinematic hardening coefficient
        /// </summary>
        internal double HardeningExponentValue = 0;
        /// <summary>
        /// Damping Ratio
        /// </summary>
        internal double DampingValue = 0;
        /// <summary>
        /// Yield strength of the material.
        /// </summary>
        internal double YieldValue = 0;
        /// <summary>
        /// The description field
        /// </summary>
        internal string DescriptionText;

        /// <summary>
        /// Young's modulus
        /// </summary>
        public double E {
            get { return ElasticModulusValue; }
            set { ElasticModulusValue = value; }
        }
        /// <summary>
        /// Poisson's ratio
        /// </summary>
        public double ν {
            get { return PoissonValue; }
            set { PoissonValue = value; }
        }
        /// <summary>
        /// Shear modulus
        /// </summary>
        public double G {
            get { return ShearModulusValue; }
            set { ShearModulusValue = value; }
        }
        /// <summary>
        /// Mass density
        /// </summary>
        public double ρ {
            get { return DensityValue; }
            set { DensityValue = value; }
        }
        /// <summary>
        /// Thermal expansion coefficient
        /// </summary>
        public double α {
            get { return ThermalValue; }
            set { ThermalValue = value; }
        }
        /// <summary>
        /// Yield strength
        /// </summary>
        public double Fy {
            get { return YieldValue; }
            set { YieldValue = value; }
        }
        /// <summary>
        /// The ratio between the actual damping and critical damping of the material
        /// </summary>
        public double DampingRatio {
            get { return DampingValue; }
            set { DampingValue = value; }
        }
        /// <summary>
        /// The description of the material
        /// </summary>
        public string Description {
            get { return DescriptionText; }
            set { DescriptionText = value; }
        }

        /// <summary>
        /// The Default constructor
        /// </summary>
        public StructMaterial() { }
        /// <summary>
        /// Constructor with Id and Name
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public StructMaterial(int id, string name) : base(id, name) { }
        /// <summary>
        /// Constructs a non elastic material of an indicated type, will be classified as catalouge material
        /// </summary>
        /// <param name="type">The material type</param>
        public StructMaterial(MaterialTypes type)
        {
            // The name is the enum text, such as "STEEL". CreateFromName relies on this when it
            // maps names back to types.
            Name = type.ToString();
            IsCatalouge = true;
            MaterialType = type;
        }
        /// <summary>
        /// Constructs a material with the provided Id, name and elastic constants
        /// </summary>
        /// <param name="id">Id of the material</param>
        /// <param name="Name">Name of the material</param>
        /// <param name="E">Young's modulus</param>
        /// <param name="ν">Poisson's ratio is defined as the negative ratio of transverse strain to axial strain</param>
        /// <param name="G">Shear constant</param>
        /// <param name="ρ">Mass density</param>
        /// <param name="α">Thermal expansion coefficient</param>
        /// <param name="DampingRatio">The ratio between the actual damping and critical damping of the material</param>
        public StructMaterial(int id, string Name, double E, double ν, double G, double ρ, double α, double DampingRatio) : base(id, Name) {
            ElasticModulusValue = E;
            PoissonValue = ν;
            // A non-positive G means "derive it from E and ν". For example, E = 2.0e11 and ν =
            // 0.25 give G = 8.0e10. With ν = -1 the divisor is zero.
            if (G > 0)
                ShearModulusValue = G;
            else
                ShearModulusValue = E / (2 * (1 + ν));
            DensityValue = ρ;
            ThermalValue = α;
            DampingValue = DampingRatio;
        }
        /// <summary>
        /// A default material, elastic isotropic
        /// </summary>
        /// <returns></returns>
        public static StructMaterial Default() {
            // The shear modulus here matches E / (2(1 + ν)): 2.05e11 / (2 × 1.3) ≈ 7.8846e10.
            // Change all three together so they stay consistent.
            return new StructMaterialElasticIso(0, "Default Concrete", 2.05e11, 0.3, 7.8846153846e10, 7850, 1.2e-5, 0, 0,0,0, 0);
        }

        /// <summary>
        /// Parses a StructMaterial from a string representation of its properties
        /// </summary>
        /// <param name="str">The string to parse</param>
        /// <returns>The StructMaterial or null if could not be parsed</returns>
        public static StructMaterial Parse(string str) {
            return parseFields(getFields(str));
        }
        /// <summary>
        /// Parse a list of strings.  Used by subclasses to parse common fields
        /// </summary>
        /// <param name="arrText">The list of strings containing the feature properties</param>
        /// <returns>A StructMaterial or null if cannt parse</returns>
        public static StructMaterial parseFields(List<string> arrText) {
            if (arrText == null)
                return null;
            int i = 0;
            FieldParser.Parse(arrText[0], ref i);
            return null;
        }

        /// <summary>
        /// Gets the string representation of MaterialTypes
        /// </summary>
        /// <returns></returns>
        internal static string[] GetMaterialTypeNames() {
            // The order follows the MaterialTypes declaration. UNDEF is not last.
            return Enum.GetNames(typeof(MaterialTypes));
        }
        /// <summary>
        /// Parses a StructMaterial from a string field
        /// </summary>
        /// <param name="type">The string to parse</param>
        /// <returns>A StructMaterial</returns>
        internal static StructMaterial CreateFromName(string type) {
            // Matching is case-insensitive. Only STEEL, CONCRETE, ALUMINIUM, UNDEF and TIMBER are
            // recognised. GLASS, FRP and REBAR fall through to the numeric check below.
            if (string.Compare(MaterialTypes.STEEL.ToString(), type, true) == 0)
                return new StructMaterial(MaterialTypes.STEEL);
            if (string.Compare(MaterialTypes.CONCRETE.ToString(), type, true) == 0)
                return new StructMaterial(MaterialTypes.CONCRETE);
            if (string.Compare(MaterialTypes.ALUMINIUM.ToString(), type, true) == 0)
                return new StructMaterial(MaterialTypes.ALUMINIUM);
            if (string.Compare(MaterialTypes.UNDEF.ToString(), type, true) == 0)
                return new StructMaterial(MaterialTypes.UNDEF);
            if (string.Compare(MaterialTypes.TIMBER.ToString(), type, true) == 0)
                return new StructMaterial(MaterialTypes.TIMBER);
            int i = 0;
            // A purely numeric name becomes the Id. For example, "5" gives Id 5 and the name
            // "IsoMaterial5".
            if (int.TryParse(type, out i))
                return new StructMaterial(i, "IsoMaterial" + type);
            // Any other text gives a default material with no name and type UNDEF.
            return new StructMaterial();
        }
        /// <summary>
        /// Converts a material name into its standard name.
        /// </summary>
        /// <param name="type">The material name to convert</param>
        /// <returns>The standard name, or the provided name if not recognised</returns>
        internal static string NormalizeName(string type) {
            // Each branch maps either of two accepted spellings, compared case-insensitively, to
            // one standard name. The first match wins.
            if (string.Compare(StringResources.LookupString(17156), type, true) == 0 || string.Compare(StringResources.LookupString(48143), type, true) == 0)
                return StringResources.LookupString(48135);
            if (string.Compare(StringResources.LookupString(48185), type, true) == 0 || string.Compare(StringResources.LookupString(48189), type, true) == 0)
                return StringResources.LookupString(48636);
            if (string.Compare(StringResources.LookupString(48617), type, true) == 0 || string.Compare(StringResources.LookupString(48621), type, true) == 0)
                return StringResources.LookupString(47155);
            if (string.Compare(StringResources.LookupString(46177), type, true) == 0 || string.Compare(StringResources.LookupString(45557), type, true) == 0)
                return StringResources.LookupString(45536);
            if (string.Compare(StringResources.LookupString(45493), type, true) == 0 || string.Compare(StringResources.LookupString(42943), type, true) == 0)
                return StringResources.LookupString(42925);
            if (string.Compare(StringResources.LookupString(42919), type, true) == 0 || string.Compare(StringResources.LookupString(41750), type, true) == 0)
                return StringResources.LookupString(41741);
            // Unrecognised names pass through unchanged, not null.
            return type;
        }

        /// <summary>
        /// A string representation of the StructMaterial object
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Gets the IFC material for this StructMaterial, creating and caching it by name if needed
        /// </summary>
        /// <param name="db">The IFC database</param>
        /// <param name="cache">The cache of IFC objects</param>
        /// <returns>The IFC material</returns>
        internal IfcMaterial ToIfcMaterial(DatabaseIfc db, StructureModel.IfcObjectCache cache) {
            string name = Name;
            IfcMaterial material;
            // The cache is keyed by name only. A second material with the same name reuses the
            // first one's IFC material and its mechanical values.
            if (cache.MaterialsByName.TryGetValue(name, out material))
                return material;
            material = new IfcMaterial(db, name) { Description = DescriptionText, Category = MaterialType.ToString() };
            // Only E, G, ν, α and ρ are written to the IFC material. Yield, ultimate, hardening
            // and damping values are not exported.
            material.SetMechanical(0, ElasticModulusValue, ShearModulusValue, PoissonValue, ThermalValue, DensityValue, new List<int>());
            // The material is stored before returning, so later calls with this name return the
            // same instance.
            cache.MaterialsByName[name] = material;
            return material;
        }
    }
}
