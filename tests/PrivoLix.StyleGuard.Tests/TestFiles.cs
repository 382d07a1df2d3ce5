/*
 * Sets up isolated on-disk state for the tests. UseNewFolder creates a unique temp folder, points
 * the styles, preferences and data paths at it, and resets the shared static dictionary and user
 * settings. WriteCollection packs styles XML, an optional license and a 16x16 PNG logo into a zip.
 * LoadMini writes the Mini collection and reloads user settings, so it needs a folder from
 * UseNewFolder first. These statics are process-wide, so the assembly attribute turns off parallel
 * test runs; otherwise one test could swap folders or settings under another.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Ionic.Zip;
using PrivoLix.StyleGuard.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivoLix.StyleGuard.Tests
{
    /// <summary>
    /// Builds test collection files and points StyleGuardSystem at a fresh folder: the tests start
    /// behind Init's key check, as the notes for this project describe.
    /// </summary>
    public static class TestFiles
    {
        /// <summary>
        /// Default license.xml content for WriteCollection; its activationmode is NoActivation,
        /// unlike the WebService license used by the online licence test.
        /// </summary>
        public const string FreeLicense = "<ProductLicenses><License activationmode=\"NoActivation\"/></ProductLicenses>";

        /// <summary>
        /// One template and three styles. The colour style links to the gray style because its Link
        /// url equals gray's sourceID "src-gray". Its logo attribute names the entry
        /// WriteCollection adds as minilogo.png.
        /// </summary>
        public const string MiniStyles =
            "<Styles name=\"Mini\" version=\"1\" logo=\"minilogo.png\" author=\"Tests\" description=\"A test collection\">" +
            "<StyleTemplate id=\"6f1c2a53-0000-4000-8000-000000000001\" name=\"Plural\" description=\"Plural of {arg1}\" arg1=\"word\" arg2=\"plural\">" +
            "<Rule id=\"6f1c2a53-0000-4000-8000-000000000002\" match=\"{arg1}s\" suggest=\"{arg2}\" type=\"Literal\" category=\"Error\"/></StyleTemplate>" +
            "<Style id=\"6f1c2a53-0000-4000-8000-000000000010\" name=\"colour\" description=\"Use {color}\" importance=\"6\" category=\"Dictionary_Terms\" sourceID=\"src-colour\" chapter=\"C\">" +
            "<Link name=\"gray\" url=\"src-gray\" img=\"Related.png\" alttext=\"gray\" type=\"RelatedStyle\"/>" +
            "<Template id=\"6f1c2a53-0000-4000-8000-000000000001\" arg1=\"mouse\" arg2=\"mice\"/>" +
            "<Rule id=\"6f1c2a53-0000-4000-8000-000000000011\" match=\"colour\" suggest=\"color\" type=\"Literal\" category=\"Error\" ignorecase=\"True\"/></Style>" +
            "<Style id=\"6f1c2a53-0000-4000-8000-000000000020\" name=\"gray\" description=\"Use gray\" importance=\"7\" category=\"Inorganic_Compound\" sourceID=\"src-gray\">" +
            "<Rule id=\"6f1c2a53-0000-4000-8000-000000000021\" match=\"\\bgrey\\b\" suggest=\"gray\" type=\"RegularExpression\" category=\"Warning\"/></Style>" +
            "<Style id=\"6f1c2a53-0000-4000-8000-000000000030\" name=\"teh\" description=\"Typo\" importance=\"2\" category=\"Dictionary_Terms\" sourceID=\"src-teh\">" +
            "<Rule id=\"6f1c2a53-0000-4000-8000-000000000031\" match=\"teh\" suggest=\"the\" type=\"Literal\" category=\"Error\"/></Style>" +
            "</Styles>";

        /// <summary>A new empty folder, with a trailing separator, used as styles, preferences and data path.</summary>
        public static string UseNewFolder()
        {
            // The GUID in "N" format keeps each folder unique. The trailing separator is needed
            // because callers append file names directly, as in _dir + "Preferences.xml".
            var dir = Path.Combine(Path.GetTempPath(), "sgtest-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            StyleGuardSystem.StylesPath = StyleGuardSystem.PreferencesPath = StyleGuardSystem.DataPath = dir;
            // Clears shared static state so collections and dictionary entries from an earlier
            // test cannot leak into this one; importance and informational display are reset to
            // fixed values.
            Dictionary.Clear();
            UserSettings.AllUserStyleCollections.Clear();
            UserSettings.Importance = 5;
            UserSettings.ShowInformational = false;
            return dir;
        }

        /// <summary>Writes an unencrypted collection zip: dictionary.xml, an optional license.xml and a PNG logo.</summary>
        public static string WriteCollection(string dir, string fileName, string stylesXml = MiniStyles, string licenseXml = FreeLicense)
        {
            var path = Path.Combine(dir, fileName);
            using (var zip = new ZipFile())
            using (var logo = new MemoryStream())
            {
                // The PNG is written into the memory stream before the bitmap is disposed; the
                // stream itself stays open until ToArray copies its bytes below.
                using (var bitmap = new Bitmap(16, 16))
                    bitmap.Save(logo, ImageFormat.Png);
                zip.AddEntry("dictionary.xml", stylesXml, Encoding.UTF8);
                // A null licenseXml leaves license.xml out of the zip entirely.
                if (licenseXml != null)
                    zip.AddEntry("license.xml", licenseXml, Encoding.UTF8);
                // This entry name must match the logo attribute in the styles XML.
                zip.AddEntry("minilogo.png", logo.ToArray());
                zip.Save(path);
            }
            return path;
        }

        /// <summary>Writes the Mini collection into the folder and loads it as the user's only collection.</summary>
        public static StyleCollection LoadMini(string dir)
        {
            // In a folder fresh from UseNewFolder, this file is the only collection, so index 0
            // below is Mini.
            WriteCollection(dir, "mini.styleguard");
            UserSettings.Load(true);
            return UserSettings.AllUserStyleCollections[0];
        }
    }
}
