// Stand-in for the Eto platform Rhino gives plug-ins: the Dialog handler, a Windows Forms form shown modally.
// Its Content fills the client area inside Padding; DefaultButton and AbortButton are the form's accept (Enter)
// and cancel (Esc) buttons. No menus, tool bars, icons or screens.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace ZenviNia.EtoPlatform
{
    public class DialogHandler : ControlHandler<swf.Form, Dialog, Dialog.ICallback>, Dialog.IHandler
    {
        Control content;
        Window owner;
        WindowStyle style = WindowStyle.Default;
        bool resizable = true;
        Button defaultButton, abortButton;

        protected override swf.Form CreateControl()
        {
            var f = new swf.Form { StartPosition = swf.FormStartPosition.CenterParent, ShowInTaskbar = false, MinimizeBox = false, MaximizeBox = false };
            f.FormClosing += (sender, e) => { var a = new CancelEventArgs(e.Cancel); Callback.OnClosing(Widget, a); e.Cancel = a.Cancel; };
            f.FormClosed += (sender, e) => Callback.OnClosed(Widget, EventArgs.Empty);
            f.Shown += (sender, e) => Callback.OnShown(Widget, EventArgs.Empty);
            return f;
        }

        public override IEnumerable<Control> VisualControls { get { if (content != null) yield return content; } }

        // Panel and container
        public Control Content
        {
            get => content;
            set
            {
                if (content.Native() is swf.Control old) Control.Controls.Remove(old);
                content = value;
                if (content.Native() is swf.Control c) { c.Dock = swf.DockStyle.Fill; Control.Controls.Add(c); }
            }
        }
        public Padding Padding { get => Control.Padding.ToEto(); set => Control.Padding = value.ToSD(); }
        public Size MinimumSize { get => Control.MinimumSize.ToEto(); set => Control.MinimumSize = value.ToSD(); }
        public Size ClientSize { get => Control.ClientSize.ToEto(); set => Control.ClientSize = value.ToSD(); }
        public bool RecurseToChildren => true;

        // Window
        public ToolBar ToolBar { get => null; set { if (value != null) throw new NotSupportedException("No tool bars in the stand-in Eto platform."); } }
        public MenuBar Menu { get => null; set { if (value != null) throw new NotSupportedException("No menus in the stand-in Eto platform."); } }
        public Icon Icon { get => null; set { } }
        public Screen Screen => null;
        public new Point Location { get => Control.Location.ToEto(); set { Control.StartPosition = swf.FormStartPosition.Manual; Control.Location = value.ToSD(); } }
        public Rectangle Bounds { get => Control.Bounds.ToEto(); set { Control.StartPosition = swf.FormStartPosition.Manual; Control.Bounds = value.ToSD(); } }
        public Rectangle RestoreBounds => Control.RestoreBounds.ToEto();
        public double Opacity { get => Control.Opacity; set => Control.Opacity = value; }
        public string Title { get => Control.Text; set => Control.Text = value; }
        public bool Resizable { get => resizable; set { resizable = value; SetBorder(); } }
        public bool Maximizable { get => Control.MaximizeBox; set => Control.MaximizeBox = value; }
        public bool Minimizable { get => Control.MinimizeBox; set => Control.MinimizeBox = value; }
        public bool Closeable { get => Control.ControlBox; set => Control.ControlBox = value; }
        public bool ShowInTaskbar { get => Control.ShowInTaskbar; set => Control.ShowInTaskbar = value; }
        public bool Topmost { get => Control.TopMost; set => Control.TopMost = value; }
        public WindowState WindowState
        {
            get => Control.WindowState == swf.FormWindowState.Maximized ? WindowState.Maximized : Control.WindowState == swf.FormWindowState.Minimized ? WindowState.Minimized : WindowState.Normal;
            set => Control.WindowState = value == WindowState.Maximized ? swf.FormWindowState.Maximized : value == WindowState.Minimized ? swf.FormWindowState.Minimized : swf.FormWindowState.Normal;
        }
        public WindowStyle WindowStyle { get => style; set { style = value; SetBorder(); } }
        /// <summary>
        /// This is fixed at 1 whatever the display scaling, whereas Eto's Windows Forms platform
        /// reports the display's scale factor.
        /// </summary>
        public float LogicalPixelSize => 1f;
        public bool MovableByWindowBackground { get; set; }
        public bool AutoSize { get => Control.AutoSize; set => Control.AutoSize = value; }

        void SetBorder() =>
            Control.FormBorderStyle = style == WindowStyle.None ? swf.FormBorderStyle.None
                : style == WindowStyle.Utility ? (resizable ? swf.FormBorderStyle.SizableToolWindow : swf.FormBorderStyle.FixedToolWindow)
                : (resizable ? swf.FormBorderStyle.Sizable : swf.FormBorderStyle.FixedDialog);

        public void Close() => Control.Close();
        public void BringToFront() => Control.BringToFront();
        public void SendToBack() => Control.SendToBack();
        public void SetOwner(Window owner) => this.owner = owner;

        // Dialog
        public DialogDisplayMode DisplayMode { get; set; }
        public Button DefaultButton { get => defaultButton; set { defaultButton = value; Control.AcceptButton = value.Native() as swf.IButtonControl; } }
        public Button AbortButton { get => abortButton; set { abortButton = value; Control.CancelButton = value.Native() as swf.IButtonControl; } }

        /// Shown over the owner's form when the owner is drawn by this platform; returns when the form closes.
        public void ShowModal()
        {
            if (owner.Native() is swf.Form o) Control.ShowDialog(o); else Control.ShowDialog();
        }
        /// The host runs no Eto loop of its own: the dialog is shown modally and the task is done when it closes.
        public Task ShowModalAsync() { ShowModal(); return Task.FromResult(true); }
        public void InsertDialogButton(bool positive, int index, Button item) => throw new NotSupportedException("No dialog button rows in the stand-in Eto platform.");
        public void RemoveDialogButton(bool positive, int index, Button item) => throw new NotSupportedException("No dialog button rows in the stand-in Eto platform.");
    }
}
