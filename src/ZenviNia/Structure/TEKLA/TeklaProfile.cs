using System;
using ZenviNia.Ifc;
using ZenviNia.Structure.Props;

namespace ZenviNia.Structure.TEKLA
{
    /// <summary>
    /// A section named by a Tekla profile string (e.g. "HEA300", "PL10*200"), with the material,
    /// class, finish, Tekla part type, cast unit type and cardinal point of the parts that use it.
    /// </summary>
    [Serializable]
    public class TeklaProfile : StructPropSec
    {
        public TeklaProfile() { }

        public TeklaProfile(string profile, string material, string tclass, string finish, TEKLABeam.TeklaType type, TEKLAPart.CastUnitTypeEnum cast, IfcCardinalPointReference ip)
            : base(profile, material, tclass, finish, type, cast, ip)
        {
        }
    }
}
