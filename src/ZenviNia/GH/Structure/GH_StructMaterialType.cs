/*
 * Wraps StructMaterial.MaterialTypes values through GH_SSIEnum; the parameterless constructor
 * starts at UNDEF, the other at the given value.
 */
using Grasshopper.Kernel.Types;
using ZenviNia;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using GH_IO.Serialization;

namespace ZenviNia.GH.Structure
{
  public class GH_StructMaterialType : GH_SSIEnum<StructMaterial.MaterialTypes>
  {
    public GH_StructMaterialType() : base(StructMaterial.MaterialTypes.UNDEF) { }
    public GH_StructMaterialType(StructMaterial.MaterialTypes item) : base(item) { }
  }
}
