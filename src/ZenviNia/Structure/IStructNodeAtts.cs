/*
 * Declares a contract of readable and writable node attributes: a name, restraint, support
 * stiffness, display color and two integer settings.
 */
using System.Drawing;
using Rhino.Geometry;

namespace ZenviNia.Structure
{
    public interface IStructNodeAtts
    {
        string Name { get; set; }
        StructNodeRestraint Restraint { get; set; }
        StructNodeSupport SupportStiffness { get; set; }
        Color Color { get; set; }
        int ConstraintAxis { get; set; }
        int SpringProp { get; set; }

    }
}
