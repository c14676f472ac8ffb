/*
 * Wraps a section property as Grasshopper geometry so that it can be previewed. The property's
 * face Brep and its bounding box are loaded once, on the first bounding-box or draw request, and
 * then reused for shading, wires and clipping. Duplicate copies the wrapper but clears that cache.
 * Through IConvertible the property's ID becomes a number, while the other conversions return
 * fixed values or throw InvalidCastException. Geometry transforms return null, and the two
 * subclasses add only constructors.
 */
using System;
using System.Windows.Forms;
using Rhino.FileIO;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using GH_IO.Serialization;

using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using ZenviNia.Ifc;
using System.Drawing;

class SectionGoo : GH_GeometricGoo<StructPropSec>, System.IConvertible, IGH_PreviewData
{
  /// <summary>
  /// Set at the start of loading, so a null Value or a missing Face is not tried again on later
  /// calls.
  /// </summary>
  bool initGeometry = false;
  internal Brep previewBrep = null;
  internal BoundingBox boundingBox = BoundingBox.Empty;
  internal SectionGoo(StructPropSec a) : base(a) { }

  private void initialiseGeometry()
  {
    initGeometry = true;
    while (Value != null)
    {
      previewBrep = Value.Face;
      // A property without a face leaves boundingBox Empty, so the previews draw nothing.
      if (previewBrep == null)
        break;
      boundingBox = previewBrep.GetBoundingBox(false);
      break;
    }
  }
  public override BoundingBox Boundingbox
  {
    get
    {
      while (!initGeometry)
        initialiseGeometry();
      return boundingBox;
    }
  }

  public override IGH_GeometricGoo DuplicateGeometry()
  {
    return null;
  }

  public override BoundingBox GetBoundingBox(Transform xform)
  {
    // BoundingBox is a struct, so transforming this local copy leaves the cached box unchanged.
    BoundingBox b = boundingBox;
    while (true)
    {
      b.Transform(xform);
      break;
    }
    return b;
  }

  public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
  {
    return null;
  }

  public override IGH_GeometricGoo Transform(Transform xform)
  {
    return null;
  }

  public override string ToString()
  { return Value == null ? "Null" : Value.ToString(); }

  public BoundingBox ClippingBox
  {
    get
    {
      while (!initGeometry)
        initialiseGeometry();
      return boundingBox;
    }
  }

  public void DrawViewportMeshes(GH_PreviewMeshArgs args)
  {
    while(!initGeometry)
      initialiseGeometry();
    while(previewBrep != null)
    {
      args.Pipeline.DrawBrepShaded(previewBrep, args.Material);
      break;
    }
  }

  public void DrawViewportWires(GH_PreviewWireArgs args)
  {
    while (!initGeometry)
      initialiseGeometry();
    while (previewBrep != null)
    {
      args.Pipeline.DrawBrepWires(previewBrep, args.Color, args.Thickness);
      break;
    }
  }

  public SectionGoo()
  {
    Value = null;
  }


  public override IGH_Goo Duplicate()
  {
    // MemberwiseClone copies every field, including the cache; resetting it makes the copy load
    // its own Brep from Value when it is first drawn.
    SectionGoo dup = (SectionGoo)MemberwiseClone();
    dup.initGeometry = false;
    dup.previewBrep = null;
    dup.boundingBox = BoundingBox.Empty;
    return dup;
  }

  public override string TypeDescription
  {
    get { return "StructProp"; }
  }

  public override string TypeName
  {
    get { return "StructProp"; }
  }

  public override bool Write(GH_IWriter writer)
  {
    writer.CreateChunk("GHType").SetString("ThreeMfType", ToString());
    return true;
  }

  /// <summary>
  /// Declared virtual rather than override, so it applies only when called through a
  /// SectionGoo-typed reference. An exact SectionGoo target gets this instance; other types,
  /// including the two subclasses, go to the base cast.
  /// </summary>
  public virtual bool CastTo<T>(ref T target)
  {
    target = default(T);
    while (typeof(T) == typeof(SectionGoo))
    {
      object buffer = this;
      target = (T)buffer;
      return true;
    }
    return base.CastTo<T>(ref target);
  }

  TypeCode IConvertible.GetTypeCode()
  {
    return TypeCode.Int32;
  }

  bool IConvertible.ToBoolean(IFormatProvider provider)
  {
    return false;
  }

  byte IConvertible.ToByte(IFormatProvider provider)
  {
    return 0;
  }

  char IConvertible.ToChar(IFormatProvider provider)
  { return 'a'; }

  DateTime IConvertible.ToDateTime(IFormatProvider provider)
  { return DateTime.Now; }


  decimal IConvertible.ToDecimal(IFormatProvider provider)
  { throw new InvalidCastException(); }

  double IConvertible.ToDouble(IFormatProvider provider)
  {
    return Value.ID;
  }

  short IConvertible.ToInt16(IFormatProvider provider)
  {
    return (short)Value.ID;
  }

  int IConvertible.ToInt32(IFormatProvider provider)
  {
    return (int)Value.ID;
  }

  long IConvertible.ToInt64(IFormatProvider provider)
  {
    return Value.ID;
  }

  sbyte IConvertible.ToSByte(IFormatProvider provider)
  { throw new InvalidCastException(); }

  float IConvertible.ToSingle(IFormatProvider provider)
  {
    throw new InvalidCastException();
  }

  string IConvertible.ToString(IFormatProvider provider)
  {
    throw new InvalidCastException();
  }

  object IConvertible.ToType(Type conversionType, IFormatProvider provider)
  {
    throw new InvalidCastException();
  }

  ushort IConvertible.ToUInt16(IFormatProvider provider)
  {
    throw new InvalidCastException();
  }

  uint IConvertible.ToUInt32(IFormatProvider provider)
  {
    throw new InvalidCastException();
  }

  ulong IConvertible.ToUInt64(IFormatProvider provider)
  {
    throw new InvalidCastException();
  }
}

class PropSecGooVariantA : SectionGoo
{
  internal PropSecGooVariantA(StructPropSec item) : base(item) { }
}

class PropSecGooVariantB : SectionGoo
{
  internal PropSecGooVariantB(StructPropSec item) : base(item) { }
}
