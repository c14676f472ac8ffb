using System;
using System.IO;
using System.Linq;

namespace ZenviNia.Example
{
    /// <summary>
    /// The host example. `gh` loads the Grasshopper side of ZenviNia.dll and lists what it found;
    /// `rhino [command ...]` loads the Rhino plug-in, runs the commands given (else those typed on
    /// standard input) and shuts it down.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenviNia.dll");
            string mode = args.Length > 0 ? args[0] : "gh";
            if (mode == "gh")
            {
                GrasshopperHost host = GrasshopperHost.Load(dll);
                host.Print(Console.Out);
                return host.Loading == Grasshopper.Kernel.GH_LoadingInstruction.Proceed ? 0 : 1;
            }
            if (mode == "rhino")
                return RhinoHost.Main(dll, args.Skip(1).ToArray(), Console.Out);
            Console.Error.WriteLine("usage: ZenviNia.Example.exe [gh | rhino [command ...]]");
            return 2;
        }
    }
}
