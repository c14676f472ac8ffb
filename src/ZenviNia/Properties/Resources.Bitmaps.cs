namespace ZenviNia.Properties
{
    /// <summary>
    /// The icons and switch images. The tree holds no image resources, so each one is a blank,
    /// transparent 24 x 24 placeholder, made new on every call as a resource lookup would.
    /// </summary>
    internal partial class Resources
    {
        static global::System.Drawing.Bitmap Blank => new global::System.Drawing.Bitmap(24, 24);

        internal static global::System.Drawing.Bitmap BitmapResource07 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource09 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource10 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource11 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource14 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource15 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource17 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource18 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource21 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource24 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource25 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource44 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource56 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource70 => Blank;
        internal static global::System.Drawing.Bitmap BitmapResource71 => Blank;
    }
}
