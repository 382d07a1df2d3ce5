// Stand-in for Word's object model (not the real interop), for running the add-in's code without Word.
// A document is a string of characters ending in '\r'. Each XML node adds two marker characters, one
// before and one after the text it wraps: they count in positions but not in Range.Text. Ranges,
// bookmarks, nodes, comment scopes and the selection are live offsets that edits shift as Word does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    // `new Application()` makes one; Documents.Add() opens an empty document ("\r") that becomes the active
    // one and raises NewDocument, and Content.Text = "..." fills it (nothing opens a file, so DocumentOpen is
    // never raised). Range.Select() raises WindowSelectionChange when the selection moves; Document.Close()
    // raises DocumentBeforeClose.
    public class ApplicationClass : Application
    {
        internal readonly List<WordDocument> OpenDocuments = new List<WordDocument>();
        WordDocument active;
        int opened;
        WordDocument Active => active ?? throw new COMException("This command is not available because no document is open.");
        public Document ActiveDocument => Active;
        public Window ActiveWindow => Active.Window;
        /// <summary>
        /// This is an empty collection here, whereas Word enumerates its built-in command bars.
        /// </summary>
        public CommandBars CommandBars { get; } = new Items(() => new object[0]);
        public Documents Documents => new DocumentsImpl(this);
        /// <summary>
        /// It is only stored: unlike in Word, setting it to false changes nothing, since this stub
        /// draws no screen.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;
        public Selection Selection => Active.Selection;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen { add { } remove { } }

        internal Document Open()
        {
            OpenDocuments.Add(active = new WordDocument(this, "Document" + ++opened));
            NewDocument?.Invoke(active);
            return active;
        }

        internal void Close(WordDocument document)
        {
            bool cancel = false;
            DocumentBeforeClose?.Invoke(document, ref cancel);
            if (cancel) return;
            OpenDocuments.Remove(document);
            if (active == document) active = OpenDocuments.LastOrDefault();
        }

        internal void Selected(Selection selection) => WindowSelectionChange?.Invoke(selection);
    }

    class DocumentsImpl : Items, Documents
    {
        readonly ApplicationClass app;
        internal DocumentsImpl(ApplicationClass app) : base(() => app.OpenDocuments.ToList()) { this.app = app; }
        /// <summary>
        /// Template, NewTemplate, DocumentType and Visible are ignored, so every call gives an
        /// empty document that becomes the active one, whereas Word would apply a template or keep
        /// the document invisible.
        /// </summary>
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible) => app.Open();
    }

    class WordDocument : Document
    {
        internal const char Mark = '\uE000';
        internal const int Mixed = 9999999, Automatic = (int)WdColor.wdColorAutomatic;
        internal readonly StringBuilder Characters = new StringBuilder();
        internal readonly List<int> Underlines = new List<int>(), UnderlineColors = new List<int>(); // underline and its colour, per character
        internal readonly List<BookmarkImpl> BookmarkList = new List<BookmarkImpl>();
        internal readonly List<Node> Nodes = new List<Node>();
        internal readonly List<CommentImpl> CommentList = new List<CommentImpl>();
        internal bool ShowHidden;
        internal readonly SelectionImpl Selection;
        internal readonly WindowImpl Window;
        readonly List<WeakReference> trackedRanges = new List<WeakReference>();
        internal readonly ApplicationClass OwnerApplication;

        internal WordDocument(ApplicationClass application, string name)
        {
            OwnerApplication = application;
            Name = name;
            Insert(0, "\r", 0, Automatic);
            Selection = new SelectionImpl(new RangeImpl(this, 0, 0));
            Window = new WindowImpl(Selection);
        }

        internal int Length => Characters.Length;
        public Window ActiveWindow => Window;
        public Application Application => OwnerApplication;
        public Bookmarks Bookmarks => new BookmarksImpl(this, null);
        public Range Content => new RangeImpl(this, 0, Length);
        public string Name { get; }
        public Revisions Revisions { get; } = new RevisionsImpl();
        public bool TrackRevisions { get; set; }
        public Windows Windows => new Items(() => new[] { Window });
        public XMLNodes XMLNodes => new NodesImpl(this, () => Ordered(Nodes), null, null);
        /// <summary>
        /// SaveChanges, OriginalFormat and RouteDocument are ignored, and nothing is saved or asked
        /// for, unlike Word, which can save or prompt before closing.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => OwnerApplication.Close(this);
        /// <summary>
        /// Statistic and IncludeFootnotesAndEndnotes are ignored: this always counts runs of
        /// non-whitespace in the visible text, where Word returns the statistic asked for.
        /// </summary>
        public int ComputeStatistics(WdStatistic Statistic, ref object IncludeFootnotesAndEndnotes) => Regex.Matches(Visible(0, Length, null), @"\S+").Count;
        public Range Range(ref object Start, ref object End) => new RangeImpl(this, IntOrDefault(Start, 0), IntOrDefault(End, Length));

        public XMLNodes SelectNodes(string XPath, string PrefixMapping = "", bool FastSearchSkippingTextNodes = true)
        {
            var found = XPathEvaluator.Run(XPath, PrefixMapping, this, Children(null));
            return new NodesImpl(this, () => found, null, null);
        }

        internal static int IntOrDefault(object value, int defaultValue) => value == null || value is Missing ? defaultValue : Convert.ToInt32(value);
        internal static COMException Gone() => new COMException("Object has been deleted.");
        internal void Track(RangeImpl range) => trackedRanges.Add(new WeakReference(range));

        List<RangeImpl> LiveRanges()
        {
            trackedRanges.RemoveAll(reference => !reference.IsAlive);
            return trackedRanges.Select(reference => reference.Target as RangeImpl).Where(range => range != null).ToList();
        }

        internal string Visible(int start, int end, List<int> map)
        {
            var text = new StringBuilder();
            for (int i = start; i < end; i++)
                if (Characters[i] != Mark) { text.Append(Characters[i]); map?.Add(i); }
            return text.ToString();
        }

        // Text inserted at a range's start lands before it, at its end after it; markers are characters.
        internal void Insert(int position, string text, int underline, int underlineColor)
        {
            int count = text.Length;
            Characters.Insert(position, text);
            Underlines.InsertRange(position, Enumerable.Repeat(underline, count));
            UnderlineColors.InsertRange(position, Enumerable.Repeat(underlineColor, count));
            foreach (var range in LiveRanges()) { if (range.StartOffset >= position) range.StartOffset += count; if (range.EndOffset > position) range.EndOffset += count; if (range.EndOffset < range.StartOffset) range.EndOffset = range.StartOffset; }
            foreach (var node in Nodes) { if (node.StartMarker >= position) node.StartMarker += count; if (node.EndMarker >= position) node.EndMarker += count; }
        }

        internal void Delete(int start, int end)
        {
            int count = end - start;
            if (count <= 0) return;
            Characters.Remove(start, count);
            Underlines.RemoveRange(start, count);
            UnderlineColors.RemoveRange(start, count);
            Func<int, int> shift = position => position <= start ? position : position <= end ? start : position - count;
            foreach (var range in LiveRanges()) { range.StartOffset = shift(range.StartOffset); range.EndOffset = shift(range.EndOffset); }
            foreach (var node in Nodes) { if (node.StartMarker >= end) node.StartMarker -= count; if (node.EndMarker >= end) node.EndMarker -= count; }
        }

        // Range.Text = text: nodes wholly inside go with the old text, markers of nodes reaching outside stay
        // (the new text goes outside those nodes), and a bookmark whose whole text is replaced is deleted.
        // The document keeps a final '\r' (Word's last paragraph mark).
        internal void SetText(RangeImpl range, string text)
        {
            int start = range.StartOffset, end = range.EndOffset;
            int first = Enumerable.Range(start, end - start).Where(i => Characters[i] != Mark).DefaultIfEmpty(start - 1).First();
            int underline = first >= 0 ? Underlines[first] : 0, underlineColor = first >= 0 ? UnderlineColors[first] : Automatic;
            Nodes.RemoveAll(node => node.StartMarker >= start && node.EndMarker < end && node.Kill());
            foreach (var bookmark in BookmarkList.Where(bookmark => bookmark.LiveRange.StartOffset >= start && bookmark.LiveRange.EndOffset <= end && bookmark.LiveRange.StartOffset < end && bookmark.LiveRange.EndOffset > start).ToList()) bookmark.Delete();
            var keep = new HashSet<int>(Nodes.SelectMany(node => new[] { node.StartMarker, node.EndMarker }).Where(position => position >= start && position < end));
            int ends = Nodes.Count(node => node.EndMarker >= start && node.EndMarker < end);
            for (int i = end; i > start;)
            {
                int j = i;
                while (j > start && !keep.Contains(j - 1)) j--;
                Delete(j, i);
                i = j - 1;
            }
            text = text ?? "";
            Insert(start + ends, text, underline, underlineColor);
            range.StartOffset = start + ends;
            range.EndOffset = range.StartOffset + text.Length;
            if (Characters.Length == 0 || Characters[Characters.Length - 1] != '\r') Insert(Characters.Length, "\r", 0, Automatic);
        }

        internal int GetFormat(List<int> values, int start, int end)
        {
            var distinct = Enumerable.Range(start, end - start).Where(i => Characters[i] != Mark).Select(i => values[i]).Distinct().ToList();
            return distinct.Count == 0 ? values[Math.Min(start, Length - 1)] : distinct.Count == 1 ? distinct[0] : Mixed;
        }

        internal void SetFormat(List<int> values, int start, int end, int value)
        {
            for (int i = start; i < end; i++) values[i] = value;
        }

        internal Node Wrap(RangeImpl range, string name, string namespaceUri)
        {
            int start = range.StartOffset, end = range.EndOffset;
            if (Nodes.Any(node => (node.StartMarker >= start && node.StartMarker < end) != (node.EndMarker >= start && node.EndMarker < end)))
                throw new COMException("The XML element cannot be inserted here: the range crosses another element.");
            Insert(end, Mark.ToString(), 0, Automatic);
            Insert(start, Mark.ToString(), 0, Automatic);
            var wrapper = new Node(this, name, namespaceUri, null) { StartMarker = start, EndMarker = end + 1 };
            Nodes.Add(wrapper);
            range.StartOffset = start + 1;
            range.EndOffset = end + 1;
            return wrapper;
        }

        internal IList Ordered(IEnumerable<Node> nodes) => nodes.OrderBy(node => node.StartMarker).ToList();
        internal Node Parent(Node child) => Nodes.Where(parent => parent.StartMarker < child.StartMarker && parent.EndMarker > child.EndMarker).OrderByDescending(parent => parent.StartMarker).FirstOrDefault();
        internal List<Node> Children(Node parent) => Nodes.Where(node => Parent(node) == parent).OrderBy(node => node.StartMarker).ToList();

        internal IList ParagraphList(int start, int end)
        {
            var paragraphs = new List<Paragraph>();
            string text = Characters.ToString();
            for (int paragraphStart = 0, paragraphEnd; paragraphStart < text.Length; paragraphStart = paragraphEnd)
            {
                paragraphEnd = text.IndexOf('\r', paragraphStart) + 1;
                if (paragraphEnd == 0) paragraphEnd = text.Length;
                if (start < end ? paragraphStart < end && paragraphEnd > start : paragraphStart <= start && start < paragraphEnd) paragraphs.Add(new ParagraphImpl(new RangeImpl(this, paragraphStart, paragraphEnd)));
            }
            return paragraphs;
        }
    }

    class RangeImpl : Range
    {
        internal readonly WordDocument OwnerDocument;
        internal int StartOffset, EndOffset;
        FindImpl find;
        TextRetrieval textRetrievalMode;

        internal RangeImpl(WordDocument document, int start, int end)
        {
            OwnerDocument = document;
            StartOffset = Clamp(start);
            EndOffset = Math.Max(StartOffset, Clamp(end));
            document.Track(this);
        }

        int Clamp(int position) => Math.Max(0, Math.Min(position, OwnerDocument.Length));
        public int Start { get => StartOffset; set { StartOffset = Clamp(value); if (EndOffset < StartOffset) EndOffset = StartOffset; } }
        public int End { get => EndOffset; set { EndOffset = Clamp(value); if (StartOffset > EndOffset) StartOffset = EndOffset; } }

        public string Text
        {
            get { var text = OwnerDocument.Visible(StartOffset, EndOffset, null); return text.Length == 0 ? null : text; }
            set => OwnerDocument.SetText(this, value);
        }

        public Range Duplicate => new RangeImpl(OwnerDocument, StartOffset, EndOffset);
        public Document Document => OwnerDocument;
        public Find Find => find ?? (find = new FindImpl(this));
        public Font Font => new FontImpl(this);
        public Bookmarks Bookmarks => new BookmarksImpl(OwnerDocument, this);
        public Comments Comments => new CommentsImpl(OwnerDocument, this);
        public Paragraphs Paragraphs => new Items(() => OwnerDocument.ParagraphList(StartOffset, EndOffset));
        public XMLNodes XMLNodes => new NodesImpl(OwnerDocument, () => OwnerDocument.Ordered(OwnerDocument.Nodes.Where(node => StartOffset < EndOffset ? node.StartMarker < EndOffset && node.EndMarker >= StartOffset : node.StartMarker < StartOffset && node.EndMarker >= StartOffset)), this, null);
        /// <summary>
        /// It is only stored here, while in Word it switches the display of nonprinting characters.
        /// </summary>
        public bool ShowAll { get; set; }
        /// <summary>
        /// IncludeFieldCodes and IncludeHiddenText are only stored, and Text ignores them, unlike
        /// Word, where these settings change what Range.Text returns.
        /// </summary>
        public TextRetrievalMode TextRetrievalMode => textRetrievalMode ?? (textRetrievalMode = new TextRetrieval());
        public void Select()
        {
            if (OwnerDocument.Selection.LiveRange.StartOffset == StartOffset && OwnerDocument.Selection.LiveRange.EndOffset == EndOffset) return;
            OwnerDocument.Selection.LiveRange.StartOffset = StartOffset;
            OwnerDocument.Selection.LiveRange.EndOffset = EndOffset;
            OwnerDocument.OwnerApplication.Selected(OwnerDocument.Selection);
        }

        // Pastes the HTML fragment on the clipboard as plain text (markup dropped); the range collapses after it.
        public void PasteSpecial(ref object IconIndex, ref object Link, ref object Placement, ref object DisplayAsIcon,
            ref object DataType, ref object IconFileName, ref object IconLabel)
        {
            // IconIndex, Link, Placement, DataType and the other arguments are ignored: HTML is
            // always read, and the formatting Word would paste with it is lost.
            var html = System.Windows.Forms.Clipboard.GetData(System.Windows.Forms.DataFormats.Html) as string
                ?? throw new COMException("The specified data type is unavailable.");
            html = Regex.Match(html, "StartFragment-->?(.*?)(<!--EndFragment|$)", RegexOptions.Singleline).Groups[1].Value;
            Text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim();
            StartOffset = EndOffset;
        }
    }

    class FindImpl : Find
    {
        readonly RangeImpl range;
        readonly FontImpl font = new FontImpl(null);
        readonly ReplacementImpl replacement = new ReplacementImpl();
        int hitStart = -1, hitEnd = -1; // the last hit: executing again from it searches on past it, as Word does

        internal FindImpl(RangeImpl range) { this.range = range; }
        public string Text { get; set; }
        public Replacement Replacement => replacement;
        public Font Font => font;
        public bool Forward { get; set; } = true;
        public WdFindWrap Wrap { get; set; }
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public bool Found { get; private set; }
        public void ClearFormatting() => font.UnderlineSetting = font.UnderlineColorSetting = null;
        static T ArgumentOrDefault<T>(object value, T defaultValue) => value == null || value is Missing ? defaultValue : (T)Convert.ChangeType(value, typeof(T));

        // Searches the range (a collapsed range or the last hit: on to the document's end or start, by
        // direction) for the text and/or Find.Font's formatting; Format with no text finds whole runs.
        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            var document = range.OwnerDocument;
            // MatchWholeWord, MatchWildcards, MatchSoundsLike, MatchAllWordForms, Wrap (and
            // Find.Wrap) and the last four arguments are ignored, so the search is always literal
            // and stops at the document's end or start, whereas Word honours them.
            string text = ArgumentOrDefault(FindText, Text) ?? "", with = ArgumentOrDefault(ReplaceWith, replacement.Text) ?? "";
            var comparison = ArgumentOrDefault(MatchCase, this.MatchCase) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            bool forward = ArgumentOrDefault(Forward, this.Forward), matchFormat = ArgumentOrDefault(Format, this.Format) && font.Any, continuing = range.StartOffset == range.EndOffset || (range.StartOffset == hitStart && range.EndOffset == hitEnd);
            int mode = ArgumentOrDefault(Replace, 0);
            var map = new List<int>();
            string visible = document.Visible(continuing && forward ? range.EndOffset : continuing ? 0 : range.StartOffset, continuing && !forward ? range.StartOffset : continuing ? document.Length : range.EndOffset, map);
            var hits = new List<int[]>();
            if (text.Length > 0)
            {
                for (int i = visible.IndexOf(text, comparison); i >= 0; i = visible.IndexOf(text, i + text.Length, comparison))
                    if (!matchFormat || Enumerable.Range(i, text.Length).All(k => font.Fits(document, map[k])))
                        hits.Add(new[] { map[i], map[i + text.Length - 1] + 1 });
            }
            else if (matchFormat)
            {
                for (int i = 0, j; i < visible.Length; i = j + 1)
                {
                    for (j = i; j < visible.Length && font.Fits(document, map[j]); j++) { }
                    if (j > i) hits.Add(new[] { map[i], map[j - 1] + 1 });
                }
            }
            if (!forward) hits.Reverse();
            if (mode == (int)WdReplace.wdReplaceAll)
                foreach (var hit in hits.OrderByDescending(hit => hit[0])) Put(hit, with);
            else if (hits.Count > 0)
            {
                var hit = mode == (int)WdReplace.wdReplaceOne ? Put(hits[0], with) : hits[0];
                range.StartOffset = hitStart = hit[0];
                range.EndOffset = hitEnd = hit[1];
            }
            return Found = hits.Count > 0;
        }

        int[] Put(int[] hit, string with)
        {
            var target = new RangeImpl(range.OwnerDocument, hit[0], hit[1]);
            if (with.Length > 0 || !replacement.Formatting.Any) target.Text = with; // empty text with replacement formatting keeps the text
            replacement.Formatting.Apply(target);
            return new[] { target.StartOffset, target.EndOffset };
        }
    }

    class ReplacementImpl : Replacement
    {
        internal readonly FontImpl Formatting = new FontImpl(null);
        public string Text { get; set; }
        public Font Font => Formatting;
        public void ClearFormatting() => Formatting.UnderlineSetting = Formatting.UnderlineColorSetting = null;
    }

    // A range's live font, or (range null) a detached one: a duplicate, or Find/Replacement formatting.
    class FontImpl : Font
    {
        readonly RangeImpl range;
        internal int? UnderlineSetting, UnderlineColorSetting;
        internal FontImpl(RangeImpl range) { this.range = range; }
        internal bool Any => UnderlineSetting != null || UnderlineColorSetting != null;

        public WdUnderline Underline
        {
            get => (WdUnderline)(range != null ? range.OwnerDocument.GetFormat(range.OwnerDocument.Underlines, range.StartOffset, range.EndOffset) : UnderlineSetting ?? WordDocument.Mixed);
            set { if (range != null) range.OwnerDocument.SetFormat(range.OwnerDocument.Underlines, range.StartOffset, range.EndOffset, (int)value); else UnderlineSetting = (int)value; }
        }

        public WdColor UnderlineColor
        {
            get => (WdColor)(range != null ? range.OwnerDocument.GetFormat(range.OwnerDocument.UnderlineColors, range.StartOffset, range.EndOffset) : UnderlineColorSetting ?? WordDocument.Mixed);
            set { if (range != null) range.OwnerDocument.SetFormat(range.OwnerDocument.UnderlineColors, range.StartOffset, range.EndOffset, (int)value); else UnderlineColorSetting = (int)value; }
        }

        public Font Duplicate => range == null ? new FontImpl(null) { UnderlineSetting = UnderlineSetting, UnderlineColorSetting = UnderlineColorSetting } : new FontImpl(null) { UnderlineSetting = (int)Underline, UnderlineColorSetting = (int)UnderlineColor };
        internal bool Fits(WordDocument document, int position) => (UnderlineSetting == null || document.Underlines[position] == UnderlineSetting) && (UnderlineColorSetting == null || document.UnderlineColors[position] == UnderlineColorSetting);

        internal void Apply(Range target)
        {
            if (UnderlineSetting != null) target.Font.Underline = (WdUnderline)UnderlineSetting;
            if (UnderlineColorSetting != null) target.Font.UnderlineColor = (WdColor)UnderlineColorSetting;
        }
    }

    class TextRetrieval : TextRetrievalMode
    {
        public bool IncludeFieldCodes { get; set; }
        public bool IncludeHiddenText { get; set; }
    }

    class Items : CommandBars, Paragraphs, Windows
    {
        protected readonly Func<IList> Source;
        internal Items(Func<IList> source) { Source = source; }
        public int Count => Source().Count;
        public IEnumerator GetEnumerator() => Source().GetEnumerator();
    }

    class ParagraphImpl : Paragraph
    {
        readonly RangeImpl range;
        internal ParagraphImpl(RangeImpl range) { this.range = range; }
        public Range Range => range.Duplicate;
    }

    class BookmarkImpl : Bookmark
    {
        readonly WordDocument document;
        readonly string name;
        internal readonly RangeImpl LiveRange;
        bool dead;

        internal BookmarkImpl(WordDocument document, string name, RangeImpl range) { this.document = document; this.name = name; LiveRange = range; }
        BookmarkImpl Alive => dead ? throw WordDocument.Gone() : this;
        internal bool Hidden => name.StartsWith("_");
        public string Name => Alive.name;
        public int Start => Alive.LiveRange.StartOffset;
        public int End => Alive.LiveRange.EndOffset;
        public Range Range => Alive.LiveRange.Duplicate;
        public void Delete() { document.BookmarkList.Remove(Alive); dead = true; }
    }

    // Bookmarks in position order; a range's holds those overlapping or touching it. Names starting
    // with "_" are hidden and listed only while ShowHidden (kept per document) is on.
    class BookmarksImpl : Items, Bookmarks
    {
        readonly WordDocument document;

        internal BookmarksImpl(WordDocument document, RangeImpl range) : base(() => document.BookmarkList
            .Where(bookmark => (document.ShowHidden || !bookmark.Hidden) && (range == null || bookmark.LiveRange.StartOffset <= range.EndOffset && bookmark.LiveRange.EndOffset >= range.StartOffset))
            .OrderBy(bookmark => bookmark.LiveRange.StartOffset).ThenBy(bookmark => bookmark.LiveRange.EndOffset).ToList()) { this.document = document; }

        public bool ShowHidden { get => document.ShowHidden; set => document.ShowHidden = value; }

        public Bookmark Add(string Name, ref object Range)
        {
            var range = (RangeImpl)Range;
            // Only empty names and names longer than 40 characters are refused here; Word also
            // rejects names holding characters other than letters, digits and underscores.
            if (string.IsNullOrEmpty(Name) || Name.Length > 40) throw new COMException("Bad bookmark name.");
            var bookmark = document.BookmarkList.FirstOrDefault(existing => existing.Name == Name);
            if (bookmark == null) document.BookmarkList.Add(bookmark = new BookmarkImpl(document, Name, new RangeImpl(document, range.StartOffset, range.EndOffset)));
            else { bookmark.LiveRange.StartOffset = range.StartOffset; bookmark.LiveRange.EndOffset = range.EndOffset; }
            return bookmark;
        }
    }

    class CommentImpl : Comment
    {
        internal readonly RangeImpl LiveRange;
        internal CommentImpl(RangeImpl range, object text)
        {
            LiveRange = range;
            // The comment's own text lives in a document of its own, as Word keeps it in the comments story.
            Range = new WordDocument(range.OwnerDocument.OwnerApplication, "Comment").Content;
            Range.Text = text as string;
        }
        public Range Scope => LiveRange.Duplicate;
        public Range Range { get; }
    }

    class CommentsImpl : Items, Comments
    {
        readonly WordDocument document;

        internal CommentsImpl(WordDocument document, RangeImpl range)
            : base(() => document.CommentList.Where(comment => comment.LiveRange.StartOffset <= range.EndOffset && comment.LiveRange.EndOffset >= range.StartOffset).OrderBy(comment => comment.LiveRange.StartOffset).ToList()) { this.document = document; }

        public Comment Add(Range Range, ref object Text)
        {
            var comment = new CommentImpl((RangeImpl)Range.Duplicate, Text);
            document.CommentList.Add(comment);
            return comment;
        }
    }

    class Node : XMLNode
    {
        readonly WordDocument document;
        internal readonly Node Owner; // set for an attribute
        internal readonly string NamespaceUri;
        internal readonly List<Node> AttributeList = new List<Node>();
        internal int StartMarker, EndMarker; // positions of the start and end marker characters
        bool dead;

        internal Node(WordDocument document, string name, string namespaceUri, Node owner) { this.document = document; BaseName = name; NamespaceUri = namespaceUri ?? ""; Owner = owner; }
        Node Alive => dead ? throw WordDocument.Gone() : this;
        internal bool Kill() => dead = true;
        public string BaseName { get; }
        public string NodeValue { get; set; }
        public string Text { get => Range.Text; set => Range.Text = value; }
        public Range Range => Owner?.Range ?? new RangeImpl(document, Alive.StartMarker + 1, EndMarker);
        public XMLNodes Attributes => new NodesImpl(document, () => AttributeList, null, this);
        public XMLNode NextSibling => Sibling(1);
        public XMLNode PreviousSibling => Sibling(-1);
        public Document OwnerDocument => document;

        XMLNode Sibling(int step)
        {
            var siblings = document.Children(document.Parent(Alive));
            int index = siblings.IndexOf(this) + step;
            return index >= 0 && index < siblings.Count ? siblings[index] : null;
        }

        // The node is the root's only child here, so "/x:Name/@a" reads this node's attribute.
        public XMLNode SelectSingleNode(string XPath, string PrefixMapping = "", bool FastSearchSkippingTextNodes = true) =>
            XPathEvaluator.Run(XPath, PrefixMapping, document, new List<Node> { Alive }).FirstOrDefault();

        // Removes the markup and keeps the text.
        public void Delete()
        {
            if (Owner != null) { Owner.AttributeList.Remove(this); return; }
            document.Nodes.Remove(Alive);
            dead = true;
            document.Delete(EndMarker, EndMarker + 1);
            document.Delete(StartMarker, StartMarker + 1);
        }
    }

    class NodesImpl : Items, XMLNodes
    {
        readonly WordDocument document;
        readonly RangeImpl range;
        readonly Node owner;

        internal NodesImpl(WordDocument document, Func<IList> source, RangeImpl range, Node owner) : base(source) { this.document = document; this.range = range; this.owner = owner; }
        public XMLNode this[int Index] => (XMLNode)Source()[Index - 1];

        // Attributes.Add makes an attribute; otherwise the node wraps Range (or this collection's range).
        public XMLNode Add(string Name, string Namespace, ref object Range)
        {
            if (owner == null) return document.Wrap(Range as RangeImpl ?? range ?? throw new COMException("No range to wrap."), Name, Namespace);
            var attribute = new Node(document, Name, Namespace, owner);
            owner.AttributeList.Add(attribute);
            return attribute;
        }
    }

    // The XPath shapes the add-in writes: "/" steps over prefixed element names and "@attr",
    // "( | )" unions, and predicates [@a] and [@a='v'].
    static class XPathEvaluator
    {
        static readonly Regex TokenPattern = new Regex(@"\(|\)|\||/|\[[^\]]*\]|@?[\w:.-]+");
        static readonly Regex PredicatePattern = new Regex(@"^\[\s*@([\w.-]+)\s*(?:=\s*(['""])(.*)\2\s*)?\]$");

        internal static List<Node> Run(string xpath, string prefixes, WordDocument document, List<Node> top)
        {
            var namespaces = Regex.Matches(prefixes ?? "", @"xmlns:(\w+)\s*=\s*[""']([^""']*)[""']").Cast<Match>()
                .ToDictionary(match => match.Groups[1].Value, match => match.Groups[2].Value);
            var tokens = TokenPattern.Matches(xpath).Cast<Match>().Select(match => match.Value).ToList();
            // Any XPath outside these shapes throws a COMException here, whereas Word evaluates
            // general XPath expressions.
            if (Regex.Replace(string.Concat(tokens), @"\s", "") != Regex.Replace(xpath, @"\s", "")) throw new COMException("Unsupported XPath: " + xpath);
            tokens.Insert(0, "(");
            tokens.Add(")");
            int position = 0;
            return Evaluate(tokens.ToArray(), ref position, document, top, namespaces);
        }

        static List<Node> Evaluate(string[] tokens, ref int position, WordDocument document, List<Node> top, Dictionary<string, string> namespaces)
        {
            List<Node> current = null; // null: the root, whose children are `top`
            while (position < tokens.Length && tokens[position] != ")" && tokens[position] != "|")
            {
                string token = tokens[position++];
                if (token == "(")
                {
                    current = new List<Node>();
                    do current.AddRange(Evaluate(tokens, ref position, document, top, namespaces)); while (tokens[position++] == "|");
                    current = current.Distinct().OrderBy(node => (node.Owner ?? node).StartMarker).ToList();
                }
                else if (token[0] == '[' && current != null && PredicatePattern.IsMatch(token))
                {
                    var match = PredicatePattern.Match(token);
                    current = current.Where(node => node.AttributeList.Any(attribute => attribute.BaseName == match.Groups[1].Value && (!match.Groups[2].Success || attribute.NodeValue == match.Groups[3].Value))).ToList();
                }
                else if (token == "/" && position < tokens.Length)
                {
                    string test = tokens[position++];
                    current = (current ?? new List<Node> { null }).SelectMany(node => test[0] == '@'
                            ? node?.AttributeList.Where(attribute => attribute.BaseName == test.Substring(1)) ?? Enumerable.Empty<Node>()
                            : Children(node, document, top).Where(child => NameMatches(child, test, namespaces))).ToList();
                }
                else throw new COMException("Unsupported XPath step: " + token);
            }
            return current ?? new List<Node>();
        }

        static List<Node> Children(Node parent, WordDocument document, List<Node> top) => parent == null ? top : document.Children(parent);

        static bool NameMatches(Node node, string test, Dictionary<string, string> namespaces)
        {
            int colon = test.IndexOf(':');
            string uri = colon < 0 ? "" : namespaces.TryGetValue(test.Substring(0, colon), out var declared) ? declared
                : throw new COMException("Reference to undeclared namespace prefix: " + test.Substring(0, colon));
            return node.BaseName == test.Substring(colon + 1) && node.NamespaceUri == uri;
        }
    }

    class SelectionImpl : Selection
    {
        internal readonly RangeImpl LiveRange;
        internal SelectionImpl(RangeImpl range) { LiveRange = range; }
        public int Start => LiveRange.StartOffset;
        public int End => LiveRange.EndOffset;
        public Range Range => LiveRange.Duplicate;
        public Bookmarks Bookmarks => LiveRange.Bookmarks;
        public Document Document => LiveRange.OwnerDocument;
    }

    class WindowImpl : Window
    {
        internal WindowImpl(Selection selection) { Selection = selection; }
        public Selection Selection { get; }
        public View View { get; } = new ViewImpl();
        /// <summary>
        /// Both do nothing here, whereas Word moves focus to the window or scrolls the given object
        /// into view.
        /// </summary>
        public void SetFocus() { }
        public void ScrollIntoView(object obj, ref object Start) { }
    }

    class ViewImpl : View
    {
        /// <summary>
        /// Both settings are only stored here, whereas in Word they change how revisions and
        /// comments are shown.
        /// </summary>
        public WdRevisionsView RevisionsView { get; set; }
        public bool ShowRevisionsAndComments { get; set; }
    }

    // No revisions are ever recorded: TrackRevisions is only a flag here.
    class RevisionsImpl : Revisions
    {
        public int Count => 0;
    }
}
