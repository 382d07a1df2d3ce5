/*
 * Backs the collection browser's interactive parts: form start-up, the three toolbar buttons that
 * switch between installed collections, the styles of one collection and downloadable collections,
 * the window buttons, list selection and style search. It also loads the server catalog on a
 * background task. That task and the UI thread share ServerCollectionState,
 * ServerCollectionsUpdated and _serverCollections, and the UI thread polls the state rather than
 * being called back. Logos found while loading are handed to the UI thread with BeginInvoke. A
 * hidden Ctrl+Shift+right-click gesture starts activation through the no-proxy dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using PrivoLix.StyleGuard.Core;


namespace PrivoLix.StyleGuard.Browser
{
    partial class BrowseCollections
    {
        #region " Handle Button Events "

        /// <summary>
        /// Core Startup Event (Init, Populate ListView)
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Loads the installed collections without the wait panel; with no start-up arguments
            // every user collection is loaded. This must run before the background task starts,
            // because InitializeServerCollections uses _collections to mark catalog entries as
            // installed.
            InitializeCollections(ExplicitStyleCollectionFiles, false, false);
            InitializeCollectionListView(serverCollectionsListView);

            // The server catalog is fetched on a thread-pool task so the form opens at once. Other
            // code sees its progress only through ServerCollectionState and
            // ServerCollectionsUpdated.
            Task.Factory.StartNew(InitializeServerCollections);

            // Checking this button raises collectionsRadioButton_CheckedChanged. That handler
            // fills the list, because InitializeCollections has just set UserCollectionsUpdated.
            collectionsRadioButton.Checked = true;

            DebugIndicator.Text = String.Empty;

            HideWaitPanel();
        }

        private void collectionsRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Runs before the Checked test, so the installed list is also made visible while the
            // button is being unchecked.
            DisplayListView(collectionsListView);

            if (!collectionsRadioButton.Checked) return;

            // UserCollectionsUpdated is raised by InitializeCollections and by the install and
            // remove paths. The list is rebuilt once and the flag is cleared. Otherwise the
            // existing list is kept and only the detail pane is refreshed.
            if (UserCollectionsUpdated)
            {
                UpdateCollectionsListView();
                UserCollectionsUpdated = false;
            }
            else
            {
                if (collectionsListView.Items.Count > 0)
                {
                    // When nothing is selected, the first item's details are shown.
                    var item = (collectionsListView.SelectedItems.Count == 0) ? collectionsListView.Items[0] : collectionsListView.SelectedItems[0];

                    if (item.Tag != null)
                    {
                        DisplayCollectionDetails((Guid)item.Tag, CollectionType.User);
                    }
                }
                else
                {
                    DisplayDetail("", "No Style Collections Installed", "Click on the 'Download More' tab to view available collections for download.");
                }
            }
        }

        private void stylesRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // The styles view needs exactly one selected installed collection; with any other
            // count a warning is shown and the button is unchecked.
            if (!stylesRadioButton.Checked) return;

            var colsels = collectionsListView.SelectedItems.Count;

            if (colsels != 1)
            {
                MessageBox.Show(((colsels == 0) ? "Must select a installed style collection to view the styles." : "Cannot show styles for more than one collection at a time."), MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Unchecking raises this handler again with Checked false, and that call returns
                // at the first test.
                stylesRadioButton.Checked = false;
                return;
            }

            //  Below Is A Section To Show The Selected Styles

            var selectedCollectionId = (Guid)collectionsListView.SelectedItems[0].Tag;

            // stylesListView.Tag records which collection the styles list was built for. Picking
            // the same collection again reuses the items instead of rebuilding them.
            if ((stylesListView.Tag != null) && ((Guid)stylesListView.Tag == selectedCollectionId))
            {
                DisplayListView(stylesListView);
                UpdateStyleDetails();

                return;
            }

            // Tag is set before the list is built, because UpdateStyleDetails, which runs when the
            // first style is selected, reads it to find the collection.
            stylesListView.Tag = selectedCollectionId;

            ShowStylesFromCollection(selectedCollectionId);
        }

        private void minButton_Click(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            else
            {
                WindowState = FormWindowState.Minimized;
            }

            Invalidate();    // tell the form to repaint
        }

        private void maxButton_Click(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Maximized)
            {
                WindowState = FormWindowState.Normal;
            }
            else
            {
                WindowState = FormWindowState.Maximized;
            }

            Invalidate();    // tell the form to repaint
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // The form closes first and the ribbon is refreshed on every close.
            Close();
            StyleGuardSystem.RefreshRibbon();

            // collectionsChanged is set only by a successful DownloadStyleCollectionFile, so the
            // dictionary is refreshed only after a download.
            if (collectionsChanged)
            {
                StyleGuardSystem.RefreshDictionary();
                collectionsChanged = false;
            }

        }

        /// <summary>
        /// Blocks the UI thread while the catalog is Loading, polling 20 times with 200 ms sleeps,
        /// at most about 4 seconds. It stops early on Completed or Failed. If the load is still
        /// running after that, it returns anyway, so callers must test ServerCollectionState again.
        /// initialLoading chooses between a wait cursor and a progress message in the detail pane.
        /// </summary>
        private void WaitForServerCollectionIfNotReady(Boolean initialLoading)
        {
            if (ServerCollectionState.Equals(ServerCollectionStatus.Loading))
            {
                if (initialLoading)
                {
                    Cursor.Current = Cursors.WaitCursor;
                }
                else
                {
                    DisplayDetail("", "Loading Server Collection Information ...", "Processing information from the server about available collections.");
                }

                // A load that failed will not complete either
                for (int countDown = 20; countDown > 0; countDown--)
                {
                    if (ServerCollectionState.Equals(ServerCollectionStatus.Completed) || ServerCollectionState.Equals(ServerCollectionStatus.Failed))
                    {
                        break;
                    }

                    Thread.Sleep(200);
                }

                if (initialLoading)
                {
                    Cursor.Current = Cursors.Default;
                }
                else
                {
                    DisplayDetail("", "Loading Server Collection Information ...", "Finished processing information from the server about available collections.");
                }
            }
        }

        private void moreCollectionsRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!moreCollectionsRadioButton.Checked) return;

            DisplayListView(serverCollectionsListView);

            // This may block for up to 4 seconds; the switch below then acts on whatever state was
            // reached.
            WaitForServerCollectionIfNotReady(false);

            // NotInitialized matches no case, so in that state the list is shown and nothing else
            // happens.
            switch (ServerCollectionState)
            {
                case ServerCollectionStatus.Completed:
                    // The list is rebuilt only once for each catalog change that
                    // ServerCollectionsUpdated reports.
                    if (ServerCollectionsUpdated)
                    {
                        UpdateServerCollectionsListView();
                        ServerCollectionsUpdated = false;
                    }

                    if (serverCollectionsListView.Items.Count > 0)
                    {
                        var item = (serverCollectionsListView.SelectedItems.Count == 0) ? serverCollectionsListView.Items[0] : serverCollectionsListView.SelectedItems[0];

                        if (item.Tag != null)
                        {
                            DisplayCollectionDetails((Guid)item.Tag, CollectionType.Server);
                        }
                    }
                    else
                    {
                        // An empty list has two causes. Either the catalog is missing or empty, or
                        // every entry is installed, because UpdateServerCollectionsListView skips
                        // installed entries.
                        DisplayDetail("", "No Style Collections Available for Download", ((_serverCollections) == null || (_serverCollections.Count <= 0)) ? "There are no collections available for download." : "All available collections have been downloaded.");
                    }

                    break;
                case ServerCollectionStatus.Failed:

                    // On failure the pane offers a manual-install button. Its link calls
                    // ManuallyInstallCollection through window.external, which reaches this form
                    // because the form is the browser's ObjectForScripting.
                    var imageOut = StyleGuardSystem.DataPath + @"Images\manual-install-up.gif";
                    var imageOver = StyleGuardSystem.DataPath + @"Images\manual-install-over.gif";
                    var imageDown = StyleGuardSystem.DataPath + @"Images\manual-install-down.gif";

                    var sb = new StringBuilder(string.Empty);
                    sb.Append("StyleGuard was either unable to connect to the server or there was an error processing the server collection information.");
                    sb.Append("<br /><br />");
                    sb.Append("Click on the following button to use an alternate process for downloading or updating a style collection.");
                    sb.Append("<br /><br />");
                    sb.AppendFormat("<center><a href=\"javascript:window.external.ManuallyInstallCollection()\"><img src=\"{0}\" oversrc=\"{1}\" offsrc=\"{0}\" downsrc=\"{2}\" onmouseover=\"this.src=this.oversrc\" onmouseout=\"this.src=this.offsrc\" onmousedown=\"this.src=this.downsrc\" border=\"0\" style=\"width:auto\" /></a></center>", imageOut, imageOver, imageDown);

                    DisplayDetail("", "Error Loading Server Collection Information", sb.ToString());

                    // The list is cleared so that no stale entries remain under the error message.
                    InitializeCollectionListView(serverCollectionsListView);
                    break;
                case ServerCollectionStatus.Loading:
                    DisplayDetail("", "Processing Server Collection Information...", "StyleGuard is still in the process of obtaining collection information from the server. Come back again in a few minutes");
                    InitializeCollectionListView(serverCollectionsListView);
                    break;
            }
        }

        private void collectionListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection events also fire while a selection is being cleared. The handler acts only
            // on a single selection and only once _collections is loaded.
            if ((collectionsListView.SelectedItems.Count != 1) || (_collections == null))
            {
                return;
            }

            var collectionID = ((Guid)collectionsListView.SelectedItems[0].Tag);

            DisplayCollectionDetails(collectionID, CollectionType.User);
        }

        private void collectionListView_DoubleClick(object sender, EventArgs e)
        {
            // A double-click opens the styles view by checking its radio button, but only for an
            // item whose ID is in _collections.
            if ((collectionsListView.SelectedItems.Count == 1) && (_collections.Find(col => col.ID == (Guid)collectionsListView.SelectedItems[0].Tag) != null))
            {
                stylesRadioButton.Checked = true;
            }
        }

        private void serverCollectionsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((serverCollectionsListView.SelectedItems.Count != 1) || (_serverCollections == null))
            {
                return;
            }

            // Items are matched to catalog entries by the Guid stored in their Tag; if no entry
            // matches, the pane is cleared.
            var serverCollection = _serverCollections.Find(col => col.ID == (Guid)serverCollectionsListView.SelectedItems[0].Tag);

            if (serverCollection != null)
            {
                DisplayServerCollectionDetails(serverCollection);
            }
            else // Clear Screen Is Collection Not Found
            {
                ClearDetailsDisplay();
            }
        }

        private void stylesListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateStyleDetails();
        }

        private void searchBox_TextChanged(object sender, EventArgs e)
        {
            // ListView.FindItemWithText returns the first item whose text begins with the search
            // text; if none matches, the selection is left unchanged.
            var item = stylesListView.FindItemWithText(searchBox.Text);

            if (item != null)
            {
                item.Selected = true;

                if (stylesListView.View == View.Details)
                {
                    // TopItem can only be set in Details view; EnsureVisible scrolls in the other
                    // views as well.
                    stylesListView.TopItem = item;
                }

                stylesListView.EnsureVisible(item.Index);
            }
        }

        /// <summary>
        /// Shows the selected style in the detail pane, with the collection logo floated right.
        /// stylesListView.Tag must hold the Guid of a collection in _collections. A missing Tag or
        /// an unknown collection ends in the catch below as an error box, not a crash. Nothing
        /// happens while no style is selected.
        /// </summary>
        private void UpdateStyleDetails()
        {
            try
            {
                var collectionID = (Guid)stylesListView.Tag;

                var col = _collections.Find(c => c.ID == collectionID);

                if (col == null)
                {
                    throw new InvalidOperationException("Unable to find collection to get style information");
                }

                if (stylesListView.SelectedItems.Count == 0) return;

                var item = stylesListView.SelectedItems[0];

                // Styles are matched on the Guid stored in the item's Tag.
                var style = col.AllStyles.ToList().Find(st => st.ID == (Guid)item.Tag);

                if (style != null)
                {
                    DisplayDetail("<img style='float:right; width: 24px;' src='" + col.LogoFileRuntime + "' />", style.Name, style.Description);
                }
            }
            catch (Exception ex)
            {
                // An exception with a blank message is reported as "Unknown".
                MessageBox.Show(string.Format("Unable to get style information: Error - {0}", (string.IsNullOrWhiteSpace(ex.Message)) ? "Unknown" : ex.Message), MessageBoxErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion " Handle Button Events "

        #region " Server Collection Routines "

        /// <summary>
        /// Runs on the background task started by MainForm_Load. It returns at once when a load has
        /// already completed. It reads styles.xml from the _zipsurl location with DTDs ignored and
        /// turns each child element of the root into a ServerCollection. Any exception, including
        /// one for a single bad entry, logs the error, sets the list to null and marks the state
        /// Failed, so callers must treat a null list as "no catalog".
        /// </summary>
        private void InitializeServerCollections()
        {
            if (ServerCollectionState.Equals(ServerCollectionStatus.Completed)) return;

            try
            {
                ServerCollectionState = ServerCollectionStatus.Loading;

                _serverCollections = new List<ServerCollection>();

                // Returns an empty string for a blank attribute name or a missing attribute.
                // Reading Value on a missing attribute throws, and the catch absorbs it.
                GetXmlAttributeValue getAttrValue = (element, attr) =>
                {
                    if (string.IsNullOrWhiteSpace(attr)) return string.Empty;

                    try
                    {
                        return element.Attributes[attr].Value;
                    }
                    catch
                    {
                        return string.Empty;
                    }
                };

                var xmlc = new XmlDocument();

                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
                using (var reader = XmlReader.Create(_zipsurl + @"\download\StyleCollections\styles.xml", readerSettings))
                {
                    xmlc.Load(reader);
                }

                foreach (XmlElement element in xmlc.DocumentElement)
                {
                    Guid id;

                    // Convert URL to web url string
                    var logo = System.IO.Path.Combine(_zipsurl, getAttrValue(element, "logo"));
                    // Backslashes become forward slashes so the path works as a web URL, and
                    // filenameOnly keeps only the last path part. For example, a filename
                    // attribute of "zips\a.sgcollection" gives filenameOnly "a.sgcollection".
                    var filename = System.IO.Path.Combine(_zipsurl, getAttrValue(element, "filename")).Replace(@"\", "/");
                    var filenameOnly = (new FileInfo(getAttrValue(element, "filename"))).Name;

                    var name = getAttrValue(element, "name");
                    var desc = getAttrValue(element, "desc");
                    var author = getAttrValue(element, "author");
                    var license = getAttrValue(element, "license");
                    var price = getAttrValue(element, "price");
                    var _id = getAttrValue(element, "id");
                    var uploaddate = getAttrValue(element, "uploaddate");
                    // A missing upload date becomes DateTime.MinValue, which
                    // DisplayServerCollectionDetails treats as "no date" and leaves out. A present
                    // date is parsed with the current culture.
                    var _uploaddate = string.IsNullOrWhiteSpace(uploaddate) ? DateTime.MinValue : Convert.ToDateTime(uploaddate);

                    // One entry with an invalid ID fails the whole catalog load.
                    if (!Guid.TryParse(_id, out  id))
                    {
                        throw new ApplicationException("Collection ID was invalid");
                    }

                    // An entry counts as installed when its ID is already among the loaded user
                    // collections.
                    var installed = _collections.Find(x => x.ID == id) != null;

                    // The version attribute is required. If it is missing or malformed, an
                    // exception is thrown here and the whole load fails.
                    _serverCollections.Add(new ServerCollection { ID = id, Installed = installed, Name = name, Description = desc, Author = author, LogoPath = logo, Price = price, FileName = filenameOnly, FullPathFileName = filename, License = license, LatestVersion = new Version(element.Attributes["version"].Value), UploadDate = _uploaddate });
                }

                // The logos are downloaded here, off the UI thread; only adding them to the lists
                // runs on it.
                UpdateServerCollectionImages();

                // Completed and ServerCollectionsUpdated are set only after every entry is parsed
                // and every logo download has been attempted.
                ServerCollectionState = ServerCollectionStatus.Completed;
                ServerCollectionsUpdated = true;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In InitializeServerCollections: ", ex);
                _serverCollections = null;
                ServerCollectionState = ServerCollectionStatus.Failed;
            }
        }

        /// <summary>
        /// For each catalog entry that is not installed, downloads its logo to a temporary file. If
        /// that fails it tries the server's no-image picture, and if both fail the entry gets no
        /// logo. The bytes are then posted to the UI thread into both image lists, keyed by the
        /// collection ID that UpdateServerCollectionsListView uses as ImageKey. An exception
        /// outside the per-download catches is logged and ends the loop for the remaining entries.
        /// </summary>
        private void UpdateServerCollectionImages()
        {
            try
            {
                foreach (var serverCollection in _serverCollections)
                {
                    // Installed collections already received logos from InitializeCollections.
                    if (serverCollection.Installed) continue;

                    var tempLogoFileName = Path.GetTempFileName();

                    using (var client = new WebClient())
                    {
                        try
                        {
                            client.DownloadFile(serverCollection.LogoPath, tempLogoFileName);
                        }
                        catch
                        {
                            try
                            {
                                client.DownloadFile(_zipsurl + NoImageRelativeUrl, tempLogoFileName);
                            }
                            catch
                            {
                                File.Delete(tempLogoFileName);
                                continue;
                            }
                        }
                    }

                    // The bytes are read into memory before the temporary file is deleted, so the
                    // images never hold the file open. Two separate Image objects are created
                    // because each image list gets its own.
                    var logoData = File.ReadAllBytes(tempLogoFileName);
                    File.Delete(tempLogoFileName);
                    var logo = Image.FromStream(new MemoryStream(logoData));
                    var smallLogo = Image.FromStream(new MemoryStream(logoData));
                    var id = serverCollection.ID.ToString();
                    // Posted, not waited for: the UI thread may be waiting for this load to complete
                    serverCollectionsListView.BeginInvoke(new MethodInvoker(() =>
                    {
                        logoImages.Images.Add(id, logo);
                        smallLogoImages.Images.Add(id, smallLogo);
                    }));
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In UpdateServerCollectionImages: ", ex);
            }
        }

        #endregion

        #region " Activation Code "

        /// <summary>
        /// A right-click with Ctrl and Shift held activates the selected installed collection
        /// through the no-proxy dialog. With no selection, the indexer throws and the generic
        /// message is shown.
        /// </summary>
        private void collectionsListView_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if ((e.Button.Equals(MouseButtons.Right)) && ((ModifierKeys & Keys.Control) == Keys.Control) && ((ModifierKeys & Keys.Shift) == Keys.Shift))
                {
                    var collectionID = (Guid)collectionsListView.SelectedItems[0].Tag;
                    ActivateCollection(collectionID.ToString(), true);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An error occurred processing your request.", MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// tokenUrl is still needed while GetNoProxyActivationData runs, because it builds the
        /// dialog URL from that field. It is cleared only after the call returns.
        /// </summary>
        private void ExecuteNoProxyActivation(string noProxyUrlToken)
        {
            var serializedResult = GetNoProxyActivationData(noProxyUrlToken);
            tokenUrl = null;
            ProcessActivationResults(serializedResult);
        }

        #endregion
    }
}
