namespace ZenviNia
{
    /// <summary>
    /// The plug-in's options, kept as JSON through AppSettings.
    /// </summary>
    public class MelmeBexOptions : AppSettings<MelmeBexOptions>
    {
        public MelmeBexOptions() { }
    }
}
