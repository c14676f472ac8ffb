namespace ZenviNia
{
    /// <summary>
    /// Units offered by the unit pickers.
    /// </summary>
    public static class Units
    {
        public enum Area { m2, cm2, mm2, ft2, in2 }
    }
}
