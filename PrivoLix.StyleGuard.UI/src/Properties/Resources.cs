/*
 * Supplies the control's images as blank bitmaps and two fixed label texts.
 */
using System.Drawing;

namespace PrivoLix.StyleGuard.UI.Properties
{
    /// <summary>
    /// The control's images are blank placeholders; its label texts are here.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each get creates a new 16 by 16 bitmap, so two reads never return the same object.
        /// </summary>
        internal static Bitmap open { get { return new Bitmap(16, 16); } }
        internal static Bitmap scan { get { return new Bitmap(16, 16); } }
        internal static Bitmap working { get { return new Bitmap(16, 16); } }
        internal static Bitmap SearchButtonSmall { get { return new Bitmap(16, 16); } }
        internal static Bitmap close2013 { get { return new Bitmap(16, 16); } }
        /// <summary>
        /// Fixed text rather than a lookup, so it does not change with the UI culture.
        /// </summary>
        internal static string IssueLabelCurrentMatches { get { return "Current matches:"; } }
        internal static string IssueLabelTotalMatches { get { return "Total matches:"; } }
    }
}
