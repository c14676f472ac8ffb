/*
 * Adds a floating string parameter to the canvas whose right-click menu starts and configures a
 * bake of the shared structure model. A bake gathers the GUIDs reported by every ggGuidComp in the
 * same document and passes them, with the two static flags, to ModelStore.Model.bakeToTekla. The
 * flags are static, so one menu toggle changes them for every instance, and each file read
 * overwrites them with the values that file saved. Write stores both flags and Read restores them
 * under the same keys. The parameter's only output is outputText, re-emitted on each solution.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using ZenviNia.Structure;
using GH_IO.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace ZenviNia.GH
{
    public class GH_GGBakeStructure : GH_Param<GH_String>, IGH_StateAwareObject
    {
        /// <summary>
        /// The single value this parameter outputs; CollectVolatileData_Custom copies it into the
        /// data on every solution.
        /// </summary>
        internal string outputText = "";
        /// <summary>
        /// Set by Read, so it points at whichever instance was most recently loaded from an
        /// archive.
        /// </summary>
        internal static GH_GGBakeStructure Instance = null;
        /// <summary>
        /// Static and shared: a toggle in any instance's menu, or a later file read, changes the
        /// bake mode for all instances.
        /// </summary>
        internal static bool bakeArcs = false;
        /// <summary>
        /// Defaults to true; toggled by updateExisting, saved as "UpdateExistingTag" and passed as
        /// the last bake argument.
        /// </summary>
        internal static bool overwriteExisting = true;

        public GH_GGBakeStructure() : base(new GH_InstanceDescription(ModelStore.Prefix + " Bake", ModelStore.Prefix + "bS", "Bake Structural Model to Tekla", ModelStore.Category, ModelStore.SubCategory)) { }
        /// <summary>
        /// Retrieves the exposure level of this object.
        /// </summary>
        public override Grasshopper.Kernel.GH_Exposure Exposure { get { return GH_Exposure.primary; } }


        /// <summary>
        /// Reads the document's objects at the moment of the call, so components added after a
        /// previous bake are included and removed ones are dropped.
        /// </summary>
        internal void BakeStructure()
        {
            List<Guid> guids = new List<Guid>();
            IEnumerable<IGH_DocumentObject> al = OnPingDocument().Objects;
            foreach (IGH_DocumentObject iObj in al)
            {
                // Only ggGuidComp objects contribute GUIDs; every other document object is
                // skipped.
                if (!(iObj is ggGuidComp comp))
                    continue;
                // GUIDs are appended without removing duplicates, so the list holds whatever each
                // component reports, in document order.
                guids.AddRange(comp.GetUsedGuids());
            }
            ModelStore.Model.bakeToTekla(100000, bakeArcs, guids, overwriteExisting);
        }
        /// <summary>
        /// Clearing first keeps the output to exactly one string item, even across repeated
        /// solutions.
        /// </summary>
        protected override void CollectVolatileData_Custom() { m_data.Clear(); m_data.Append(new GH_String(outputText)); }

        /// <summary>
        /// Provides an Attributes container for this object.
        /// </summary>
        public override void CreateAttributes() { m_attributes = new GH_GGBakeSwitchAttributes(this); }

        #region state management
        /// <summary>
        /// The state string is ignored; loading only expires the parameter so it re-emits
        /// outputText.
        /// </summary>
        public void LoadState(string state) { ExpireSolution(false); }

        #endregion

        #region menus
        /// <summary>
        /// Check marks reflect the static flags as they stand when the menu opens, so they show
        /// values shared with other instances.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            ToolStripSeparator sep = Menu_AppendSeparator(menu);
            valroLixSettingsDocObject settings = valroLixSettingsDocObject.EnsureSettings(this);
            ToolStripMenuItem item = Menu_AppendItem(menu, "Bake as extrusions (in Construction Plane)", ArcToggle, true, bakeArcs);
            Menu_AppendItem(menu, "Update Existing Elements", updateExisting, true, overwriteExisting);
            Menu_AppendSeparator(menu);
            // Has the same effect as calling BakeStructure directly.
            Menu_AppendItem(menu, "Bake Structure", new EventHandler(Menu_Clicked), true, false);

            // Each submenu item passes this parameter's own document to valroLixComp, so the
            // actions act only on that document.
            ToolStripMenuItem itemSettings = Menu_AppendItem(menu, ModelStore.Prefix + " Settings");
            Menu_AppendItem(itemSettings.DropDown, "Select " + ModelStore.Prefix + " Settings", SelectSSI);
            Menu_AppendItem(itemSettings.DropDown, "Enable " + ModelStore.Prefix + " Settings", EnableSSI);
            Menu_AppendItem(itemSettings.DropDown, "Disable " + ModelStore.Prefix + " Settings", DisableSSI);
            Menu_AppendItem(itemSettings.DropDown, "Enable Preview " + ModelStore.Prefix + " Settings", EnablePreviewSSI);
            Menu_AppendItem(itemSettings.DropDown, "Disable Preview " + ModelStore.Prefix + " Settings", DisablePreviewSSI);

            Menu_AppendItem(menu, "Minimize Unique IDs", MinimizeUniqueIDs);
        }
        /// <summary>
        /// Flips the shared flag; the new value is saved into the file only on the next Write.
        /// </summary>
        protected void ArcToggle(Object sender, EventArgs e) { bakeArcs = !bakeArcs; }
        protected void updateExisting(Object sender, EventArgs e) { overwriteExisting = !overwriteExisting; }
        protected void Menu_Clicked(Object sender, EventArgs e) { BakeStructure(); }
        protected void SelectSSI(Object sender, EventArgs e) { valroLixComp.SelectSSI(OnPingDocument()); }
        protected void DisableSSI(Object sender, EventArgs e) { valroLixComp.enableSSI(OnPingDocument(), false); }
        protected void EnableSSI(Object sender, EventArgs e) { valroLixComp.enableSSI(OnPingDocument(), true); }
        protected void DisablePreviewSSI(Object sender, EventArgs e) { valroLixComp.previewStatusSSI(OnPingDocument(), true); }
        protected void EnablePreviewSSI(Object sender, EventArgs e) { valroLixComp.previewStatusSSI(OnPingDocument(), false); }
        protected void MinimizeUniqueIDs(Object sender, EventArgs e) { ggGuidComp.MinimizeUniqueIds(OnPingDocument()); }
        protected void OpenMenu_Clicked(Object sender, EventArgs e)
        { System.Windows.Forms.MessageBox.Show("This functionality has been discontinued ", "Message", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning); }
        #endregion
        #region I/O
        /// <summary>Reads the object from a binary archive.</summary>
        /// <param name="reader">Reader object to read from. </param>
        public override bool Read(GH_IReader reader)
        {
            // Runs before the flags are read, so Instance is set even when the archive lacks both
            // keys.
            Instance = this;
            bool fileArcs = false;
            valroLixSettingsDocObject settings = valroLixSettingsDocObject.EnsureSettings(this);
            // fileArcs is reused as scratch for both keys; when a key is missing its flag keeps
            // its current, possibly shared, value.
            if (reader.TryGetBoolean("UpdateExistingTag", ref fileArcs))
                overwriteExisting = fileArcs;
            if (reader.TryGetBoolean("TeklaArcs", ref fileArcs))
                bakeArcs = fileArcs;
            // The base read runs after the flags, so a failure there leaves the flags already
            // updated.
            return base.Read(reader);
        }

        /// <summary>Indicates that a save is required and fills state as needed. State should never be null.</summary> 
        public string SaveState() { return "SwitchState"; }
        /// <summary>Writes the object to a binary archive.</summary>
        /// <param name="writer">Writer to hold serialized data.</param>
        public override bool Write(GH_IWriter writer) { writer.SetBoolean("TeklaArcs", bakeArcs); writer.SetBoolean("UpdateExistingTag", overwriteExisting); return base.Write(writer); }
        #endregion
        /// <summary>
        /// Local data with a floating kind means the value comes from CollectVolatileData_Custom,
        /// not from wired sources.
        /// </summary>
        public override GH_ParamData DataType { get { return GH_ParamData.local; } }
        public override GH_ParamKind Kind { get { return GH_ParamKind.floating; } }
        /// <summary>
        /// Gets the GUID of the component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("936ADDA3-7DB4-4A6E-94E8-2F83D65B5325"); } }
        protected override Bitmap Icon { get { return ZenviNia.Properties.Resources.BitmapResource09; } }
        public override bool IconCapableUI { get { return false; } }
    }
}
