using System;
using ZenviNia.Ifc;
using Rhino;
using Rhino.DocObjects;

namespace ZenviNia.Structure
{
    /// <summary>
    /// Class to represent material with Orthogonal Directional characteristics
    /// </summary>
    public class StructMaterialFabric : StructMaterial {
        /// <summary>
        /// Modulus of Elasticity in X direction
        /// </summary>
        internal double ModulusX = 0;
        /// <summary>
        /// Modulus of Elasticity in Y direction
        /// </summary>
        internal double ModulusY = 0;
        /// <summary>
        /// Compression in XY plane
        /// </summary>
        private bool maCompression = false;

        /// <summary>
        /// The default constructor
        /// </summary>
        public StructMaterialFabric() { }
        /// <summary>
        /// Constructs a material of this directional type
        /// </summary>
        /// <param name="id">Unique Id</param>
        /// <param name="Name">String name</param>
        /// <param name="Ex">Modulus of Elasticity in X direction</param>
        /// <param name="Ey">Modulus of Elasticity in Y direction</param>
        /// <param name="ν">Poisson Ratio</param>
        /// <param name="G">Plane Stress Value of shear, out of plane</param>
        /// <param name="compression">Compression in XY plane</param>
        public StructMaterialFabric(int id, string Name, double Ex, double Ey, double ν, double G, bool compression) {
            // Id and Name are set directly instead of through the base constructor. E and G
            // derivation from the base class do not apply, so G is stored exactly as given, even
            // if it is zero.
            ID = id;
            this.Name = Name;
            ModulusX = Ex;
            ModulusY = Ey;
            PoissonValue = ν;
            ShearModulusValue = G;
            maCompression = compression;
        }
    }
}
