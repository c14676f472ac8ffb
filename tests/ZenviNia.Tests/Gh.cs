/*
 * Lets tests drive components as Grasshopper does. Add puts a component in a document, Set gives
 * an input persistent data, Solve recomputes that whole document, and Out and Errors read the
 * results afterwards, so call them in that order.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

/// <summary>
/// Drives components as Grasshopper does: in a document, with persistent input data, solved anew.
/// </summary>
static class Gh
{
    public static T Add<T>(T comp, GH_Document doc = null) where T : GH_Component
    {
        (doc ?? new GH_Document()).AddObject(comp, false);
        return comp;
    }

    public static void Set(GH_Component comp, int input, params object[] values)
    {
        IGH_Param p = comp.Params.Input[input];
        // Reflection reaches SetPersistentData on the concrete parameter type. The values array is
        // wrapped so it arrives as the one array argument.
        p.GetType().GetMethod("SetPersistentData").Invoke(p, new object[] { values });
    }

    public static void Solve(GH_Component comp) => comp.OnPingDocument().NewSolution(true);

    public static List<IGH_Goo> Out(GH_Component comp, int output) => comp.Params.Output[output].VolatileData.AllData(true).ToList();

    public static IList<string> Errors(GH_Component comp) => comp.RuntimeMessages(GH_RuntimeMessageLevel.Error);
}
