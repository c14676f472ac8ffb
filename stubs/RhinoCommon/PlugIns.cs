// Stand-in for RhinoCommon (the host program's API): plug-ins, commands and command-line input.
// The host side (loading a plug-in assembly, running commands by name) is what a host example needs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.Commands;

namespace Rhino.PlugIns
{
    public enum PlugInLoadTime { Disabled = 0, AtStartup = 1, WhenNeeded = 2, WhenNeededIgnoreDockingBars = 6, WhenNeededOrOptionsDialog = 10, WhenNeededOrTabbedDockBar = 18 }
    public enum LoadReturnCode { Success = 1, ErrorShowDialog = 0, ErrorNoDialog = -1 }

    public abstract class PlugIn
    {
        internal static readonly List<PlugIn> s_loaded = new List<PlugIn>();
        /// The assembly's GuidAttribute, else an id made from the class name.
        public Guid Id
        {
            get
            {
                var g = GetType().Assembly.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>();
                if (g != null) return new Guid(g.Value);
                using (var md5 = System.Security.Cryptography.MD5.Create()) return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(GetType().FullName)));
            }
        }
        public string Name => GetType().Assembly.GetName().Name;
        public string Version => GetType().Assembly.GetName().Version.ToString();
        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;
        public PersistentSettings Settings => PersistentSettings.FromPlugInId(Id);
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;
        protected virtual void OnShutdown() { }
        public static PlugIn Find(Guid pluginId) => s_loaded.FirstOrDefault(p => p.Id == pluginId);

        /// Host side: makes the assembly's plug-in, runs its OnLoad and, when that succeeds, makes its commands.
        public static PlugIn LoadPlugIn(Assembly assembly, out LoadReturnCode result, out string errorMessage)
        {
            errorMessage = ""; result = LoadReturnCode.ErrorNoDialog;
            var type = assembly.GetTypes().FirstOrDefault(t => typeof(PlugIn).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null) { errorMessage = "No plug-in class in " + assembly.GetName().Name; return null; }
            var plugin = (PlugIn)Activator.CreateInstance(type, true);
            // Rhino has Eto's platform running before any plug-in loads.
            Rhino.UI.RhinoEtoApp.Start();
            result = plugin.OnLoad(ref errorMessage);
            if (result != LoadReturnCode.Success) return null;
            s_loaded.Add(plugin);
            foreach (var t in assembly.GetTypes().Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
            {
                var cmd = (Command)Activator.CreateInstance(t);
                cmd.PlugIn = plugin; Command.s_commands.Add(cmd);
            }
            return plugin;
        }
        /// Host side: OnShutdown of every loaded plug-in, last loaded first.
        public static void ShutdownAll()
        {
            for (int i = s_loaded.Count - 1; i >= 0; i--) s_loaded[i].OnShutdown();
            s_loaded.Clear(); Command.s_commands.Clear();
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, CancelModelessDialog = 5, ExitRhino = 0x0fffffff }
    public enum RunMode { Interactive = 0, Scripted = 1 }
    [Flags] public enum Style { None = 0, Hidden = 1, ScriptRunner = 2, Transparent = 4, DoNotRepeat = 8, NotUndoable = 16 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandStyleAttribute : Attribute
    {
        public CommandStyleAttribute(Style styles) { Styles = styles; }
        public Style Styles { get; }
    }

    public abstract class Command
    {
        internal static readonly List<Command> s_commands = new List<Command>();
        static int s_running;
        public virtual Guid Id => GetType().GUID;
        public abstract string EnglishName { get; }
        public PlugIns.PlugIn PlugIn { get; internal set; }
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
        internal Result Run(RhinoDoc doc, RunMode mode)
        {
            s_running++;
            try { return RunCommand(doc, mode); }
            finally { s_running--; }
        }
        /// True while a command runs.
        public static bool InCommand() => s_running > 0;
        /// Host side: the English names of the loaded commands.
        public static string[] GetCommandNames() => s_commands.Select(c => c.EnglishName).ToArray();
    }
}

namespace Rhino.Input
{
    public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, String = 13 }
}

