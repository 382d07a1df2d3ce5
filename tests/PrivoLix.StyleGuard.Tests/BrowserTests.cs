/*
 * Drives the Browser's collections form end to end against real files: most tests write style
 * collections into a fresh folder with Collection, some start a local download server with Serve,
 * and all then call Run. Run builds BrowseCollections on its own STA thread, waits for the
 * server-list load to settle and runs the test body on that same thread. Run's timer records the
 * title of each modal dialog in dialogs and answers it with the answer field, so a test assigns
 * answer before the call that opens a dialog. Registry and app-type values changed for a test are
 * put back in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;
using PrivoLix.StyleGuard.Browser;
using PrivoLix.StyleGuard.Core;
using Xunit;

namespace PrivoLix.StyleGuard.Tests
{
    /// <summary>
    /// The Browser's jobs under Xvfb: the form starts as Main starts it; its pages' script methods and its controls
    /// are called as the pages and the user call them. Its dialogs are answered by a timer and their titles noted.
    /// </summary>
    public class BrowserTests : IDisposable
    {
        /// <summary>
        /// Ids written into the collections' Styles tags; tests pass them to the form's calls, such
        /// as RemoveStyleFile and ActivateCollection, to name a collection.
        /// </summary>
        const string MiniId = "6f1c2a53-0000-4000-8000-0000000000a1", OtherId = "6f1c2a53-0000-4000-8000-0000000000a2";
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Field initialisers run before the constructor body, so this keeps the app type from
        /// before the constructor switches it to the Browser, and Dispose restores it.
        /// </summary>
        readonly ApplicationType appType = Core.Settings.CurrentAppType;
        readonly string dir;
        /// <summary>
        /// Path and query of every request the local server receives, added on its listener thread
        /// under a lock.
        /// </summary>
        readonly List<string> requests = new List<string>();
        readonly List<string> dialogs = new List<string>();
        /// <summary>
        /// The timer reads this field on each tick, so an action assigned before a call answers
        /// every dialog that call opens; the default closes a dialog with OK.
        /// </summary>
        Action<Form> answer = d => d.DialogResult = DialogResult.OK;
        HttpListener server;
        string url;

        public BrowserTests()
        {
            Core.Settings.CurrentAppType = ApplicationType.StyleGuardBrowser;
            dir = TestFiles.UseNewFolder();
            // Emptied so the server list cannot load unless a test calls Serve
            // (ManualInstallThroughInstallCollectionForm sees the state Failed); Dispose empties
            // it again after a test that served.
            StyleGuardSystem.SetRegistryValue("ZipsURL", "");
        }

        public void Dispose()
        {
            if (server != null) server.Close();
            StyleGuardSystem.SetRegistryValue("ZipsURL", "");
            Core.Settings.CurrentAppType = appType;
        }

        /// <summary>
        /// Builds the collection from TestFiles.MiniStyles: the opening Styles tag gets the given
        /// id, name and version, and a style 3D with sourceID src-3d is added before the closing
        /// tag. The first Replace only matches if MiniStyles writes its tag exactly as name="Mini"
        /// version="1". The result is what TestFiles.WriteCollection returns, which the tests use
        /// as the file's path.
        /// </summary>
        string Collection(string folder, string file, string name, string id, int version = 1, string license = TestFiles.FreeLicense)
        {
            Directory.CreateDirectory(folder);
            return TestFiles.WriteCollection(folder, file, TestFiles.MiniStyles.Replace("<Styles name=\"Mini\" version=\"1\"",
                "<Styles id=\"" + id + "\" name=\"" + name + "\" version=\"" + version + "\"").Replace("</Styles>",
                "<Style id=\"6f1c2a53-0000-4000-8000-000000000040\" name=\"3D\" description=\"Three\" importance=\"5\" category=\"Dictionary_Terms\" sourceID=\"src-3d\"/></Styles>"), license);
        }

        /// <summary>Serves the folder on 127.0.0.1 (answering 403 outside it) and points ZipsURL at it.</summary>
        void Serve(string root)
        {
            // Port 0 lets the system pick a free port; the probe is stopped so HttpListener can
            // take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            StyleGuardSystem.SetRegistryValue("ZipsURL", url);
            new Thread(() =>
            {
                try
                {
                    // Loops until an exception, such as the one GetContext throws once Dispose
                    // closes the listener, ends it through the empty catch.
                    while (true)
                    {
                        var context = server.GetContext();
                        lock (requests) requests.Add(context.Request.Url.PathAndQuery);
                        // The query is left out of the file path but kept in requests. Example:
                        // /download/StyleCollections/alpha.styleguard maps to root +
                        // download/StyleCollections/alpha.styleguard.
                        var file = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                        // Any path with no file behind it gets 403 and an empty body; under a root
                        // that does not exist that means every request.
                        context.Response.StatusCode = File.Exists(file) ? 200 : 403;
                        if (File.Exists(file)) context.Response.OutputStream.Write(File.ReadAllBytes(file), 0, (int)new FileInfo(file).Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Starts the form on an STA thread and runs the test there; bounded by a minute.</summary>
        void Run(string[] args, Action<BrowseCollections> test, bool waitForServer = true)
        {
            Exception error = null;
            // The form and the test body share one STA thread, since WebBrowser needs that
            // apartment and controls must be used on the thread that made them.
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new BrowseCollections(args))
                    using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                    {
                        // Ticks inside the loop a modal dialog runs, so a dialog opened by the
                        // test body is answered while that call is still waiting in ShowDialog.
                        timer.Tick += (s, e) =>
                        {
                            // ToList copies the matches first, because answering a dialog can
                            // close it and change OpenForms during the loop; the main form and
                            // non-modal windows are skipped.
                            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible && f.Modal).ToList())
                            {
                                dialogs.Add(dialog.Text);
                                answer(dialog);
                            }
                        };
                        // Under Mono a timer started on a thread without a message queue never ticks.
                        Application.DoEvents();
                        timer.Start();
                        form.Show();
                        // With waitForServer false the condition holds at once and the test starts
                        // while the server list may still be loading. Pump stops after its rounds
                        // without failing, so the test runs even if the state never settles.
                        Pump(() => !waitForServer || State(form) == "Completed" || State(form) == "Failed");
                        test(form);
                    }
                }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive if the form hangs past the
            // minute.
            thread.IsBackground = true;
            thread.Start();
            Assert.True(thread.Join(60000), "the Browser did not finish");
            // The original exception, with its stack trace, travels as the inner exception of the
            // one thrown on the xUnit thread.
            if (error != null) throw new Exception(error.Message, error);
        }

        static void Pump(Func<bool> until)
        {
            // At most 500 rounds of DoEvents and a 20 ms sleep, about ten seconds plus the time
            // the events take; a condition already true costs no round.
            for (int i = 0; i < 500 && !until(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Reads the form's non-public ServerCollectionState property by name; the tests compare
        /// its text with Completed and Failed.
        /// </summary>
        static string State(Form form) { return form.GetType().GetProperty("ServerCollectionState", Private).GetValue(form).ToString(); }

        /// <summary>
        /// Searches all descendants by Name and takes the first match; a name with no match throws
        /// IndexOutOfRangeException.
        /// </summary>
        static T Find<T>(Control form, string name) where T : Control { return (T)form.Controls.Find(name, true)[0]; }

        /// <summary>
        /// OnClick is protected, so it is invoked by reflection; this raises Click on any control,
        /// PictureBoxes and dialog buttons included, with no mouse input.
        /// </summary>
        static void Click(Control control) { typeof(Control).GetMethod("OnClick", Private).Invoke(control, new object[] { EventArgs.Empty }); }

        /// <summary>
        /// Mono's WebBrowser has no engine, so the HTML a page writes is dropped: this takes the engine's place inside
        /// one WebBrowser, answering every call with nothing, and keeps the HTML last written.
        /// </summary>
        class PageRecorder : RealProxy
        {
            public string Html;
            readonly PageRecorder root;

            /// <summary>
            /// The recorder made by Attach is its own root, and every proxy handed out from it
            /// shares that root, so HTML set through any of them lands in one Html field.
            /// </summary>
            PageRecorder(Type type, PageRecorder root) : base(type) { this.root = root ?? this; }

            public static PageRecorder Attach(WebBrowser browser)
            {
                // Replaces the browser's private webHost with a transparent proxy of the field's
                // own type, so every call the WebBrowser makes to its engine reaches Invoke below.
                var host = typeof(WebBrowserBase).GetField("webHost", Private);
                var recorder = new PageRecorder(host.FieldType, null);
                host.SetValue(browser, recorder.GetTransparentProxy());
                return recorder;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                if (call.MethodName == "set_OuterHTML") root.Html = (string)call.Args[0];
                // Interface results become further recorders so chains of calls through documents
                // and elements keep working; value types get their default, and void, strings and
                // other classes get null. Example: a bool result is false, and an interface result
                // is a new proxy whose set_OuterHTML still fills the root's Html.
                var result = type.IsInterface ? new PageRecorder(type, root).GetTransparentProxy() : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        static Dictionary<string, string> Listed(Control form, string list)
        {
            // Maps each item's text to its group header; two items with the same text make
            // ToDictionary throw.
            return Find<ListView>(form, list).Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.Group.Header);
        }

        [Fact]
        public void StartListsInstalledCollectionsGroupedByActivation()
        {
            Collection(dir, "mini.styleguard", "Mini", MiniId);
            // The WebService activation mode is what the assertion below ties to the group of
            // collections requiring activation.
            Collection(dir, "keyed.styleguard", "Keyed", OtherId, license: "<ProductLicenses><License activationmode=\"WebService\"/></ProductLicenses>");
            UserSettings.Load(true);

            Run(null, form => Assert.Equal(new Dictionary<string, string> { { "Mini", "Installed Collections" }, { "Keyed", "Collections Requiring Activation" } },
                Listed(form, "collectionsListView")));
            Assert.Empty(dialogs);
        }

        [Fact]
        public void StartWithCollectionFileShowsThatCollection()
        {
            Collection(dir, "mini.styleguard", "Mini", MiniId);
            UserSettings.Load(true);
            // Written outside the installed collections and passed as the form's argument, so the
            // list shows this file alone.
            var other = Collection(dir + "downloads", "other.styleguard", "Other", OtherId);

            Run(new[] { other }, form => Assert.Equal(new[] { "Other" }, Listed(form, "collectionsListView").Keys));
            Assert.Empty(dialogs);
        }

        [Fact]
        public void StylesIndexSearchStyleDetailAndCrossReference()
        {
            Collection(dir, "mini.styleguard", "Mini", MiniId);
            UserSettings.Load(true);

            Run(null, form =>
            {
                var styles = Find<ListView>(form, "stylesListView");
                Func<string> selected = () => styles.SelectedItems[0].Text;
                Find<RadioButton>(form, "stylesRadioButton").Checked = true;
                // 3D falls in the # group because it starts with a digit; the first style is
                // selected as the tab opens.
                Assert.Equal(new Dictionary<string, string> { { "3D", "#" }, { "colour", "C" }, { "gray", "G" }, { "teh", "T" } }, Listed(form, "stylesListView"));
                Assert.Equal("3D", selected());

                var index = Find<Panel>(form, "indexPanel").Controls.Cast<Control>();
                Click(index.Single(b => b.Text == "T"));
                Assert.Equal("teh", selected());
                Click(index.Single(b => b.Text == "#"));
                Assert.Equal("3D", selected());
                Find<TextBox>(form, "searchBox").Text = "gr";
                Assert.Equal("gray", selected());
                // Attached only now, so the recorder holds the HTML written by the cross-reference
                // call below, which finds the style by its sourceID.
                var page = PageRecorder.Attach(Find<WebBrowser>(form, "detailBrowser"));
                form.ShowStyleBySourceID("", "", "src-colour");
                Assert.Contains(">colour</h1><br />Use {color}</div>", page.Html);
            });
            Assert.Empty(dialogs);
        }

        [Fact]
        public void ServerCollectionsDownloadedInstalledAndUpdated()
        {
            var root = dir + "server" + Path.DirectorySeparatorChar;
            // Files sit under download/StyleCollections so the relative filename and logo
            // attributes in styles.xml match the paths Serve maps onto files.
            var files = root + "download/StyleCollections/";
            Collection(files, "alpha.styleguard", "Alpha", OtherId);
            Collection(files, "mini.styleguard", "Mini", MiniId, 2);
            // Version 3 with no licence, fetched only by direct URL; styles.xml does not list it.
            Collection(files + "unlicensed/", "mini.styleguard", "Mini", MiniId, 3, null);
            new System.Drawing.Bitmap(16, 16).Save(files + "alpha.png", System.Drawing.Imaging.ImageFormat.Png);
            File.WriteAllText(files + "styles.xml", "<Collections>" +
                "<Collection id='" + OtherId + "' version='1.0' name='Alpha' desc='First' author='Tests' license='Free' price='0' filename='download/StyleCollections/alpha.styleguard' logo='download/StyleCollections/alpha.png' uploaddate='2024-01-15'/>" +
                "<Collection id='" + MiniId + "' version='2.0' name='Mini' filename='download/StyleCollections/mini.styleguard'/></Collections>");
            Serve(root);
            // The installed Mini is version 1 with a licence carrying note=kept, which the final
            // assertion looks for after both updates.
            Collection(dir, "mini.styleguard", "Mini", MiniId, 1, "<ProductLicenses><License activationmode=\"NoActivation\" note=\"kept\"/></ProductLicenses>");
            UserSettings.Load(true);

            // The download tab is opened while the server's list is still loading.
            Run(null, form =>
            {
                var download = Find<RadioButton>(form, "moreCollectionsRadioButton");
                download.Checked = true;
                // The assertion follows the Checked setter at once, so the server list has to be
                // filled by the time the tab switch returns.
                Assert.Equal(new[] { "Alpha" }, Listed(form, "serverCollectionsListView").Keys);

                form.DownloadStyleCollectionFile(url + "download/StyleCollections/alpha.styleguard", "alpha.styleguard", OtherId);
                download.Checked = true;
                // Alpha is now installed and Mini already was, so the server list is empty.
                Assert.Empty(Listed(form, "serverCollectionsListView"));

                form.UpdateStyleFile(url + "download/StyleCollections/mini.styleguard", "mini.styleguard", MiniId);
                Assert.Equal("2", new StyleCollection(dir + "mini.styleguard").Version);

                // A downloaded file with no licence of its own takes the installed one too.
                form.UpdateStyleFile(url + "download/StyleCollections/unlicensed/mini.styleguard", "mini.styleguard", MiniId);
            }, false);
            Assert.Empty(dialogs);
            Assert.Equal("Alpha", new StyleCollection(dir + "alpha.styleguard").Name);
            var mini = new StyleCollection(dir + "mini.styleguard");
            Assert.Equal("3", mini.Version);
            Assert.Contains("kept", mini.LoadLicenseFile().OuterXml);
        }

        [Fact]
        public void ManualInstallThroughInstallCollectionForm()
        {
            var file = Collection(dir + "downloads", "other.styleguard", "Other", OtherId);

            Run(null, form =>
            {
                Find<RadioButton>(form, "moreCollectionsRadioButton").Checked = true;
                // With ZipsURL empty and no Serve, the server-list load ends as Failed.
                Assert.Equal("Failed", State(form));

                // The dialog's indexer looks only among its direct children by Name, so
                // cancelButton, okButton and filePathTextBox must sit directly on the dialog.
                answer = d => Click(d.Controls["cancelButton"]);
                form.ManuallyInstallCollection();
                Assert.False(File.Exists(dir + "other.styleguard"));

                answer = d => { d.Controls["filePathTextBox"].Text = file; Click(d.Controls["okButton"]); };
                form.ManuallyInstallCollection();
            });
            Assert.Equal(new[] { "Install a Style Collection", "Install a Style Collection" }, dialogs);
            Assert.Equal("Other", new StyleCollection(dir + "other.styleguard").Name);
        }

        [Fact]
        public void InstallCollectionOpenedFromFile()
        {
            var file = Collection(dir + "downloads", "other.styleguard", "Other", OtherId);

            // InstallCollection asks once, in a dialog titled StyleGuard, and the default OK
            // answer lets the file be copied into dir.
            Run(new[] { file }, form => form.InstallCollection(OtherId));

            Assert.Equal(new[] { "StyleGuard" }, dialogs);
            Assert.Equal("Other", new StyleCollection(dir + "other.styleguard").Name);
        }

        [Fact]
        public void RemoveCollectionAsksFirst()
        {
            var file = Collection(dir, "mini.styleguard", "Mini", MiniId);
            var outside = Collection(dir + "downloads", "other.styleguard", "Other", OtherId);
            UserSettings.Load(true);

            Run(null, form =>
            {
                answer = d => d.DialogResult = DialogResult.No;
                form.RemoveStyleFile(file, MiniId);
                Assert.True(File.Exists(file));

                answer = d => d.DialogResult = DialogResult.Yes;
                form.RemoveStyleFile(outside, OtherId);
                Assert.True(File.Exists(outside));
                form.RemoveStyleFile(file, MiniId);
                Assert.Empty(Listed(form, "collectionsListView"));
            });
            // Asked, asked and refused (a file outside the styles folder), asked.
            Assert.Equal(new[] { "StyleGuard", "StyleGuard", "StyleGuard", "StyleGuard" }, dialogs);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ActivationRequestIsRefusedAndCollectionStaysInactive()
        {
            Collection(dir, "keyed.styleguard", "Keyed", OtherId, license: "<ProductLicenses><License activationmode=\"WebService\"/></ProductLicenses>");
            UserSettings.Load(true);
            // A folder that is never created, so every request, the activation one included, is
            // answered 403.
            Serve(dir + "none");
            // The activation server's address is set through the Browser's internal
            // Settings.Default and its string indexer, pointing it at the local server's /activate
            // path.
            var settings = typeof(BrowseCollections).Assembly.GetType("PrivoLix.StyleGuard.Browser.Properties.Settings").GetProperty("Default").GetValue(null);
            settings.GetType().GetProperty("Item", new[] { typeof(string) }).SetValue(settings, url + "activate", new object[] { "StyleGuard_Browser_ActivationServer_URLReference2" });
            var refused = false;

            // The no-proxy dialog shows the activation address; the user opens it and gets a refusal, so no result comes back.
            Run(null, form =>
            {
                answer = d =>
                {
                    try { new WebClient().DownloadString(d.Controls["urlTextBox"].Text); }
                    catch (WebException ex) { refused = ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden; }
                    Click(d.Controls["cancelButton"]);
                };
                form.ActivateCollection(OtherId, true);
            });
            Assert.True(refused);
            Assert.Equal(new[] { "StyleGuard Activation" }, dialogs);
            // The activation request reached the local server with an empty token.
            Assert.Contains("/activate?token=&website=true", requests);
            Assert.False(UserSettings.AllUserStyleCollections.Single().Activated);
            // No value is stored under the collection's file name.
            Assert.Equal("", StyleGuardSystem.GetRegistryValue("keyed.styleguard"));
        }

        [Fact]
        public void WindowButtonsMinimiseMaximiseAndClose()
        {
            // Xvfb runs no window manager to carry a request out, so the state a button asks for is read from the form.
            var requested = typeof(Form).GetField("window_state", Private);
            Run(null, form =>
            {
                Click(Find<PictureBox>(form, "minButton"));
                Assert.Equal(FormWindowState.Minimized, requested.GetValue(form));
                Click(Find<PictureBox>(form, "maxButton"));
                Assert.Equal(FormWindowState.Maximized, requested.GetValue(form));
                Click(Find<PictureBox>(form, "closeButton"));
                // The close button disposes the form while Run's using block still holds it, so
                // that block's Dispose runs on a form already disposed.
                Assert.True(form.IsDisposed);
            });
            Assert.Empty(dialogs);
        }
    }
}
