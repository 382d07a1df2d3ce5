using System.Drawing;

namespace PrivoLix.StyleGuard.Browser.Properties
{
    /// <summary>
    /// The form's bitmaps: plain placeholders drawn here (the window buttons get a simple mark).
    /// </summary>
    internal class Resources
    {
        internal static Bitmap Refresh { get { return Draw(16, 16, null); } }
        internal static Bitmap Minimize { get { return Draw(16, 16, g => g.DrawLine(Pens.DimGray, 3, 12, 12, 12)); } }
        internal static Bitmap Maximize { get { return Draw(16, 16, g => g.DrawRectangle(Pens.DimGray, 3, 3, 9, 9)); } }
        internal static Bitmap Close { get { return Draw(16, 16, g => { g.DrawLine(Pens.DimGray, 3, 3, 12, 12); g.DrawLine(Pens.DimGray, 3, 12, 12, 3); }); } }
        internal static Bitmap bgbookmm { get { return Draw(69, 35, g => g.Clear(Color.Gainsboro)); } }

        private static Bitmap Draw(int width, int height, System.Action<Graphics> mark)
        {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            {
                if (mark != null) mark(g);
            }
            return bitmap;
        }
    }
}
