// Stand-in for Outlook's object model (not the real interop): plain classes with only the members the
// Outlook add-in's start calls. Inspectors.Add(mail) opens a compose window for the mail: its WordEditor is a
// new Word stand-in document holding the mail's Body, and NewInspector is raised. Inspector.Close raises the
// inspector's Close event, then closes its WordEditor document.
using System.Net;
using System.Text.RegularExpressions;
using Word = Microsoft.Office.Interop.Word;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlInspectorClose { olDiscard = 1 }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public class Application
    {
        public Inspectors Inspectors { get; } = new Inspectors();
    }

    public class Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public Inspector Add(object Item)
        {
            var body = new Word.Application().Documents.Add();
            body.Content.Text = ((MailItem)Item).Body;
            var inspector = new Inspector(Item, body);
            NewInspector?.Invoke(inspector);
            return inspector;
        }
    }

    public class Inspector : InspectorEvents_10_Event
    {
        private InspectorEvents_10_CloseEventHandler _close;

        internal Inspector(object item, object wordEditor)
        {
            CurrentItem = item;
            WordEditor = wordEditor;
        }

        public object CurrentItem { get; }
        public object WordEditor { get; }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        public void Close(OlInspectorClose SaveMode)
        {
            _close?.Invoke();
            ((Word.Document)WordEditor).Close();
        }
    }

    // Setting HTMLBody makes the mail an HTML one and its Body the markup's text (<br> a manual line break, </p> a paragraph end).
    public class MailItem
    {
        private string _htmlBody;

        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatPlain;
        public string Body { get; set; }
        public bool Sent { get; set; }

        public string HTMLBody
        {
            get { return _htmlBody; }
            set
            {
                _htmlBody = value;
                BodyFormat = OlBodyFormat.olFormatHTML;
                var text = Regex.Replace(Regex.Replace(value, @"\s*<br\s*/?>\s*", "\v", RegexOptions.IgnoreCase), @"\s*</p>\s*", "\r", RegexOptions.IgnoreCase);
                Body = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>\s*", ""));
            }
        }
    }
}
