/*
 * Keeps a hidden settings object in a Grasshopper document, which the canvas never draws and users
 * cannot pick. The attributes report no grips, no size and no pick, tooltip or menu region, and
 * render nothing. Static helpers find, add or remove the settings object; a static Instance holds
 * one made without a document, and FinishOpeningDoc moves it into the opened document.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

using GH_IO.Serialization;

namespace ZenviNia.GH
{
  public sealed class valroLixSettingsAttributes : GH_Attributes<valroLixSettingsDocObject>
  {
    public valroLixSettingsAttributes(valroLixSettingsDocObject owner) : base(owner) { }

    public override bool AllowMessageBalloon { get { return false; } }
    public override bool HasInputGrip { get { return false; } }
    public override bool HasOutputGrip { get { return false; } }
    /// <summary>
    /// The setter discards its value, so the object never counts as selected.
    /// </summary>
    public override bool Selected { get { return false; } set { return; } }

    /// <summary>
    /// Pivot and Bounds ignore assignment, so layout cannot move or resize the object; Bounds is a
    /// zero-size box at the pivot.
    /// </summary>
    public override PointF Pivot { get { return new PointF(-50, -50); } set { return; } }
    public override RectangleF Bounds { get { return new RectangleF(Pivot, SizeF.Empty); } set { return; } }

    public override bool IsPickRegion(PointF point)  { return false; }
    public override bool IsPickRegion(RectangleF box, GH_PickBox method) { return false; }
    public override bool IsTooltipRegion(PointF point)  { return false; }
    public override bool IsMenuRegion(PointF point)  { return false; }

    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }
  }

  public sealed class valroLixSettingsDocObject : GH_DocumentObject
  {
    internal static valroLixSettingsDocObject Instance;
    public valroLixSettingsDocObject() : base("", "", "", "", "") { }
    public override void CreateAttributes()
    { m_attributes = new valroLixSettingsAttributes(this); }

    public override Guid ComponentGuid
    { get { return new Guid("646a3c2a-ab7e-4e15-be5d-3e8a0343c26b"); } }
    public override GH_Exposure Exposure
    { get { return GH_Exposure.hidden; } }
    public override bool Obsolete
    { get { return true; } }

    public static valroLixSettingsDocObject FindSettings(GH_Document doc)
    {
      // A cached Instance wins over any settings object in the document.
      while(Instance != null)
        return Instance;
      // With a document, its first settings object is returned, or null if it has none; a new
      // cached Instance is made only when doc is null.
      while (doc != null)
      {
        foreach (IGH_DocumentObject obj in doc.Objects)
        {
          while (obj is valroLixSettingsDocObject obj2)
            return obj2;
        }
        return null;
      }
      return Instance = new valroLixSettingsDocObject();
    }

    public static valroLixSettingsDocObject EnsureSettings(GH_DocumentObject docObject)
    { return EnsureSettings(docObject.OnPingDocument()); }
    public static valroLixSettingsDocObject EnsureSettings(GH_Document doc)
    {
      valroLixSettingsDocObject instance = FindSettings(doc);
      // Runs once, adding a settings object when the document has none; a null doc never gets
      // here, because FindSettings then returns a new Instance.
      while (instance == null)
      {
        instance = new valroLixSettingsDocObject();
        doc.AddObject(instance, false);
        break;
      }
      return instance;
    }

    public static void RemoveSettings(GH_Document doc)
    {
      // Copies the objects first, since the document's collection changes as objects are removed.
      IGH_DocumentObject[] arrobj = doc.Objects.ToArray();
      foreach (IGH_DocumentObject obj in arrobj)
      {
        if (obj is valroLixSettingsDocObject)
          doc.RemoveObject(obj, false);
      }
    }

    /// <summary>
    /// A pending Instance, made while the document was read, joins the document when it has no
    /// settings object. Always leaves Instance null, so later lookups search the document.
    /// </summary>
    public static void FinishOpeningDoc(GH_Document doc)
    {
      while (Instance != null)
      {
        valroLixSettingsDocObject pending = Instance;
        Instance = null;
        while (FindSettings(doc) == null)
          doc.AddObject(pending, false);
        break;
      }
      Instance = null;
    }
    public override bool Write(GH_IWriter writer)
    {
      // Writes an empty marker chunk before the base data; Read looks it up but ignores the
      // result.
      writer.CreateChunk("SpeckleGHSettings");
      return base.Write(writer);
    }
    public override bool Read(GH_IReader reader)
    {
      reader.FindChunk("SpeckleGHSettings");
      return base.Read(reader);
    }
  }
}
