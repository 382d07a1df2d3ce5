namespace PrivoLix.StyleGuard.Outlook
{
	using Microsoft.Office.Interop.Outlook;
	using Microsoft.Office.Tools;

	using Word = Microsoft.Office.Interop.Word;

	/// <summary>
	/// One compose mail: its Word editor document, the StyleGuard pane bound to it, and the undo count and
	/// last scanned text the add-in's timer keeps for it.
	/// </summary>
	public class InspectorWrapper {
		public InspectorWrapper(Inspector inspector) {
			Mail = (MailItem)inspector.CurrentItem;
			Document = (Word.Document)inspector.WordEditor;
			Control = new StyleGuard(this, Document);
			Control.SetStyleGuardDocument(Document);
			TaskPane = new CustomTaskPane(Control, "StyleGuard", inspector);
			TaskPane.Visible = true;
		}

		public MailItem Mail { get; private set; }
		public Word.Document Document { get; private set; }
		public StyleGuard Control { get; private set; }
		public CustomTaskPane TaskPane { get; private set; }
		public int UndoItems { get; private set; }
		public string LastDocumentText { get; private set; }

		public bool UseBookmarksForTagging => Globals.ThisAddIn.UseBookmarkTagging;

		/// <summary>
		/// reset sets the count back to zero; otherwise it grows by one.
		/// </summary>
		public void IncrementUndoItems(bool reset, bool updateLastDocumentText) {
			UndoItems = reset ? 0 : UndoItems + 1;
			if (updateLastDocumentText) UpdateLastDocumentText();
		}

		/// <summary>
		/// Records the mail's text as scanned, so the timer leaves it alone until it changes.
		/// </summary>
		public void UpdateLastDocumentText() {
			LastDocumentText = Document.Content.Text;
		}

		public void ClearLastDocumentText() {
			LastDocumentText = null;
		}
	}

	public partial class StyleGuard {
		private InspectorWrapper _inspectorWrapper;
	}
}
