/*
 * Loads the Boxcom destination's bitmaps from the embedded Resources set by name. Each read casts
 * what GetObject returns to Bitmap, so a missing name yields null.
 */
namespace Net.Tortevik.Destination.Boxcom.Properties {
    /// <summary>
    /// The destination's images (Resources.resx).
    /// </summary>
    internal static class Resources {
        private static readonly System.Resources.ResourceManager ResourceManager =
            new System.Resources.ResourceManager("Net.Tortevik.Destination.Boxcom.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Bitmap boxcom_100 { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("boxcom_100"); } }

        internal static System.Drawing.Bitmap progress_transparent { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("progress_transparent"); } }
    }
}
