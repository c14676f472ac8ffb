using System;
using System.IO;

namespace ZenviNia.Example
{
    /// <summary>
    /// The host example. `gh` loads the Grasshopper side of ZenviNia.dll and lists what it found.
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
            Console.Error.WriteLine("usage: ZenviNia.Example.exe [gh]");
            return 2;
        }
    }
}
