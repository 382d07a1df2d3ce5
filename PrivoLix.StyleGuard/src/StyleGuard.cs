/*
 * Adapts the shared StyleGuard control to Word interop by filling the base class's hooks, mostly
 * by delegating to static ThisAddIn state or reading the Word document directly. The constructor
 * creates a style history and picks a tagging mode from the global bookmark flag. Loading shows a
 * default display with the app version and provisioning service URL. Switching tagging modes stops
 * processing, reinitializes the mode, updates the global flag and saved settings, then restarts
 * the processing timer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using PrivoLix.StyleGuard.Core;
using PrivoLix.StyleGuard.Globals;
using PrivoLix.StyleGuard.UI;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using StyleGuard.WebServices;
using Task = System.Threading.Tasks.Task;

namespace PrivoLix.StyleGuard
{
    [ComVisible(true)]
    public class StyleGuard : StyleGuardUserControlBase
    {
        #region Constructors and Destructors

        private StyleGuard()
        {
        }

        /// <summary>
        /// The mode follows ThisAddIn.UseBookmarkTagging: true gives Bookmarks, false gives
        /// XmlNodes.
        /// </summary>
        public StyleGuard(Document doc) : base(doc)
        {
            StyleHistory = new StyleHistory();
            InitializeTaggingMode(ThisAddIn.UseBookmarkTagging ? TaggingMode.Bookmarks : TaggingMode.XmlNodes);
        }

        #endregion

        #region Protected Methods

        protected override void StyleGuard_Load(object sender, EventArgs e)
        {
            // Base loading runs before the default display is set.
            base.StyleGuard_Load(sender, e);

            SetDefaultDisplay(ThisAddIn.StyleGuardAppVersion, WebServiceWrapper.GetProvisioningServiceUrl());
        }

        #endregion

        #region Private Methods

        private static void document_XMLBeforeDelete(Range deletedRange, XMLNode oldXmlNode, bool inUndoRedo)
        {
        }

        protected override int GetDocumentUndoItemCount()
        {
            // Always -1; no undo count is read from the document here.
            return -1;
        }

        protected override void IncrementUndoItems(Document doc, int undoCount, bool updateLastDocumentText = false)
        {
            ThisAddIn.IncrementUndoItems(doc, undoCount, updateLastDocumentText);
        }

        protected override void UpdateLastDocumentText(Document doc)
        {
            ThisAddIn.UpdateLastDocumentText(doc, null);
        }

        protected override int GetRevisionCount(Document doc)
        {
            return doc.Revisions.Count;
        }

        /// <summary>
        /// Despite the name, this marks the document as fully processed through ThisAddIn.
        /// </summary>
        protected override void SetActiveDocumentSize(Document doc)
        {
            ThisAddIn.SetActiveDocFullyProcessed(doc);
        }

        protected override bool IsCurrentProcessingDocumentClosing(Document doc)
        {
            // Compares against the document ThisAddIn currently records as closing.
            return ThisAddIn.ClosingDocument == doc;
        }

        protected override bool IsActiveDoc(Document doc)
        {
            return ThisAddIn.IsActiveDoc(doc);
        }

        protected override bool IsActiveDocSizeChanged()
        {
            return ThisAddIn.IsActiveDocSizeChanged();
        }

        public override Selection GetActiveDocumentSelection(Document doc)
        {
            return doc.ActiveWindow.Selection;
        }

        protected override void ResetContextMenu(Microsoft.Office.Interop.Word.Application application)
        {
            // Only the first command bar with Id 1858 is reset, because the loop breaks after it;
            // if none matches, nothing changes.
            foreach (var bar in application.CommandBars.Cast<CommandBar>().Where(bar => bar.Id == 1858))
            {
                bar.Reset();
                // Office command bar controls are indexed from 1, so this renames the first
                // control.
                bar.Controls[1].Caption = "StyleGuard Options (None Available)";
                break;
            }
        }

        protected override string GetRescanMessage(bool isScannable, bool isAutoScanEnabled)
        {
            // The message appears only when a rescan is pending and both StyleGuard and auto-scan
            // are enabled in user settings; otherwise the result is empty.
            if (
                !RescanNeeded ||
                !UserSettings.StyleGuardEnabled ||
                !UserSettings.AutoScanEnabled
            )
            {
                return string.Empty;
            }

            // The link calls RescanDocument through window.external, the script bridge of the
            // hosting browser control.
            return
                "<br/><b>Checking was performed for edited text only.</b> To perform a complete scan of the document, select the StyleGuard tab in the Word Ribbon and click on the <a href=\"javascript:window.external.RescanDocument()\"><b>Full Scan</b></a> button.<br/>";
        }

        public override void ChangeTaggingModes(TaggingMode newTaggingMode)
        {
            // Returning early avoids shutting down processing when the mode would not change.
            if (newTaggingMode == DocumentTaggingMode) return; // already in desired mode

            // first shut the whole thing down
            ThisAddIn.StopProcessing(null, false, true, null);

            // change our local setting
            InitializeTaggingMode(newTaggingMode);

            // Updating the global flag means controls created later start in this same mode.
            ThisAddIn.UseBookmarkTagging =
                newTaggingMode.Equals(TaggingMode.Bookmarks); // update our global setting

            // persist this for future use
            UserSettings.TaggingModePreference = newTaggingMode;
            UserSettings.Save(false);

            // The timer restarts only after the new mode is set and saved, so processing resumes
            // in that mode.
            ThisAddIn.StartDocProcessingTimer();
        }

        #endregion
    }
}
