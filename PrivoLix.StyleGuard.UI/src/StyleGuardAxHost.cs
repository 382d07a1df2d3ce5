/*
 * Hosts an ActiveX control and converts images to OLE IPictureDisp objects for Office command bar
 * buttons. Deriving from AxHost gives access to its protected static GetIPictureDispFromPicture,
 * which the static helpers wrap. SetCommandBarButtonImage loads a picture and a mask through
 * GetIPictureDispFromResourceImage, which reads images embedded in this assembly.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using stdole;
using System.Reflection;
using System.IO;

namespace PrivoLix.StyleGuard.UI
{
    public class StyleGuardAxHost : AxHost
    {
        /// <summary>
        /// The base constructor receives the class id of the ActiveX control to host.
        /// </summary>
        public StyleGuardAxHost()
            : base("59EE46BA-677D-4d20-BF10-8D8067CB8B33")
        {

        }

        public static IPictureDisp GettIPictureDispFromPicture(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
        }

        public static IPictureDisp GetIPictureDispFromResourceImage(string imageName)
        {
            if (String.IsNullOrWhiteSpace(imageName))
                return null;

            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resIds = asm.ManifestModule.Assembly.GetManifestResourceNames();

            // For "Save.png" the lookup name is "PrivoLix.StyleGuard.UI.Resources.Save.png", which
            // must match the embedded name exactly, case included.
            string res = "PrivoLix.StyleGuard.UI.Resources." + imageName;
            using (Stream imageStream = asm.GetManifestResourceStream(res))
            {
                // A name with no embedded resource yields null rather than an exception.
                if (imageStream == null)
                    return null;

                // The picture holds its own copy, so the stream and the image are released here.
                using (var image = System.Drawing.Image.FromStream(imageStream))
                    return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
            }
        }

        public static void SetCommandBarButtonImage(Microsoft.Office.Core.CommandBarButton control, string imageName, string maskName)
        {
            // All three arguments are required, otherwise the button is left unchanged.
            if (String.IsNullOrWhiteSpace(imageName) || String.IsNullOrWhiteSpace(maskName) || control == null)
                return;

            // Failures are swallowed, so if setting Mask throws, the new Picture stays on the
            // button.
            try
            {
                stdole.IPictureDisp pic = GetIPictureDispFromResourceImage(imageName);
                stdole.IPictureDisp alpha = GetIPictureDispFromResourceImage(maskName);

                control.Picture = pic;
                control.Mask = alpha;
            }
            catch (Exception ex) { }
        }
    }
}
