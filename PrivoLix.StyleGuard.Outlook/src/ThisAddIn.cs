namespace PrivoLix.StyleGuard.Outlook
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Timer = System.Windows.Forms.Timer;

	using PrivoLix.StyleGuard.Core;

	using Microsoft.Office.Interop.Outlook;

	using Word = Microsoft.Office.Interop.Word;

	/// <summary>
	/// The add-in object the controls reach through Globals.ThisAddIn.
	/// </summary>
	public static class Globals {
		public static ThisAddIn ThisAddIn { get; internal set; }
	}

	/// <summary>
	/// The Outlook add-in's start: one StyleGuard pane per compose mail, and a UI-thread timer that scans the
	/// mails whose text changed (or whose pane asked for a full scan). Only an HTML mail is scanned.
	/// </summary>
	public class ThisAddIn {
		private const string ApiKey = "F801C227-2B8C-4414-8665-8425265996B2";

		private readonly Timer _docProcessingTimer = new Timer { Interval = 1000 };

		public readonly List<InspectorWrapper> InspectorWrappers = new List<InspectorWrapper>();
		public Application Application { get; private set; }
		public bool UseBookmarkTagging { get; set; }

		public string StyleGuardAppVersion => GetType().Assembly.GetName().Version.ToString();

		public ThisAddIn(Application application) {
			Application = application;
		}

		public void Startup() {
			Globals.ThisAddIn = this;
			Settings.CurrentAppType = ApplicationType.Outlook;

			// The key check fails here and Init returns before it reads the data path; the pages
			// still need the add-in's templates, so the path is read from where Init reads it.
			StyleGuardSystem.Init(ApiKey, true);
			if (StyleGuardSystem.IsSystemInitialized != StyleGuardSystem.SystemInitializationState.Completed) {
				StyleGuardSystem.DataPath = StyleGuardSystem.GetAppRegistryValue("DataPath");
			}

			Util.ValidateApplicationStyleCollections(StyleGuardAppVersion, ApplicationType.Outlook);
			UseBookmarkTagging = UserSettings.TaggingModePreference == TaggingMode.Bookmarks;

			Application.Inspectors.NewInspector += Inspectors_NewInspector;
			_docProcessingTimer.Tick += DocProcessingTimer_Tick;
			StartDocProcessingTimer();
		}

		public void Shutdown() {
			StopProcessing(null, false, false, null, true);
			_docProcessingTimer.Tick -= DocProcessingTimer_Tick;
			Application.Inspectors.NewInspector -= Inspectors_NewInspector;
			foreach (var wrapper in InspectorWrappers) {
				wrapper.TaskPane.Dispose();
			}
			InspectorWrappers.Clear();
		}

		private void Inspectors_NewInspector(Inspector inspector) {
			var mail = inspector.CurrentItem as MailItem;
			if (mail != null && !mail.Sent) {
				var wrapper = new InspectorWrapper(inspector);
				InspectorWrappers.Add(wrapper);
				((InspectorEvents_10_Event)inspector).Close += () => Inspector_Close(wrapper);
			}
		}

		/// <summary>
		/// As the Word add-in does for a closing document: the mail's tags come out, its pane is disposed and its
		/// wrapper dropped, so the timer goes on with the other mails.
		/// </summary>
		private void Inspector_Close(InspectorWrapper wrapper) {
			StopProcessing(wrapper.Document, false, true, null, false);
			wrapper.TaskPane.Dispose();
			InspectorWrappers.Remove(wrapper);
		}

		public void StartDocProcessingTimer() {
			_docProcessingTimer.Start();
		}

		/// <summary>
		/// With stopTimer, stops the timer; with removeTags, takes the tags out of the mail (every mail when doc is
		/// null). No Outlook pane asks whether its mail is closing, so closingDocument is not kept.
		/// </summary>
		public void StopProcessing(Word.Document doc, bool onSave, bool removeTags, Word.Document closingDocument, bool stopTimer) {
			if (stopTimer) {
				_docProcessingTimer.Stop();
			}
			if (!removeTags) return;
			foreach (var wrapper in InspectorWrappers.Where(w => doc == null || w.Document == doc)) {
				wrapper.Control.ProcessDocument.RemoveAllTags(onSave);
				wrapper.ClearLastDocumentText();
			}
		}

		private void DocProcessingTimer_Tick(object sender, EventArgs e) {
			foreach (var wrapper in InspectorWrappers.ToList()) {
				var doc = wrapper.Document;
				var control = wrapper.Control;
				if (!UserSettings.StyleGuardEnabled || !(UserSettings.AutoScanEnabled || control.RescanRequestedByUser)) continue;

				var isNew = wrapper.LastDocumentText == null;
				var text = doc.Content.Text;
				if (text == wrapper.LastDocumentText && !control.RescanRequestedByUser) continue;

				if (wrapper.Mail.BodyFormat != OlBodyFormat.olFormatHTML) {
					// Tags cannot be kept in a plain-text or rich-text message: it is reported, not scanned.
					control.RescanRequestedByUser = false;
					wrapper.UpdateLastDocumentText();
					control.ShowSummaryPage(0, false, UserSettings.AutoScanEnabled);
					continue;
				}

				var startTicks = DateTime.Now.Ticks;
				var oldErrorCount = control.ProcessDocument.GetErrorCount();
				control.ProcessWholeDocument(0, doc.Content.End, text, isNew, wrapper.UndoItems, false);
				control.RescanRequestedByUser = control.RescanNeeded = false;
				wrapper.UpdateLastDocumentText();
				control.UpdateProgressStatus(StyleGuard.ProgressBarStatus.Completed);
				control.UpdateTaskPaneDisplay(startTicks, oldErrorCount);
			}
		}
	}
}
