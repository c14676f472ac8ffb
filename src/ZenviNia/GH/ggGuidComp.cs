/*
 * Gives a component an ordered pool of Guids that is kept across saving and reopening. During a
 * solve getGuid hands out Guids in order and grows the pool when needed. GetUsedGuids then returns
 * the committed Guids this solve did not reach and commits any new ones, marking the document
 * modified. ClearData rewinds the cursor. Write stores the pool tagged with the component's
 * InstanceGuid, and Read keeps it only when that tag matches, so a copy with another InstanceGuid
 * starts with an empty pool.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using GH_IO.Serialization;

namespace ZenviNia.GH
{
  public abstract class ggGuidComp : valroLixComp
  {
    /// <summary>
    /// Owner of the pool: set on first use or from the file; ClearData drops the pool when it
    /// differs from InstanceGuid.
    /// </summary>
    private Guid guidInstance = Guid.Empty;
    internal GuidPool guidState = new GuidPool();

    public ggGuidComp(string sName, string sAbbreviation, string sDescription, string sCategory, string sSubCategory)
      : base(sName, sAbbreviation, sDescription, sCategory, sSubCategory)
    { }

    protected Guid getGuid()
    {
      if (guidState.Guids.Count == 0)
        guidInstance = InstanceGuid;
      // A cursor at the end means every stored Guid was handed out. Example: with 2 stored Guids,
      // the third call in a solve appends one and returns it at index 2.
      if (guidState.Cursor == guidState.Guids.Count)
        guidState.Guids.Add(Guid.NewGuid());
      return guidState.Guids[guidState.Cursor++];
    }

    internal List<Guid> GetUsedGuids()
    {
      List<Guid> guids = new List<Guid>();
      // Runs from Cursor to Committed, capped at Count: with Committed 5, Count 6 and Cursor 3 it
      // returns Guids 3 and 4.
      int iEnd = Math.Min(guidState.Committed, guidState.Guids.Count);
      for (int i = guidState.Cursor; i < iEnd; ++i)
        guids.Add(guidState.Guids[i]);
      // Guids were handed out past the committed count, so they become committed and the document
      // is flagged as changed.
      if (guidState.Cursor > guidState.Committed)
      {
        guidState.Committed = guidState.Cursor;
        OnPingDocument().Modified();
      }
      return guids;
    }

    public override void ClearData()
    {
      // A different InstanceGuid means the pool belongs to another instance, so it is emptied;
      // otherwise only the cursor rewinds and the same Guids come out again in the same order.
      if (guidInstance != InstanceGuid)
        guidState.Reset();
      guidState.Cursor = 0;
      base.ClearData();
    }

    public override bool Read(GH_IReader reader)
    {
      try
      {
        if (base.Read(reader))
        {
          while (reader.ChunkExists(ModelStore.SubCategory))
          {
            GH_IReader ggReader = reader.FindChunk(ModelStore.SubCategory);
            while (ggReader.ItemExists("ClassGuids"))
            {
              // Stored form is the owner InstanceGuid followed by the pool Guids, all joined by
              // colons.
              string[] strArr = ggReader.GetString("ClassGuids").Split(":".ToCharArray());
              int iLength = strArr.Length;
              Guid.TryParse(strArr[0], out guidInstance);
              // Runs once: pool Guids are kept only when the stored owner equals this instance.
              while (InstanceGuid  == guidInstance)
              {
                for (int i = 1; i < iLength; ++i)
                  guidState.Guids.Add(new Guid(strArr[i]));
                break;
              }
              guidState.Revision = guidState.Committed = guidState.Guids.Count;
              break;
            }
            break;
          }
        }
      }
      catch (Exception ex)
      { valleBex.printMessage(ex.Message); }
      return true;
    }

    public override bool Write(GH_IWriter writer)
    {
      // Key is rebuilt only after commits since the last write; Committed 0 leaves Key empty, and
      // then no chunk is written.
      while (guidState.Revision != guidState.Committed)
      {
        guidState.Key = "";
        guidState.Revision = guidState.Committed;
        while (guidState.Committed > 0)
        {
          guidState.Key = guidState.Guids[0].ToString();
          int iSuppCount = Math.Min(guidState.Committed + 1, guidState.Guids.Count);
          for (int i = 1; i < iSuppCount; ++i)
            guidState.Key += ":" + guidState.Guids[i].ToString();
          break;
        }
        break;
      }
      if (!string.IsNullOrEmpty(guidState.Key))
        writer.CreateChunk(ModelStore.SubCategory).SetString("ClassGuids", InstanceGuid.ToString() + ":" + guidState.Key);
      return base.Write(writer);
    }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddIntegerParameter("Export", "E", "(Optional) export selection", GH_ParamAccess.item, 1);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    { pManager.AddTextParameter("Information", "I", "Information", GH_ParamAccess.list); }


    public static void MinimizeUniqueIds(GH_Document doc)
    {
      foreach (IGH_DocumentObject obj in doc.Objects)
      {
        while (obj is GH_Component component)
        {
          switch (component)
          {
            case ggGuidCompIFC comp:
              comp.guidState.Truncate();
              break;
          }
          break;
        }
      }
      Grasshopper.GUI.Canvas.GH_Canvas canvas = Instances.ActiveCanvas;
      if (canvas != null)
        canvas.Refresh();
    }

    public static void MinimizeUniqueIdsExternal()
    {
      // Removes each object's Container/ggGuids chunk from a chosen .gh file and writes the result
      // to a second chosen file. Cancelling a dialog, a failed read or a missing Definition or
      // DefinitionObjects chunk ends it without writing.
      GH_IO.Serialization.GH_Archive arch = new GH_IO.Serialization.GH_Archive();
      string filter = "ggDef GH Document (*.gh)|*.gh";
      System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
      dlg.CheckFileExists = true;
      dlg.Filter = filter;
      if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        return;
      if (!arch.ReadFromFile(dlg.FileName))
        return;
      GH_IO.Serialization.GH_Chunk root = arch.GetRootNode;
      GH_IO.Serialization.GH_Chunk def = root?.FindChunk("Definition") as GH_Chunk;
      if (def == null)
        return;
      GH_IO.Serialization.GH_Chunk defobj = def.FindChunk("DefinitionObjects") as GH_Chunk;
      if (defobj == null)
        return;
      int iCount = defobj.GetInt32("Count");
      for (int i = 0; i < iCount; ++i)
      {
        GH_IO.Serialization.GH_Chunk cj = defobj.FindChunk("Object", i) as GH_Chunk;
        if (cj == null)
          continue;
        GH_IO.Serialization.GH_Chunk cjc = cj.FindChunk("Container") as GH_Chunk;
        if (cjc == null)
          continue;
        GH_IO.Serialization.GH_Chunk cjcg = cjc.FindChunk("ggGuids") as GH_Chunk;
        if (cjcg == null)
          continue;
        cjc.RemoveChunk(cjcg);
      }
      System.Windows.Forms.SaveFileDialog sdlg = new System.Windows.Forms.SaveFileDialog();
      sdlg.Filter = filter;
      if (sdlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        return;
      arch.WriteToFile(sdlg.FileName, true, false);
    }
  }
}
