// Stand-in for Word's object model (not the real interop), for running the add-in's code without Word.
// The types are [ComImport] interfaces like the interop's, so callers may omit `ref` and use
// optional/named arguments; plain managed classes (WordModel.cs) implement them.
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Each enum holds only a few of the interop enum's members, while Word's own enums define many
    /// more.
    /// </summary>
    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1, wdUnderlineWavy = 11, wdUnderlineWavyDouble = 43 }
    public enum WdColor { wdColorAutomatic = -16777216, wdColorGreen = 32768, wdColorViolet = 8388736 }
    public enum WdFindWrap { wdFindStop = 0 }
    public enum WdReplace { wdReplaceOne = 1, wdReplaceAll = 2 }
    public enum WdPasteDataType { wdPasteHTML = 10 }
    public enum WdRevisionsView { wdRevisionsViewFinal = 0 }
    public enum WdStatistic { wdStatisticWords = 0 }

    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);

    /// <summary>
    /// These GUIDs are not the interface IDs of Word's interop, and each interface lists only part
    /// of the members of the Word interface of the same name, so code that uses other members does
    /// not compile against this stub.
    /// </summary>
    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000001"), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        Document ActiveDocument { get; }
        Window ActiveWindow { get; }
        CommandBars CommandBars { get; }
        Documents Documents { get; }
        bool ScreenUpdating { get; set; }
        Selection Selection { get; }
        event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000015")]
    public interface Documents : IEnumerable
    {
        Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible);
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000002")]
    public interface Document
    {
        Window ActiveWindow { get; }
        Application Application { get; }
        Bookmarks Bookmarks { get; }
        Range Content { get; }
        string Name { get; }
        Revisions Revisions { get; }
        bool TrackRevisions { get; set; }
        Windows Windows { get; }
        XMLNodes XMLNodes { get; }
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
        int ComputeStatistics(WdStatistic Statistic, [Optional] ref object IncludeFootnotesAndEndnotes);
        Range Range([Optional] ref object Start, [Optional] ref object End);
        XMLNodes SelectNodes(string XPath, string PrefixMapping = "", bool FastSearchSkippingTextNodes = true);
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000003")]
    public interface Range
    {
        int Start { get; set; }
        int End { get; set; }
        string Text { get; set; }
        Range Duplicate { get; }
        Document Document { get; }
        Find Find { get; }
        Font Font { get; }
        Bookmarks Bookmarks { get; }
        Comments Comments { get; }
        Paragraphs Paragraphs { get; }
        XMLNodes XMLNodes { get; }
        bool ShowAll { get; set; }
        TextRetrievalMode TextRetrievalMode { get; }
        void Select();
        void PasteSpecial([Optional] ref object IconIndex, [Optional] ref object Link, [Optional] ref object Placement, [Optional] ref object DisplayAsIcon,
            [Optional] ref object DataType, [Optional] ref object IconFileName, [Optional] ref object IconLabel);
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000004")]
    public interface Selection
    {
        int Start { get; }
        int End { get; }
        Range Range { get; }
        Bookmarks Bookmarks { get; }
        Document Document { get; }
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000005")]
    public interface Find
    {
        string Text { get; set; }
        Replacement Replacement { get; }
        Font Font { get; }
        bool Forward { get; set; }
        WdFindWrap Wrap { get; set; }
        bool Format { get; set; }
        bool MatchCase { get; set; }
        bool Found { get; }
        void ClearFormatting();
        bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord, [Optional] ref object MatchWildcards,
            [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms, [Optional] ref object Forward, [Optional] ref object Wrap,
            [Optional] ref object Format, [Optional] ref object ReplaceWith, [Optional] ref object Replace, [Optional] ref object MatchKashida,
            [Optional] ref object MatchDiacritics, [Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl);
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000006")]
    public interface Replacement
    {
        string Text { get; set; }
        Font Font { get; }
        void ClearFormatting();
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000007")]
    public interface Font
    {
        WdUnderline Underline { get; set; }
        WdColor UnderlineColor { get; set; }
        Font Duplicate { get; }
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000008")]
    public interface TextRetrievalMode
    {
        bool IncludeFieldCodes { get; set; }
        bool IncludeHiddenText { get; set; }
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000009")]
    public interface Bookmark
    {
        string Name { get; }
        int Start { get; }
        int End { get; }
        Range Range { get; }
        void Delete();
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-00000000000A")]
    public interface Bookmarks : IEnumerable
    {
        int Count { get; }
        bool ShowHidden { get; set; }
        Bookmark Add(string Name, [Optional] ref object Range);
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-00000000000B")]
    public interface Comment
    {
        Range Scope { get; }
        Range Range { get; }
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-00000000000C")]
    public interface Comments : IEnumerable
    {
        int Count { get; }
        Comment Add(Range Range, [Optional] ref object Text);
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-00000000000D")]
    public interface Paragraph
    {
        Range Range { get; }
    }

    /// <summary>
    /// Word's Paragraphs, Windows and CommandBars also offer Count and an indexer, but here they
    /// can only be enumerated; Bookmarks and Comments likewise lack Word's Item lookup.
    /// </summary>
    [ComImport, Guid("5C0B3F2E-0001-4000-8000-00000000000E")]
    public interface Paragraphs : IEnumerable { }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-00000000000F")]
    public interface XMLNode
    {
        string BaseName { get; }
        string NodeValue { get; set; }
        string Text { get; set; }
        Range Range { get; }
        XMLNodes Attributes { get; }
        XMLNode NextSibling { get; }
        XMLNode PreviousSibling { get; }
        Document OwnerDocument { get; }
        XMLNode SelectSingleNode(string XPath, string PrefixMapping = "", bool FastSearchSkippingTextNodes = true);
        void Delete();
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000010")]
    public interface XMLNodes : IEnumerable
    {
        int Count { get; }
        XMLNode this[int Index] { get; }
        XMLNode Add(string Name, string Namespace, [Optional] ref object Range);
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000011")]
    public interface Window
    {
        Selection Selection { get; }
        View View { get; }
        void SetFocus();
        void ScrollIntoView(object obj, [Optional] ref object Start);
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000012")]
    public interface Windows : IEnumerable { }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000013")]
    public interface View
    {
        WdRevisionsView RevisionsView { get; set; }
        bool ShowRevisionsAndComments { get; set; }
    }

    [ComImport, Guid("5C0B3F2E-0001-4000-8000-000000000014")]
    public interface Revisions
    {
        int Count { get; }
    }
}

namespace Microsoft.Office.Core
{
    [ComImport, Guid("5C0B3F2E-0002-4000-8000-000000000001")]
    public interface CommandBars : IEnumerable { }

    [ComImport, Guid("5C0B3F2E-0002-4000-8000-000000000002")]
    public interface CommandBar
    {
        int Id { get; }
        CommandBarControls Controls { get; }
        void Reset();
    }

    [ComImport, Guid("5C0B3F2E-0002-4000-8000-000000000003")]
    public interface CommandBarControls
    {
        CommandBarControl this[object Index] { get; }
    }

    [ComImport, Guid("5C0B3F2E-0002-4000-8000-000000000004")]
    public interface CommandBarControl
    {
        string Caption { get; set; }
    }

    [ComImport, Guid("5C0B3F2E-0002-4000-8000-000000000005")]
    public interface CommandBarButton : CommandBarControl
    {
        stdole.IPictureDisp Picture { get; set; }
        stdole.IPictureDisp Mask { get; set; }
    }
}
