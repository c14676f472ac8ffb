using System;

namespace ZenviNia.Structure
{
    /// <summary>
    /// The end release of a member: a flag per freedom (x, y, z, xx, yy, zz) and a spring stiffness per
    /// freedom, NaN where there is none.
    /// </summary>
    [Serializable]
    public class StructElementRelease
    {
        public bool x, y, z, xx, yy, zz;
        public double Sx = double.NaN, Sy = double.NaN, Sz = double.NaN, Sxx = double.NaN, Syy = double.NaN, Szz = double.NaN;

        public StructElementRelease() { }

        public StructElementRelease Duplicate() { return (StructElementRelease)MemberwiseClone(); }
    }

    /// <summary>
    /// Node restraint and support stiffness, named by the node and line attribute sets.
    /// </summary>
    public class StructNodeRestraint { }
    public class StructNodeSupport { }

    /// <summary>
    /// Document-wide options of the structure model.
    /// </summary>
    public class StructDocOptions { }

    public class StructGridLine : StructObj { }
    public class BuildingStory : StructObj { }

    /// <summary>
    /// Imported statically by the plate property components; holds nothing they use.
    /// </summary>
    public static class Collaboration { }
}

namespace ZenviNia.Structure.GSA
{
    public enum STEPDEFINITION { NONE }
    public enum LINETIEDINT { NO }
}

namespace ZenviNia.Structure.TEKLA
{
    /// <summary>
    /// Depth position of a part against its work plane, in Tekla's order (cast to Position.DepthEnum).
    /// </summary>
    public enum DepthEnum { MIDDLE, FRONT, BEHIND }
}
