/*
 * Drives a Word task pane that scans a document for style-rule matches and shows them in an
 * embedded browser. A scan enters through ProcessWholeDocument and runs paragraph by paragraph
 * through a ProcessDocumentBase, which tags matches in the document and counts them. The browser
 * pages are built by filling HTML templates read from the data folder. Page script calls public
 * methods back through window.external, such as ApplyMatchAll, ShowStyleByName and
 * ShowHistoryEntry. Scanning, applying, ignoring and invalidating share one lock object. UI
 * updates that may come from a worker thread are routed through Invoke wrappers, each paired with
 * an underscore-prefixed method that does the work on the control's thread.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using PrivoLix.StyleGuard.Core;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Word.Application;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using PrivoLix.StyleGuard.UI.Properties;
using Microsoft.Office.Interop.Word;
using Dictionary = PrivoLix.StyleGuard.Core.Dictionary;
using Style = PrivoLix.StyleGuard.Core.Style;
using Image = System.Drawing.Image;
using System.Collections.Generic;
using System.Linq;

namespace PrivoLix.StyleGuard.UI
{
    [ComVisible(true)]
    public abstract partial class StyleGuardUserControlBase : UserControl
    {
        /// <summary>
        /// States passed to UpdateProgressStatus; only Paused, Running, Completed and HidePanel
        /// change anything in _UpdateProgressStatus, while Unknown and Init only make the matches
        /// label visible.
        /// </summary>
        public enum ProgressBarStatus
        {
            Unknown,
            Init,
            Running,
            Paused,
            Completed,
            HidePanel
        };

        /// <summary>
        /// Records what the browser pane currently shows. ShowStyleInformation matters most: while
        /// it is set, match details are not redrawn and the progress panel is not shown.
        /// </summary>
        public enum PanelDisplayType
        {
            None,
            Welcome,
            ShowHelp,
            ShowSummary,
            ShowStyleInformation,
            StyleDetails
        };

        /// <summary>
        /// Selects the action caption and the diff wording that _ShowMatchedIssue renders for a
        /// match. PriorSuggestion is never passed in by callers here; it is substituted for tags
        /// other than the current one.
        /// </summary>
        public enum MatchChangeType
        {
            Suggestion,
            PriorSuggestion,
            ChangeOne,
            ChangeAll,
            IgnoreOne,
            IgnoreAll,
            Comment
        };

        /// <summary>
        /// Pixels taken from the browser height to get the height passed to the style index
        /// template for its results area.
        /// </summary>
        private const int IndexCommandHeight = 105;

        /// <summary>
        /// The one lock shared by ProcessTaggedDocument (1 s timeout), ApplyMatch and ApplyMatchAll
        /// (3 s) and Invalidate (10 s), so tag edits and scans do not overlap.
        /// </summary>
        private readonly Object _sgLockHandle = new Object();
        public static volatile Range Hint;
        /// <summary>
        /// Documents whose Content.End reaches this many characters get a size message on the
        /// summary page; the Document constructor sets it to 500,000.
        /// </summary>
        public int MaxDocumentSizeInChar { get; set; }
        protected Document document { get; set; }
        protected StyleHistory StyleHistory { get; set; }
        protected PanelDisplayType CurrentPanelDisplay { get; set; }
        public ProcessDocumentBase ProcessDocument { get; protected set; }
        /// <summary>
        /// The last HTML written to the pane (the browser may have no engine to show it).
        /// </summary>
        public string PanelText { get; private set; }

        /// <summary>
        /// Undo count passed to the last completed scan; -1 means no scan has recorded one yet.
        /// ProcessWholeDocument compares against it while paused.
        /// </summary>
        private int _undoItemsLastTimeProcessWholeDocumentWasCalled = -1;
        public bool RescanNeeded;
        /// <summary>
        /// RescanNeeded is raised by ShowInformationalStyles and RescanRequestedByUser by
        /// RescanDocument; neither flag starts a scan in this class.
        /// </summary>
        public bool RescanRequestedByUser;

        /// <summary>
        /// Chooses which processor InitializeTaggingMode builds and which range collection
        /// (XMLNodes or Bookmarks) the revision pass of a scan walks.
        /// </summary>
        public TaggingMode DocumentTaggingMode = TaggingMode.XmlNodes;
        private MatchChangeType _curChangeType;
        /// <summary>
        /// Last tag shown by ShowMatchNearChange, kept so the same tag is not redrawn as the cursor
        /// moves within it.
        /// </summary>
        private object _lastNearest;
        /// <summary>
        /// Set by the Paused status and cleared by Running and Completed; a set flag stops the
        /// paragraph loop of a scan at the next paragraph.
        /// </summary>
        private bool _pauseProcessing;
        /// <summary>
        /// True once the user closes the progress panel; afterwards the panel is only shown by a
        /// forced ShowProgressBar call or by the status-bar toggle.
        /// </summary>
        private bool _userClosedProgressPanel;
        private static bool _matchShown;

        /// <summary>
        /// Set to true by ApplyMatch, ApplyMatchAll, IgnoreMatch and Invalidate before they take
        /// the shared lock or change tags.
        /// </summary>
        private volatile bool _abortProcessing;

        /// <summary>
        /// Hooks the concrete pane implements: undo bookkeeping, revision counts, active-document
        /// checks and the rescan text for the summary. IncrementUndoItems is also handed to the tag
        /// processor as a delegate.
        /// </summary>
        protected abstract int GetDocumentUndoItemCount();
        protected abstract void IncrementUndoItems(Document doc, int undoCount, bool updateLastDocumentText = false);
        protected abstract void UpdateLastDocumentText(Document document);
        protected abstract int GetRevisionCount(Document document);
        protected abstract void SetActiveDocumentSize(Document document);
        protected abstract bool IsCurrentProcessingDocumentClosing(Document document);
        protected abstract bool IsActiveDoc(Document document);
        protected abstract bool IsActiveDocSizeChanged();
        protected abstract void ResetContextMenu(Application application);
        protected abstract string GetRescanMessage(bool isScannable, bool isAutoScanEnabled);

        /// <summary>
        /// Leaves every control unset; InitializeComponent runs only in the Document overload
        /// below.
        /// </summary>
        protected StyleGuardUserControlBase()
        { }

        protected StyleGuardUserControlBase(Document doc)
        {
            // Controls must exist before the progress panel is moved and before any UI method is
            // used.
            InitializeComponent();
            MaxDocumentSizeInChar = 500000;
            document = doc;
            // Hide the progress panel below the visible area.
            ProgressInfoPanel.Top = 9999;
        }

        /// <summary>
        /// Builds the welcome page: a bold version line, then the info and update messages read
        /// from the application registry after UserSettings.UpdateInfoMessage runs. BlankPage
        /// receives the data path as {0}, "Welcome" as {1} and the messages as {2}. The browser is
        /// written directly, without the Invoke wrapper, so callers must already be on the
        /// control's thread.
        /// </summary>
        public void SetDefaultDisplay(string appVersion, string provisioningService)
        {
            string messages = string.Format("<b>Version {0}</b><br/><br/>", appVersion);
            UserSettings.UpdateInfoMessage();
            messages += StyleGuardSystem.GetAppRegistryValue("InfoMessage");
            messages += StyleGuardSystem.GetAppRegistryValue("UpdateMessage");
            MainBrowser.DocumentText = PanelText = string.Format(BlankPage, StyleGuardSystem.DataPath, "Welcome", messages);
            CurrentPanelDisplay = PanelDisplayType.Welcome;
        }

        protected virtual void StyleGuard_Load(Object sender, EventArgs e)
        {
            // Resets the issue caption to the current-matches wording; RescanDocument switches it
            // to the total-matches wording.
            IssueLabel.Text = Resources.IssueLabelCurrentMatches;
            //Always show
            ToolStripMatchesLabel.Visible = true;
            // Exposes this ComVisible control to page script, which is how the window.external
            // calls embedded in the generated HTML reach the public methods here.
            MainBrowser.ObjectForScripting = this;
            MainBrowser.AllowWebBrowserDrop = false;
            MainBrowser.IsWebBrowserContextMenuEnabled = false;
            // Scroll bars are turned on only when the browser engine's major version is below 8.
            MainBrowser.ScrollBarsEnabled = MainBrowser.Version.Major < 8;
            MainBrowser.ScriptErrorsSuppressed = true;

            CurrentPanelDisplay = PanelDisplayType.None;
        }

        /// <summary>
        /// Builds the tag processor for the chosen mode and gives it IncrementUndoItems so undo
        /// counts stay in step with its edits. Any mode other than XmlNodes or Bookmarks leaves
        /// ProcessDocument as it was.
        /// </summary>
        protected void InitializeTaggingMode(TaggingMode taggingMode)
        {
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, "Initialize Tagging Mode == " + taggingMode);
            DocumentTaggingMode = taggingMode;
            switch (DocumentTaggingMode)
            {
                case TaggingMode.XmlNodes:
                    ProcessDocument = new ProcessXmlNodeDocument(document)
                    {
                        IncrementUndoItemsDelegate = IncrementUndoItems
                    };
                    break;
                case TaggingMode.Bookmarks:
                    ProcessDocument = new ProcessBookmarkDocument(document)
                    {
                        IncrementUndoItemsDelegate = IncrementUndoItems
                    };
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each template getter reads its file from disk on every access, with no caching, by
        /// appending the file name directly to StyleGuardSystem.DataPath; a missing file throws
        /// from File.ReadAllText at the point of use. Most templates take the data path as {0}.
        /// </summary>
        protected virtual string BlankPage { get { return File.ReadAllText(StyleGuardSystem.DataPath + "BlankPage.html"); } }
        protected virtual string BlankTabPage { get { return File.ReadAllText(StyleGuardSystem.DataPath + "BlankTabPage.html"); } }
        protected virtual string BaseTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "BaseTemplate.html"); } }
        protected virtual string BaseTabTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "BaseTabTemplate.html"); } }
        protected virtual string StyleIndexTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "StyleIndexTemplate.html"); } }
        protected virtual string SummaryTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "SummaryTemplate.html"); } }
        protected virtual string ProcessingTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "ProcessingTemplate.html"); } }
        protected virtual string ItemSeperatorTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "ItemSeperatorTemplate.html"); } }
        protected virtual string ItemTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "ItemTemplate.html"); } }
        protected virtual string ItemNavTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "ItemNavTemplate.html"); } }
        protected virtual string ItemActionTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "ItemActionTemplate.html"); } }
        protected virtual string SuggestionTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "SuggestionTemplate.html"); } }
        protected virtual string AdditionalDescTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "AdditionalDescTemplate.html"); } }
        protected virtual string HelpFileContent { get { return File.ReadAllText(StyleGuardSystem.DataPath + "Help.html"); } }
        protected virtual string BoxTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "BoxTemplate.html"); } }
        protected virtual string ProgressInfoTemplate { get { return File.ReadAllText(StyleGuardSystem.DataPath + "ScanResultsTemplate.html"); } }

        /// <summary>
        /// Attempts to set the text of the task pane
        /// </summary>
        /// <param name="s"></param>
        private void SetText(string s)
        {
            // Replaces only the body's inner HTML, keeping the loaded page and its scripts and
            // styles. If no page or body is loaded yet, only PanelText changes. Any exception is
            // logged and swallowed, so callers never see a failed write.
            try
            {
                PanelText = s;
                // Locks on the browser control object itself, serialising this write with
                // SetDocumentText.
                lock (MainBrowser)
                {
                    if (this.MainBrowser.Document != null && this.MainBrowser.Document.Body != null)
                    {
                        this.MainBrowser.Document.Body.InnerHtml = s;
                    }
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "SetText was unable to update side panel", ex);
            }
        }

        /// <summary>
        /// Thread-safe setting of the task pane display
        /// </summary>
        /// <param name="s"></param>
        public delegate void SetBrowserTextDelegate(string s);

        /// <summary>
        /// Marshals to the control's thread with a blocking Invoke when called from a worker, then
        /// writes the body through SetText.
        /// </summary>
        private void DisplayPanelText(string s)
        {
            if (MainBrowser.InvokeRequired)
            {
                var myDelegate = new SetBrowserTextDelegate(SetText);
                Invoke(myDelegate, s);
                return;
            }
            SetText(s);
        }

        /// <summary>
        /// Attempts to set the text of the task pane
        /// </summary>
        /// <param name="s"></param>
        private void SetDocumentText(string s)
        {
            // Unlike SetText, assigns DocumentText, which loads a whole new page; used for the
            // tabbed layout that needs its own page shell.
            try
            {
                PanelText = s;
                lock (MainBrowser)
                {
                    this.MainBrowser.DocumentText = s;
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "SetDocumentText was unable to update side panel", ex);
            }
        }

        /// <summary>
        /// Thread-safe setting of the task pane display
        /// </summary>
        /// <param name="s"></param>
        public delegate void SetBrowserDocumentTextDelegate(string s);

        /// <summary>
        /// Same marshalling pattern as DisplayPanelText, but the write replaces the whole page
        /// through SetDocumentText.
        /// </summary>
        private void DisplayPanelDocumentText(string s)
        {
            if (MainBrowser.InvokeRequired)
            {
                var myDelegate = new SetBrowserDocumentTextDelegate(SetDocumentText);
                Invoke(myDelegate, s);
                return;
            }
            SetDocumentText(s);
        }

        /// <summary>
        /// Forwards to the processor; failures are logged so a bookmarking error never reaches the
        /// caller.
        /// </summary>
        private void BookmarkMatchLocations(String matchid)
        {
            try
            {
                ProcessDocument.BookmarkMatchLocations(matchid);
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In BookmarkMatchLocations: Failed to add bookmarks.", e);
            }
        }

        /// <summary>
        /// A negative distance selects the processor's default search distance. GetNearestTag takes
        /// the distance by ref and looks both ways from the location. A tag is redrawn only when it
        /// differs by reference from the last one shown. The result is true whenever a tag was
        /// found, even if it was not redrawn.
        /// </summary>
        private bool ShowMatchNearChange(int location, bool markup, int distance)
        {
            int d = distance < 0 ? ProcessDocument.DefaultTagSearchDistance : distance;
            object match = ProcessDocument.GetNearestTag(location, ref d, SearchDirection.BackwardAndForward);
            if (match != null)
            {
                if (_lastNearest == null || _lastNearest != match)
                {
                    _lastNearest = match;
                    ShowMatch(match, true);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits the filter on single spaces and requires every word to occur, case-insensitively,
        /// in the style's description or its name. Example: "passive voice" matches a style whose
        /// name holds "Passive" and whose description holds "voice". Two adjacent spaces give an
        /// empty word, which Contains always accepts.
        /// </summary>
        private static bool StyleMatchingFilter(Style style, string filter)
        {
            string[] filterArray = filter.Split(' ');
            foreach (String word in filterArray)
                if (!style.Description.ToLower().Contains(word.ToLower()) && !style.Name.ToLower().Contains(word.ToLower()))
                {
                    return false;
                }
            return true;
        }

        private static bool StyleDescriptionMatching(string description, string filter)
        {
            // Matches the escaped filter only where a word boundary precedes it, so "act" finds
            // "action" but not "react". There is no trailing boundary and the match is
            // case-sensitive.
            string p = string.Format(@"\b{0}", Regex.Escape(filter));
            return Regex.Matches(description, p).Count > 0;
        }

        /// <summary>
        /// Renders one style as a block of ItemSeperatorTemplate. The template gets the data path,
        /// the heading, the collection name, the category, the description, the importance times
        /// ten (7 becomes 70), the logo, a status line and a text colour: dark for enabled styles,
        /// grey otherwise.
        /// </summary>
        private string StyleToHtml(Style style, string prev, string next, RuleCategory category, string highlightWord, bool showBar)
        {
            // The formatted description may carry {0}, which becomes the data path, for image or
            // link paths.
            string descParagraph = string.Format(style.FormattedDescription, StyleGuardSystem.DataPath);
            // Wraps each whole-word, case-insensitive occurrence of the highlight word in a bold
            // span with a blue background, keeping the text's own casing.
            if (!string.IsNullOrEmpty(highlightWord) && highlightWord != null)
                descParagraph = Regex.Replace(descParagraph, string.Format(@"(\b{0}\b)", Regex.Escape(highlightWord)), new MatchEvaluator(
                    match => @"<span style='font-weight: 700; background-color: #ccdeee'>" + Regex.Unescape(match.Groups[1].Value) + "</span>"),
                    RegexOptions.IgnoreCase);

            if (UserSettings.AllUserEnabledCustomNotes != null)
            {
                // Each enabled custom note for this style ID is prepended in turn, so when a style
                // has several notes the last one enumerated ends up on top.
                foreach (var customDesc in UserSettings.AllUserEnabledCustomNotes.Where(p => p.Key == style.ID).Select(p => p.Value))
                {
                    descParagraph = "<div id=\"flatbox\"><SMALL><B>Custom Note:</B></SMALL><BR><BR>" + customDesc + "</div><br>" + descParagraph;
                }
            }
            // The collection name is shown unless a rule below replaces it. The category check
            // runs last, so a style both under the importance threshold and in a disabled category
            // shows the category reason.
            string disabledReason = style.ParentCollection.Name;
            if (style.Importance < UserSettings.Importance)
            {
                disabledReason = "This style is inactive because the priority is below your setting";
            }
            if (!style.ParentCollection.CategoryList[style.Category])
            {
                disabledReason = "This style is inactive because its category is disabled";
            }
            var heading = style.Name;
            // prev is prepended to the name and next appended, letting callers add markup around
            // the heading.
            if (!string.IsNullOrEmpty(prev)) heading = prev + heading;
            if (!string.IsNullOrEmpty(next)) heading += next;

            return string.Format(ItemSeperatorTemplate, StyleGuardSystem.DataPath, heading,
                style.ParentCollection.Name,
                style.Category, descParagraph, style.Importance * 10,
                style.ParentCollection.LogoFileRuntime, disabledReason,
                style.Enabled ? "#333333" : "#777777");
        }

        /// <summary>
        /// Scans a span of the document under the shared lock and returns the document text it
        /// covered. The span is clamped, existing tags in it are cleared, and with revisions it is
        /// widened to cover the edited text. Each paragraph is then handed to the processor until
        /// the span ends, a pause is requested, or the active-document check trips. The returned
        /// string carries the text before the first processed paragraph, every paragraph walked,
        /// and, when the span reached its end, the text after the last paragraph. If the lock is
        /// not obtained within one second, documentText cut at start is returned (or null when it
        /// is empty or not longer than start).
        /// </summary>
        private String ProcessTaggedDocument(int startIn, int endIn, String documentText, bool openNewDocument, int undoItems, bool hasRevisions)
        {
            String processTexts = null;
            int start = startIn;
            int end = endIn;
            var procDocStartTime = DateTime.Now;
            int rulesCount = -1;
            int processedTextLength = 0;
            Range docRange;

            IList<Object> matchesToDelete = null;
            var procPos = 0;

            using (LockHolder<Object> lockObj = new LockHolder<Object>(_sgLockHandle, 1000))
            {
                if (lockObj.LockSuccessful)
                {
                    try
                    {
                        // Zeroes the issue and processed counts and clears the message before the
                        // new counts are posted.
                        ResetProgressInfo();

                        rulesCount = Dictionary.EnabledRulesCount();
                        UpdateProgressInfo(rulesCount: rulesCount);
                        UpdateProgressStatus(ProgressBarStatus.Running);


                        // Clamps to the document: start is at least 0 and end at most Content.End
                        // - 1. Example: start -5 and end 900 in a 600-position document give range
                        // 0 to 599.
                        int docRangeStart = Math.Max(0, start);
                        int docRangeEnd = Math.Min(document.Content.End - 1, end);
                        docRange = document.Range(docRangeStart, docRangeEnd);

                        // Clear existing match data within the processing range
                        ProcessDocument.AnalyzeExistingTagsForRange(ref start, ref end, ref docRangeStart, ref docRangeEnd, out matchesToDelete, out procPos);
                        // Tags reported for the range are deleted before scanning so matches in
                        // re-scanned text are not counted twice.
                        if (matchesToDelete.Count > 0)
                        {
                            UpdateProgressInfo("Checking existing matches ...");
                            ProcessDocument.DeleteTags(matchesToDelete.ToList());
                            matchesToDelete.Clear();
                            UpdateProgressInfo(message: string.Empty);
                        }
                        UpdateProgressInfo(issueCount: ProcessDocument.GetTotalCurrentTagCount());

                        if (!_userClosedProgressPanel)
                        {
                            ShowProgressBar(true, false);
                        }

                        var totalRangeStart = Math.Max(start, docRangeStart);
                        // The working range starts at the later start and ends at the farther end,
                        // but never past Content.End - 1.
                        var totalRangeEnd = Math.Min(Math.Max(end, docRangeEnd), document.Content.End - 1);
                        docRange = document.Range(totalRangeStart, totalRangeEnd);

                        // With tracked revisions the visible text can differ from the range, so
                        // the range end is found again by searching for the last edited text.
                        if (hasRevisions)
                        {
                            var origDocRangeStart = docRange.Start;
                            var origDocRangeEnd = docRange.End;
                            StyleGuardTrace.Log(StyleGuardTraceType.Informational, string.Format("\t++ In ProcessTaggedDocument: start = {0}, end = {1},  document.Text content = -->{2}<--\n",
                                startIn, endIn, documentText.Substring(startIn, Math.Min(endIn, documentText.Length) - startIn)));

                            var findRange = docRange.Duplicate;
                            // When endIn is over 100, the search text is the last 100 characters
                            // before endIn, and the search starts 101 positions before the range
                            // end. Example: endIn 250 searches for characters 150 to 249.
                            // Otherwise it searches for all text up to endIn from the document
                            // start.
                            if (endIn > 100)
                            {
                                findRange.Start = docRange.End - 100 - 1;
                                findRange.Find.Text = documentText.Substring(Math.Min(documentText.Length, endIn) - 100, 100);
                            }
                            else
                            {
                                findRange.Start = 0;
                                findRange.Find.Text = documentText.Substring(0, Math.Min(documentText.Length, endIn));
                            }
                            findRange.End = document.Content.End - 1;
                            findRange.Find.ClearFormatting();
                            findRange.Find.Replacement.ClearFormatting();
                            findRange.Find.Wrap = WdFindWrap.wdFindStop;
                            findRange.Find.MatchCase = true;
                            findRange.Find.Forward = true;
                            // Find and Execute must be done this way due to a bug in Microsoft Office
                            object m = Type.Missing;
                            object matchCase = true;
                            object n = Type.Missing;
                            object mark = false;
                            object o = Type.Missing;
                            object p = Type.Missing;
                            object q = Type.Missing;
                            object r = Type.Missing;
                            object s = Type.Missing;
                            object t = Type.Missing;
                            object u = Type.Missing;
                            object v = Type.Missing;
                            object w = Type.Missing;
                            object x = Type.Missing;
                            object y = Type.Missing;
                            // A match moves the range end to the end of the found text. If the
                            // found text is null the range returns to its old bounds, and for an
                            // end below 100 the found end is capped at end + 300. With no match
                            // the range is widened by 300 positions.
                            if (findRange.Find.Execute(ref m, ref matchCase, ref n, ref mark, ref o, ref p, ref q, ref r, ref s, ref t, ref u, ref v, ref w, ref x, ref y))
                            {
                                if (findRange.Text == null)
                                {
                                    findRange.Start = origDocRangeStart;
                                    findRange.End = origDocRangeEnd;
                                }
                                else
                                {
                                    if (end < 100 && findRange.End > end + 300)
                                    {
                                        findRange.End = Math.Min(end + 300, document.Content.End - 1);
                                    }
                                }

                                StyleGuardTrace.Log(StyleGuardTraceType.Error, string.Format("\t++ In ProcessTaggedDocument: Processing range changed from ({0}, {1}) to ({2}, {3})\n",
                                                docRange.Start, docRange.End, findRange.Start, findRange.End));
                                docRange.End = findRange.End;
                            }
                            else
                            {
                                docRange.End += 300;
                            }

                            // A second pass over the widened range collects tags whose matching
                            // text no longer equals the found text.
                            matchesToDelete.Clear();
                            IEnumerable enumerable = null;
                            switch (DocumentTaggingMode)
                            {
                                case TaggingMode.XmlNodes:
                                    enumerable = docRange.XMLNodes;
                                    break;
                                case TaggingMode.Bookmarks:
                                    enumerable = docRange.Bookmarks;
                                    break;
                                default:
                                    break;
                            }

                            if (enumerable != null)
                            {
                                foreach (var item in enumerable)
                                {
                                    IStyleGuardTag match = ProcessDocument.GetTag(item);
                                    // Tags are walked in collection order, so the walk stops at
                                    // the first null tag or the first tag starting at or past the
                                    // range end.
                                    if (match == null || match.Range.Start >= docRange.End)
                                    {
                                        break;
                                    }

                                    // Only SGTag and SGGlobalTag tags are candidates for
                                    // deletion.
                                    if (!((match.Name.StartsWith(TagType.SGTag.ToString()) || match.Name.StartsWith(TagType.SGGlobalTag.ToString()))))
                                    {
                                        continue;
                                    }

                                    // Only tags whose matching text differs from the found text
                                    // are removed.
                                    if (findRange.Text != match.GetMatchingText())
                                    {
                                        matchesToDelete.Add(match);
                                    }
                                }
                            }

                            if (matchesToDelete.Count > 0)
                            {
                                // Each deleted tag shifts the bounds: a tag starting before the
                                // range start pulls Start back one, otherwise it pulls End back
                                // one, and a tag ending inside the range pulls End back one more.
                                // Example: two tags wholly inside the range move End back by 4.
                                int startAdjust = 0, endAdjust = 0;
                                foreach (IStyleGuardTag tag in matchesToDelete)
                                {
                                    if (docRange.Start > tag.Range.Start)
                                    {
                                        startAdjust--;
                                    }
                                    else
                                    {
                                        endAdjust--;
                                    }
                                    if (docRange.End >= tag.Range.End)
                                    {
                                        endAdjust--;
                                    }
                                }

                                ProcessDocument.DeleteTags(matchesToDelete);
                                matchesToDelete.Clear();
                                docRange.Start += startAdjust;
                                docRange.End += endAdjust;
                            }
                        }

                        // Parse the document
                        Paragraph endParagraph = null;
                        // One millisecond, from TicksPerSecond / 1000. The time check matters only
                        // together with the two document checks.
                        var processTimeSpan = new TimeSpan(TimeSpan.TicksPerSecond / 1000);
                        var hasBeenProcessed = false;
                        // hasBeenProcessed is cleared at the start of each paragraph and set at
                        // its end, so after the loop it is true only when the last paragraph
                        // finished rather than breaking out.
                        foreach (Paragraph para in docRange.Paragraphs)
                        {
                            hasBeenProcessed = false;
                            // Stops when a millisecond has passed while another document is active
                            // and the active document's size changed, or when processing is
                            // paused.
                            if ((DateTime.Now - procDocStartTime >= processTimeSpan && !IsActiveDoc(document) && IsActiveDocSizeChanged()) || _pauseProcessing)
                            {
                                break;
                            }
                            var parRange = para.Range;
                            String paragraphText = Util.GetRangeText(document, parRange, true, hasRevisions);
                            // Skipped paragraphs are not tagged, but their text still joins
                            // processTexts and the processed count below.
                            if (!SkipProcessingText(paragraphText))
                            {
                                // Non-breaking spaces are turned into ordinary spaces before the
                                // rules see the text.
                                paragraphText = paragraphText.Replace('\u00A0', ' ');
                                ProcessDocument.ProcessRange(ref parRange, ref paragraphText, -1, hasRevisions);
                                // If the rule count was not known when the scan started, it is
                                // read again after the first paragraph has been processed.
                                if (rulesCount <= 0)
                                {
                                    rulesCount = Dictionary.EnabledRulesCount();
                                    UpdateProgressInfo(rulesCount: rulesCount);
                                }
                                // On the first processed paragraph that does not start at 0, the
                                // text from the document start up to it seeds the result, so the
                                // returned text lines up with document positions.
                                if (processTexts == null && parRange.Start > 0)
                                {
                                    object localOpt = 0;
                                    object parRangeStart = parRange.Start;
                                    Range textRange = document.Range(ref localOpt, ref parRangeStart);
                                    processTexts = Util.GetRangeText(document, textRange, true, hasRevisions);
                                }
                            }
                            endParagraph = para;

                            UpdateProgressInfo(issueCount: ProcessDocument.GetTotalCurrentTagCount());

                            processTexts += paragraphText;
                            processedTextLength += paragraphText.Length;
                            UpdateProgressInfo(processedCount: processedTextLength);
                            hasBeenProcessed = true;
                        }

                        // A scan counts as complete when the loop ran to the end, or when it broke
                        // but the last paragraph already reached the document end. A full loop
                        // also appends the text after the last paragraph.
                        var docCompleted = (hasBeenProcessed);
                        if (docCompleted)
                        {
                            if (endParagraph.Range.End < document.Content.End)
                            {
                                processTexts += Util.GetRangeText(document, document.Range(endParagraph.Range.End, document.Content.End - 1), true, hasRevisions);
                            }

                        }
                        else if (endParagraph != null && endParagraph.Range.End >= document.Content.End - 1)
                        {
                            docCompleted = true;
                        }

                        if (docCompleted)
                        {
                            // Document size and document-level matches are refreshed only for a
                            // complete scan; the processed count then becomes the length of the
                            // whole collected text.
                            SetActiveDocumentSize(document);
                            ProcessDocument.RebuildDocLevelMatchList();
                            StyleGuardTrace.Log(StyleGuardTraceType.Informational, string.Format("ProcessTaggedDocument: {0:N0} characters ({1:N2} seconds)", processedTextLength, (DateTime.Now - procDocStartTime).TotalSeconds));
                            UpdateProgressInfo(processedCount: processTexts.Length);
                        }

                        UpdateProgressInfo(issueCount: ProcessDocument.GetTotalCurrentTagCount());

                        // Recorded even for partial scans; ProcessWholeDocument compares the next
                        // call's undo count against it.
                        _undoItemsLastTimeProcessWholeDocumentWasCalled = undoItems;
                    }
                    catch (Exception ex)
                    {
                        StyleGuardTrace.Log(StyleGuardTraceType.Error, "Failed ProcessTaggedDocument", ex);
                        // On failure the summary is shown with the scan start as cursor, and the
                        // text gathered so far is returned.
                        ShowSummaryPage(start, true, true);
                        // Return what we've got so far...
                        return processTexts;
                    }
                    return processTexts;
                }
                else
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Warning, "In ProcessTaggedDocument: Failed to lockObj.\n");
                    return (!string.IsNullOrEmpty(documentText) && documentText.Length > start) ? documentText.Remove(start) : processTexts;
                }
            }
        }

        public String GetCurrentMatchId()
        {
            return ProcessDocument.CurMatchId;
        }

        /// <summary>
        /// While paused, a call with the same undo count as the last scan returns null without
        /// scanning. With a different count a notice is posted and the scan runs; its Running
        /// status clears the pause.
        /// </summary>
        public String ProcessWholeDocument(int startIn, int endIn, String documentText, bool openNewDocument, int undoItems, bool hasRevisions)
        {
            if (_pauseProcessing && undoItems == _undoItemsLastTimeProcessWholeDocumentWasCalled)
                return null;

            if (_pauseProcessing)
            {
                UpdateProgressInfo("Document changed. Auto rescan.");
            }

            return ProcessTaggedDocument(startIn, endIn, documentText, openNewDocument, undoItems, hasRevisions);
        }

        public void Reprocess()
        {
            // Only repaints the control; it does not rescan.
            base.Invalidate();
        }

        public void ShowInformationalStyles(bool enabled)
        {
            // Only this setting marks a rescan as needed; all three setters save settings with
            // false.
            RescanNeeded = true;
            UserSettings.ShowInformational = enabled;
            UserSettings.Save(false);
        }

        public void ShowPotentialIssues(bool enabled)
        {
            UserSettings.ShowIssues = enabled;
            UserSettings.Save(false);
        }

        public void MarkupWithBookmarks(bool enabled)
        {
            UserSettings.MarkupBookmark = enabled;
            UserSettings.Save(false);
        }

        /// <summary>
        /// Jumps to the first tag and returns focus to Word. Returns true even when no tag exists,
        /// in which case the summary page was shown; false only after an exception.
        /// </summary>
        public Boolean FirstMatch()
        {
            try
            {
                FindMatchByPosition(TagLocation.First);
                document.Application.ActiveWindow.SetFocus();
                return true;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Failed FirstMatch", ex);
            }
            return false;
        }

        public Boolean LastMatch()
        {
            try
            {
                FindMatchByPosition(TagLocation.Last);
                document.Application.ActiveWindow.SetFocus();
                return true;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Failed LastMatch", ex);
            }
            return false;
        }

        /// <summary>
        /// Skips XML siblings whose base name is not SGTag; returns null when none follows.
        /// PreviousSibling below does the same backwards.
        /// </summary>
        public XMLNode NextSibling(XMLNode node)
        {
            var next = node.NextSibling;
            while (next != null)
            {
                if (next.BaseName == TagType.SGTag.ToString()) break;
                next = next.NextSibling;
            }
            return next;
        }

        public XMLNode PreviousSibling(XMLNode node)
        {
            var prev = node.PreviousSibling;
            while (prev != null)
            {
                if (prev.BaseName == TagType.SGTag.ToString()) break;
                prev = prev.PreviousSibling;
            }
            return prev;
        }

        public void NextMatch()
        {
            FindMatch(SearchDirection.Forward);
        }

        /// <summary>
        /// The topic id is parsed case-insensitively against ShowHelpTopic; an unknown id is
        /// ignored without any message.
        /// </summary>
        public void DisplayHelpTopic(string topicId)
        {
            try
            {
                ShowHelpTopic helpTopic;
                if (Enum.TryParse(topicId, true, out helpTopic))
                {
                    Dialogs.ShowHelpDialog(helpTopic);
                }
            }
            catch (Exception)
            {
                StyleGuardTrace.Debug(StyleGuardTraceType.Informational, "Error processing help request.");
            }
        }

        public void PreviousMatch()
        {
            FindMatch(SearchDirection.Backward);
        }

        /// <summary>
        /// Searches from the current selection. With no tag in that direction the summary is shown
        /// instead; otherwise the match is displayed and the counter shows its index, for example
        /// "Match: 3/17".
        /// </summary>
        private void FindMatch(SearchDirection direction)
        {
            try
            {
                var match = ProcessDocument.FindNextTagByDirection(direction, GetActiveDocumentSelection(document));
                if (match == null)
                {
                    ShowSummaryPage(0);
                    return;
                }
                ShowMatchedIssue(match, MatchChangeType.Suggestion);
                var tagIndex = ProcessDocument.GetTagIndex(match);
                UpdateProgressInfo(string.Empty, issueCount: ProcessDocument.GetTotalCurrentTagCount(), currentIssueIndex: tagIndex);
                document.Application.ActiveWindow.SetFocus();
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Debug(StyleGuardTraceType.Informational, "FindMatch failed.", ex);
            }
        }

        /// <summary>
        /// Same flow as FindMatch but from a fixed location such as the first or last tag.
        /// Exceptions propagate to FirstMatch or LastMatch.
        /// </summary>
        private void FindMatchByPosition(TagLocation tagLocation)
        {
            var match = ProcessDocument.FindTagByLocation(tagLocation);
            if (match == null)
            {
                ShowSummaryPage(0);
                return;
            }
            ShowMatchedIssue(match, MatchChangeType.Suggestion);
            var tagIndex = ProcessDocument.GetTagIndex(match);
            UpdateProgressInfo(string.Empty, issueCount: ProcessDocument.GetTotalCurrentTagCount(), currentIssueIndex: tagIndex);
        }

        /// <summary>
        /// The inner try makes sure Word gets focus back even when adding the comment fails; the
        /// outer try covers a failure of that focus call. One undo item is counted per added
        /// comment.
        /// </summary>
        public virtual void AddComment(String matchid, Boolean moveToNext)
        {
            try
            {
                try
                {
                    var match = ProcessDocument.AddComment(matchid, moveToNext);
                    if (match != null)
                    {
                        IncrementUndoItems(document, 1);
                        ShowMatchedIssue(match, MatchChangeType.Comment);
                    }
                }
                catch (Exception ex)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleGuardControlBase - AddComment Failed", ex);
                }
                document.Application.ActiveWindow.SetFocus();
            }
            catch (Exception ex2)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleGuardControlBase - AddComment 2 Failed", ex2);
            }
        }

        public void ApplyMatch(String matchID)
        {
            Object matchedTag;
            IList<Object> matchesToDelete;
            try
            {
                try
                {
                    _abortProcessing = true;

                    // The result is shown before obsolete tags are deleted, under the scan lock as in
                    // ApplyMatchAll. The count is refreshed in finally, even after a failure.
                    using (var lockObj = new LockHolder<object>(_sgLockHandle, 3000))
                    {
                        // If the lock is not taken within 3 seconds nothing is applied, yet the
                        // finally still refreshes the count and focus returns to Word.
                        if (lockObj.LockSuccessful)
                        {
                            ProcessDocument.ApplyMatch(matchID, out matchedTag, out matchesToDelete);
                            if (matchedTag != null) ShowMatchedIssue(matchedTag, MatchChangeType.ChangeOne);
                            ProcessDocument.DeleteTags(matchesToDelete);
                        }
                    }
                }
                catch (Exception ex)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleGuardControlBase: ApplyMatch() Failed", ex);
                }
                finally
                {
                    UpdateProgressInfo(string.Empty, issueCount: ProcessDocument.GetTotalCurrentTagCount());
                }
                document.Application.ActiveWindow.SetFocus();
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleGuardControlBase: ApplyMatch() 2 Failed", ex);
            }
        }

        /// <summary>
        /// startScreenUpdating and startTrackChanges begin at -1 so the finally can run whether or
        /// not the lock was taken.
        /// </summary>
        public void ApplyMatchAll(String matchID)
        {
            int startScreenUpdating = -1, startTrackChanges = -1;
            Object matchedTag;
            IList<Object> matchesToDelete;
            try
            {
                try
                {
                    _abortProcessing = true;

                    using (var lockObj = new LockHolder<object>(_sgLockHandle, 3000))
                    {
                        if (lockObj.LockSuccessful)
                        {
                            ProcessDocument.ApplyMatchAll(matchID, out matchedTag, out matchesToDelete);
                            // ShowMatchedIssue returns at once on a null tag, so no null check is
                            // needed here.
                            ShowMatchedIssue(matchedTag, MatchChangeType.ChangeAll);

                            // Track changes is turned off only around deleting tags, after the
                            // replacements are made. The finally turns it back on; startScreenUpdating and
                            // startTrackChanges are still -1 if the lock was never taken.
                            Util.TemporaryDisableTrackChanges(document, out startScreenUpdating, out startTrackChanges);
                            ProcessDocument.DeleteTags(matchesToDelete);

                            // Do not reprocess the whole document
                            UpdateLastDocumentText(document);
                        }
                    }
                }
                catch (Exception ex)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleGuardControlBase: ApplyMatchAll() Failed", ex);
                }
                finally
                {
                    Util.ReenableTemporaryTrackChanges(document, startScreenUpdating, startTrackChanges);
                    UpdateProgressInfo(string.Empty, issueCount: ProcessDocument.GetTotalCurrentTagCount());
                }
                document.Application.ActiveWindow.SetFocus();
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleGuardControlBase: ApplyMatchAll() 2 Failed", ex);
            }
        }

        /// <summary>
        /// The tag is looked up before ignoring. When at least one match is ignored, the context
        /// menu is reset, the tag is shown as ignored for all instances, one undo item per ignored
        /// match is counted and the counter is refreshed. Nothing changes in the pane when none is
        /// ignored.
        /// </summary>
        public void IgnoreMatch(String matchid)
        {
            StyleRule ignoreRule;
            bool isContextSensitive;

            try
            {
                try
                {
                    _abortProcessing = true;
                    var match = ProcessDocument.GetTagByMatchID(matchid);
                    var numOfMatchesIgnored = ProcessDocument.IgnoreMatch(matchid, out ignoreRule, out isContextSensitive);
                    if (numOfMatchesIgnored > 0)
                    {
                        ResetContextMenu(document.Application);
                        if (match != null) ShowMatchedIssue(match, MatchChangeType.IgnoreAll);
                        IncrementUndoItems(document, numOfMatchesIgnored);

                        UpdateProgressInfo(string.Empty, issueCount: ProcessDocument.GetTotalCurrentTagCount());
                    }
                }
                catch (Exception ex)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleGuardControlBase: IgnoreMatch Failed", ex);
                }
                document.Application.ActiveWindow.SetFocus();
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleGuardControlBase: IgnoreMatch 2 Failed", ex);
            }
        }

        public void AddAutoCorrect(String matchindex)
        {
            throw new InvalidOperationException("Method is out of date...");
        }

        /// <summary>
        /// Optionally clears match bookmarks, then shows the tag as a plain suggestion.
        /// </summary>
        public void ShowMatch(Object tag, bool clearBookmarks)
        {
            if (clearBookmarks)
            {
                ProcessDocument.ClearAllMatchedBookmarks();
            }
            ShowMatchedIssue(tag, MatchChangeType.Suggestion);
        }

        public delegate void ShowMatchedIssueFunc(Object matchedTag, MatchChangeType changeType);

        /// <summary>
        /// Accepts either an IStyleGuardTag or a raw XML node or bookmark, which the processor
        /// converts; null does nothing. Calls from worker threads are re-invoked on the control's
        /// thread.
        /// </summary>
        public void ShowMatchedIssue(Object matchedTag, MatchChangeType changeType)
        {
            if (matchedTag == null) return;
            if (MainBrowser.InvokeRequired)
            {
                Invoke(new ShowMatchedIssueFunc(ShowMatchedIssue), matchedTag, changeType);
                return;
            }
            _ShowMatchedIssue(matchedTag as IStyleGuardTag ?? ProcessDocument.GetTag(matchedTag), changeType);
        }
        public abstract Selection GetActiveDocumentSelection(Document document);

        /// <summary>
        /// Looks for a tag near the selection start, the distance rule being that of
        /// ShowMatchNearChange.
        /// </summary>
        public Boolean ShowMatchNearSelection(Selection selection, int distance)
        {
            return ShowMatchNearChange(selection.Start, false, distance);
        }

        public void ShowHelp()
        {
            // Add our css and add html content that's wrapped in body tags.
            UpdateProgressStatus(ProgressBarStatus.HidePanel);
            // The help page is sized to the browser minus the progress panel; the template gets
            // the data path as {0} and that height as {1}.
            int contentHeight = MainBrowser.Height - ProgressInfoPanel.Height;
            string s = string.Format(HelpFileContent, StyleGuardSystem.DataPath, contentHeight);
            DisplayPanelText(s);
            CurrentPanelDisplay = PanelDisplayType.ShowHelp;
        }

        /// <summary>
        /// Builds the summary page: document name, word count, styles and rules checked, a status
        /// message, the rescan text and registry messages. The message follows the first case that
        /// holds: document too large, no style collections, not in a scan (counts and statistics),
        /// or in a scan (nothing added). cursor feeds the navigation bar only when there are
        /// issues.
        /// </summary>
        public void ShowSummaryPage(int cursor, bool isScannable = true, bool isAutoScanEnabled = true, bool inScan = false)
        {
            string msg = "";
            var aggregateIssuesCount = 0;
            const int viewportHeight = 100;
            var enabledStylesCount = 0;
            var enabledRulesCount = 0;

            var wordCount = "unknown";
            object includeFootnotesAndEndnotes = false;
            if (document != null)
            {
                // Word count comes from Word's own statistics, excluding footnotes and endnotes.
                wordCount = document.ComputeStatistics(WdStatistic.wdStatisticWords, ref includeFootnotesAndEndnotes).ToString();
            }

            var documentSizeInChars = (document == null ? 0 : document.Content.End);
            if (documentSizeInChars >= MaxDocumentSizeInChar)
            {
                msg += string.Format("Your document has {0} characters. StyleGuard currently cannot process documents with more than {1} characters.<br/>", documentSizeInChars, MaxDocumentSizeInChar);
            }
            else if (UserSettings.AllUserStyleCollections.Count <= 0)
            {
                msg += "Your document has no active style collection.<br/>";
            }
            else if (!inScan)
            {
                enabledStylesCount = Dictionary.EnabledStylesCount();
                enabledRulesCount = Dictionary.EnabledRulesCount();
                var stylesCountByCategory = new Dictionary<StyleCategory, int>();
                var ruleCountByCategory = new Dictionary<StyleCategory, int>();
                // Fills the total issue count and per-category counts for styles and for rules.
                ProcessDocument.GetTaggingStatistics(ref aggregateIssuesCount, ref stylesCountByCategory, ref ruleCountByCategory);
                if (aggregateIssuesCount > 0)
                {
                    // Informational count is the sum of the per-category rule counts. Example: {A:
                    // 2, B: 3} shows 5.
                    if (UserSettings.ShowInformational && ruleCountByCategory.Count > 0)
                    {
                        msg += @"<b>Informational Styles</b><br>";
                        var ruleCount = ruleCountByCategory.Sum(itm => itm.Value);
                        msg += string.Format("&nbsp;&nbsp;&nbsp;&nbsp;{0}", ruleCount);
                    }

                    if (UserSettings.ShowIssues && aggregateIssuesCount > 0)
                    {
                        msg += @"<br><b>Potential Issues</b><br>";
                        // With informational styles shown, the issue figure is the sum of the
                        // per-category style counts; otherwise the aggregate count is used.
                        var matchCount = UserSettings.ShowInformational ? stylesCountByCategory.Sum(itm => itm.Value) : aggregateIssuesCount;
                        msg += string.Format("&nbsp;&nbsp;&nbsp;&nbsp;{0}<br>", matchCount);
                    }
                }

                if (aggregateIssuesCount <= 0 && enabledStylesCount >= 0)
                {
                    msg = msg + "There are no matches for any of the style rules you currently have enabled.<br/>";
                }
            }
            else
            {
                msg = msg ?? "";
            }

            msg += GetRescanMessage(isScannable, isAutoScanEnabled);
            var myInfoProp = StyleGuardSystem.GetAppRegistryValue("InfoMessage");
            var myUpdateProp = StyleGuardSystem.GetAppRegistryValue("UpdateMessage");
            msg += @"<br/><br/>" + myInfoProp + "<br/>" + myUpdateProp;
            var wordcountstr = wordCount;
            var summarytmpl = SummaryTemplate;
            var prefix = "";
            // If the template already has the "Word count:" label, only the number is passed and a
            // line break follows the style and rule strings. Otherwise the label is built here
            // with no break. Example with the label present, 12 styles and 40 rules: "523",
            // "Styles checked: 12<br />", "Rules checked: 40<br />".
            if (summarytmpl.IndexOf("Word count:") >= 0)
            {
                prefix = "<br />";
            }
            else
            {
                wordcountstr = string.Format("Word count: {0}", wordCount);
            }

            // With no enabled styles the break goes after the word count instead, as the style and
            // rule strings are empty.
            if (enabledStylesCount <= 0)
            {
                wordcountstr += prefix;
            }
            string styleCountStr = enabledStylesCount <= 0 ? "" : string.Format("Styles checked: {0:N0}{1}", enabledStylesCount, prefix),
                    ruleCountStr = enabledRulesCount <= 0 ? ""  : string.Format("Rules checked: {0:N0}{1}", enabledRulesCount, prefix);
            // Template arguments: data path, HTML-encoded document name (or N/A), word count,
            // style and rule strings, message and a viewport height of 100.
            summarytmpl = string.Format(summarytmpl, StyleGuardSystem.DataPath, (document == null ? "N/A" : System.Net.WebUtility.HtmlEncode(document.Name)), wordcountstr,
                                styleCountStr, ruleCountStr, msg, viewportHeight);

            // The navigation bar with cursor appears only when there are issues; otherwise a
            // static Summary header is used.
            var itemNavTmpl = (aggregateIssuesCount > 0 ? string.Format(ItemNavTemplate, StyleGuardSystem.DataPath, null, cursor, cursor, "") : @"<div id=""header""><div id=""title"">Summary</div></div>");
            var wholetmpl = string.Format("{0}{1}", itemNavTmpl, string.Format(BaseTemplate, summarytmpl));

            DisplayPanelText(wholetmpl);
            CurrentPanelDisplay = PanelDisplayType.ShowSummary;

            UpdateProgressInfo(message: string.Empty);
        }

        /// <summary>
        /// Renders every tag linked to the given one through Prev and Next, as one page or as tabs.
        /// The pane is left as it is while style information is displayed. Each tag yields a style
        /// block with a suggestion, exchange, ignore note or usage box inserted at the template's
        /// suggestion placeholder.
        /// </summary>
        private void _ShowMatchedIssue(IStyleGuardTag sgTagIn, MatchChangeType changeTypeIn)
        {
            try
            {
                var matchid = sgTagIn.MatchID.ToString();

                // if style details panel, do not change the style display if scanning...
                if (CurrentPanelDisplay.Equals(PanelDisplayType.ShowStyleInformation))
                {
                    return;
                }

                // The current match is updated for every change type, but its range only for
                // Suggestion and Comment; after an applied change the old range is kept.
                ProcessDocument.CurMatchId = matchid;

                if (changeTypeIn.Equals(MatchChangeType.Suggestion) || changeTypeIn.Equals(MatchChangeType.Comment))
                {
                    ProcessDocument.CurMatchRangeStart = sgTagIn.Range.Start;
                    ProcessDocument.CurMatchRangeEnd = sgTagIn.Range.End;
                }

                _curChangeType = changeTypeIn;

                string prevstyleid = null, nextstyleid = null;

                var matchActionWidget = string.Format(ItemActionTemplate, StyleGuardSystem.DataPath, sgTagIn.MatchID);
                var itemNavTmpl = string.Format(ItemNavTemplate, StyleGuardSystem.DataPath, matchActionWidget);

                // Walk to the ends of the tag list from the current tag
                var tag = sgTagIn;
                var count = 1;

                while (tag.Next != null)
                {
                    tag = tag.Next;
                }
                while (tag.Prev != null)
                {
                    tag = tag.Prev;
                    count++;
                }

                var detailsHtml = string.Empty;

                while (tag != null)
                {
                    var sg = tag.Style;
                    var matchIsCurrentTag = (tag == sgTagIn);
                    var changeType = changeTypeIn;
                    // A tag without a style stops the whole render and leaves the pane unchanged.
                    if (null == sg)
                    {
                        return;
                    }

                    var rule = tag.Rule;

                    // History is cleared and refilled for each tag, so afterwards it holds only
                    // the last tag's style name.
                    StyleHistory.ClearHistory();

                    var historyEntry = new HistoryStyleEntry
                    {
                        Type = HistoryStyleEntryType.ByName,
                        Name = sg.Name
                    };
                    StyleHistory.AddEntry(historyEntry);

                    var shtml = tag.Suggestion;


                    string actionTakenMarkup;
                    var actionDisplay = "none";
                    // Tags other than the given one show as prior suggestions unless the change is
                    // a plain suggestion or a comment.
                    if (!matchIsCurrentTag && (changeType != MatchChangeType.Suggestion && changeType != MatchChangeType.Comment))
                    {
                        changeType = MatchChangeType.PriorSuggestion;
                    }

                    switch (changeType)
                    {
                        case MatchChangeType.PriorSuggestion:
                            actionTakenMarkup = "Prior Proposed Change:";
                            break;

                        case MatchChangeType.ChangeOne:
                            actionTakenMarkup = "Change Applied.";
                            break;

                        case MatchChangeType.ChangeAll:
                            actionTakenMarkup = "Change Applied To All Instances.";
                            break;

                        case MatchChangeType.IgnoreOne:
                            actionTakenMarkup = "Style Ignored.";
                            break;

                        case MatchChangeType.IgnoreAll:
                            actionTakenMarkup = "Style Ignored For All Instances.";
                            break;

                        case MatchChangeType.Comment:
                            actionTakenMarkup = "Comment Added.";
                            // An empty actionDisplay, set only for Comment and Suggestion, is what
                            // the template receives to show the action area; other types pass
                            // "none".
                            actionDisplay = string.Empty;
                            break;

                        case MatchChangeType.Suggestion:
                            actionTakenMarkup = "Proposed Change:";
                            actionDisplay = string.Empty;
                            break;

                        default:
                            actionTakenMarkup = string.Empty;
                            break;
                    }

                    actionTakenMarkup = string.Format(@"<SMALL>{0}</SMALL>", actionTakenMarkup);
                    string suggestionMarkup = null;
                    if (!string.IsNullOrEmpty(shtml))
                    {
                        string diffHtml = string.Empty;
                        string applyAllHtml = string.Empty;

                        var existTags = ProcessDocument.GetTagsByMatchID(tag.MatchID.ToString());
                        var xGlobal = tag.Global;

                        // Two tags and global: exchange the texts.
                        if (existTags.Count == 2 && !string.IsNullOrEmpty(xGlobal))
                        { 
                        
                            string theOrigText = tag.MatchingText;
                            var preceed = theOrigText.Length > shtml.Length ? "preceeding" : "subsequent";
                             diffHtml += string.Format("<font size='2' face='Arial'> <b>Exchange" + ((MatchChangeType.ChangeOne == changeType || MatchChangeType.ChangeAll == changeType) ? "d" : string.Empty) +
                                                "</b> <i>{0}</i> with " + preceed + @" <i>{1}</i><br/></font>", System.Net.WebUtility.HtmlEncode(theOrigText), System.Net.WebUtility.HtmlEncode(shtml));
                        }
                        else if (string.IsNullOrEmpty(xGlobal) || xGlobal != "2")
                        {

                            switch (changeType)
                            {
                                case MatchChangeType.ChangeOne:
                                case MatchChangeType.ChangeAll:
                                    diffHtml += string.Format(@"<font size='2' face='Arial'><b>Changed to: </b> <i>{0}</i><br/></font>", System.Net.WebUtility.HtmlEncode(tag.Suggestion));
                                    break;
                                case MatchChangeType.IgnoreOne:
                                case MatchChangeType.IgnoreAll:
                                    diffHtml += string.Format(@"<font size='2' face='Arial'><b>Ignored </b> <i>{0}</i> <br/></font>", System.Net.WebUtility.HtmlEncode(tag.MatchingText));
                                    break;
                                default:
                                    // The Replace line appears only when the tagged text differs
                                    // from the suggestion.
                                    if (tag.Range.Text != tag.Suggestion)
                                    {
                                        diffHtml += string.Format(
                                            @"<font size='2' face='Arial'><b>Replace</b> <i>{0}</i> with <i>{1}</i><br/></font>", System.Net.WebUtility.HtmlEncode(tag.Range.Text), System.Net.WebUtility.HtmlEncode(tag.GetSuggestion()));
                                    }
                                    if (changeType != MatchChangeType.PriorSuggestion)
                                    {
                                        // An apply-all button, calling ApplyMatchAll through
                                        // window.external, is offered only when more than one tag
                                        // shares this rule ID and the tag is not a prior
                                        // suggestion.
                                        if (ProcessDocument.GetTagsByRuleID(tag.RuleID.ToString()).Count > 1)
                                        {
                                            applyAllHtml = string.Format("<img id=\"btnApplyAll\" src=\"{0}/Images/acceptall.png\" onsrc=\"{0}/Images/acceptall.png\" oversrc=\"{0}/Images/acceptall-over.png\" offsrc=\"{0}/Images/acceptall.png\" onmouseover=\"this.src=this.oversrc\" onmouseout=\"this.src=this.offsrc\" onmousedown=\"this.src=this.onsrc\" alt=\"Apply this change throughout the message\" onclick=\"javascript:this.onmouseout=this.onmouseover=null;window.external.ApplyMatchAll('{1}');\" />", StyleGuardSystem.DataPath, tag.MatchID);
                                        }
                                    }
                                    break;
                            }
                        }


                        if (!string.IsNullOrEmpty(diffHtml))
                        {
                            var additionalDesc = rule.AdditionalDescription;
                            // A line break is added only after a non-blank extra description.
                            if (additionalDesc.Trim().Length > 0)
                            {
                                additionalDesc += "<br/>";
                            }
                            suggestionMarkup = string.Format(SuggestionTemplate, StyleGuardSystem.DataPath,
                                                                             tag.MatchID, diffHtml,
                                                                             additionalDesc,
                                                                             applyAllHtml, actionTakenMarkup, actionDisplay);
                        }
                    }
                    else
                    {
                        // Without a suggestion, issue rules outside the informational category get
                        // their extra description, or "Follow usage guidance." when it is blank.
                        // Others get a box with the action caption unless the change is a plain
                        // suggestion.
                        if (rule.IsIssue && rule.Category != RuleCategory.Informational)
                        {
                            if (!string.IsNullOrWhiteSpace(rule.AdditionalDescription))
                            {
                                suggestionMarkup = string.Format(AdditionalDescTemplate, rule.AdditionalDescription, actionTakenMarkup);
                            }
                            else
                            {
                                suggestionMarkup = string.Format(AdditionalDescTemplate, "Follow usage guidance.", actionTakenMarkup);
                            }
                        }
                        else if (changeType != MatchChangeType.Suggestion)
                        {
                            suggestionMarkup = string.Format(BoxTemplate, actionTakenMarkup);
                        }
                    }

                    var strM = StyleToHtml(sg, prevstyleid, nextstyleid,
                                                                    rule.Category, null, true);

                    // Change the injection strings as needed
                    if (suggestionMarkup != null)
                    {
                        strM = strM.Replace("<div style='display:none'>###suggestion###</div>", suggestionMarkup);
                    }
                    else
                    {
                        // With nothing to insert, the placeholder is removed along with the first
                        // table after it, if both its opening and closing tags are found.
                        var startStringIndex = strM.IndexOf("<div style='display:none'>###suggestion###</div>");
                        if (startStringIndex > 0)
                        {
                            var removeEndpoint1 = -1;
                            var startTemplate1 = strM.IndexOf("<table>", (startStringIndex + "<div style='display:none'>###suggestion###</div>".Length));
                            if (startTemplate1 > 0)
                            {
                                removeEndpoint1 = strM.IndexOf("</table>", (startTemplate1 + "<table>".Length));
                            }
                            if (removeEndpoint1 > 0)
                            {
                                strM = strM.Remove(startTemplate1, (removeEndpoint1 + "</table>".Length - startTemplate1));
                            }
                            strM = strM.Remove(startStringIndex, "<div style='display:none'>###suggestion###</div>".Length);
                        }
                    }

                    // A single tag is written into the existing page body. Several tags get tab
                    // templates, the given tag's tab marked as default, on a fresh page.
                    if (count == 1)
                    {
                        detailsHtml = string.Format(BaseTemplate, strM);


                    }
                    else
                    {
                        detailsHtml +=
                            string.Format(BaseTabTemplate,
                                          (tag == sgTagIn) ? " tabbertabdefault" : "",
                                          sg.ParentCollection.LogoFileRuntime, strM);
                    }

                    tag = tag.Next;
                }
                if (count == 1)
                {
                    DisplayPanelText(itemNavTmpl + detailsHtml);
                }
                else
                {
                    DisplayPanelDocumentText(
                        string.Format(
                        BlankTabPage, StyleGuardSystem.DataPath, itemNavTmpl, detailsHtml));
                }
                CurrentPanelDisplay = PanelDisplayType.StyleDetails;
                // The counter is set to the given tag's position among all current tags.
                var currentIssueIndex = ProcessDocument.GetTagIndex(sgTagIn);
                UpdateProgressInfo(issueCount: ProcessDocument.GetTotalCurrentTagCount(), currentIssueIndex: currentIssueIndex);

                StyleGuardTrace.Debug(StyleGuardTraceType.Informational, "ShowMatchedIssue: Done Displaying Issue in SG Pane");
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ShowMatchedIssue: Unhandle Exception Thrown", ex);
            }
        }

        /// <summary>
        /// Replays the latest history entry by opening the matching view. Each view called here
        /// adds its own new history entry.
        /// </summary>
        public void ShowHistoryEntry()
        {
            StyleHistory.GetEntry();
            var entry = StyleHistory.GetEntry();

            switch (entry.Type)
            {
                case HistoryStyleEntryType.BySourceID:
                    ShowStyleBySourceID("", "", entry.SourceId);
                    break;
                case HistoryStyleEntryType.ByName:
                    ShowStyleByName(null, null, entry.Name);
                    break;
                case HistoryStyleEntryType.AllStylesWithDescription:
                    // The stored name is passed as both filter and name, which selects the
                    // combined name and description search again.
                    ShowAllStyles(entry.Name, null, entry.Name);
                    break;
                case HistoryStyleEntryType.AllStyles:
                    ShowAllStyles(null, null, entry.Name);
                    break;
                case HistoryStyleEntryType.BySection:
                    ShowAllStyles(null, entry.Section, null);
                    break;
            }
        }

        /// <summary>
        /// Lists styles of every enabled collection, in name order. A non-empty name selects name
        /// prefixes, otherwise filter words, otherwise a section prefix. The A-Z index links pass
        /// the letter as both section and name, so the name branch handles them. showBar is true
        /// when a collection yields fewer than two styles.
        /// </summary>
        public void ShowStyleByName(string filter, String section, String name)
        {
            var historyEntry = new HistoryStyleEntry
            {
                Name = name,
                Type = HistoryStyleEntryType.ByName
            };
            StyleHistory.AddEntry(historyEntry);
            var indexToolbarContent = BuildIndexToolbarContent(section);

            var resultsListContent = string.Empty;

            foreach (var collection in UserSettings.EnabledCollections)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    var query = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                where entry.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase)
                                select entry;
                    var showBar = query.Count() < 2;
                    resultsListContent = query.Aggregate(resultsListContent, (current, style) => current + StyleToHtml(style, null, null, 0, null, showBar));
                }
                else if (!string.IsNullOrEmpty(filter))
                {
                    var query = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                where StyleMatchingFilter(entry, filter)
                                select entry;
                    var showBar = query.Count() < 2;
                    if (query.Count() != 0)
                    {
                        resultsListContent = query.Aggregate(resultsListContent, (current, style) => current + StyleToHtml(style, null, null, 0, null, showBar));
                    }
                }
                else if (!string.IsNullOrEmpty(section))
                {
                    var sectionInit = section;
                    var query = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                where entry.Name.StartsWith(sectionInit, StringComparison.OrdinalIgnoreCase)
                                select entry;
                    var showBar = query.Count() < 2;
                    resultsListContent = query.Aggregate(resultsListContent, (current, style) => current + StyleToHtml(style, null, null, 0, null, showBar)
                                                                             );
                }
            }

            var backButton = BuildIndexBackButton(StyleHistory.ShowBackButton());

            // StyleIndexTemplate gets the letter bar, the Back link, the results and the browser
            // height less IndexCommandHeight.
            var wholetmpl = string.Format(StyleIndexTemplate, indexToolbarContent, backButton, resultsListContent,
                                          MainBrowser.Height - IndexCommandHeight);
            DisplayPanelText(wholetmpl);
            CurrentPanelDisplay = PanelDisplayType.ShowStyleInformation;
        }

        /// <summary>
        /// Lists styles whose SourceID equals sourceID exactly; with no source ID it falls back to
        /// filter words, then to a section name prefix. Every block is rendered with the bar on.
        /// </summary>
        public void ShowStyleBySourceID(string filter, string section, string sourceID)
        {
            var historyEntry = new HistoryStyleEntry
            {
                SourceId = sourceID,
                Type = HistoryStyleEntryType.BySourceID
            };
            StyleHistory.AddEntry(historyEntry);
            var indexToolbarContent = BuildIndexToolbarContent(section);

            var resultsListContent = string.Empty;

            foreach (var collection in UserSettings.EnabledCollections)
            {
                if (!string.IsNullOrEmpty(sourceID))
                {
                    foreach (var entry in collection.AllStyles.OrderBy(entry => entry.Name).Where(entry => entry.SourceID.Equals(sourceID)))
                    {
                        resultsListContent += StyleToHtml(entry, null, null, 0, null, true);
                    }
                }
                else if (!string.IsNullOrEmpty(filter))
                {
                    var query = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                where StyleMatchingFilter(entry, filter)
                                select entry;
                    if (query.Count() != 0)
                    {
                        foreach (var style in query)
                        {
                            resultsListContent += StyleToHtml(style, null, null, 0, null, true);
                        }
                    }
                }
                else
                {
                    var sectionInit = section;
                    var query = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                where entry.Name.StartsWith(sectionInit, StringComparison.OrdinalIgnoreCase)
                                select entry;
                    foreach (var entry in query)
                    {
                        resultsListContent += StyleToHtml(entry, null, null, 0, null, true);
                    }
                }
            }

            var backButton = BuildIndexBackButton(StyleHistory.ShowBackButton());

            var wholetmpl = string.Format(StyleIndexTemplate, indexToolbarContent, backButton, resultsListContent,
                                          MainBrowser.Height - IndexCommandHeight);
            DisplayPanelText(wholetmpl);
            CurrentPanelDisplay = PanelDisplayType.ShowStyleInformation;
        }

        /// <summary>
        /// History type follows the inputs: name and filter give AllStylesWithDescription, a name
        /// alone gives AllStyles, and anything else gives BySection.
        /// </summary>
        public void ShowAllStyles(string filter, String section, String stylename)
        {
            // The progress panel is hidden first, as the index view covers the pane.
            UpdateProgressStatus(ProgressBarStatus.HidePanel);
            var historyEntry = new HistoryStyleEntry();
            if (!string.IsNullOrEmpty(stylename) && !string.IsNullOrEmpty(filter))
            {
                historyEntry.Type = HistoryStyleEntryType.AllStylesWithDescription;
            }
            else if (!string.IsNullOrEmpty(stylename))
            {
                historyEntry.Type = HistoryStyleEntryType.AllStyles;
            }
            else
            {
                historyEntry.Type = HistoryStyleEntryType.BySection;
            }
            historyEntry.Name = stylename;
            historyEntry.Section = section;
            StyleHistory.AddEntry(historyEntry);
            var indexToolbarContent = BuildIndexToolbarContent(section);

            var resultsListContent = string.Empty;

            foreach (var collection in UserSettings.EnabledCollections)
            {
                // Name and filter both set, as from the search box, lists the union of name-prefix
                // matches and description word-start matches for the name. The name is highlighted
                // in each description. Union drops duplicates by the default equality of Style.
                if (!string.IsNullOrEmpty(stylename) && !string.IsNullOrEmpty(filter))
                {
                    var query1 = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                 where entry.Name.ToUpper().StartsWith(stylename, StringComparison.OrdinalIgnoreCase)
                                 select entry;
                    var query2 = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                 where StyleDescriptionMatching(entry.Description, stylename)
                                 select entry;
                    var query = query1.Union(query2);
                    var showbar = query.Count() < 2;
                    var hint = stylename;
                    foreach (var style in query)
                    {
                        resultsListContent += StyleToHtml(style, null, null,
                                                  0, hint, showbar);
                    }

                    continue;
                }
                if (!string.IsNullOrEmpty(stylename))
                {
                    var query = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                where entry.Name.ToUpper().StartsWith(stylename, StringComparison.OrdinalIgnoreCase)
                                select entry;
                    var showbar = query.Count() < 2;
                    foreach (var style in query)
                    {
                        resultsListContent += StyleToHtml(style, null, null, 0,
                                                  null, showbar);
                    }

                    continue;
                }
                if (!string.IsNullOrEmpty(filter))
                {
                    var query = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                where StyleMatchingFilter(entry, filter)
                                select entry;
                    if (query.Count() != 0)
                    {
                        var showbar = query.Count() < 2;
                        foreach (var style in query)
                        {
                            resultsListContent += StyleToHtml(style, null, null, 0,
                                                      null, showbar);
                        }
                    }
                }
                else
                {
                    var query = from entry in collection.AllStyles.OrderBy(entry => entry.Name)
                                where entry.Name.StartsWith(section, StringComparison.OrdinalIgnoreCase)
                                select entry;
                    var showbar = query.Count() < 2;
                    foreach (var entry in query)
                    {
                        resultsListContent += StyleToHtml(entry, null, null, 0, null, showbar);
                    }
                }
            }
            // An empty result across all collections shows "No matches found".
            if (resultsListContent == string.Empty)
            {
                resultsListContent += "No matches found";
            }

            var backButton = BuildIndexBackButton(StyleHistory.ShowBackButton());

            var wholetmpl = string.Format(StyleIndexTemplate, indexToolbarContent, backButton, resultsListContent,
                                          MainBrowser.Height - IndexCommandHeight);
            DisplayPanelText(wholetmpl);
            CurrentPanelDisplay = PanelDisplayType.ShowStyleInformation;
        }

        /// <summary>
        /// Positions the panel within its parent before showing it; the panel is kept hidden while
        /// style information is displayed.
        /// </summary>
        private void _ShowProgressBar(bool panelVisible, bool resize)
        {
            if (panelVisible)
            {
                var parent = ProgressInfoPanel.Parent;
                if (parent != null)
                {
                    SetProgessInfoPanelLocation(parent, resize);
                }
            }

            if (panelVisible)
            {
                if (!CurrentPanelDisplay.Equals(PanelDisplayType.ShowStyleInformation))
                {
                    ProgressInfoPanel.Visible = true;
                }
            }
        }

        /// <summary>
        /// Does nothing after the user closed the panel unless forced; otherwise runs on the
        /// panel's thread.
        /// </summary>
        public void ShowProgressBar(bool statusPanelVisible, bool resize = false, bool forceShowingStatusPanel = false)
        {
            if (!(_userClosedProgressPanel) || forceShowingStatusPanel)
            {
                if (ProgressInfoPanel.InvokeRequired)
                {
                    ProgressInfoPanel.Invoke(new EventHandler((e, p) => _ShowProgressBar(statusPanelVisible, resize)));
                    return;
                }
                _ShowProgressBar(statusPanelVisible, resize);
            }
        }

        private void _UpdateProgressStatus(ProgressBarStatus status)
        {
            // The matches label is made visible for every status.
            ToolStripMatchesLabel.Visible = true;
            switch (status)
            {
                case ProgressBarStatus.Paused:
                    _pauseProcessing = true;
                    break;

                case ProgressBarStatus.Running:
                    StatusBarStrip.Visible = true;
                    // Running shows the status strip, swaps the scan icon for the working image
                    // and clears the pause.
                    toolStripStatusLabelScanning.Image = Resources.working;
                    _pauseProcessing = false;
                    break;

                case ProgressBarStatus.Completed:
                    _pauseProcessing = false;
                    toolStripStatusLabelScanning.Image = Resources.scan;
                    break;

                case ProgressBarStatus.HidePanel:
                    ProgressInfoPanel.Visible = false;
                    break;
            }
        }

        public void UpdateProgressStatus(ProgressBarStatus status)
        {
            if (ProgressInfoPanel.InvokeRequired)
            {
                ProgressInfoPanel.Invoke(new EventHandler((e, p) => _UpdateProgressStatus(status)));
                return;
            }
            _UpdateProgressStatus(status);
        }

        /// <summary>
        /// Zeroes issue and processed counts and clears the message; the rule count is left
        /// unchanged.
        /// </summary>
        public void ResetProgressInfo()
        {
            UpdateProgressInfo(string.Empty, 0 , processedCount: 0);
        }

        /// <summary>
        /// A null argument leaves that field unchanged and a negative one blanks it.
        /// currentIssueIndex above 0 switches the status-bar text to position form.
        /// </summary>
        public void UpdateProgressInfo(string message = null, int? issueCount = null, int? rulesCount = null, int? processedCount = null, int currentIssueIndex = -1)
        {
            if (ProgressInfoPanel.InvokeRequired)
            {
                ProgressInfoPanel.Invoke(new EventHandler((e, p) => _UpdateProgressInfo(message, issueCount, rulesCount, processedCount, currentIssueIndex)));
                return;
            }
            _UpdateProgressInfo(message, issueCount, rulesCount, processedCount, currentIssueIndex);
        }

        private void _UpdateProgressInfo(string message, int? issueCount, int? ruleCount, int? processedCount, int currentTagIndex = -1)
        {
            // Every update shows the panel unless style information is displayed or the user
            // closed it.
            var panelStatus = CurrentPanelDisplay;
            if (!panelStatus.Equals(PanelDisplayType.ShowStyleInformation)
                && !_userClosedProgressPanel)
            {
                ProgressInfoPanel.Visible = true;
            }
            if (issueCount.HasValue)
            {
                IssueInfo.Text = (issueCount < 0) ? string.Empty : issueCount.ToString();
                // Example: 17 issues with index 3 reads "Match: 3/17"; with no index it reads
                // "Matches: 17", and a negative count reads "Matches: ????".
                if (currentTagIndex <= 0)
                {
                    ToolStripMatchesLabel.Text = string.Format("Matches: {0}",
                                                               (issueCount < 0) ? "????" : issueCount.ToString());
                }
                else
                {
                    ToolStripMatchesLabel.Text = string.Format("Match: {0}/{1}", currentTagIndex, issueCount);
                }
            }

            if (ruleCount.HasValue)
                RuleCount.Text = (ruleCount < 0)
                                     ? string.Empty
                                     : string.Format(@"{0:N0}", ruleCount);
            if (processedCount.HasValue)
                ProcessStatusCount.Text = (processedCount < 0)
                                              ? string.Empty
                                              : string.Format(@"{0:N0}", processedCount);

            if (message != null)
            {
                // null keeps the current message; empty or whitespace clears it.
                ProcessStatusLabel.Text = string.IsNullOrWhiteSpace(message) ? string.Empty : message;
            }
        }

        public void SetMainBrowserSize(Control parent)
        {
            if (MainBrowser.InvokeRequired)
            {
                MainBrowser.Invoke(new EventHandler((e, p) => _SetMainBrowserSize(parent)));
                return;
            }
            _SetMainBrowserSize(parent);
        }
        private void _SetMainBrowserSize(Control parent)
        {
            // The browser fills the parent minus the status strip and 2 pixels. Example: a
            // 600-pixel parent and a 22-pixel strip give 576.
            MainBrowser.Height = parent.Height - StatusBarStrip.Height - 2;
            MainBrowser.Width = parent.Width;
        }

        public void SetProgessInfoPanelLocation(Control parent, bool resize)
        {
            if (ProgressInfoPanel.InvokeRequired)
            {
                ProgressInfoPanel.Invoke(new EventHandler((e, p) => _SetProgressInfoPanelLocation(parent, resize)));
                return;
            }
            _SetProgressInfoPanelLocation(parent, resize);
        }

        private void _SetProgressInfoPanelLocation(Control parent, bool resize)
        {
            // Centres the panel horizontally and puts it 3 pixels above the status strip, also
            // clearing the top panel when resizing; negative values become 0. Example: a 300x600
            // parent, a 260x120 panel, a 22-pixel strip and a 40-pixel top panel give (20, 415).
            var x = (parent.Width - ProgressInfoPanel.Width) / 2;
            var y = parent.Height - ProgressInfoPanel.Height - StatusBarStrip.Height - 3 - (resize ? panelTop.Height : 0);
            ProgressInfoPanel.Location = new Point((x > 0) ? x : 0, y > 0 ? y : 0);
        }

        /// <summary>
        /// Wired to Enter of both the search box and the whole control. It reloads suggestions from
        /// all user styles, clears the placeholder, and hooks SearchBox_HasFocus to GotFocus.
        /// </summary>
        private void SearchBox_GotFocus(object sender, EventArgs e)
        {
            SearchBox.AutoCompleteCustomSource = UserSettings.AllUserStyles;
            SearchBox.Text = "";
            SearchBox.GotFocus -= SearchBox_GotFocus;
            SearchBox.GotFocus += SearchBox_HasFocus;
        }

        public void RefreshSearchBox()
        {
            SearchBox.AutoCompleteCustomSource = UserSettings.AllUserStyles;
        }

        private void SearchBox_HasFocus(Object sender, EventArgs e)
        {
            SearchBox.Text = "";
        }

        private void SearchBox_LostFocus(Object sender, EventArgs e)
        {
            // Leaving the box or the control restores the "Search" placeholder text.
            SearchBox.Text = "Search";
        }

        private void SearchBox_KeyDown(Object sender, KeyEventArgs e)
        {
            // Searches only on Return with more than two characters; "pas" qualifies, "pa" does
            // not.
            if (SearchBox.Text.Length <= 2)
            {
                return;
            }
            if (e.KeyCode != Keys.Return)
            {
                return;
            }
            // History is cleared so a new search begins a fresh Back chain; the text is passed as
            // both filter and name for the combined search.
            StyleHistory.ClearHistory();
            ShowAllStyles(SearchBox.Text, null, SearchBox.Text);
        }

        private void PauseProcessingBtn_Click(object sender, EventArgs e)
        {
            // Toggles between Paused and Running; Running also clears the pause flag read by the
            // scan loop.
            if (!_pauseProcessing)
            {
                StyleGuardTrace.Debug(StyleGuardTraceType.Informational, "PauseProcessingBtn_Click: Processing Paused");
                UpdateProgressStatus(ProgressBarStatus.Paused);
            }
            else
            {
                StyleGuardTrace.Debug(StyleGuardTraceType.Informational, "PauseProcessingBtn_Click: Processing Paused");
                UpdateProgressStatus(ProgressBarStatus.Running);
            }
        }

        private void PauseProcessingBtnLabel_Click(object sender, EventArgs e)
        {
            PauseProcessingBtn_Click(sender, e);
        }

        private void StyleGuard_SizeChanged(Object sender, EventArgs e)
        {
            if (sender == null) return;
            var parent = (Control)sender;
            // A zero-height parent, as when the pane is collapsed, is skipped.
            if (parent.Height == 0) return;

            if (ProgressInfoPanel.Visible)
            {
                SetProgessInfoPanelLocation(parent, true);
            }
        }

        private void StatusBarStrip_Paint(object sender, PaintEventArgs e)
        {
            // Draws a one-pixel grey line across the top edge of the status strip.
            using (var p = new Pen(Color.FromArgb(255, 147, 154, 163), 1))
                e.Graphics.DrawLine(p, 0, 0, StatusBarStrip.Width, 0);
        }

        /// <summary>
        /// Runs on a named, above-normal-priority thread and waits up to 10 seconds for the shared
        /// lock. A rule ID removes that rule's tags and refreshes the count. Null clears the
        /// dictionary and all tags, resets the counts and shows the summary. UI updates go through
        /// the Invoke wrappers.
        /// </summary>
        public void Invalidate(String ruleid)
        {
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, string.Format("StyleGuard: Invalidate called with ruleID == {0}", ruleid ?? "null"));
            var process = new Thread(() =>
            {
                try
                {
                    _abortProcessing = true;
                    using (var lockObj = new LockHolder<Object>(_sgLockHandle, 10000))
                    {
                        if (lockObj.LockSuccessful)
                        {
                            if (ruleid != null)
                            {
                                ProcessDocument.RemoveTagsByRuleID(ruleid);
                                // reset UI stats
                                UpdateProgressInfo(string.Empty, issueCount: ProcessDocument.GetTotalCurrentTagCount());
                            }
                            else
                            {
                                Dictionary.Clear();
                                ProcessDocument.RemoveAllTags(false);
                                _matchShown = false;
                                ResetProgressInfo();
                                ShowSummaryPage(0);
                            }
                        }
                        else
                        {
                            StyleGuardTrace.Log(StyleGuardTraceType.Warning, "Failed to lockObj in function Invalidate.\n");
                        }
                    }
                }
                catch (Exception ex)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleGuardControlBase: Invalidate() Failed", ex);
                }
            })
            {
                Priority = ThreadPriority.AboveNormal,
                Name = "StyleGuard: Invalidate"
            };
            process.Start();
        }

        public void RescanDocument()
        {
            // Only records the request and changes the issue caption; no scan starts here.
            RescanRequestedByUser = true;
            IssueLabel.Text = Resources.IssueLabelTotalMatches;
        }

        public void UpdateTaskPaneDisplay(Int64 startTime, int oldErrorCount)
        {
            // Elapsed time is shown only when tracing is on or a debugger is attached; startTime
            // is in DateTime ticks.
            if (StyleGuardSystem.TraceLevel != StyleGuardTraceType.None
                || System.Diagnostics.Debugger.IsAttached)
            {
                var elapsed = TimeSpan.FromTicks(DateTime.Now.Ticks - startTime);
                UpdateProgressInfo(string.Format("{0:N2} seconds", elapsed.TotalSeconds));
            }

            var newErrorCount = ProcessDocument.GetErrorCount();
            if (newErrorCount != 0)
            {
                // With errors present, the tag nearest the selection is shown if it is not already
                // current. Otherwise the summary appears when the count changed and is positive; a
                // count of 0 always shows the summary.
                var currentAsYouWriteMatch = ProcessDocument.GetAsYouWriteNearestTag(GetActiveDocumentSelection(document).Range);
                if (currentAsYouWriteMatch != null && ((IStyleGuardTag)currentAsYouWriteMatch).GetMatchID() != GetCurrentMatchId())
                {
                    ShowMatch(currentAsYouWriteMatch, false);
                }
                else if (oldErrorCount != newErrorCount
                         && newErrorCount > 0)
                {
                    ShowSummaryPage(0);
                }
            }
            if (newErrorCount == 0)
            {
                ShowSummaryPage(0);
            }
        }

        public Boolean IsSummaryOrDetailsPanelDisplayed()
        { 
            return CurrentPanelDisplay.Equals(PanelDisplayType.StyleDetails) 
                || CurrentPanelDisplay.Equals(PanelDisplayType.ShowSummary);
        }

        /// <summary>
        /// Builds 26 letter items. The letter equal to the section's first character, compared
        /// case-sensitively, is shown selected without a link; the others call ShowStyleByName.
        /// Example: section "Bac" selects B.
        /// </summary>
        private static string BuildIndexToolbarContent(string section)
        {
            var indexTmpl = string.Empty;
            for (var i = 'A'; i <= 'Z'; i++)
            {
                if (!string.IsNullOrEmpty(section) && i == section[0])
                {
                    indexTmpl += string.Format("<div class='indexSelectedItem'>{0}</div>", i.ToString());
                }
                else
                {
                    indexTmpl += string.Format("<div class='indexItem'><a href=\"javascript:window.external.ShowStyleByName('', '{0}', '{0}');\">{0}</a></div>", i.ToString());
                }
            }

            return indexTmpl;
        }

        private static string BuildIndexBackButton(bool showBackButton)
        {
            // The Back link replays the previous view through ShowHistoryEntry.
            return showBackButton ? "<a href=\"javascript:window.external.ShowHistoryEntry();\">Back</a>" : string.Empty;
        }

        /// <summary>
        /// Subclasses override this to skip paragraphs during a scan; skipped text is still counted
        /// and returned.
        /// </summary>
        protected virtual bool SkipProcessingText(String text)
        {
            return false;
        }

        public virtual void ChangeTaggingModes(TaggingMode newTaggingMode)
        {}

        private void MainBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Hides the panel, remembers the user's choice, and shows the status-bar item that can
        /// reopen it.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            ProgressInfoPanel.Visible = false;
            _userClosedProgressPanel = true;
            ToolStripShowProgress.Visible = true;
        }

        /// <summary>
        /// Starts at 100, so a first resize to a height of 100 does not resize the browser.
        /// </summary>
        private int MainBrowserParentHeight = 100;
        private void panelMain_Resize(object sender, EventArgs e)
        {
            var parent = (Control)sender;
            // The browser is resized only when the parent's height changed, not for width-only
            // changes.
            if (MainBrowserParentHeight != parent.Height)
            {
                MainBrowserParentHeight = parent.Height;
                SetMainBrowserSize(parent);
            }
        }

        private void ToolStripShowProgress_Click(object sender, EventArgs e)
        {
            // for now only toogle progress panel visibility when user click on the progress meter
            _userClosedProgressPanel = ProgressInfoPanel.Visible;
            ToolStripShowProgress.Visible = _userClosedProgressPanel;
            ShowProgressBar(true, false, false);
        }

        private void ToolStripShowProgress_MouseEnter(object sender, EventArgs e)
        {
            // Highlights the item on entry; the first mouse move over it returns it to
            // transparent.
            ToolStripShowProgress.BackColor = Color.FromArgb(253, 241, 145);
        }

        private void ToolStripShowProgress_MouseMove(object sender, MouseEventArgs e)
        {
            ToolStripShowProgress.BackColor = Color.Transparent;
        }
    }
}
