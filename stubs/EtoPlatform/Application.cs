// Stand-in for the Eto platform Rhino gives plug-ins: the Application handler. As in Rhino, Eto's application
// is attached to a host that is already running (Application.Attach); the host's thread is the UI thread and
// Windows Forms runs the message loop of each modal dialog. Eto cannot run or quit a loop of its own here.
using System;
using System.Threading;
using Eto;
using Eto.Forms;
using swf = System.Windows.Forms;

namespace ZenviNia.EtoPlatform
{
    public class ApplicationHandler : WidgetHandler<Application>, Application.IHandler
    {
        readonly Thread uiThread = Thread.CurrentThread;

        public void Attach(object context) { }
        public void Run() => throw new NotSupportedException("The stand-in Eto platform is attached to its host: no Eto loop to run.");
        public void Quit() => throw new NotSupportedException("The stand-in Eto platform is attached to its host: no Eto loop to quit.");
        public bool QuitIsSupported => false;
        public void Restart() => throw new NotSupportedException("The stand-in Eto platform can't restart its host.");
        public void Open(string url) => throw new NotSupportedException("The stand-in Eto platform opens no files or links.");
        public void OnMainFormChanged() { }
        public void RunIteration() => swf.Application.DoEvents();

        /// Runs the action on the host's thread; from another thread it is refused.
        public void Invoke(Action action)
        {
            if (Thread.CurrentThread != uiThread) throw new NotSupportedException("The stand-in Eto platform invokes only on the host's thread.");
            action();
        }
        /// Runs the action once the Windows Forms loop of the host's thread is next idle; only that thread may ask.
        public void AsyncInvoke(Action action)
        {
            if (Thread.CurrentThread != uiThread) throw new NotSupportedException("The stand-in Eto platform invokes only on the host's thread.");
            EventHandler once = null;
            once = (sender, e) => { swf.Application.Idle -= once; action(); };
            swf.Application.Idle += once;
        }

        public Keys CommonModifier => Keys.Control;
        public Keys AlternateModifier => Keys.Alt;
        public string BadgeLabel { get; set; }
        public bool IsActive => swf.Form.ActiveForm != null;
        public Theme Theme { get => null; set { } }
    }
}
