using System.Drawing;

namespace PrivoLix.StyleGuard.Browser.Properties
{
    /// <summary>
    /// The form's bitmaps are blank placeholders of the sizes used.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap Refresh { get { return new Bitmap(16, 16); } }
        internal static Bitmap Minimize { get { return new Bitmap(16, 16); } }
        internal static Bitmap Maximize { get { return new Bitmap(16, 16); } }
        internal static Bitmap Close { get { return new Bitmap(16, 16); } }
        internal static Bitmap bgbookmm { get { return new Bitmap(69, 35); } }
    }
}
