/// <summary>
/// Concrete subclass of TEKLAPart that adds only a parameterless constructor.
/// </summary>
internal class TeklaPartPlaceholder : ZenviNia.Structure.TEKLA.TEKLAPart
{
    public TeklaPartPlaceholder() { }
}
