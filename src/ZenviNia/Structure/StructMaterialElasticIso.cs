using System.Collections.Generic;
using ZenviNia.Ifc;
using Rhino;
using Rhino.Geometry;

namespace ZenviNia.Structure
{
    /// <summary>
    /// Class used to represent material for analysis, isotropic elastic
    /// </summary>
    public class StructMaterialElasticIso : StructMaterial {
        /// <summary>
        /// Constructs a default material
        /// </summary>
        public StructMaterialElasticIso() { }
        /// <summary>
        /// The name is empty. Callers must set Name before the material is looked up or cached by
        /// name.
        /// </summary>
        internal StructMaterialElasticIso(int id) : base(id, "") { }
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
        public StructMaterialElasticIso(int id, string Name, double E, double ν, double G, double ρ, double α, double DampingRatio) : base(id, Name, E, ν, G, ρ, α, DampingRatio) { }
        /// <summary>
        /// Constructs a material of the indicated type with the provided Id, name and elastic constants
        /// </summary>
        /// <param name="id">Id of the material</param>
        /// <param name="name">Name of the material</param>
        /// <param name="type">A MaterialTypes indicating the general category of material.</param>
        /// <param name="E">Young's modulus</param>
        /// <param name="ν">Poisson's ratio is defined as the negative ratio of transverse strain to axial strain</param>
        /// <param name="ρ">Mass density</param>
        /// <param name="α">Thermal expansion coefficient</param>
        /// <param name="G">Shear constant</param>
        /// <param name="DampingRatio">The ratio between the actual damping and critical damping of the material</param>
        public StructMaterialElasticIso(int id, string name, MaterialTypes type, double E, double ν, double ρ, double α, double G, double DampingRatio) : this(id, name, E, ν, G, ρ, α, DampingRatio) {
            // This overload takes ρ, α, G in that order, while the chained constructor takes G, ρ,
            // α. Arguments are reordered here, so check the order when adding call sites.
            MaterialType = type;
        }
        /// <summary>
        /// Constructs a material with the provided Id, name, elastic constants and strength specifications
        /// </summary>
        /// <param name="id">Id of the material</param>
        /// <param name="Name">Name of the material</param>
        /// <param name="E">Young's modulus</param>
        /// <param name="ν">Poisson's ratio is defined as the negative ratio of transverse strain to axial strain</param>
        /// <param name="G">Shear constant</param>
        /// <param name="ρ">Mass density</param>
        /// <param name="α">Thermal expansion coefficient</param>
        /// <param name="Yield">Yield stress</param>
        /// <param name="Ultimate">Ultimate strength</param>
        /// <param name="Eh">Strain hardening ratio</param>
        /// <param name="β">Kinematic hardening coefficient effective for cyclic loading with plasiticity</param>          
        /// <param name="Damp">The ratio between the actual damping and critical damping of the material</param>
        public StructMaterialElasticIso(int id, string Name, double E, double ν, double G, double ρ, double α, double Yield, double Ultimate, double Eh, double β, double Damp) : this(id, Name, E, ν, G, ρ, α, Damp)
        {
            // These values are set after the elastic constructor runs. They are not used to derive
            // G.
            YieldValue = Yield;
            UltimateValue = Ultimate;
            HardeningModulusValue = Eh;
            HardeningExponentValue = β;
        }
        internal static new StructMaterialElasticIso Parse(string str) { return ParseElasticIso(getFields(str)); }
        internal static StructMaterialElasticIso ParseElasticIso(List<string> arrText) {
            if (arrText == null)
                return null;
            // The first field must match the elastic-iso keyword case-insensitively, or the result
            // is null. The layout is: 1 Id, 2 description, 3 name, 4–13 E, ν, G, ρ, α, yield,
            // ultimate, Eh, β, damping.
            if (string.Compare(FieldParser.PropertyFormat(arrText[0]), StringResources.LookupString(22273), true) == 0)
                return new StructMaterialElasticIso(int.Parse(arrText[1]), arrText[3], double.Parse(arrText[4], valleBex.ni), double.Parse(arrText[5], valleBex.ni), double.Parse(arrText[6], valleBex.ni), double.Parse(arrText[7], valleBex.ni), double.Parse(arrText[8], valleBex.ni), double.Parse(arrText[9], valleBex.ni), double.Parse(arrText[10], valleBex.ni), double.Parse(arrText[11], valleBex.ni), double.Parse(arrText[12], valleBex.ni), double.Parse(arrText[13], valleBex.ni)) { DescriptionText = arrText[2] };
            return null;
        }
    }
}
