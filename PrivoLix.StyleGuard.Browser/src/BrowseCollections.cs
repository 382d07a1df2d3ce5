/*
 * Defines the borderless, COM-visible browser form. It holds the constants, the state shared by
 * its partial files and the start-up wiring. The constructor makes the form the web browser's
 * scripting object, so the detail HTML can call its public methods through window.external. It
 * also builds the letter index and chooses the activation token format from settings.
 * InitializeCollections loads the installed collections and their logos and marks the installed
 * list for rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;

using PrivoLix.StyleGuard.Core;
using PrivoLix.StyleGuard.Browser.Properties;
using System.Web;

namespace PrivoLix.StyleGuard.Browser
{
    [ComVisible(true)]
    public partial class BrowseCollections : Form
    {
        #region " Constants "

        private const string MessageBoxTitle = "StyleGuard";
        private const string MessageBoxErrorTitle = "StyleGuard Error Message";
        /// <summary>
        /// The number of hours an activation answer stays valid after its activation time, checked
        /// in ProcessActivationResults.
        /// </summary>
        private const int MaxDelayInHours = 4;
        /// <summary>
        /// Base location for the catalog, logos and downloads, read from the registry once for each
        /// form.
        /// </summary>
        private readonly String _zipsurl = StyleGuardSystem.GetRegistryValue("ZipsURL");
        private const string NoImageRelativeUrl = "download/StyleCollections/noimage.png";

        /// <summary>
        /// A configured browser version at or below this value selects the older server URL and the
        /// "id|machine" token.
        /// </summary>
        private const int PreviousBrowserVersion = 1;
        #endregion

        #region " Variables "

        private List<StyleCollection> _collections;
        /// <summary>
        /// Declared volatile because the background catalog task writes the reference and the UI
        /// thread reads it.
        /// </summary>
        private volatile List<ServerCollection> _serverCollections;

        /// <summary>
        /// Holds the activation URL between ActivateCollection and the handling of the result, and
        /// is cleared once the no-proxy fallback has run.
        /// </summary>
        private string tokenUrl;
        private bool collectionsChanged;


        private const string HtmlBeginBodyTag = "<body ondragstart='return false;' onselectstart='return false;' style='padding: 0; margin: 0;border: 1px solid #555'>";
        private const string HtmlLogoTemplate = "<div style='border: 1px solid #ddd;float:left; margin: 0 15px 15px 0'><img style='width:36px; background-color: white; border: 5px solid white' src='{0}' /></div>";
        private const string LoadCollectionsManuallyTemplate = "<div style='border: 1px solid #ddd;float:left; margin: 0 15px 15px 0'><img style='width:36px; background-color: white; border: 5px solid white' src='{0}' /></div>";

        #endregion

        #region " Enumeration Types "

        private enum CollectionType { User, Server }
        /// <summary>
        /// A catalog load moves from NotInitialized to Loading, then to Completed or Failed.
        /// </summary>
        private enum ServerCollectionStatus { NotInitialized, Loading, Completed, Failed }
        #endregion

        #region " Delegates "
        private delegate String GetXmlAttributeValue(XmlElement element, String attribute);
        private delegate void AddArgument(ref String result, String key, String value);

        #endregion

        #region " Properties "

        /// <summary>
        /// The constructor arguments; when present, only the first file is loaded, unless a forced
        /// reload asks for all collections.
        /// </summary>
        private String[] ExplicitStyleCollectionFiles { get; set; }
        private ServerCollectionStatus ServerCollectionState { get; set; }
        private bool UserCollectionsUpdated { get; set; }
        private bool ServerCollectionsUpdated { get; set; }
        private bool UsePreviousBrowserCode { get; set; }
        private string TempDownloadFilePath { get; set; }

        #endregion

        #region " Constructors "


        public BrowseCollections(String[] args)
        {
            InitializeComponent();

            ServerCollectionState = ServerCollectionStatus.NotInitialized;


            ExplicitStyleCollectionFiles = args;
            UserCollectionsUpdated = false;
            ServerCollectionsUpdated = false;
            TempDownloadFilePath = Path.GetTempPath();

            // With no system border, painting, moving and resizing are handled by the frmBounds
            // mouse and paint handlers.
            FormBorderStyle = FormBorderStyle.None;
            DoubleBuffered = true;

            // Exposes the form's public methods to the page's window.external, which requires the
            // ComVisible attribute on the class.
            detailBrowser.ObjectForScripting = this;
            detailBrowser.AllowWebBrowserDrop = false;
            detailBrowser.IsWebBrowserContextMenuEnabled = false;

            // Browser controls with a major version below 8 get scroll bars enabled.
            if (detailBrowser.Version.Major < 8) {
                detailBrowser.ScrollBarsEnabled = true;
            }

            detailBrowser.ScriptErrorsSuppressed = true;
            // Opens a blank page and writes an empty styled body so a document exists before the
            // first DisplayDetail.
            detailBrowser.Navigate("about:blank");

            if (detailBrowser.Document != null)
                detailBrowser.Document.Write(HtmlBeginBodyTag + "</body>");


            collectionsListView.ShowGroups = true;
            stylesListView.ShowGroups = true;

            // Adds the A to Z buttons after the designer's "#" button; the index stays hidden
            // until the styles view is shown.
            BuildIndex(indexPanel);
            indexPanel.Visible = false;

            UsePreviousBrowserCode = Properties.Settings.Default.StyleGuard_Browser_Version <= PreviousBrowserVersion;
        }


        #endregion

        #region " Index Functions " 

        /// <summary>
        /// Adds 26 buttons labelled 'A' plus i, at y = 23 + 19·i. For example, 'A' sits at 23 just
        /// below the designer's '#' at 3, and 'Z' sits at 498. The panel's AutoScroll handles
        /// overflow.
        /// </summary>
        private void BuildIndex(Control container)
        {
            for (int i = 0; i < 26; i++)
            {
                var button = new Button
                {
                    FlatStyle = FlatStyle.Popup,
                    Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0))),
                    Location = new Point(3, 23 + (i * 19)),
                    Margin = new Padding(0),
                    Name = "button" + i,
                    Size = new Size(18, 18),
                    TabIndex = 22,
                    Text = Convert.ToChar(Convert.ToInt32('A') + i).ToString(),
                    UseVisualStyleBackColor = true
                };

                button.Click += IndexButton_Click;

                container.Controls.Add(button);
            }

        }

        /// <summary>
        /// Jumps to the first style in the group named by the button's text. With no such group or
        /// an empty group, only focus moves to the list. Setting TopItem relies on the Details view
        /// that ShowStylesFromCollection sets.
        /// </summary>
        private void IndexButton_Click(Object sender, EventArgs e)
        {
            ShowWaitPanel();

            if (stylesListView.Groups[((Button)sender).Text] != null && stylesListView.Groups[((Button)sender).Text].Items.Count > 0)
            {
                var item = stylesListView.Groups[((Button)sender).Text].Items[0];

                if (item != null)
                {
                    item.Selected = true;
                    stylesListView.TopItem = item;
                    stylesListView.EnsureVisible(item.Index);
                }
            }

            stylesListView.Focus();

            HideWaitPanel();
        }
        #endregion " Index Functions "

        #region " Detail Display Functions "

        /// <summary>
        /// Clears the items and recreates the four fixed group keys that the update methods look up
        /// by name.
        /// </summary>
        private void InitializeCollectionListView(ListView listView)
        {
            listView.Items.Clear();
            listView.Groups.Clear();
            listView.Groups.Add("activecollections", "Installed Collections");
            listView.Groups.Add("inactivecollections", "Collections Requiring Activation");
            listView.Groups.Add("viewcollectionstyles", "View Collection");
            listView.Groups.Add("availablecollections", "Available Collections");
        }

        /// <summary>
        /// Loads the installed collections into _collections, rebuilds both logo lists keyed by
        /// collection ID and raises UserCollectionsUpdated. StyleGuardSystem.Init runs only when
        /// the system is not yet initialized or when forceInit is set.
        /// </summary>
        private void InitializeCollections(String[] styleCollectionFiles, Boolean forceInit = false, Boolean displayWaitPanel = true)
        {
            if (displayWaitPanel) ShowWaitPanel();
            // Without files, or with forceInit, every user collection is loaded. For example, null
            // or an empty array loads all, ["x"] loads only x, and ["x"] with forceInit loads all.
            var allUserCollection = (styleCollectionFiles == null || styleCollectionFiles.Length == 0 || forceInit);

            if (((StyleGuardSystem.IsSystemInitialized == StyleGuardSystem.SystemInitializationState.NotInitialized) || forceInit))
            {
                StyleGuardSystem.Init("F801C227-2B8C-4414-8665-8425265996B2", allUserCollection, true);
            }

            if (allUserCollection)
            {
                _collections = UserSettings.AllUserStyleCollections;
            }
            else
            {
                _collections = new List<StyleCollection>();
                var scol = new StyleCollection();
                scol.LoadStylesCollection(styleCollectionFiles[0], true);
                _collections.Add(scol);
            }

            InitializeCollectionListView(collectionsListView);

            logoImages.Images.Clear();
            smallLogoImages.Images.Clear();
            foreach (var scol in _collections)
            {
                // Each list gets its own Image loaded from LogoFileRuntime; an unreadable logo
                // file throws out of this method.
                logoImages.Images.Add(scol.ID.ToString(), Image.FromFile(scol.LogoFileRuntime));
                smallLogoImages.Images.Add(scol.ID.ToString(), Image.FromFile(scol.LogoFileRuntime));
            }

            if (ServerCollectionState.Equals(ServerCollectionStatus.Completed))
            {
                // Images.Clear above also removed the catalog logos, so once the catalog has
                // loaded they are downloaded and added again.
                UpdateServerCollectionImages();
            }

            UserCollectionsUpdated = true;

            if (displayWaitPanel) HideWaitPanel();
        }

        #endregion "Detail Display Functions" 

    }
}
