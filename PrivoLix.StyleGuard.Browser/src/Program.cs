using System;
using System.Windows.Forms;
using PrivoLix.StyleGuard.Core;

namespace PrivoLix.StyleGuard.Browser
{
    static class Program
    {
        /// <summary>
        /// The StyleGuard Browser: args[0], if given, is a style collection file to open.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // StyleGuardSystem reads the registry key of the current application type when first touched.
            Core.Settings.CurrentAppType = ApplicationType.StyleGuardBrowser;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new BrowseCollections(args));
        }
    }
}
