/*
 * Tests the Word add-in end to end. Start resets the folder, loads a collection, opens a Word
 * Application with a document holding Text, runs ThisAddIn.Startup and takes the pane created for
 * that document. Each test then calls the pane's public methods and uses Pump to wait for the
 * timer-driven scan. Assertions check the status label, the pane's HTML, the document text and its
 * XML nodes, bookmarks or comments. Dispose calls Shutdown after every test, so each test starts
 * from a fresh add-in.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using PrivoLix.StyleGuard.Core;
using PrivoLix.StyleGuard.Globals;
using PrivoLix.StyleGuard.UI;
using Xunit;
using WordAddIn = PrivoLix.StyleGuard.StyleGuard;

namespace PrivoLix.StyleGuard.Tests
{
    /// <summary>
    /// The Word add-in over the Word stand-in: each test starts it on a document the way Word would,
    /// pumps the message loop for its timer, and calls the pane as its pages do through window.external.
    /// </summary>
    public class WordAddInTests : IDisposable
    {
        /// <summary>
        /// Holds two "colour" and two "grey", giving four matches, in 14 words; \r is Word's
        /// paragraph mark.
        /// </summary>
        private const string Text = "The colour of the sky is grey.\rIt was grey and the colour faded.\r";
        /// <summary>
        /// Id of the gray style's regular-expression rule in MiniStyles.
        /// </summary>
        private const string GrayRule = "6f1c2a53-0000-4000-8000-000000000021";
        private string _dir;
        private Microsoft.Office.Interop.Word.Application _word;
        private Document _doc;
        private WordAddIn _pane;

        /// <summary>
        /// A given beforeStart replaces LoadMini so a test can install its own collection.
        /// activeText adds a second document after _doc.
        /// </summary>
        private void Start(Action beforeStart = null, string activeText = null)
        {
            _dir = TestFiles.UseNewFolder();
            // These settings are made before Startup; the tests rely on them to get XML-node
            // tagging and issue display from the first scan onward.
            Settings.CurrentAppType = ApplicationType.Word;
            StyleGuardSystem.SetAppRegistryValue("DataPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data") + Path.DirectorySeparatorChar);
            UserSettings.TaggingModePreference = TaggingMode.XmlNodes;
            UserSettings.ShowIssues = true;
            if (beforeStart != null) beforeStart();
            else TestFiles.LoadMini(_dir);
            _word = new Microsoft.Office.Interop.Word.Application();
            _doc = _word.Documents.Add();
            _doc.Content.Text = Text;
            if (activeText != null) _word.Documents.Add().Content.Text = activeText;
            ThisAddIn.Startup(_word);
            // The pane is looked up by _doc, the first document, even when a second one was added
            // after it.
            _pane = (WordAddIn)ThisAddIn.CustomTaskPanes[_doc].Control;
        }

        public void Dispose()
        {
            ThisAddIn.Shutdown();
        }

        /// <summary>
        /// Polls every 10 ms for up to 20 seconds. DoEvents lets WinForms timer ticks run on this
        /// thread. The final assert rechecks the condition and reports the status label text on
        /// failure.
        /// </summary>
        private void Pump(Func<bool> done)
        {
            var end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done(), Matches);
        }

        private string Matches
        {
            get { return _pane.Controls.OfType<StatusStrip>().Single().Items["ToolStripMatchesLabel"].Text; }
        }

        private bool Counted(int matches)
        {
            // Accepts both label forms: "Matches: 4", or "Match: 2/4", which ends with "/4".
            return Matches == "Matches: " + matches || Matches.EndsWith("/" + matches);
        }

        // A control's bounds in the pane's coordinates.
        private Rectangle InPane(string name)
        {
            var control = _pane.Controls.Find(name, true).Single();
            var bounds = control.Bounds;
            // Adds each container's location while walking up to the pane, turning the control's
            // parent-relative bounds into pane coordinates.
            for (var parent = control.Parent; parent != _pane; parent = parent.Parent) bounds.Offset(parent.Location);
            return bounds;
        }

        private string Preferences
        {
            // Relies on the trailing separator UseNewFolder puts on _dir.
            get { return File.ReadAllText(_dir + "Preferences.xml"); }
        }

        private string MatchedText()
        {
            var pd = _pane.ProcessDocument;
            // Reads the document text between the current match's start and end, showing which
            // word the pane has selected.
            return _doc.Range(pd.CurMatchRangeStart, pd.CurMatchRangeEnd).Text;
        }

        private void StartScanned()
        {
            Start();
            // Waits until all four matches in Text have been counted.
            Pump(() => Counted(4));
        }

        [Fact]
        public void StartShowsWelcomeThenTimerScansAndCountsMatches()
        {
            Start();
            Assert.Contains("<title>Welcome</title>", _pane.PanelText);
            Assert.Contains("Version " + ThisAddIn.StyleGuardAppVersion, _pane.PanelText);
            var page = InPane("MainBrowser");
            var strip = InPane("StatusBarStrip");
            // The page and the status strip must both be visible, must not overlap, and must fit
            // inside the pane.
            Assert.True(page.Height > 0 && strip.Height > 0, page + " " + strip);
            Assert.False(page.IntersectsWith(strip), page + " " + strip);
            Assert.True(_pane.ClientRectangle.Contains(page) && _pane.ClientRectangle.Contains(strip), page + " " + strip);

            // Once scanned, the pane shows the last of the four matches with its proposed change.
            Pump(() => Matches == "Match: 4/4");
            Assert.Equal(4, _doc.XMLNodes.Count);
            Assert.Contains("Proposed Change:", _pane.PanelText);
            Assert.Contains("Replace</b> <i>colour</i> with <i>color</i>", _pane.PanelText);
            _pane.ShowHelp();
            // The help element must get a positive pixel height.
            Assert.Matches("id=\"help\" style=\"height:[1-9][0-9]*px", _pane.PanelText);
        }

        [Fact]
        public void SummaryPageGivesWordCountStylesAndRules()
        {
            StartScanned();
            _pane.ShowSummaryPage(0);

            Assert.Contains("Word count: 14", _pane.PanelText);
            Assert.Contains("Styles checked: 2", _pane.PanelText);
            Assert.Contains("Rules checked: 3", _pane.PanelText);
            Assert.Contains("window.external.NextMatch()", _pane.PanelText);
        }

        [Fact]
        public void NavigationMovesFromTagToTag()
        {
            StartScanned();

            // In document order the matches are colour, grey, grey, colour. So First gives colour,
            // Next gives grey at 2/4, Last gives the second colour, and Previous gives grey at
            // 3/4.
            _pane.FirstMatch();
            Assert.Equal("colour", MatchedText());
            _pane.NextMatch();
            Assert.Equal("grey", MatchedText());
            Assert.Equal("Match: 2/4", Matches);
            _pane.LastMatch();
            Assert.Equal("colour", MatchedText());
            _pane.PreviousMatch();
            Assert.Equal("grey", MatchedText());
            Assert.Equal("Match: 3/4", Matches);
        }

        [Fact]
        public void ApplyApplyAllIgnoreAndCommentChangeTheDocument()
        {
            StartScanned();
            _pane.FirstMatch();
            // Applying the first match turns it into "color". ApplyMatchAll on a grey then
            // replaces both greys, leaving only the second colour, which is then commented on and
            // ignored, leaving no tags.
            _pane.ApplyMatch(_pane.GetCurrentMatchId());
            Assert.StartsWith("The color of the sky is grey.", _doc.Content.Text);

            _pane.NextMatch();
            _pane.ApplyMatchAll(_pane.GetCurrentMatchId());
            Assert.Equal("The color of the sky is gray.\rIt was gray and the colour faded.\r", _doc.Content.Text);
            Assert.Equal("Matches: 1", Matches);

            _pane.LastMatch();
            _pane.AddComment(_pane.GetCurrentMatchId(), false);
            Assert.Equal("colour", _doc.Content.Comments.Cast<Comment>().Single().Scope.Text);

            _pane.IgnoreMatch(_pane.GetCurrentMatchId());
            Assert.Equal("Matches: 0", Matches);
            Assert.Equal(0, _doc.XMLNodes.Count);
        }

        [Fact]
        public void StyleIndexSearchRelatedStyleAndBack()
        {
            StartScanned();
            var search = _pane.Controls.Find("SearchBox", true).OfType<TextBox>().Single();
            search.Text = "gray";
            // OnKeyDown is protected, so reflection sends the Return key straight to the search
            // box without needing focus.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(search, new object[] { new KeyEventArgs(Keys.Return) });
            Assert.Contains("Use <span style='font-weight: 700; background-color: #ccdeee'>gray</span>", _pane.PanelText);
            // The first page shown has no history link yet.
            Assert.DoesNotContain("ShowHistoryEntry", _pane.PanelText);

            // Opens the index at chapter "C", which holds the colour style.
            _pane.ShowStyleByName("", "C", "C");
            Assert.Contains("Use {color}", _pane.PanelText);
            Assert.Contains("<div class='indexSelectedItem'>C</div>", _pane.PanelText);

            // Follows the same target as the colour style's Link; this adds a history link that
            // ShowHistoryEntry then uses to go back to colour.
            _pane.ShowStyleBySourceID("", "", "src-gray");
            Assert.Contains("Use gray", _pane.PanelText);
            Assert.Contains("window.external.ShowHistoryEntry()", _pane.PanelText);

            _pane.ShowHistoryEntry();
            Assert.Contains("Use {color}", _pane.PanelText);
            Assert.DoesNotContain("Use gray", _pane.PanelText);
        }

        [Fact]
        public void HelpPageAndHelpTopicDialogs()
        {
            StartScanned();
            _pane.ShowHelp();
            Assert.Contains("StyleGuard Help", _pane.PanelText);

            var shown = new System.Collections.Generic.List<string>();
            // The WinForms timer ticks on this thread even while a dialog is shown, so it records
            // and closes each open HelpTopic. The three calls must yield exactly these two titles,
            // in order.
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                foreach (var dialog in System.Windows.Forms.Application.OpenForms.OfType<HelpTopic>().ToList())
                {
                    shown.Add(dialog.Text);
                    dialog.Close();
                }
            };
            closer.Start();
            _pane.DisplayHelpTopic("1");
            _pane.DisplayHelpTopic("NoCollections");
            _pane.DisplayHelpTopic("3");
            closer.Stop();

            Assert.Equal(new[] { "StyleGuard Help - No Style Collections Enabled.", "StyleGuard Help - No Style Collections Installed." }, shown);
        }

        [Fact]
        public void ChangeTaggingModeRestartsInBookmarksAndSavesPreference()
        {
            StartScanned();
            _pane.ChangeTaggingModes(TaggingMode.Bookmarks);

            Assert.Equal(0, _doc.XMLNodes.Count);
            Assert.True(ThisAddIn.UseBookmarkTagging);
            Assert.Contains("taggingmode=\"Bookmarks\"", Preferences);
            // Waits for both the label and the tag count to reach 4 after the restart.
            Pump(() => Counted(4) && _pane.ProcessDocument.GetTotalCurrentTagCount() == 4);
            // Hidden bookmarks are only counted once ShowHidden is on.
            _doc.Bookmarks.ShowHidden = true;
            Assert.Equal(4, _doc.Bookmarks.Count);
            _pane.LastMatch();
            Assert.Equal("colour", MatchedText());
        }

        [Fact]
        public void SettingsAreSavedAndInvalidateDropsOneRulesTags()
        {
            StartScanned();
            // Each setting is written to Preferences.xml immediately.
            _pane.ShowInformationalStyles(true);
            _pane.ShowPotentialIssues(false);
            Assert.Contains("showinformationals=\"True\"", Preferences);
            Assert.Contains("showissues=\"False\"", Preferences);

            // Invalidating the gray rule drops both grey tags and leaves the two colour tags.
            _pane.Invalidate(GrayRule);
            Pump(() => Matches == "Matches: 2");
            Assert.Equal(2, _doc.XMLNodes.Count);
            Assert.Empty(_pane.ProcessDocument.GetTagsByRuleID(GrayRule));
        }

        [Fact]
        public void OnlineLicenceCheckAtStartLeavesCollectionNotActivated()
        {
            // A WebService license with a far expiry, bound to this machine's name; an activation
            // code is stored under the collection's file name.
            const string licence = "<ProductLicenses><License activationmode=\"WebService\" exprdate=\"12/31/2099\" machine=\"{0}\"/></ProductLicenses>";
            Start(beforeStart: () =>
            {
                TestFiles.WriteCollection(_dir, "paid.styleguard", licenseXml: string.Format(licence, Environment.MachineName));
                StyleGuardSystem.SetRegistryValue("paid.styleguard", "AC-1234");
                UserSettings.Load(true);
                Assert.True(UserSettings.AllUserStyleCollections.Single().Activated);
            });

            // Inside beforeStart the collection was activated. After Startup it is neither
            // activated nor enabled, its stored code is empty, and the scan finds no matches.
            var collection = UserSettings.AllUserStyleCollections.Single();
            Assert.False(collection.Activated);
            Assert.False(collection.Enabled);
            Assert.Equal("", StyleGuardSystem.GetRegistryValue("paid.styleguard"));
            Pump(() => Matches == "Matches: 0");
        }

        [Fact]
        public void EditIsRescannedAndSelectionShowsNearestMatch()
        {
            StartScanned();
            // Replacing "The" with "A grey" adds a fifth match at the start.
            _doc.Range(0, 3).Text = "A grey";
            Pump(() => Counted(5));

            // The selection falls just before the end of the text, where the nearest match is the
            // last colour, numbered 5 of 5.
            _doc.Range(_doc.Content.End - 2, _doc.Content.End - 2).Select();
            Assert.Equal("colour", MatchedText());
            Assert.Equal("Match: 5/5", Matches);
        }

        [Fact]
        public void EveryDocumentIsFullyTaggedAndALaterOneGetsItsPane()
        {
            // The first document is not the active one: its scan stops early while the active one is unscanned.
            Start(activeText: "A grey day.\r");
            var active = _word.ActiveDocument;
            // The first document ends with four tags and the active one with one.
            Pump(() => _doc.XMLNodes.Count == 4 && active.XMLNodes.Count == 1);

            var later = _word.Documents.Add();
            later.Content.Text = "Grey and grey.\r";
            // A document added after Startup must get its own pane and be tagged.
            Pump(() => ThisAddIn.CustomTaskPanes.ContainsKey(later) && later.XMLNodes.Count == 2);
        }

        [Fact]
        public void ClosingTheDocumentRemovesItsTagsAndPane()
        {
            StartScanned();
            // Closing removes the document's pane and its XML tags.
            _doc.Close();

            Assert.Empty(ThisAddIn.CustomTaskPanes);
            Assert.Equal(0, _doc.XMLNodes.Count);
        }
    }
}