namespace Rhino.Input.Custom
{
    public class OptionToggle
    {
        public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; OffValue = offValue; OnValue = onValue; }
        public bool CurrentValue { get; set; }
        internal string OffValue { get; }
        internal string OnValue { get; }
    }

    /// Reads answers as the host's command line would: from a running script's words, else from standard input.
    public abstract class GetBaseClass : IDisposable
    {
        internal static readonly Queue<string> s_scripted = new Queue<string>();
        protected string m_prompt = "";
        protected bool m_acceptNothing;
        public void SetCommandPrompt(string prompt) => m_prompt = prompt ?? "";
        public void AcceptNothing(bool enable) => m_acceptNothing = enable;
        protected GetResult m_result = GetResult.NoResult;
        internal static string ReadAnswer(string prompt)
        {
            if (s_scripted.Count > 0) return s_scripted.Dequeue();
            RhinoApp.Write(prompt);
            return Console.In.ReadLine();
        }
        public void Dispose() { }
    }

    /// Options are answered by name ("Input" flips the toggle; "Input=Selection" sets it); an empty answer accepts; end of input cancels.
    public class GetOption : GetBaseClass
    {
        readonly List<(string name, OptionToggle toggle)> m_options = new List<(string, OptionToggle)>();
        public int AddOptionToggle(string englishName, ref OptionToggle toggleValue)
        {
            m_options.Add((englishName, toggleValue)); return m_options.Count;
        }
        int m_option = -1;
        public GetResult Get()
        {
            var shown = m_prompt + (m_options.Count == 0 ? "" : " (" + string.Join(" ", m_options.Select(o => o.name + "=" + (o.toggle.CurrentValue ? o.toggle.OnValue : o.toggle.OffValue))) + ")") + ": ";
            var answer = ReadAnswer(shown);
            if (answer == null) return m_result = GetResult.Cancel;
            answer = answer.Trim();
            if (answer.Length == 0) return m_result = m_acceptNothing || m_options.Count > 0 ? GetResult.Nothing : GetResult.Cancel;
            var parts = answer.Split(new[] { '=' }, 2).Select(w => w.Trim().TrimStart('_', '-')).ToArray();
            for (int i = 0; i < m_options.Count; i++)
            {
                var (name, toggle) = m_options[i];
                if (!string.Equals(name, parts[0], StringComparison.OrdinalIgnoreCase)) continue;
                if (parts.Length == 1) toggle.CurrentValue = !toggle.CurrentValue;
                else if (string.Equals(parts[1], toggle.OnValue, StringComparison.OrdinalIgnoreCase)) toggle.CurrentValue = true;
                else if (string.Equals(parts[1], toggle.OffValue, StringComparison.OrdinalIgnoreCase)) toggle.CurrentValue = false;
                else continue;
                m_option = i + 1; return m_result = GetResult.Option;
            }
            RhinoApp.WriteLine("Unknown option: " + answer);
            return m_result = GetResult.Cancel;
        }
    }
}

namespace Rhino.Runtime
{
    public static class HostUtils
    {
        public static bool RunningOnOSX => Environment.OSVersion.Platform == PlatformID.MacOSX;
        /// No OLE server here: the call only records the wish.
        public static void DisplayOleAlerts(bool display) { s_oleAlerts = display; }
        internal static bool s_oleAlerts = true;
    }
}

namespace Rhino.Runtime.InProcess { internal static class NamespaceMarker { } }
namespace Rhino.FileIO { internal static class NamespaceMarker { } }
namespace Rhino.Render { internal static class NamespaceMarker { } }
namespace Rhino.NodeInCode { internal static class NamespaceMarker { } }
namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        /// Host side: makes Eto's application current on the stand-in's Eto platform (stubs/EtoPlatform), attached
        /// to the running host, as Rhino does at start-up before any plug-in loads. Once, on the host's thread.
        public static void Start()
        {
            if (Eto.Forms.Application.Instance == null) new Eto.Forms.Application(new ZenviNia.EtoPlatform.Platform()).Attach(null);
        }
        /// No application window in the stand-in: dialogs shown over it get no owner.
        public static Eto.Forms.Window MainWindow { get { Start(); return null; } }
    }
}
