using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using PrivoLix.StyleGuard.Core;

namespace PrivoLix.StyleGuard.Globals
{
    /// <summary>
    /// The Word add-in's start: one StyleGuard pane per document, and a UI-thread timer that scans
    /// the documents whose text changed (or whose pane asked for a full scan).
    /// </summary>
    public static class ThisAddIn
    {
        private const string ApiKey = "F801C227-2B8C-4414-8665-8425265996B2";

        private static readonly Timer DocProcessingTimer = new Timer { Interval = 1000 };
        private static readonly Dictionary<Document, string> LastDocumentText = new Dictionary<Document, string>();
        private static readonly Dictionary<Document, int> UndoItems = new Dictionary<Document, int>();
        private static int _activeDocSize = -1;

        public static readonly Dictionary<Document, CustomTaskPane> CustomTaskPanes = new Dictionary<Document, CustomTaskPane>();
        public static Microsoft.Office.Interop.Word.Application Application { get; private set; }
        public static Document ClosingDocument { get; private set; }
        public static bool UseBookmarkTagging { get; set; }

        public static string StyleGuardAppVersion
        {
            get { return typeof(ThisAddIn).Assembly.GetName().Version.ToString(); }
        }

        public static void Startup(Microsoft.Office.Interop.Word.Application application)
        {
            Application = application;
            Settings.CurrentAppType = ApplicationType.Word;

            // The key check fails here and Init returns before it reads the data path; the pages
            // still need the add-in's templates, so the path is read from where Init reads it.
            StyleGuardSystem.Init(ApiKey, true);
            if (StyleGuardSystem.IsSystemInitialized != StyleGuardSystem.SystemInitializationState.Completed)
            {
                StyleGuardSystem.DataPath = StyleGuardSystem.GetAppRegistryValue("DataPath");
            }

            Util.ValidateApplicationStyleCollections(StyleGuardAppVersion, ApplicationType.Word);
            UseBookmarkTagging = UserSettings.TaggingModePreference == TaggingMode.Bookmarks;

            foreach (Document doc in application.Documents)
            {
                AddTaskPane(doc);
            }
            DocProcessingTimer.Tick += DocProcessingTimer_Tick;
            application.WindowSelectionChange += Application_WindowSelectionChange;
            application.DocumentBeforeClose += Application_DocumentBeforeClose;
            application.NewDocument += Application_DocumentOpen;
            application.DocumentOpen += Application_DocumentOpen;
            StartDocProcessingTimer();
        }

        public static void Shutdown()
        {
            StopProcessing(null, false, false, null);
            DocProcessingTimer.Tick -= DocProcessingTimer_Tick;
            Application.WindowSelectionChange -= Application_WindowSelectionChange;
            Application.DocumentBeforeClose -= Application_DocumentBeforeClose;
            Application.NewDocument -= Application_DocumentOpen;
            Application.DocumentOpen -= Application_DocumentOpen;
            foreach (var doc in CustomTaskPanes.Keys.ToList())
            {
                RemoveTaskPane(doc);
            }
        }

        private static void AddTaskPane(Document doc)
        {
            var pane = new CustomTaskPane(new StyleGuard(doc), "StyleGuard", doc.ActiveWindow);
            CustomTaskPanes[doc] = pane;
            UndoItems[doc] = 0;
            pane.Visible = true;
        }

        private static void RemoveTaskPane(Document doc)
        {
            CustomTaskPanes[doc].Dispose();
            CustomTaskPanes.Remove(doc);
            LastDocumentText.Remove(doc);
            UndoItems.Remove(doc);
        }

        public static void StartDocProcessingTimer()
        {
            DocProcessingTimer.Start();
        }

        /// <summary>
        /// Stops the timer; with removeTags, takes the tags out of the document (every document when doc is null).
        /// </summary>
        public static void StopProcessing(Document doc, bool onSave, bool removeTags, Document closingDocument)
        {
            DocProcessingTimer.Stop();
            ClosingDocument = closingDocument;
            if (!removeTags) return;
            foreach (var pane in CustomTaskPanes.Where(p => doc == null || p.Key == doc))
            {
                ((StyleGuard)pane.Value.Control).ProcessDocument.RemoveAllTags(onSave);
                LastDocumentText.Remove(pane.Key);
            }
        }

        private static void DocProcessingTimer_Tick(object sender, EventArgs e)
        {
            foreach (var pane in CustomTaskPanes.ToList())
            {
                var doc = pane.Key;
                var control = (StyleGuard)pane.Value.Control;
                if (!UserSettings.StyleGuardEnabled || !(UserSettings.AutoScanEnabled || control.RescanRequestedByUser)) continue;

                string lastText;
                var isNew = !LastDocumentText.TryGetValue(doc, out lastText);
                var text = doc.Content.Text;
                if (text == lastText && !control.RescanRequestedByUser) continue;

                var startTicks = DateTime.Now.Ticks;
                var oldErrorCount = control.ProcessDocument.GetErrorCount();
                // Nothing counts as scanned until the scan completes (SetActiveDocFullyProcessed): a scan that
                // stops early, while another document is active, is taken up again on the next tick.
                UpdateLastDocumentText(doc, string.Empty);
                control.ProcessWholeDocument(0, doc.Content.End, text, isNew, UndoItems[doc], doc.Revisions.Count > 0);
                control.RescanRequestedByUser = control.RescanNeeded = false;
                control.UpdateProgressStatus(StyleGuard.ProgressBarStatus.Completed);
                control.UpdateTaskPaneDisplay(startTicks, oldErrorCount);
            }
        }

        private static void Application_WindowSelectionChange(Selection sel)
        {
            CustomTaskPane pane;
            if (CustomTaskPanes.TryGetValue(sel.Document, out pane))
            {
                ((StyleGuard)pane.Control).ShowMatchNearSelection(sel, -1);
            }
        }

        // A document created or opened after the start gets its pane as those open at the start did.
        private static void Application_DocumentOpen(Document doc)
        {
            AddTaskPane(doc);
            StartDocProcessingTimer();
        }

        private static void Application_DocumentBeforeClose(Document doc, ref bool cancel)
        {
            if (!CustomTaskPanes.ContainsKey(doc)) return;
            StopProcessing(doc, false, true, doc);
            RemoveTaskPane(doc);
            ClosingDocument = null;
            if (CustomTaskPanes.Count > 0) StartDocProcessingTimer();
        }

        public static void IncrementUndoItems(Document doc, int undoCount, bool updateLastDocumentText)
        {
            int count;
            UndoItems.TryGetValue(doc, out count);
            UndoItems[doc] = count + undoCount;
            if (updateLastDocumentText) UpdateLastDocumentText(doc, null);
        }

        /// <summary>
        /// Records the document's text (or the text given) as scanned, so the timer leaves it alone until it changes.
        /// </summary>
        public static void UpdateLastDocumentText(Document doc, string text)
        {
            LastDocumentText[doc] = text ?? doc.Content.Text;
        }

        /// <summary>
        /// Called when a scan of the document completes: its text is recorded as scanned.
        /// </summary>
        public static void SetActiveDocFullyProcessed(Document doc)
        {
            UpdateLastDocumentText(doc, null);
            if (IsActiveDoc(doc)) _activeDocSize = doc.Content.End;
        }

        public static bool IsActiveDoc(Document doc)
        {
            return Application.ActiveDocument == doc;
        }

        public static bool IsActiveDocSizeChanged()
        {
            return Application.ActiveDocument.Content.End != _activeDocSize;
        }
    }
}
