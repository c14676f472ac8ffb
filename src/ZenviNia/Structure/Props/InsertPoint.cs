namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// Where a section sits on its member's axis; StructPropSec.convert maps each to IFC's cardinal point.
    /// MID is 6, the default index of the beam components.
    /// </summary>
    public enum InsertPoint { DEFAULT, CENTROID, BOTLEFT, BOTMID, BOTRIGHT, MIDLEFT, MID, MIDRIGHT, TOPLEFT, TOPMID, TOPRIGHT }

    public enum ACCEPT { NO, YES }
}
