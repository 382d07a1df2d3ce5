/*
 * Holds the public methods that the detail pane's HTML calls through window.external, plus a
 * file-name check. Downloads go to TempDownloadFilePath and InstallStyleCollectionFile then moves
 * them into the styles folder. Before the move it copies any license.xml from the installed copy
 * into the new archive, so the license survives the update. Each change ends with
 * InitializeCollections, which rebuilds _collections. ToggleCollectionTabView then re-raises the
 * collections tab so the rebuilt list is shown. Errors are reported with message boxes and are not
 * thrown to the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PrivoLix.StyleGuard.Core;
using System.IO;
using Ionic.Zip;

using PrivoLix.StyleGuard.Browser.Properties;
using System.Net;
using System.Resources;
using System.Drawing.Imaging;

namespace PrivoLix.StyleGuard.Browser
{
    partial class BrowseCollections
    {
        /// <summary>
        /// Searches the collections in order and shows the first style whose SourceID text equals
        /// sourceID; if no style matches, the pane is left as it was.
        /// </summary>
        public void ShowStyleBySourceID(string filter, string section, string sourceID)
        {
            foreach (var col in _collections)
            {
                var style = col.AllStyles.ToList().Find(s => s.SourceID.ToString() == sourceID);

                if (style != null)
                {
                    DisplayDetail("<img style='float:right; width: 24px;' src='" + col.LogoFileRuntime + "' />", style.Name, style.Description);
                    break;
                }
            }
        }

        /// <summary>
        /// Copies a collection file that lives outside the styles folder into it under the same
        /// name. DisplayUserCollectionDetails offers this link only when no file of that name is
        /// there yet. It then marks the matching catalog entry as installed and reloads every
        /// collection.
        /// </summary>
        public void InstallCollection(string refCollectionID)
        {
            try
            {
                Guid collectionID;
                if ((string.IsNullOrWhiteSpace(refCollectionID)) || (!Guid.TryParse(refCollectionID, out collectionID)))
                {
                    throw new ArgumentException("Invalid collection ID");
                }

                var col = _collections.Find(c => c.ID == collectionID);

                if (col == null)
                {
                    throw new Exception("Specified collection could not be found.");
                }

                var selectedfile = col.FileName;

                // File.Copy without overwrite throws when the target exists, and that case reaches
                // the catch as an error box.
                File.Copy(selectedfile, Path.Combine(StyleGuardSystem.StylesPath, Path.GetFileName(selectedfile)));

                MessageBox.Show(string.Format("The collection '{0}' has been installed.", col.Name), MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Guid.ToString gives the lower-case hyphenated form, which matches the IDs the
                // HTML links insert.
                var source = _serverCollections?.Find(c => c.ID.ToString() == refCollectionID);

                if (source != null)
                {
                    source.Installed = true;
                    ClearDetailsDisplay();
                }

                InitializeCollections(null, true, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to install collection: " + ex.Message, MessageBoxErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The upgrade link in DisplayUserCollectionDetails calls this, and it follows the same
        /// download and install path.
        /// </summary>
        public void UpdateStyleFile(string filepath, string filename, string collectionID)
        {
            DownloadStyleCollectionFile(filepath, filename, collectionID);
        }

        /// <summary>
        /// Deletes an installed collection file after a Yes/No confirmation, then drops the
        /// collection from _collections and marks its catalog entry as not installed. The page
        /// passes the path with backslashes doubled, so the JavaScript string yields the original
        /// path here.
        /// </summary>
        public void RemoveStyleFile(string filename, string collectionID)
        {
            if ((MessageBox.Show("Are you sure you want to delete this collection?" +
                                Environment.NewLine + Environment.NewLine +
                                "Note: Removing a style collection can affect other StyleGuard Add-Ins that you may have installed. Only remove the collection if you will no longer be using it or need to reinstall it",
                                MessageBoxTitle,
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Warning)).Equals(DialogResult.No))
            {
                return;
            }

            try
            {
                // Only a collection file in the styles folder is removed
                if (Path.GetDirectoryName(filename) != Path.GetDirectoryName(StyleGuardSystem.StylesPath))
                {
                    throw new ArgumentException("Invalid collection file name");
                }

                File.Delete(filename);

                var col = _collections.Find(c => c.ID.ToString() == collectionID);

                if (col != null)
                {
                    _collections.Remove(col);

                    ClearDetailsDisplay();
                }

                if ((_serverCollections != null) && (_serverCollections.Count > 0))
                {
                    var source = _serverCollections.Find(c => c.ID.ToString() == collectionID);

                    if (source != null)
                    {
                        source.Installed = false;
                        ServerCollectionsUpdated = true;
                    }
                }

                InitializeCollections(null, true, true);
                UserCollectionsUpdated = true;
                // Re-checking the collections button raises its handler, which rebuilds the list
                // because UserCollectionsUpdated is set.
                ToggleCollectionTabView(collectionsRadioButton);
            }
            catch
            {
                MessageBox.Show("An error occurred while removing the style collection. Try again and if the error persists contact StyleGuard support", MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The file name must be a bare name so the temporary path stays inside
        /// TempDownloadFilePath. After the download and the install call, collectionsChanged tells
        /// closeButton_Click to refresh the dictionary. A failed download shows a message, is
        /// logged and leaves collectionsChanged unchanged.
        /// </summary>
        public void DownloadStyleCollectionFile(string downloadLocationUrl, string filename, string collectionID)
        {
            try
            {
                if (!IsPlainFileName(filename))
                {
                    throw new ArgumentException("Invalid collection file name");
                }

                string tempFilenamePath = Path.Combine(TempDownloadFilePath, filename);

                using (var client = new WebClient())
                    client.DownloadFile(downloadLocationUrl, tempFilenamePath);

                InstallStyleCollectionFile(filename, collectionID);
                collectionsChanged = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while downloading the collection. Try again and if this persists, contact StyleGuard Support", MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In DownloadStyleCollectionFile: ", ex);
            }
        }

        /// <summary>
        /// Expects the new file at TempDownloadFilePath under filename. If a file with that name is
        /// already installed, its root-level license.xml is extracted and added to the new archive.
        /// The new file then replaces the installed one. The finally block always removes any
        /// extracted license.xml from the styles folder.
        /// </summary>
        public void InstallStyleCollectionFile(string filename, string collectionID)
        {
            string INSTALLED_STYLE_FILE_PATH = Path.Combine(StyleGuardSystem.StylesPath, filename);
            string TEMP_DOWNLOAD_STYLE_FILE_PATH = Path.Combine(TempDownloadFilePath, filename);
            string INSTALLED_LICENSE_FILE_PATH = Path.Combine(StyleGuardSystem.StylesPath, "license.xml");
            bool hasLicense = false;

            try
            {
                if (!IsPlainFileName(filename))
                {
                    throw new ArgumentException("Invalid collection file name");
                }

                //  Here We Check to See if the file does exist.  If it does not, an error will be thrown.
                if (!File.Exists(TEMP_DOWNLOAD_STYLE_FILE_PATH))
                {
                    throw new InvalidOperationException(string.Format("The style collection file [{0}] to install did not exist.", TEMP_DOWNLOAD_STYLE_FILE_PATH));
                }

                // Check if the installed file holds a license file
                if (File.Exists(INSTALLED_STYLE_FILE_PATH))
                {
                    try
                    {
                        using (var zip = new ZipFile(INSTALLED_STYLE_FILE_PATH))
                        {
                            // Files ending in .sgcollection, in any letter case, open with the
                            // custom password; other files use the default one.
                            zip.Password = INSTALLED_STYLE_FILE_PATH.EndsWith(".sgcollection", StringComparison.OrdinalIgnoreCase) ? StyleGuardSystem.ZipCustomPassword?.Trim() : StyleGuardSystem.ZipPassword?.Trim();

                            foreach (var entry in zip)
                            {
                                // The match is case-insensitive on the entry's full archive path,
                                // so only a root-level license.xml qualifies.
                                if (entry.FileName.ToLower() == "license.xml")
                                {
                                    if (File.Exists(INSTALLED_LICENSE_FILE_PATH))
                                    {
                                        File.Delete(INSTALLED_LICENSE_FILE_PATH);
                                    }

                                    entry.Extract(StyleGuardSystem.StylesPath, ExtractExistingFileAction.OverwriteSilently);
                                    hasLicense = true;
                                    break;
                                }
                            }

                            zip.Dispose();

                            if (!hasLicense)
                            {
                                StyleGuardTrace.Log(StyleGuardTraceType.Warning, String.Format("License file was not within the {0} StyleGuard collection file.", INSTALLED_STYLE_FILE_PATH), null);
                            }
                        }
                    }
                    catch (ZipException zipException)
                    {
                        StyleGuardTrace.Log(StyleGuardTraceType.Warning, "An invalid Zip file was detected.", zipException);
                    }

                    // Add the license file to the downloaded file so the license is not lost
                    if (hasLicense)
                    {
                        // The extracted license replaces any license.xml in the downloaded
                        // archive. It is added at the archive root under the password chosen for
                        // that file's extension, and the archive is saved in place.
                        using (var zip = new ZipFile(TEMP_DOWNLOAD_STYLE_FILE_PATH))
                        {
                            zip.Password = TEMP_DOWNLOAD_STYLE_FILE_PATH.EndsWith(".sgcollection", StringComparison.OrdinalIgnoreCase) ? StyleGuardSystem.ZipCustomPassword?.Trim() : StyleGuardSystem.ZipPassword?.Trim();
                            if (zip.ContainsEntry("license.xml"))
                            {
                                zip.RemoveEntry("license.xml");
                            }
                            zip.AddFile(INSTALLED_LICENSE_FILE_PATH, "");
                            zip.Save();
                        }

                        File.Delete(INSTALLED_LICENSE_FILE_PATH);
                    }
                }

                // File.Delete does not throw when the target is absent, so a first install works.
                // File.Move would throw if the target still existed.
                if (File.Exists(TEMP_DOWNLOAD_STYLE_FILE_PATH))
                {
                    File.Delete(INSTALLED_STYLE_FILE_PATH);
                    File.Move(TEMP_DOWNLOAD_STYLE_FILE_PATH, INSTALLED_STYLE_FILE_PATH);
                }

                // A null ID, as sent by a manual install, skips the catalog update.
                if (!string.IsNullOrWhiteSpace(collectionID))
                {
                    Guid guidCollectionID;
                    if (Guid.TryParse(collectionID, out guidCollectionID))
                    {
                        var col = _serverCollections.Find(c => c.ID == guidCollectionID);

                        if (col != null)
                        {
                            col.Installed = true;
                            ServerCollectionsUpdated = true;
                        }
                    }
                }

                InitializeCollections(null, true, true);
                UserCollectionsUpdated = true;

                ToggleCollectionTabView(collectionsRadioButton);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while installing the collection. Try again and if this persists, contact StyleGuard Support", MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In InstallStyleCollectionFile: ", ex);
            }
            finally
            {
                // Remove supporting file if it exists
                if (File.Exists(INSTALLED_LICENSE_FILE_PATH))
                {
                    File.Delete(INSTALLED_LICENSE_FILE_PATH);
                }
            }
        }


        /// <summary>
        /// Accepts only a single file name. For example, "a.sgcollection" passes, while "", ".",
        /// "..", "..\a" and "x\a" fail, either on invalid characters or because GetFileName would
        /// change them.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                   && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                   && name == Path.GetFileName(name)
                   && name != "."
                   && name != "..";
        }

        /// <summary>
        /// Only the file name of the chosen path is passed on. InstallStyleCollectionFile looks for
        /// it under TempDownloadFilePath, so it finds only a file the dialog left in that folder.
        /// </summary>
        public void ManuallyInstallCollection()
        {
            var manualInstall = new InstallCollectionForm(TempDownloadFilePath);

            if (manualInstall.ShowDialog().Equals(DialogResult.OK))
            {
                string filepath = manualInstall.StyleCollectionFilePath;

                if (!string.IsNullOrWhiteSpace(filepath))
                {
                    InstallStyleCollectionFile(Path.GetFileName(filepath), null);
                }
            }
        }


    }
}
