/*
 * Wraps structure objects as Grasshopper goo values. StructGoo<T> is a generic base that refuses
 * every cast, always reports itself valid, writes nothing and fails to read. GH_StructObj wraps a
 * StructObj: it casts to integer types from the object's ID, shows its text or else its name, and
 * writes only that display string, while Read always fails. GH_StructProp reuses GH_StructObj
 * unchanged.
 */
using ZenviNia;
using ZenviNia.Ifc;
using System;
using System.Windows.Forms;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using GH_IO.Serialization;

using ZenviNia.Structure;

namespace ZenviNia.GH.Structure
{
  public abstract class StructGoo<T> : GH_Goo<T>
  {
    public StructGoo() { }
    public StructGoo(T item) : base(item) { }
    public override bool CastTo<T0>(ref T0 target)
    { target = default(T0); return false; }
    public override string ToString() { return Value.ToString(); }
    public override bool IsValid
    { get { return true; } }
    public override bool Read(GH_IO.Serialization.GH_IReader reader) { return false; }
    public override bool Write(GH_IO.Serialization.GH_IWriter writer) { return true; }
  }

  public class GH_StructObj : GH_Goo<StructObj>
  {
    public GH_StructObj() { Value = null; }
    internal GH_StructObj(StructObj item) { Value = item;  }
    internal GH_StructObj(GH_StructObj other) { Value = other.Value; }

    public override bool CastTo<T>(ref T target)
    {
      // Each while loop runs at most once and acts as an if. Targets are tried in the order
      // GH_Integer, short, int, long, so a target of object or IGH_Goo is met by the first and
      // receives a GH_Integer.
      while (typeof(T).IsAssignableFrom(typeof(GH_Integer)))
      {
        object buffer = new GH_Integer(Value.ID);
        T cast = (T)buffer;
        target = cast;
        return true;
      }
      while (typeof(T).IsAssignableFrom(typeof(short)))
      {
        object buffer = (short)Value.ID;
        target = (T)buffer;
        return true;
      }
      while (typeof(T).IsAssignableFrom(typeof(int)))
      {
        object buffer = Value.ID;
        target = (T)buffer;
        return true;
      }
      while (typeof(T).IsAssignableFrom(typeof(long)))
      {
        object buffer = (long)Value.ID;
        target = (T)buffer;
        return true;
      }
      target = default(T);
      return false;
    }

    public override string ToString()
    {
      // A null Value gives an empty string. Name is used only when the object's own text is empty;
      // otherwise every "<number> " marker is removed from that text.
      while (Value != null)
      {
        string text = Value.ToString();
        while (string.IsNullOrEmpty(text))
        {
          while (!string.IsNullOrEmpty(Value.Name))
            return Value.Name;
          break;
        }
        return text.Replace("<number> ", "");
      }
      return "";
    }

    public override IGH_Goo Duplicate()
    { return new GH_StructObj(this); }
    public override bool IsValid
    {
      get
      {
        while (Value == null)
          return false;
        return true;
      }
    }

    public override string TypeDescription
    { get { return "StructObj"; } }
    public override string TypeName
    { get { return "StructObj"; } }
    public override bool Read(GH_IReader reader) { return false; }
    public override bool Write(GH_IWriter writer)
    {
      // Only the display text is stored, under the chunk GHType; Read returns false, so the value
      // is not rebuilt from it.
      writer.CreateChunk("GHType").SetString("ThreeMfType", ToString());
      return true;
    }
  }

  public class GH_StructProp : GH_StructObj
  {
    internal GH_StructProp(StructObj item) : base(item) { }
    internal GH_StructProp() { }
  }
}
