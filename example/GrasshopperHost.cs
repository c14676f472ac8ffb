/*
 * Reflects over one assembly's concrete, non-generic classes in a fixed order. Assembly info comes
 * first, then priority classes whose PriorityLoad may stop the load early, then every document
 * object with a parameterless constructor. Print writes what was gathered, sorted by type name,
 * followed by the failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;

namespace ZenviNia.Example
{
    /// <summary>
    /// Loads a Grasshopper assembly as Grasshopper does: its assembly info, its assembly priority, then one
    /// instance of every component and parameter class found in it.
    /// </summary>
    public class GrasshopperHost
    {
        public GH_AssemblyInfo Info;
        public GH_LoadingInstruction Loading = GH_LoadingInstruction.Proceed;
        public readonly List<IGH_DocumentObject> Objects = new List<IGH_DocumentObject>();
        /// <summary>Classes that could not be created or described, with the reason.</summary>
        public readonly List<string> Failures = new List<string>();

        public static GrasshopperHost Load(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            GrasshopperHost host = new GrasshopperHost();
            Type[] types = assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters).ToArray();
            // When several info classes exist, each one overwrites Info, so the last one found
            // wins.
            foreach (Type t in types.Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)))
                host.Info = (GH_AssemblyInfo)Activator.CreateInstance(t);
            foreach (Type t in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
            {
                host.Loading = ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad();
                // Any answer other than Proceed returns at once, leaving Objects and Failures
                // empty; Program.Main turns this into exit code 1.
                if (host.Loading != GH_LoadingInstruction.Proceed)
                    return host;
            }
            foreach (Type t in types.Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
            {
                try
                {
                    IGH_DocumentObject obj = (IGH_DocumentObject)Activator.CreateInstance(t);
                    // Reading ComponentGuid inside the try means an object whose getter throws is
                    // recorded as a failure instead of being added.
                    Guid id = obj.ComponentGuid;
                    host.Objects.Add(obj);
                }
                catch (Exception ex)
                {
                    // Activator wraps an exception thrown by a constructor in
                    // TargetInvocationException, so unwrapping it reports the constructor's own
                    // error type and message.
                    Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    host.Failures.Add(t.FullName + ": " + inner.GetType().Name + ": " + inner.Message);
                }
            }
            return host;
        }

        public void Print(TextWriter w)
        {
            // Info stays null when the assembly has no info class, and the null-conditionals then
            // print empty pieces.
            w.WriteLine("Grasshopper assembly: " + Info?.Name + " " + Info?.Version + " (" + Info?.Description + ")");
            w.WriteLine("Priority load: " + Loading);
            foreach (IGH_DocumentObject obj in Objects.OrderBy(o => o.GetType().Name))
                w.WriteLine("  " + obj.GetType().Name + " [" + obj.Category + "/" + obj.SubCategory + "] " + obj.Name + " " + obj.ComponentGuid);
            foreach (string f in Failures)
                w.WriteLine("  not loaded: " + f);
        }
    }
}
