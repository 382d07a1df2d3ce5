/*
 * Adapts the shared StyleGuard control to Outlook messages by handing undo counting and last-text
 * tracking to the owning InspectorWrapper. Word-only hooks such as revisions, document size,
 * context menus and closing checks return fixed values or do nothing. The tagging mode is taken
 * from the wrapper when a document is set, and ChangeTaggingModes can switch it later. Text
 * holding an email reply header is skipped, and adding comments throws.
 */
namespace PrivoLix.StyleGuard.Outlook
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;

	using PrivoLix.StyleGuard.Core;
	using PrivoLix.StyleGuard.UI;

	using Microsoft.Office.Interop.Outlook;

	using global::StyleGuard.WebServices;

	using Word = Microsoft.Office.Interop.Word;

	[ComVisible(true)]
	public partial class StyleGuard : StyleGuardUserControlBase {
		private static bool _matchShown = false;

		/// <summary>
		/// Matches text starting with a "From:" line, then a vertical-tab character, then "Sent:"
		/// up to a carriage return.
		/// </summary>
		static readonly Regex IsEmailAddressHeaderRegex = new Regex(@"^From:.*\x0BSent:.*\r", RegexOptions.Compiled);

		private StyleGuard() { }

		public StyleGuard(InspectorWrapper wrapper, Word.Document doc) : base(doc) {
			_inspectorWrapper = wrapper;
			StyleHistory = new StyleHistory();
		}

		public void SetStyleGuardDocument(Word.Document doc) {
			// A null document leaves the current document and tagging mode as they were.
			if (doc == null) {
				return;
			}

			document = doc;

			InitializeTaggingMode(_inspectorWrapper.UseBookmarksForTagging ? TaggingMode.Bookmarks : TaggingMode.XmlNodes);
		}

		protected override void StyleGuard_Load(object sender, EventArgs e) {
			base.StyleGuard_Load(sender, e);

			SetDefaultDisplay(Globals.ThisAddIn.StyleGuardAppVersion, WebServiceWrapper.GetProvisioningServiceUrl());
		}

		/// <summary>
		/// The template file is read from disk again on every access, not cached.
		/// </summary>
		protected override string BlankPage => File.ReadAllText(string.Concat(StyleGuardSystem.DataPath, "OutlookBlankPage.html"));

		protected override string ItemActionTemplate => File.ReadAllText(string.Concat(StyleGuardSystem.DataPath, "OutlookItemActionTemplate.html"));

		protected override int GetDocumentUndoItemCount() => _inspectorWrapper.UndoItems;

		protected override void IncrementUndoItems(Word.Document doc, int undoCount, bool updateLastDocumentText = false) {
			// The wrapper receives the inverse of this flag: an undoCount of 0 passes true, and 3
			// passes false.
			var increment = (undoCount != 0);
			_inspectorWrapper.IncrementUndoItems(!increment, updateLastDocumentText);
		}

		protected override void UpdateLastDocumentText(Word.Document doc) => _inspectorWrapper.UpdateLastDocumentText();

		protected override int GetRevisionCount(Word.Document doc) => 0;

		protected override void SetActiveDocumentSize(Word.Document doc) { }

		protected override bool IsCurrentProcessingDocumentClosing(Word.Document doc) => false;

		protected override bool IsActiveDoc(Word.Document doc) => true;


		protected override bool IsActiveDocSizeChanged() => true;

		public override Word.Selection GetActiveDocumentSelection(Word.Document doc) => doc.Application.Selection;

		protected override void ResetContextMenu(Word.Application application) { }

		protected override string GetRescanMessage(bool isScannable, bool isAutoScanEnabled) {
			// A scannable message gets the partial-scan notice only when a rescan is needed,
			// StyleGuard is enabled and auto-scan is on; otherwise it gets an empty string.
			if (isScannable) {
				if (RescanNeeded && UserSettings.StyleGuardEnabled && isAutoScanEnabled) {
					return @"<br/><b>Checking was performed for edited text only.</b>" +
							" To perform a complete scan of the message," +
							" select the StyleGuard tab in the Word Ribbon and click on the <a href=\"javascript:window.external.RescanDocument()\"><b>Full Scan</b></a> button.<br/>";
				}
			}
			else {
				return @"<br/><p><b><font color='Maroon'>Unable to Scan Message</font></b></p>The message must be in HTML format for StyleGuard to be able to scan and tag the content." +
						" To change the format use the <i>'Format Text - Format'</i> options.<br/>";
			}

			return string.Empty;
		}

		/// <summary>
		/// Null or whitespace text is never skipped; any header match skips the whole text.
		/// </summary>
		protected override bool SkipProcessingText(string text) => !string.IsNullOrWhiteSpace(text) && IsEmailAddressHeaderRegex.Matches(text).Count > 0;

		public override void AddComment(string matchid, bool moveToNext) => throw new InvalidOperationException(@"This operation is not allowed for Outlook");

		public override void ChangeTaggingModes(TaggingMode newTaggingMode) {
			// Returning early avoids needlessly stopping and restarting processing.
			if (newTaggingMode == DocumentTaggingMode) {
				return;
			}

			// Processing is stopped before tagging is reinitialized, and the timer restarts only
			// after the new preference is saved.
			Globals.ThisAddIn.StopProcessing(null, false, true, null, true);
			InitializeTaggingMode(newTaggingMode);
			Globals.ThisAddIn.UseBookmarkTagging = newTaggingMode.Equals(TaggingMode.Bookmarks);
			UserSettings.TaggingModePreference = newTaggingMode;
			UserSettings.Save(false);
			Globals.ThisAddIn.StartDocProcessingTimer();
		}
	}
}
