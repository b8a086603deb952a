using System.Drawing;

namespace Edsim.Properties
{
    /// <summary>
    /// The program's images: blank placeholders, one embedded PNG for all.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Every call opens the embedded stream again and returns a new Bitmap, so each caller owns
        /// its image and disposing one leaves the others untouched.
        /// </summary>
        static Bitmap Blank()
        {
            // The name must match the manifest name of the embedded PNG exactly; if it is missing
            // the stream is null and the Bitmap constructor throws. GDI+ reads a stream-backed
            // bitmap lazily, so the stream has to stay open as long as the bitmap is in use.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("Edsim.Properties.Blank.png"));
        }

        internal static Bitmap About { get { return Blank(); } }
        internal static Bitmap Build { get { return Blank(); } }
        internal static Bitmap Copy { get { return Blank(); } }
        internal static Bitmap ZoomIn { get { return Blank(); } }
        internal static Bitmap ZoomNot { get { return Blank(); } }
        internal static Bitmap ZoomOut { get { return Blank(); } }
        internal static Bitmap _checked { get { return Blank(); } }
        internal static Bitmap _unchecked { get { return Blank(); } }
        internal static Bitmap _effect { get { return Blank(); } }
        internal static Bitmap _patient { get { return Blank(); } }
        internal static Bitmap _tool { get { return Blank(); } }
        internal static Bitmap _transfer { get { return Blank(); } }
        internal static Bitmap arrow_back { get { return Blank(); } }
        internal static Bitmap arrow_down { get { return Blank(); } }
        internal static Bitmap arrow_next { get { return Blank(); } }
        internal static Bitmap arrow_top { get { return Blank(); } }
        internal static Bitmap chart { get { return Blank(); } }
        internal static Bitmap clipboard { get { return Blank(); } }
        internal static Bitmap delete { get { return Blank(); } }
        internal static Bitmap diagram { get { return Blank(); } }
        internal static Bitmap fit { get { return Blank(); } }
        internal static Bitmap folder_open { get { return Blank(); } }
        internal static Bitmap play { get { return Blank(); } }
        internal static Bitmap power_off { get { return Blank(); } }
        internal static Bitmap save { get { return Blank(); } }
        internal static Bitmap scale { get { return Blank(); } }
    }
}
