/*
 * Draws and handles two Grasshopper canvas objects: an attribute class for GH_GGBakeStructure, and
 * a GH_GGBakeIFC parameter with its own attribute class of the same name-plus-switch look. Each
 * attribute class measures the nickname in Layout, builds two capsules lazily in PrepareForRender,
 * draws them with an icon in Render, and on a left double-click runs an action on its owner, drops
 * its capsules and expires the owner's solution. ExpireLayout disposes and nulls the capsules so
 * the next PrepareForRender rebuilds them from fresh Bounds. The parameter keeps the chosen schema
 * in a static field shared by all instances, toggled from the menu, pushed to the model by
 * ApplySchemaSetting and saved as a boolean.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.PlugIns;
using System.Linq;


using GH_IO;
using GH_IO.Serialization;

namespace ZenviNia.GH
{
    /// <summary>
    /// Canvas look for GH_GGBakeStructure: a nickname capsule on the left and a 40-unit switch
    /// capsule with an output grip on the right, with no input grip and no tooltip.
    /// </summary>
    public class GH_GGBakeSwitchAttributes : GH_Attributes<GH_GGBakeStructure>
    {
        /// <summary>
        /// Both capsules are null until PrepareForRender and again after ExpireLayout; Render draws
        /// them directly, so it relies on PrepareForRender having run first.
        /// </summary>
        protected GH_Capsule mNameCapsule;
        protected GH_Capsule mSwitchCapsule;
        private const int SWITCH_WIDTH = 40;

        public override bool HasOutputGrip
        {
            get
            {
                return true;
            }
        }

        public override bool HasInputGrip
        {
            get
            {
                return false;
            }
        }

        public override bool TooltipEnabled
        {
            get
            {
                return false;
            }
        }

        public GH_GGBakeSwitchAttributes(GH_GGBakeStructure owner)
          : base(owner)
        {
            this.PerformLayout();
        }

        public override void ExpireLayout()
        {
            base.ExpireLayout();
            if (this.mNameCapsule != null)
            {
                this.mNameCapsule.Dispose();
                this.mNameCapsule = null;
            }
            if (this.mSwitchCapsule == null)
                return;
            this.mSwitchCapsule.Dispose();
            this.mSwitchCapsule = null;
        }

        protected override void Layout()
        {
            Size size = GH_FontServer.MeasureString(this.Owner.NickName, GH_FontServer.Standard);
            // Width is the nickname width plus 10, at least 20, plus 40 for the switch; a 50-unit
            // name gives 60 + 40 = 100. Height starts at 20.
            this.Bounds = new RectangleF(this.Pivot.X, this.Pivot.Y, Math.Max(20f, size.Width + 10f) + 40f, 20f);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only a left double-click bakes; ExpireLayout then drops the capsules so they are
            // rebuilt on the next draw, and ExpireSolution(true) recomputes the owner.
            if (e.Button == MouseButtons.Left)
            {
                ((GH_GGBakeStructure)this.Owner).BakeStructure();
                this.ExpireLayout();
                this.Owner.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }
            return GH_ObjectResponse.Ignore;
        }

        protected override void PrepareForRender(GH_Canvas iCanvas)
        {
            // Bounds itself is shrunk to the name box (width minus 40, height 26), so the switch
            // step below can start at its Right edge; with width 100, Bounds becomes 60 wide here.
            if (this.mNameCapsule == null)
            {
                RectangleF bounds1 = this.Bounds;
                float num = bounds1.Width - 40f;
                bounds1.Width = num;
                bounds1.Height = 26f;
                this.Bounds = bounds1;
                this.mNameCapsule = GH_Capsule.CreateTextCapsule((RectangleF)bounds1, (RectangleF)bounds1, GH_Palette.Hidden, this.Owner.NickName);
            }
            // Continuing the example, the switch box spans 60 to 100 and Bounds grows back to 100;
            // this step reads the shrunk Bounds, so it has to follow the name step, which
            // ExpireLayout ensures by nulling both.
            if (this.mSwitchCapsule == null)
            {
                RectangleF bounds2 = this.Bounds;
                bounds2.X = bounds2.Right;
                bounds2.Width = 40f;
                bounds2.Height = 26f;
                this.mSwitchCapsule = GH_Capsule.CreateCapsule((RectangleF)bounds2, GH_Palette.Normal);
                RectangleF bounds3 = this.Bounds;
                bounds3.Width += 40f;
                this.Bounds = bounds3;
                this.mSwitchCapsule.AddOutputGrip(this.OutputGrip.Y);
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Drawing happens only in the Wires channel, and nothing is drawn when Bounds, widened
            // by 10, lies outside the viewport.
            if (channel != GH_CanvasChannel.Wires)
                return;
            RectangleF bounds = this.Bounds;
            if (!canvas.Viewport.IsVisible(ref bounds, 10f))
                return;
            this.mNameCapsule.Render(canvas.Graphics, this.Selected, this.Owner.Locked, true);
            this.mSwitchCapsule.Render(canvas.Graphics, this.Selected, this.Owner.Locked, false);
            if (canvas.Viewport.Zoom <= 0.4)
                return;
            Rectangle srcRect = new Rectangle();
            srcRect.Width = 24;
            srcRect.Height = 24;
            // The 24 by 24 icon is centered in the switch box, 1 unit below its top; in a 40-wide
            // box it starts 8 units in. The rectangle is the target area on the canvas.
            srcRect.X = mSwitchCapsule.Box.X + (mSwitchCapsule.Box.Width - 24) / 2;
            srcRect.Y = mSwitchCapsule.Box.Y + 1;
            canvas.Graphics.DrawImage(ZenviNia.Properties.Resources.BitmapResource09, srcRect);
        }
    }

    /// <summary>
    /// Floating parameter whose output is one false boolean; it carries the IFC schema choice
    /// through a static field.
    /// </summary>
    public class GH_GGBakeIFC : GH_Param<GH_Boolean>, IGH_StateAwareObject
    {
        /// <summary>
        /// Shared by every GH_GGBakeIFC, so menu toggles and Read change it for all instances at
        /// once.
        /// </summary>
        static internal ZenviNia.Ifc.ReleaseVersion SchemaVersion = ZenviNia.Ifc.ReleaseVersion.IFC4A1;

        public GH_GGBakeIFC() : base(new GH_InstanceDescription(ModelStore.Prefix + StringResources.LookupString(14771), "BakeIFC", "Specification of IFC options for POST component", ModelStore.Category, ModelStore.SubCategory)) { }

        protected override void CollectVolatileData_Custom()
        {
            // Any collected data is replaced, leaving exactly one GH_Boolean set to false.
            m_data.Clear();
            m_data.Append(new GH_Boolean(false));
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{34E01CC5-C0CC-4BAC-BD27-1330A8E9B23B}"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return ZenviNia.Properties.Resources.BitmapResource18; }
        }

        public override GH_ParamData DataType
        {
            get { return GH_ParamData.remote; }
        }
        public override GH_ParamKind Kind
        {
            get { return GH_ParamKind.floating; } 
        }
        public override bool IconCapableUI
        {
            get
            {
                return false;
            }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }
        public override void CreateAttributes()
        {
            this.m_attributes = new GH_GGBakeSwitchAttributesIFC(this);
        }

        /// <summary>
        /// IsIfc4 is false only for IFC2x3. recordUndoEvent is called after the model flag is
        /// changed; the model keeps no undo history.
        /// </summary>
        internal void ApplySchemaSetting()
        {
            ModelStore.Model.IsIfc4 = GH_GGBakeIFC.SchemaVersion != ZenviNia.Ifc.ReleaseVersion.IFC2x3;
            ModelStore.Model.recordUndoEvent();
        }

        public void LoadState(string state)
        {
            // The state string is ignored; the solution is only marked expired, without scheduling
            // a new one.
            this.ExpireSolution(false);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Output Memory", Menu_Clicked, true);
            // The item shows as checked while the schema is IFC2x3.
            Menu_AppendItem(menu, "IFC2x3_TC1", SetSchema, true, GH_GGBakeIFC.SchemaVersion == ZenviNia.Ifc.ReleaseVersion.IFC2x3);
        }
        protected void SetSchema(Object sender, EventArgs e)
        {
            // Any value other than IFC2x3 becomes IFC2x3. Only the static field changes; the model
            // sees it on the next ApplySchemaSetting.
            GH_GGBakeIFC.SchemaVersion = (GH_GGBakeIFC.SchemaVersion == ZenviNia.Ifc.ReleaseVersion.IFC2x3 ? ZenviNia.Ifc.ReleaseVersion.IFC4A1 : ZenviNia.Ifc.ReleaseVersion.IFC2x3);
        }
        protected void Menu_Clicked(Object sender, EventArgs e)
        {
            this.ApplySchemaSetting();
        }
        
        public void UIKeyDownEventHandler(GH_MenuCustomControl sender, KeyEventArgs e)
        {
            ;
        }

        public override bool Read(GH_IReader reader)
        {
            bool value1 = false;
            // Under both keys true selects IFC4A1 and false IFC2x3, the mapping Write uses; if
            // both keys exist the second wins, and a missing key leaves the schema as it is.
            if (reader.TryGetBoolean("BakeIfc2x3", ref value1))
                GH_GGBakeIFC.SchemaVersion = value1 ? ZenviNia.Ifc.ReleaseVersion.IFC4A1 : ZenviNia.Ifc.ReleaseVersion.IFC2x3;
            if (reader.TryGetBoolean("DoNotBakeIFC2x3", ref value1))
                GH_GGBakeIFC.SchemaVersion = value1 ? ZenviNia.Ifc.ReleaseVersion.IFC4A1 : ZenviNia.Ifc.ReleaseVersion.IFC2x3;            
            return base.Read(reader);
        }
        public string SaveState()
        {
            return "GH_GGBakeIFC";
        }
        public override bool Write(GH_IWriter writer)
        {
            // True for any schema other than IFC2x3, so IFC4A1 saves as true and Read restores
            // IFC4A1.
            writer.SetBoolean("BakeIfc2x3", GH_GGBakeIFC.SchemaVersion != ZenviNia.Ifc.ReleaseVersion.IFC2x3);
            return base.Write(writer);
        }
    }

    /// <summary>
    /// Same two-capsule look for GH_GGBakeIFC, but a double-click applies the schema and a
    /// different icon is drawn.
    /// </summary>
    public class GH_GGBakeSwitchAttributesIFC : GH_Attributes<GH_GGBakeIFC> 
    {
        protected GH_Capsule mNameCapsule;
        protected GH_Capsule mSwitchCapsule;
        private const int SWITCH_WIDTH = 40;

        public override bool HasInputGrip
        {
            get
            {
                return false;
            }
        }

        public override bool TooltipEnabled
        {
            get
            {
                return false;
            }
        }

        public GH_GGBakeSwitchAttributesIFC(GH_GGBakeIFC owner)
          : base(owner)
        {
            this.PerformLayout();
        }

        public override void ExpireLayout()
        {
            base.ExpireLayout();
            if (this.mNameCapsule != null)
            {
                this.mNameCapsule.Dispose();
                this.mNameCapsule = null;
            }
            if (this.mSwitchCapsule == null)
                return;
            this.mSwitchCapsule.Dispose();
            this.mSwitchCapsule = null;
        }

        protected override void Layout()
        {
            Size size = GH_FontServer.MeasureString(this.Owner.NickName, GH_FontServer.Standard);
            this.Bounds = new RectangleF(this.Pivot.X, this.Pivot.Y, Math.Max(20f, size.Width + 10f) + 40f, 20f);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.Owner.ApplySchemaSetting();
                this.ExpireLayout();
                this.Owner.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }
            return GH_ObjectResponse.Ignore;
        }

        /// <summary>
        /// Bounds is never changed here: the name capsule spans the width minus 40 and the switch
        /// the last 40, so width 100 gives 0 to 60 and 60 to 100; both capsules are 26 high while
        /// Bounds stays 20.
        /// </summary>
        protected override void PrepareForRender(GH_Canvas iCanvas)
        {
            if (this.mNameCapsule == null)
            {
                RectangleF bounds = this.Bounds;
                bounds.Width -= 40f;
                bounds.Height = 26f;
                this.mNameCapsule = GH_Capsule.CreateTextCapsule(bounds, bounds, GH_Palette.Hidden, this.Owner.NickName);
            }
            if (this.mSwitchCapsule == null)
            {
                RectangleF bounds = this.Bounds;
                bounds.X = bounds.Right - 40f;
                bounds.Width = 40f;
                bounds.Height = 26f;
                this.mSwitchCapsule = GH_Capsule.CreateCapsule(bounds, GH_Palette.Normal);
                this.mSwitchCapsule.AddOutputGrip(this.OutputGrip.Y);
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Wires)
                return;
            RectangleF bounds = this.Bounds;
            if (!canvas.Viewport.IsVisible(ref bounds, 10f))
                return;
            this.mNameCapsule.Render(canvas.Graphics, this.Selected, this.Owner.Locked, true);
            this.mSwitchCapsule.Render(canvas.Graphics, this.Selected, this.Owner.Locked, false);
            if (canvas.Viewport.Zoom <= 0.4)
                return;
            Rectangle srcRect = new Rectangle();
            srcRect.Width = 24;
            srcRect.Height = 24;
            srcRect.X = mSwitchCapsule.Box.X + (mSwitchCapsule.Box.Width - 24) / 2;
            srcRect.Y = mSwitchCapsule.Box.Y + 1;
            canvas.Graphics.DrawImage(ZenviNia.Properties.Resources.BitmapResource18, srcRect);
        }
    }
}
