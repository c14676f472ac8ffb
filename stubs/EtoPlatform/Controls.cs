// Stand-in for the Eto platform Rhino gives plug-ins: the common control handler and the Button, CheckBox and
// TextArea handlers, each drawing with the Windows Forms control of the same kind. Each native control's Tag is
// its Eto widget. Native events are wired when the control is made (Click, CheckedChanged, and a window's
// Shown, Closing and Closed); Eto's other control events (mouse, keys, focus, size, drag and drop) never fire here.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace ZenviNia.EtoPlatform
{
    static class Conversions
    {
        public static sd.Size ToSD(this Size s) => new sd.Size(s.Width, s.Height);
        public static Size ToEto(this sd.Size s) => new Size(s.Width, s.Height);
        public static sd.Point ToSD(this Point p) => new sd.Point(p.X, p.Y);
        public static Point ToEto(this sd.Point p) => new Point(p.X, p.Y);
        public static sd.Rectangle ToSD(this Rectangle r) => new sd.Rectangle(r.X, r.Y, r.Width, r.Height);
        public static Rectangle ToEto(this sd.Rectangle r) => new Rectangle(r.X, r.Y, r.Width, r.Height);
        public static swf.Padding ToSD(this Padding p) => new swf.Padding(p.Left, p.Top, p.Right, p.Bottom);
        public static Padding ToEto(this swf.Padding p) => new Padding(p.Left, p.Top, p.Right, p.Bottom);
        public static sd.Color ToSD(this Color c) => sd.Color.FromArgb(c.ToArgb());
        public static Color ToEto(this sd.Color c) => Color.FromArgb(c.ToArgb());
        /// The Windows Forms control drawing an Eto control of this platform.
        public static swf.Control Native(this Control c) => c?.ControlObject as swf.Control;
    }

    public abstract class ControlHandler<TControl, TWidget, TCallback> : WidgetHandler<TControl, TWidget, TCallback>, Control.IHandler
        where TControl : swf.Control where TWidget : Control where TCallback : Control.ICallback
    {
        bool visible = true;
        string toolTip;
        Cursor cursor;

        protected override void Initialize()
        {
            base.Initialize();
            Control.Tag = Widget;
        }

        /// Native events are wired when the control is made, so Eto's requests to attach one need nothing.
        public override void AttachEvent(string id) { }

        /// <summary>
        /// This is only stored, so the native control gets no context menu, unlike Eto's Windows
        /// Forms platform, which attaches the menu to the native control.
        /// </summary>
        public ContextMenu ContextMenu { get; set; }
        public Color BackgroundColor { get => Control.BackColor.ToEto(); set => Control.BackColor = value.ToSD(); }
        public virtual Size Size { get => Control.Size.ToEto(); set => Control.Size = value.ToSD(); }
        public virtual int Width { get => Control.Width; set => Control.Width = value; }
        public virtual int Height { get => Control.Height; set => Control.Height = value; }
        public bool Enabled { get => Control.Enabled; set => Control.Enabled = value; }
        public bool HasFocus => Control.Focused;
        /// What was asked for: the native Visible also answers false while a parent is hidden.
        public bool Visible { get => visible; set => Control.Visible = visible = value; }
        public IEnumerable<string> SupportedPlatformCommands => Enumerable.Empty<string>();
        public Point Location => Control.Location.ToEto();
        /// <summary>
        /// This is only kept here, so no tool tip appears, unlike Eto's Windows Forms platform,
        /// which shows it over the native control.
        /// </summary>
        public string ToolTip { get => toolTip; set => toolTip = value; }
        /// <summary>
        /// This is only kept here, so the native cursor never changes, unlike Eto's Windows Forms
        /// platform, which sets the control's Cursor.
        /// </summary>
        public Cursor Cursor { get => cursor; set => cursor = value; }
        public int TabIndex { get => Control.TabIndex; set => Control.TabIndex = value; }
        public bool TabStop { get => Control.TabStop; set => Control.TabStop = value; }
        public virtual IEnumerable<Control> VisualControls => Enumerable.Empty<Control>();
        public bool AllowDrop { get => Control.AllowDrop; set => Control.AllowDrop = value; }
        public bool IsMouseCaptured => Control.Capture;

        public void Invalidate(bool invalidateChildren) => Control.Invalidate(invalidateChildren);
        public void Invalidate(Rectangle rect, bool invalidateChildren) => Control.Invalidate(rect.ToSD(), invalidateChildren);
        public void SuspendLayout() => Control.SuspendLayout();
        public void ResumeLayout() => Control.ResumeLayout();
        public void Focus() => Control.Focus();
        public virtual void OnPreLoad(EventArgs e) { }
        public virtual void OnLoad(EventArgs e) { }
        public virtual void OnLoadComplete(EventArgs e) { }
        public virtual void OnUnLoad(EventArgs e) { }
        /// Containers place the native child themselves.
        public void SetParent(Container oldParent, Container newParent) { }
        public void MapPlatformCommand(string systemCommand, Command command) { }
        public PointF PointFromScreen(PointF point) { var p = Control.PointToClient(new sd.Point((int)point.X, (int)point.Y)); return new PointF(p.X, p.Y); }
        public PointF PointToScreen(PointF point) { var p = Control.PointToScreen(new sd.Point((int)point.X, (int)point.Y)); return new PointF(p.X, p.Y); }
        public void DoDragDrop(DataObject data, DragEffects allowedEffects, Image image, PointF cursorOffset) => throw new NotSupportedException("No drag and drop in the stand-in Eto platform.");
        public Window GetNativeParentWindow() => Control.FindForm()?.Tag as Window;
        public SizeF GetPreferredSize(SizeF availableSize) { var s = PreferredSize(); return new SizeF(s.Width, s.Height); }
        public void UpdateLayout() => Control.PerformLayout();
        public bool CaptureMouse() { Control.Capture = true; return Control.Capture; }
        public void ReleaseMouseCapture() => Control.Capture = false;
        public void AddGesture(Gesture gesture) { }
        public void ClearGestures() { }
        public void RemoveGesture(Gesture gesture) { }

        /// The size a layout gives the control when it isn't stretched.
        public virtual sd.Size PreferredSize()
        {
            var s = Control.GetPreferredSize(sd.Size.Empty);
            return new sd.Size(Math.Max(s.Width, Control.MinimumSize.Width), Math.Max(s.Height, Control.MinimumSize.Height));
        }
    }

    public abstract class TextControlHandler<TControl, TWidget, TCallback> : ControlHandler<TControl, TWidget, TCallback>, TextControl.IHandler
        where TControl : swf.Control where TWidget : TextControl where TCallback : TextControl.ICallback
    {
        /// <summary>
        /// This always gives null and ignores any value set, so the native control keeps its
        /// default font; Eto's Windows Forms platform returns and applies a real font.
        /// </summary>
        public Font Font { get => null; set { } }
        public string Text { get => Control.Text; set => Control.Text = value; }
        public Color TextColor { get => Control.ForeColor.ToEto(); set => Control.ForeColor = value.ToSD(); }
    }

    public class ButtonHandler : TextControlHandler<swf.Button, Button, Button.ICallback>, Button.IHandler
    {
        /// Buttons are at least this size unless MinimumSize is set (each Eto platform picks its own).
        static readonly sd.Size DefaultMinimumSize = new sd.Size(80, 26);

        protected override swf.Button CreateControl()
        {
            var b = new swf.Button { AutoSize = true, AutoSizeMode = swf.AutoSizeMode.GrowAndShrink, MinimumSize = DefaultMinimumSize, UseMnemonic = false };
            b.Click += (sender, e) => Callback.OnClick(Widget, EventArgs.Empty);
            return b;
        }
        public Image Image { get => null; set { if (value != null) throw new NotSupportedException("No button images in the stand-in Eto platform."); } }
        public ButtonImagePosition ImagePosition { get; set; }
        public bool ImageNextToText { get; set; }
        public Size MinimumSize { get => Control.MinimumSize.ToEto(); set => Control.MinimumSize = value.ToSD(); }
        public bool UseMnemonic { get => Control.UseMnemonic; set => Control.UseMnemonic = value; }
        public bool AlwaysShowMnemonic { get; set; }
    }

    public class CheckBoxHandler : TextControlHandler<swf.CheckBox, CheckBox, CheckBox.ICallback>, CheckBox.IHandler
    {
        bool? reported = false;

        protected override swf.CheckBox CreateControl()
        {
            var c = new swf.CheckBox { AutoSize = true, UseMnemonic = false };
            // Mono raises CheckedChanged alone when Checked is set, CheckStateChanged alone for the indeterminate
            // state, and both otherwise: each change of state is reported once.
            c.CheckedChanged += (sender, e) => Changed();
            c.CheckStateChanged += (sender, e) => Changed();
            return c;
        }
        void Changed()
        {
            if (Checked == reported) return;
            reported = Checked;
            Callback.OnCheckedChanged(Widget, EventArgs.Empty);
        }
        /// null is the indeterminate state.
        public bool? Checked
        {
            get => Control.CheckState == swf.CheckState.Indeterminate ? (bool?)null : Control.CheckState == swf.CheckState.Checked;
            set => Control.CheckState = value == null ? swf.CheckState.Indeterminate : value.Value ? swf.CheckState.Checked : swf.CheckState.Unchecked;
        }
        public bool ThreeState { get => Control.ThreeState; set => Control.ThreeState = value; }
        public bool UseMnemonic { get => Control.UseMnemonic; set => Control.UseMnemonic = value; }
        public bool AlwaysShowMnemonic { get; set; }
    }

    public class TextAreaHandler : TextControlHandler<swf.TextBox, TextArea, TextArea.ICallback>, TextArea.IHandler
    {
        protected override swf.TextBox CreateControl() =>
            new swf.TextBox { Multiline = true, WordWrap = true, AcceptsReturn = true, AcceptsTab = true, ScrollBars = swf.ScrollBars.Vertical, Size = new sd.Size(200, 100) };
        public override sd.Size PreferredSize() => new sd.Size(200, 100);
        public bool ReadOnly { get => Control.ReadOnly; set => Control.ReadOnly = value; }
        public bool Wrap { get => Control.WordWrap; set => Control.WordWrap = value; }
        public string SelectedText { get => Control.SelectedText; set => Control.SelectedText = value; }
        /// Eto's range is inclusive at both ends.
        public Range<int> Selection
        {
            get => new Range<int>(Control.SelectionStart, Control.SelectionStart + Control.SelectionLength - 1);
            set => Control.Select(value.Start, value.End - value.Start + 1);
        }
        public int CaretIndex { get => Control.SelectionStart; set => Control.Select(value, 0); }
        public bool AcceptsTab { get => Control.AcceptsTab; set => Control.AcceptsTab = value; }
        public bool AcceptsReturn { get => Control.AcceptsReturn; set => Control.AcceptsReturn = value; }
        public TextReplacements TextReplacements { get => TextReplacements.None; set { } }
        public TextReplacements SupportedTextReplacements => TextReplacements.None;
        public TextAlignment TextAlignment
        {
            get => Control.TextAlign == swf.HorizontalAlignment.Center ? TextAlignment.Center : Control.TextAlign == swf.HorizontalAlignment.Right ? TextAlignment.Right : TextAlignment.Left;
            set => Control.TextAlign = value == TextAlignment.Center ? swf.HorizontalAlignment.Center : value == TextAlignment.Right ? swf.HorizontalAlignment.Right : swf.HorizontalAlignment.Left;
        }
        public bool SpellCheck { get => false; set { } }
        public bool SpellCheckIsSupported => false;
        public BorderType Border
        {
            get => Control.BorderStyle == swf.BorderStyle.None ? BorderType.None : Control.BorderStyle == swf.BorderStyle.FixedSingle ? BorderType.Line : BorderType.Bezel;
            set => Control.BorderStyle = value == BorderType.None ? swf.BorderStyle.None : value == BorderType.Line ? swf.BorderStyle.FixedSingle : swf.BorderStyle.Fixed3D;
        }
        public int TextLength => Control.TextLength;
        public void Append(string text, bool scrollToCursor) { Control.AppendText(text); if (scrollToCursor) Control.ScrollToCaret(); }
        public void SelectAll() => Control.SelectAll();
        public void ScrollTo(Range<int> range) { Control.Select(range.Start, 0); Control.ScrollToCaret(); }
        public void ScrollToStart() => ScrollTo(new Range<int>(0, 0));
        public void ScrollToEnd() => ScrollTo(new Range<int>(Control.TextLength, Control.TextLength));
    }
}
