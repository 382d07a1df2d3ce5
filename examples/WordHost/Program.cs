// Does Word's part for the Word add-in: opens a document holding the text file named on the command
// line in the Word stand-in, starts the add-in on it and runs the message loop until its pane closes.
// With --outlook first, does Outlook's part for the Outlook add-in instead (see RunOutlook).
using System;
using System.IO;
using System.Text.RegularExpressions;
using PrivoLix.StyleGuard.Core;
using PrivoLix.StyleGuard.Globals;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace WordHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            if (args[0] == "--outlook")
            {
                RunOutlook(args[1]);
                return;
            }

            // Where an installer puts the add-in's data folder: the templates built next to this program.
            Settings.CurrentAppType = ApplicationType.Word;
            StyleGuardSystem.SetAppRegistryValue("DataPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data") + Path.DirectorySeparatorChar);

            var word = new Word.Application();
            var doc = word.Documents.Add();
            doc.Content.Text = File.ReadAllText(args[0]);

            ThisAddIn.Startup(word);
            System.Windows.Forms.Application.Run(ThisAddIn.CustomTaskPanes[doc].Control.FindForm());
            doc.Close();
            ThisAddIn.Shutdown();
        }

        // Starts the Outlook add-in and opens a compose mail whose body is the file: an HTML mail for a .htm/.html
        // file, a plain-text one (which the pane reports it cannot scan) otherwise.
        private static void RunOutlook(string path)
        {
            Settings.CurrentAppType = ApplicationType.Outlook;
            StyleGuardSystem.SetAppRegistryValue("DataPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data") + Path.DirectorySeparatorChar);

            var outlook = new Outlook.Application();
            var addIn = new PrivoLix.StyleGuard.Outlook.ThisAddIn(outlook);
            addIn.Startup();
            var mail = new Outlook.MailItem();
            if (Regex.IsMatch(path, @"\.html?$", RegexOptions.IgnoreCase)) mail.HTMLBody = File.ReadAllText(path);
            else mail.Body = File.ReadAllText(path);
            outlook.Inspectors.Add(mail);
            System.Windows.Forms.Application.Run(addIn.InspectorWrappers[0].TaskPane.Control.FindForm());
            addIn.Shutdown();
        }
    }
}
