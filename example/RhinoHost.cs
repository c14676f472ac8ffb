using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

namespace ZenviNia.Example
{
    /// <summary>
    /// Loads a Rhino plug-in assembly as Rhino does (its plug-in class, OnLoad with the plug-in's
    /// settings, then the commands found in it), runs commands by their English name, the words
    /// after a name and the lines of standard input answering their prompts, and shuts the plug-in
    /// down at the end.
    /// </summary>
    public class RhinoHost
    {
        public PlugIn PlugIn;
        public LoadReturnCode Loading;
        public string LoadMessage = "";

        public static RhinoHost Load(string path)
        {
            if (RhinoDoc.ActiveDoc == null)
                RhinoDoc.ActiveDoc = new RhinoDoc();
            RhinoHost host = new RhinoHost();
            host.PlugIn = PlugIn.LoadPlugIn(Assembly.LoadFrom(path), out host.Loading, out host.LoadMessage);
            return host;
        }

        /// <summary>
        /// Runs one command line; true when the command succeeded.
        /// </summary>
        public bool Run(string line) { return RhinoApp.RunScript(line, false); }

        public void Shutdown() { PlugIn.ShutdownAll(); }

        /// <summary>
        /// The rhino mode: load, report, run each command (from the arguments, else one per line of
        /// standard input), shut down. The exit code is 0 when the load and every command succeeded.
        /// </summary>
        public static int Main(string path, string[] commands, TextWriter output)
        {
            RhinoHost host = Load(path);
            output.WriteLine("Load: " + host.Loading + (string.IsNullOrEmpty(host.LoadMessage) ? "" : " (" + host.LoadMessage + ")"));
            if (host.PlugIn == null)
                return 1;
            output.WriteLine("Plug-in: " + host.PlugIn.Name + " " + host.PlugIn.Version);
            output.WriteLine("Commands: " + string.Join(", ", Command.GetCommandNames()));
            int failures = 0;
            foreach (string line in commands.Length > 0 ? (IEnumerable<string>)commands : ReadLines(Console.In))
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                bool ok = host.Run(line);
                output.WriteLine(line.Trim().Split(' ')[0] + ": " + (ok ? "Success" : "Failure"));
                if (!ok)
                    failures++;
            }
            host.Shutdown();
            return failures == 0 ? 0 : 1;
        }

        static IEnumerable<string> ReadLines(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
                yield return line;
        }
    }
}
