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
    // one, and Content.Text = "..." fills it. Range.Select() raises WindowSelectionChange when the
    // selection moves; Document.Close() raises DocumentBeforeClose.
    public class ApplicationClass : Application
    {
        internal readonly List<WordDocument> Docs = new List<WordDocument>();
        WordDocument active;
        int opened;
        WordDocument Active => active ?? throw new COMException("This command is not available because no document is open.");
        public Document ActiveDocument => Active;
        public Window ActiveWindow => Active.Win;
        public CommandBars CommandBars { get; } = new Items(() => new object[0]);
        public Documents Documents => new DocumentsImpl(this);
        public bool ScreenUpdating { get; set; } = true;
        public Selection Selection => Active.Sel;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

        internal Document Open()
        {
            Docs.Add(active = new WordDocument(this, "Document" + ++opened));
            return active;
        }

        internal void Close(WordDocument d)
        {
            bool cancel = false;
            DocumentBeforeClose?.Invoke(d, ref cancel);
            if (cancel) return;
            Docs.Remove(d);
            if (active == d) active = Docs.LastOrDefault();
        }

        internal void Selected(Selection s) => WindowSelectionChange?.Invoke(s);
    }

    class DocumentsImpl : Items, Documents
    {
        readonly ApplicationClass app;
        internal DocumentsImpl(ApplicationClass app) : base(() => app.Docs.ToList()) { this.app = app; }
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible) => app.Open();
    }

    class WordDocument : Document
    {
        internal const char Mark = '\uE000';
        internal const int Mixed = 9999999, Auto = (int)WdColor.wdColorAutomatic;
        internal readonly StringBuilder T = new StringBuilder();
        internal readonly List<int> U = new List<int>(), C = new List<int>(); // underline and its colour, per character
        internal readonly List<BookmarkImpl> Bms = new List<BookmarkImpl>();
        internal readonly List<Node> Nodes = new List<Node>();
        internal readonly List<CommentImpl> Cmts = new List<CommentImpl>();
        internal bool ShowHidden;
        internal readonly SelectionImpl Sel;
        internal readonly WindowImpl Win;
        readonly List<WeakReference> live = new List<WeakReference>();
        internal readonly ApplicationClass App;

        internal WordDocument(ApplicationClass app, string name)
        {
            App = app;
            Name = name;
            Insert(0, "\r", 0, Auto);
            Sel = new SelectionImpl(new WRange(this, 0, 0));
            Win = new WindowImpl(Sel);
        }

        internal int Len => T.Length;
        public Window ActiveWindow => Win;
        public Application Application => App;
        public Bookmarks Bookmarks => new BookmarksImpl(this, null);
        public Range Content => new WRange(this, 0, Len);
        public string Name { get; }
        public Revisions Revisions { get; } = new RevisionsImpl();
        public bool TrackRevisions { get; set; }
        public Windows Windows => new Items(() => new[] { Win });
        public XMLNodes XMLNodes => new NodesImpl(this, () => Ordered(Nodes), null, null);
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => App.Close(this);
        public int ComputeStatistics(WdStatistic Statistic, ref object IncludeFootnotesAndEndnotes) => Regex.Matches(Visible(0, Len, null), @"\S+").Count;
        public Range Range(ref object Start, ref object End) => new WRange(this, Num(Start, 0), Num(End, Len));

        public XMLNodes SelectNodes(string XPath, string PrefixMapping = "", bool FastSearchSkippingTextNodes = true)
        {
            var found = XPathEval.Run(XPath, PrefixMapping, this, Kids(null));
            return new NodesImpl(this, () => found, null, null);
        }

        internal static int Num(object o, int d) => o == null || o is Missing ? d : Convert.ToInt32(o);
        internal static COMException Gone() => new COMException("Object has been deleted.");
        internal void Track(WRange r) => live.Add(new WeakReference(r));

        List<WRange> Live()
        {
            live.RemoveAll(w => !w.IsAlive);
            return live.Select(w => w.Target as WRange).Where(r => r != null).ToList();
        }

        internal string Visible(int s, int e, List<int> map)
        {
            var sb = new StringBuilder();
            for (int i = s; i < e; i++)
                if (T[i] != Mark) { sb.Append(T[i]); map?.Add(i); }
            return sb.ToString();
        }

        // Text inserted at a range's start lands before it, at its end after it; markers are characters.
        internal void Insert(int p, string s, int u, int c)
        {
            int n = s.Length;
            T.Insert(p, s);
            U.InsertRange(p, Enumerable.Repeat(u, n));
            C.InsertRange(p, Enumerable.Repeat(c, n));
            foreach (var r in Live()) { if (r.S >= p) r.S += n; if (r.E > p) r.E += n; if (r.E < r.S) r.E = r.S; }
            foreach (var x in Nodes) { if (x.M1 >= p) x.M1 += n; if (x.M2 >= p) x.M2 += n; }
        }

        internal void Delete(int a, int b)
        {
            int n = b - a;
            if (n <= 0) return;
            T.Remove(a, n);
            U.RemoveRange(a, n);
            C.RemoveRange(a, n);
            Func<int, int> f = p => p <= a ? p : p <= b ? a : p - n;
            foreach (var r in Live()) { r.S = f(r.S); r.E = f(r.E); }
            foreach (var x in Nodes) { if (x.M1 >= b) x.M1 -= n; if (x.M2 >= b) x.M2 -= n; }
        }

        // Range.Text = text: nodes wholly inside go with the old text, markers of nodes reaching outside stay
        // (the new text goes outside those nodes), and a bookmark whose whole text is replaced is deleted.
        // The document keeps a final '\r' (Word's last paragraph mark).
        internal void SetText(WRange r, string text)
        {
            int s = r.S, e = r.E;
            int f = Enumerable.Range(s, e - s).Where(i => T[i] != Mark).DefaultIfEmpty(s - 1).First();
            int u = f >= 0 ? U[f] : 0, c = f >= 0 ? C[f] : Auto;
            Nodes.RemoveAll(x => x.M1 >= s && x.M2 < e && x.Kill());
            foreach (var b in Bms.Where(b => b.R.S >= s && b.R.E <= e && b.R.S < e && b.R.E > s).ToList()) b.Delete();
            var keep = new HashSet<int>(Nodes.SelectMany(x => new[] { x.M1, x.M2 }).Where(p => p >= s && p < e));
            int ends = Nodes.Count(x => x.M2 >= s && x.M2 < e);
            for (int i = e; i > s;)
            {
                int j = i;
                while (j > s && !keep.Contains(j - 1)) j--;
                Delete(j, i);
                i = j - 1;
            }
            text = text ?? "";
            Insert(s + ends, text, u, c);
            r.S = s + ends;
            r.E = r.S + text.Length;
            if (T.Length == 0 || T[T.Length - 1] != '\r') Insert(T.Length, "\r", 0, Auto);
        }

        internal int GetFmt(List<int> f, int s, int e)
        {
            var v = Enumerable.Range(s, e - s).Where(i => T[i] != Mark).Select(i => f[i]).Distinct().ToList();
            return v.Count == 0 ? f[Math.Min(s, Len - 1)] : v.Count == 1 ? v[0] : Mixed;
        }

        internal void SetFmt(List<int> f, int s, int e, int v)
        {
            for (int i = s; i < e; i++) f[i] = v;
        }

        internal Node Wrap(WRange r, string name, string ns)
        {
            int s = r.S, e = r.E;
            if (Nodes.Any(x => (x.M1 >= s && x.M1 < e) != (x.M2 >= s && x.M2 < e)))
                throw new COMException("The XML element cannot be inserted here: the range crosses another element.");
            Insert(e, Mark.ToString(), 0, Auto);
            Insert(s, Mark.ToString(), 0, Auto);
            var n = new Node(this, name, ns, null) { M1 = s, M2 = e + 1 };
            Nodes.Add(n);
            r.S = s + 1;
            r.E = e + 1;
            return n;
        }

        internal IList Ordered(IEnumerable<Node> n) => n.OrderBy(x => x.M1).ToList();
        internal Node Parent(Node x) => Nodes.Where(p => p.M1 < x.M1 && p.M2 > x.M2).OrderByDescending(p => p.M1).FirstOrDefault();
        internal List<Node> Kids(Node n) => Nodes.Where(x => Parent(x) == n).OrderBy(x => x.M1).ToList();

        internal IList Paras(int s, int e)
        {
            var l = new List<Paragraph>();
            string t = T.ToString();
            for (int a = 0, b; a < t.Length; a = b)
            {
                b = t.IndexOf('\r', a) + 1;
                if (b == 0) b = t.Length;
                if (s < e ? a < e && b > s : a <= s && s < b) l.Add(new Para(new WRange(this, a, b)));
            }
            return l;
        }
    }

    class WRange : Range
    {
        internal readonly WordDocument D;
        internal int S, E;
        FindImpl find;
        TextRetrieval trm;

        internal WRange(WordDocument d, int s, int e)
        {
            D = d;
            S = Clamp(s);
            E = Math.Max(S, Clamp(e));
            d.Track(this);
        }

        int Clamp(int p) => Math.Max(0, Math.Min(p, D.Len));
        public int Start { get => S; set { S = Clamp(value); if (E < S) E = S; } }
        public int End { get => E; set { E = Clamp(value); if (S > E) S = E; } }

        public string Text
        {
            get { var t = D.Visible(S, E, null); return t.Length == 0 ? null : t; }
            set => D.SetText(this, value);
        }

        public Range Duplicate => new WRange(D, S, E);
        public Document Document => D;
        public Find Find => find ?? (find = new FindImpl(this));
        public Font Font => new FontImpl(this);
        public Bookmarks Bookmarks => new BookmarksImpl(D, this);
        public Comments Comments => new CommentsImpl(D, this);
        public Paragraphs Paragraphs => new Items(() => D.Paras(S, E));
        public XMLNodes XMLNodes => new NodesImpl(D, () => D.Ordered(D.Nodes.Where(x => S < E ? x.M1 < E && x.M2 >= S : x.M1 < S && x.M2 >= S)), this, null);
        public bool ShowAll { get; set; }
        public TextRetrievalMode TextRetrievalMode => trm ?? (trm = new TextRetrieval());
        public void Select()
        {
            if (D.Sel.R.S == S && D.Sel.R.E == E) return;
            D.Sel.R.S = S;
            D.Sel.R.E = E;
            D.App.Selected(D.Sel);
        }

        // Pastes the HTML fragment on the clipboard as plain text (markup dropped); the range collapses after it.
        public void PasteSpecial(ref object IconIndex, ref object Link, ref object Placement, ref object DisplayAsIcon,
            ref object DataType, ref object IconFileName, ref object IconLabel)
        {
            var html = System.Windows.Forms.Clipboard.GetData(System.Windows.Forms.DataFormats.Html) as string
                ?? throw new COMException("The specified data type is unavailable.");
            html = Regex.Match(html, "StartFragment-->?(.*?)(<!--EndFragment|$)", RegexOptions.Singleline).Groups[1].Value;
            Text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim();
            S = E;
        }
    }

    class FindImpl : Find
    {
        readonly WRange r;
        readonly FontImpl font = new FontImpl(null);
        readonly ReplacementImpl rep = new ReplacementImpl();
        int hs = -1, he = -1; // the last hit: executing again from it searches on past it, as Word does

        internal FindImpl(WRange r) { this.r = r; }
        public string Text { get; set; }
        public Replacement Replacement => rep;
        public Font Font => font;
        public bool Forward { get; set; } = true;
        public WdFindWrap Wrap { get; set; }
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public bool Found { get; private set; }
        public void ClearFormatting() => font.U = font.C = null;
        static T Arg<T>(object o, T d) => o == null || o is Missing ? d : (T)Convert.ChangeType(o, typeof(T));

        // Searches the range (a collapsed range or the last hit: on to the document's end or start, by
        // direction) for the text and/or Find.Font's formatting; Format with no text finds whole runs.
        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            var d = r.D;
            string text = Arg(FindText, Text) ?? "", with = Arg(ReplaceWith, rep.Text) ?? "";
            var cmp = Arg(MatchCase, this.MatchCase) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            bool fwd = Arg(Forward, this.Forward), fmt = Arg(Format, this.Format) && font.Any, cont = r.S == r.E || (r.S == hs && r.E == he);
            int mode = Arg(Replace, 0);
            var map = new List<int>();
            string vis = d.Visible(cont && fwd ? r.E : cont ? 0 : r.S, cont && !fwd ? r.S : cont ? d.Len : r.E, map);
            var hits = new List<int[]>();
            if (text.Length > 0)
            {
                for (int i = vis.IndexOf(text, cmp); i >= 0; i = vis.IndexOf(text, i + text.Length, cmp))
                    if (!fmt || Enumerable.Range(i, text.Length).All(k => font.Fits(d, map[k])))
                        hits.Add(new[] { map[i], map[i + text.Length - 1] + 1 });
            }
            else if (fmt)
            {
                for (int i = 0, j; i < vis.Length; i = j + 1)
                {
                    for (j = i; j < vis.Length && font.Fits(d, map[j]); j++) { }
                    if (j > i) hits.Add(new[] { map[i], map[j - 1] + 1 });
                }
            }
            if (!fwd) hits.Reverse();
            if (mode == (int)WdReplace.wdReplaceAll)
                foreach (var h in hits.OrderByDescending(h => h[0])) Put(h, with);
            else if (hits.Count > 0)
            {
                var h = mode == (int)WdReplace.wdReplaceOne ? Put(hits[0], with) : hits[0];
                r.S = hs = h[0];
                r.E = he = h[1];
            }
            return Found = hits.Count > 0;
        }

        int[] Put(int[] h, string with)
        {
            var t = new WRange(r.D, h[0], h[1]);
            if (with.Length > 0 || !rep.F.Any) t.Text = with; // empty text with replacement formatting keeps the text
            rep.F.Apply(t);
            return new[] { t.S, t.E };
        }
    }

    class ReplacementImpl : Replacement
    {
        internal readonly FontImpl F = new FontImpl(null);
        public string Text { get; set; }
        public Font Font => F;
        public void ClearFormatting() => F.U = F.C = null;
    }

    // A range's live font, or (range null) a detached one: a duplicate, or Find/Replacement formatting.
    class FontImpl : Font
    {
        readonly WRange r;
        internal int? U, C;
        internal FontImpl(WRange r) { this.r = r; }
        internal bool Any => U != null || C != null;

        public WdUnderline Underline
        {
            get => (WdUnderline)(r != null ? r.D.GetFmt(r.D.U, r.S, r.E) : U ?? WordDocument.Mixed);
            set { if (r != null) r.D.SetFmt(r.D.U, r.S, r.E, (int)value); else U = (int)value; }
        }

        public WdColor UnderlineColor
        {
            get => (WdColor)(r != null ? r.D.GetFmt(r.D.C, r.S, r.E) : C ?? WordDocument.Mixed);
            set { if (r != null) r.D.SetFmt(r.D.C, r.S, r.E, (int)value); else C = (int)value; }
        }

        public Font Duplicate => r == null ? new FontImpl(null) { U = U, C = C } : new FontImpl(null) { U = (int)Underline, C = (int)UnderlineColor };
        internal bool Fits(WordDocument d, int i) => (U == null || d.U[i] == U) && (C == null || d.C[i] == C);

        internal void Apply(Range t)
        {
            if (U != null) t.Font.Underline = (WdUnderline)U;
            if (C != null) t.Font.UnderlineColor = (WdColor)C;
        }
    }

    class TextRetrieval : TextRetrievalMode
    {
        public bool IncludeFieldCodes { get; set; }
        public bool IncludeHiddenText { get; set; }
    }

    class Items : CommandBars, Paragraphs, Windows
    {
        protected readonly Func<IList> Src;
        internal Items(Func<IList> src) { Src = src; }
        public int Count => Src().Count;
        public IEnumerator GetEnumerator() => Src().GetEnumerator();
    }

    class Para : Paragraph
    {
        readonly WRange r;
        internal Para(WRange r) { this.r = r; }
        public Range Range => r.Duplicate;
    }

    class BookmarkImpl : Bookmark
    {
        readonly WordDocument d;
        readonly string name;
        internal readonly WRange R;
        bool dead;

        internal BookmarkImpl(WordDocument d, string name, WRange r) { this.d = d; this.name = name; R = r; }
        BookmarkImpl Ok => dead ? throw WordDocument.Gone() : this;
        internal bool Hidden => name.StartsWith("_");
        public string Name => Ok.name;
        public int Start => Ok.R.S;
        public int End => Ok.R.E;
        public Range Range => Ok.R.Duplicate;
        public void Delete() { d.Bms.Remove(Ok); dead = true; }
    }

    // Bookmarks in position order; a range's holds those overlapping or touching it. Names starting
    // with "_" are hidden and listed only while ShowHidden (kept per document) is on.
    class BookmarksImpl : Items, Bookmarks
    {
        readonly WordDocument d;

        internal BookmarksImpl(WordDocument d, WRange r) : base(() => d.Bms
            .Where(b => (d.ShowHidden || !b.Hidden) && (r == null || b.R.S <= r.E && b.R.E >= r.S))
            .OrderBy(b => b.R.S).ThenBy(b => b.R.E).ToList()) { this.d = d; }

        public bool ShowHidden { get => d.ShowHidden; set => d.ShowHidden = value; }

        public Bookmark Add(string Name, ref object Range)
        {
            var r = (WRange)Range;
            if (string.IsNullOrEmpty(Name) || Name.Length > 40) throw new COMException("Bad bookmark name.");
            var b = d.Bms.FirstOrDefault(x => x.Name == Name);
            if (b == null) d.Bms.Add(b = new BookmarkImpl(d, Name, new WRange(d, r.S, r.E)));
            else { b.R.S = r.S; b.R.E = r.E; }
            return b;
        }
    }

    class CommentImpl : Comment
    {
        internal readonly WRange R;
        internal CommentImpl(WRange r, object text)
        {
            R = r;
            // The comment's own text lives in a document of its own, as Word keeps it in the comments story.
            Range = new WordDocument(r.D.App, "Comment").Content;
            Range.Text = text as string;
        }
        public Range Scope => R.Duplicate;
        public Range Range { get; }
    }

    class CommentsImpl : Items, Comments
    {
        readonly WordDocument d;

        internal CommentsImpl(WordDocument d, WRange r)
            : base(() => d.Cmts.Where(c => c.R.S <= r.E && c.R.E >= r.S).OrderBy(c => c.R.S).ToList()) { this.d = d; }

        public Comment Add(Range Range, ref object Text)
        {
            var c = new CommentImpl((WRange)Range.Duplicate, Text);
            d.Cmts.Add(c);
            return c;
        }
    }

    class Node : XMLNode
    {
        readonly WordDocument d;
        internal readonly Node Owner; // set for an attribute
        internal readonly string Ns;
        internal readonly List<Node> Attrs = new List<Node>();
        internal int M1, M2; // positions of the start and end marker characters
        bool dead;

        internal Node(WordDocument d, string name, string ns, Node owner) { this.d = d; BaseName = name; Ns = ns ?? ""; Owner = owner; }
        Node Ok => dead ? throw WordDocument.Gone() : this;
        internal bool Kill() => dead = true;
        public string BaseName { get; }
        public string NodeValue { get; set; }
        public string Text { get => Range.Text; set => Range.Text = value; }
        public Range Range => Owner?.Range ?? new WRange(d, Ok.M1 + 1, M2);
        public XMLNodes Attributes => new NodesImpl(d, () => Attrs, null, this);
        public XMLNode NextSibling => Sibling(1);
        public XMLNode PreviousSibling => Sibling(-1);
        public Document OwnerDocument => d;

        XMLNode Sibling(int k)
        {
            var l = d.Kids(d.Parent(Ok));
            int i = l.IndexOf(this) + k;
            return i >= 0 && i < l.Count ? l[i] : null;
        }

        // The node is the root's only child here, so "/x:Name/@a" reads this node's attribute.
        public XMLNode SelectSingleNode(string XPath, string PrefixMapping = "", bool FastSearchSkippingTextNodes = true) =>
            XPathEval.Run(XPath, PrefixMapping, d, new List<Node> { Ok }).FirstOrDefault();

        // Removes the markup and keeps the text.
        public void Delete()
        {
            if (Owner != null) { Owner.Attrs.Remove(this); return; }
            d.Nodes.Remove(Ok);
            dead = true;
            d.Delete(M2, M2 + 1);
            d.Delete(M1, M1 + 1);
        }
    }

    class NodesImpl : Items, XMLNodes
    {
        readonly WordDocument d;
        readonly WRange r;
        readonly Node owner;

        internal NodesImpl(WordDocument d, Func<IList> src, WRange r, Node owner) : base(src) { this.d = d; this.r = r; this.owner = owner; }
        public XMLNode this[int Index] => (XMLNode)Src()[Index - 1];

        // Attributes.Add makes an attribute; otherwise the node wraps Range (or this collection's range).
        public XMLNode Add(string Name, string Namespace, ref object Range)
        {
            if (owner == null) return d.Wrap(Range as WRange ?? r ?? throw new COMException("No range to wrap."), Name, Namespace);
            var a = new Node(d, Name, Namespace, owner);
            owner.Attrs.Add(a);
            return a;
        }
    }

    // The XPath shapes the add-in writes: steps "/" and "//" over prefixed element names and "@attr",
    // "( | )" unions, and predicates [@a] and [@a='v'].
    static class XPathEval
    {
        static readonly Regex Tok = new Regex(@"\(|\)|\||//|/|\[[^\]]*\]|@?[\w:.*-]+");
        static readonly Regex Pred = new Regex(@"^\[\s*@([\w.-]+)\s*(?:=\s*(['""])(.*)\2\s*)?\]$");

        internal static List<Node> Run(string xpath, string prefixes, WordDocument d, List<Node> top)
        {
            var ns = Regex.Matches(prefixes ?? "", @"xmlns:(\w+)\s*=\s*[""']([^""']*)[""']").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            var t = Tok.Matches(xpath).Cast<Match>().Select(m => m.Value).ToList();
            if (Regex.Replace(string.Concat(t), @"\s", "") != Regex.Replace(xpath, @"\s", "")) throw new COMException("Unsupported XPath: " + xpath);
            t.Insert(0, "(");
            t.Add(")");
            int i = 0;
            return Eval(t.ToArray(), ref i, d, top, ns);
        }

        static List<Node> Eval(string[] t, ref int i, WordDocument d, List<Node> top, Dictionary<string, string> ns)
        {
            List<Node> cur = null; // null: the root, whose children are `top`
            while (i < t.Length && t[i] != ")" && t[i] != "|")
            {
                string k = t[i++];
                if (k == "(")
                {
                    cur = new List<Node>();
                    do cur.AddRange(Eval(t, ref i, d, top, ns)); while (t[i++] == "|");
                    cur = cur.Distinct().OrderBy(n => (n.Owner ?? n).M1).ToList();
                }
                else if (k[0] == '[' && cur != null && Pred.IsMatch(k))
                {
                    var m = Pred.Match(k);
                    cur = cur.Where(n => n.Attrs.Any(a => a.BaseName == m.Groups[1].Value && (!m.Groups[2].Success || a.NodeValue == m.Groups[3].Value))).ToList();
                }
                else if ((k == "/" || k == "//") && i < t.Length)
                {
                    string test = t[i++];
                    cur = (cur ?? new List<Node> { null }).SelectMany(n => test[0] == '@'
                            ? n?.Attrs.Where(a => a.BaseName == test.Substring(1)) ?? Enumerable.Empty<Node>()
                            : (k == "/" ? Kids(n, d, top) : Desc(n, d, top)).Where(x => Is(x, test, ns))).ToList();
                }
                else throw new COMException("Unsupported XPath step: " + k);
            }
            return cur ?? new List<Node>();
        }

        static List<Node> Kids(Node n, WordDocument d, List<Node> top) => n == null ? top : d.Kids(n);
        static IEnumerable<Node> Desc(Node n, WordDocument d, List<Node> top) => Kids(n, d, top).SelectMany(x => new[] { x }.Concat(Desc(x, d, top)));

        static bool Is(Node n, string test, Dictionary<string, string> ns)
        {
            if (test == "*") return true;
            int c = test.IndexOf(':');
            string uri = c < 0 ? "" : ns.TryGetValue(test.Substring(0, c), out var u) ? u
                : throw new COMException("Reference to undeclared namespace prefix: " + test.Substring(0, c));
            return n.BaseName == test.Substring(c + 1) && n.Ns == uri;
        }
    }

    class SelectionImpl : Selection
    {
        internal readonly WRange R;
        internal SelectionImpl(WRange r) { R = r; }
        public int Start => R.S;
        public int End => R.E;
        public Range Range => R.Duplicate;
        public Bookmarks Bookmarks => R.Bookmarks;
        public Document Document => R.D;
    }

    class WindowImpl : Window
    {
        internal WindowImpl(Selection s) { Selection = s; }
        public Selection Selection { get; }
        public View View { get; } = new ViewImpl();
        public void SetFocus() { }
        public void ScrollIntoView(object obj, ref object Start) { }
    }

    class ViewImpl : View
    {
        public WdRevisionsView RevisionsView { get; set; }
        public bool ShowRevisionsAndComments { get; set; }
    }

    // No revisions are ever recorded: TrackRevisions is only a flag here.
    class RevisionsImpl : Revisions
    {
        public int Count => 0;
    }
}
