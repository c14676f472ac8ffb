/*
 * Holds the IFC bearing displacement kinds, which have fixed numeric values, and the export target
 * choices.
 */
namespace ZenviNia.Ifc
{
  public enum IfcBearingTypeDisplacementEnum { NOTDEFINED = 0, FIXED_MOVEMENT = 1, GUIDED_LONGITUDINAL = 2, GUIDED_TRANSVERSAL = 3, FREE_MOVEMENT = 4 }
  public enum ExportTarget { Universal, Tekla, Reference, DesignTransfer, Coordination};
}
