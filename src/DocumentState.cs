/*
 * Holds a document's serial and a new structure model, also published through ModelStore.Model.
 */
using ZenviNia.Structure;

internal class DocumentState
{
  internal StructureModel Model;
  internal ulong Serial = ulong.MaxValue;

  internal DocumentState(ulong serial)
  {
    Serial = serial;
    Model = new StructureModel(0.0001);
    ModelStore.Model = Model;
  }
}
