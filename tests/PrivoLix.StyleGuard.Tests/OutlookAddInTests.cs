/*
 * Drives the Outlook add-in through compose mails. Start points the add-in at the Data folder and
 * loads the mini collection. It then starts ThisAddIn and opens an inspector whose wrapper control
 * is the pane under test. Scanning happens on a timer, so tests wait with Pump. Dispose shuts the
 * add-in down after every test, which leaves the next Start free to begin again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using PrivoLix.StyleGuard.Core;
using PrivoLix.StyleGuard.Outlook;
using Xunit;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using OlBodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat;
using OlInspectorClose = Microsoft.Office.Interop.Outlook.OlInspectorClose;
using OutlookGlobals = PrivoLix.StyleGuard.Outlook.Globals;
using OutlookAddIn = PrivoLix.StyleGuard.Outlook.StyleGuard;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace PrivoLix.StyleGuard.Tests
{
    /// <summary>
    /// The Outlook add-in over the Outlook and Word stand-ins: each test starts it, opens a compose mail the
    /// way Outlook would, pumps the message loop for its timer, and calls the pane as its pages do.
    /// </summary>
    public class OutlookAddInTests : IDisposable
    {
        // A reply: the quoted message's header block ("From:" ... manual line break "Sent:" ...) is not checked.
        private const string Reply = "The colour of the sky is grey.\rFrom: Ann\vSent: Monday\vSubject: grey colour\rIt was grey.\r";
        /// <summary>
        /// _dir is where Preferences.xml is written; _inspector, _doc and _pane belong to the mail
        /// opened by Start.
        /// </summary>
        private string _dir;
        private Inspector _inspector;
        private Document _doc;
        private OutlookAddIn _pane;

        private void Start(OlBodyFormat format = OlBodyFormat.olFormatHTML)
        {
            _dir = TestFiles.UseNewFolder();
            Settings.CurrentAppType = ApplicationType.Outlook;
            // DataPath ends with a directory separator because it names a folder.
            StyleGuardSystem.SetAppRegistryValue("DataPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data") + Path.DirectorySeparatorChar);
            // XML-node tagging, so the tags show up in _doc.XMLNodes for TaggedTexts.
            UserSettings.TaggingModePreference = TaggingMode.XmlNodes;
            UserSettings.ShowIssues = true;
            TestFiles.LoadMini(_dir);
            var outlook = new OutlookApplication();
            // Outlook's UI thread already pumps messages when add-ins start; under Mono a timer started on a thread
            // with no message queue yet never ticks.
            System.Windows.Forms.Application.DoEvents();
            new ThisAddIn(outlook).Startup();
            // The Reply body holds three checkable matches: colour and grey in the first line, and
            // grey in the last; the quoted header line is skipped.
            _inspector = outlook.Inspectors.Add(new MailItem { BodyFormat = format, Body = Reply });
            _doc = (Document)_inspector.WordEditor;
            // One inspector is open, so exactly one wrapper exists.
            _pane = OutlookGlobals.ThisAddIn.InspectorWrappers.Single().Control;
        }

        public void Dispose()
        {
            OutlookGlobals.ThisAddIn.Shutdown();
        }

        private static void Pump(Func<bool> done)
        {
            // Pump returns as soon as done() holds and gives up after 20 seconds. The final assert
            // fails the test on timeout instead of letting it hang.
            var end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        private string Matches
        {
            // The match count is read from the pane's status strip label.
            get { return _pane.Controls.OfType<StatusStrip>().Single().Items["ToolStripMatchesLabel"].Text; }
        }

        private string[] TaggedTexts()
        {
            return _doc.XMLNodes.Cast<XMLNode>().Select(n => n.Range.Text).ToArray();
        }

        private void StartScanned()
        {
            Start();
            // Three tags: colour and grey in the first line, and grey in the last.
            Pump(() => _pane.ProcessDocument.GetTotalCurrentTagCount() == 3);
        }

        [Fact]
        public void ComposeMailIsScannedAndQuotedHeaderSkipped()
        {
            Start();
            Assert.Contains("<title>Welcome</title>", _pane.PanelText);
            Assert.Contains("Version " + OutlookGlobals.ThisAddIn.StyleGuardAppVersion, _pane.PanelText);

            Pump(() => _pane.ProcessDocument.GetTotalCurrentTagCount() == 3);
            Assert.Equal(new[] { "colour", "grey", "grey" }, TaggedTexts());
            // Tagging leaves the mail text unchanged.
            Assert.Equal(Reply, _doc.Content.Text);

            // A second mail; the first is closed, then the second edited: it goes on being scanned.
            var other = (Document)OutlookGlobals.ThisAddIn.Application.Inspectors.Add(new MailItem { HTMLBody = "<p>A colour.</p>" }).WordEditor;
            // Index 1 because the first mail is still open at this point.
            var otherPane = OutlookGlobals.ThisAddIn.InspectorWrappers[1].Control;
            Pump(() => otherPane.ProcessDocument.GetTotalCurrentTagCount() == 1);
            _inspector.Close(OlInspectorClose.olDiscard);
            // Closing the first inspector removes its tags and its wrapper, leaving only the
            // second pane.
            Assert.Equal(0, _doc.XMLNodes.Count);
            Assert.Same(otherPane, OutlookGlobals.ThisAddIn.InspectorWrappers.Single().Control);
            other.Content.Text = "A grey colour.\r";
            // "A grey colour." gives grey and colour, two tags, once the pane has rescanned after
            // the edit.
            Pump(() => otherPane.ProcessDocument.GetTotalCurrentTagCount() == 2);
        }

        [Fact]
        public void PlainTextMailIsReportedUnscannable()
        {
            Start(OlBodyFormat.olFormatPlain);
            Pump(() => _pane.PanelText.Contains("Unable to Scan Message"));

            // A plain-text mail gets this message in the pane and no tags at all.
            Assert.Contains("must be in HTML format", _pane.PanelText);
            Assert.Equal(0, _doc.XMLNodes.Count);
        }

        [Fact]
        public void ApplyAndIgnoreChangeTheMailAndAddCommentIsRefused()
        {
            StartScanned();
            // FirstMatch shows the first match page; for Outlook it offers ignore but no
            // add-comment action.
            _pane.FirstMatch();
            Assert.Contains("window.external.IgnoreMatch(", _pane.PanelText);
            Assert.DoesNotContain("window.external.AddComment(", _pane.PanelText);
            _pane.ApplyMatch(_pane.GetCurrentMatchId());
            // Applying the first match replaced "colour" with "color" in the mail.
            Assert.StartsWith("The color of the sky is grey.", _doc.Content.Text);

            _pane.NextMatch();
            var id = _pane.GetCurrentMatchId();
            // Calling AddComment directly, not through the page, is still refused, and no comment
            // is added.
            var refused = Assert.Throws<InvalidOperationException>(() => _pane.AddComment(id, false));
            Assert.Equal("This operation is not allowed for Outlook", refused.Message);
            Assert.Equal(0, _doc.Content.Comments.Count);

            _pane.IgnoreMatch(id);
            // Ignoring the grey match clears both grey tags; colour was already applied, so no
            // tags remain.
            Assert.Equal("Matches: 0", Matches);
            Assert.Equal(0, _doc.XMLNodes.Count);
        }

        [Fact]
        public void ChangeTaggingModesSwitchesThroughThisAddInAndSavesPreference()
        {
            StartScanned();
            // Switching modes removes the XML tags, saves the mode to Preferences.xml and rescans
            // with bookmarks.
            _pane.ChangeTaggingModes(TaggingMode.Bookmarks);

            Assert.True(OutlookGlobals.ThisAddIn.UseBookmarkTagging);
            Assert.Equal(0, _doc.XMLNodes.Count);
            Assert.Contains("taggingmode=\"Bookmarks\"", File.ReadAllText(_dir + "Preferences.xml"));
            Pump(() => _pane.ProcessDocument.GetTotalCurrentTagCount() == 3);
            // Tag bookmarks are hidden bookmarks, so ShowHidden is set before they are counted.
            _doc.Bookmarks.ShowHidden = true;
            Assert.Equal(3, _doc.Bookmarks.Count);

            _pane.ChangeTaggingModes(TaggingMode.XmlNodes);
            Assert.False(OutlookGlobals.ThisAddIn.UseBookmarkTagging);
            // Switching back removes the bookmarks again before XML tags are rebuilt.
            Assert.Equal(0, _doc.Bookmarks.Count);
            Assert.Contains("taggingmode=\"XmlNodes\"", File.ReadAllText(_dir + "Preferences.xml"));
            Pump(() => TaggedTexts().Length == 3);
        }
    }
}
