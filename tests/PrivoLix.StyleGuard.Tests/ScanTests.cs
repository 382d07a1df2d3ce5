/*
 * Tests both ProcessDocumentBase variants, bookmark and XML-node tagging, as theories on a Word
 * document built in each test. NewDocument writes a style collection into a fresh folder and
 * reloads UserSettings before setting the text. Scan then tags the text paragraph by paragraph and
 * rebuilds the document-level match list, and Tags reads the tags back through GetTag in text
 * order. The tests apply, ignore, comment, navigate, rescan and remove tags, then compare Describe
 * strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using PrivoLix.StyleGuard.Core;
using Xunit;

namespace PrivoLix.StyleGuard.Tests
{
    /// <summary>
    /// Scans a stand-in Word document as the task pane does (ProcessRange per paragraph), in both tagging modes.
    /// </summary>
    public class ScanTests
    {
        /// <summary>
        /// Three paragraphs split by \r: the mini styles tag colour and grey in the first and
        /// third, and nothing in the middle one.
        /// </summary>
        private const string Text = "The colour is grey.\rNothing here.\rA grey colour again.";

        private static ProcessDocumentBase Scan(Document doc, bool bookmarks)
        {
            ProcessDocumentBase process = bookmarks ? (ProcessDocumentBase)new ProcessBookmarkDocument(doc) : new ProcessXmlNodeDocument(doc);
            process.IncrementUndoItemsDelegate = (d, count, update) => { };
            Rescan(process, doc, doc.Content);
            return process;
        }

        private static void Rescan(ProcessDocumentBase process, Document doc, Range span)
        {
            // Each paragraph is scanned on its own, the way the pane scans.
            foreach (Paragraph para in span.Paragraphs)
            {
                var range = para.Range;
                var text = Util.GetRangeText(doc, range, true, false);
                process.ProcessRange(ref range, ref text, -1, false);
            }
            // The document-level list is rebuilt only after every paragraph has been processed.
            process.RebuildDocLevelMatchList();
        }

        /// <summary>
        /// A Javascript rule that matches every "teh" but whose fix script fixes offset 0 only, and
        /// a regex rule for "5 percent".
        /// </summary>
        private const string ScriptStyles =
            "<Styles name=\"Script\" version=\"1\" logo=\"minilogo.png\">" +
            "<Style id=\"6f1c2a53-0000-4000-8000-000000000040\" name=\"typo\" description=\"Typo\" importance=\"6\" category=\"Dictionary_Terms\">" +
            "<Rule id=\"6f1c2a53-0000-4000-8000-000000000041\" type=\"Javascript\" category=\"Error\"" +
            " match=\"var re = /teh/g, m; while ((m = re.exec(wordDoc)) != null) AddMatch(m.index, m[0].length);\"" +
            " suggest=\"FixMatch(0, 'the');\"/></Style>" +
            "<Style id=\"6f1c2a53-0000-4000-8000-000000000050\" name=\"percent\" description=\"Use %\" importance=\"6\" category=\"Dictionary_Terms\">" +
            "<Rule id=\"6f1c2a53-0000-4000-8000-000000000051\" match=\"5 percent\" suggest=\"5%\" type=\"RegularExpression\" category=\"Error\"/></Style></Styles>";

        /// <summary>
        /// UserSettings.Load runs before the document exists, so the collection written here is the
        /// one the scan uses.
        /// </summary>
        private static Document NewDocument(string text = Text, string styles = TestFiles.MiniStyles)
        {
            var dir = TestFiles.UseNewFolder();
            TestFiles.WriteCollection(dir, "test.styleguard", styles);
            UserSettings.Load(true);
            var doc = new Application().Documents.Add();
            doc.Content.Text = text;
            return doc;
        }

        private static List<IStyleGuardTag> Tags(ProcessDocumentBase process, Document doc)
        {
            doc.Bookmarks.ShowHidden = true;
            IEnumerable nodes = process is ProcessBookmarkDocument ? (IEnumerable)doc.Bookmarks : doc.XMLNodes;
            // GetTag returns null for bookmarks or nodes that are not tags, which are dropped.
            // Sorting by start puts the tags in text order.
            return nodes.Cast<object>().Select(process.GetTag).Where(t => t != null).OrderBy(t => t.Range.Start).ToList();
        }

        private static string Describe(IEnumerable<IStyleGuardTag> tags)
        {
            // Each tag reads as text>suggestion@style name; an empty suggestion leaves nothing
            // between > and @.
            return string.Join(" ", tags.Select(t => t.Range.Text + ">" + t.GetSuggestion() + "@" + t.GetStyle().Name));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ScanTagsEachMatchWithItsStyleAndSuggestion(bool bookmarks)
        {
            var doc = NewDocument();
            var process = Scan(doc, bookmarks);

            var tags = Tags(process, doc);
            Assert.Equal("colour>color@colour grey>gray@gray grey>gray@gray colour>color@colour", Describe(tags));
            Assert.Equal(4, process.GetErrorCount());
            Assert.Equal(4, process.GetTotalCurrentTagCount());
            // The scan leaves the text unchanged; TrimEnd drops the document's closing paragraph
            // mark.
            Assert.Equal(Text, doc.Content.Text.TrimEnd('\r'));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void JavascriptRuleTagsEachMatchWithItsFix(bool bookmarks)
        {
            var doc = NewDocument("Fix teh typo and teh other of 5 percent.", ScriptStyles);
            var process = Scan(doc, bookmarks);

            // The script fixes the first match only: the second is tagged with no suggestion, and the later rule still runs.
            Assert.Equal("teh>the@typo teh>@typo 5 percent>5%@percent", Describe(Tags(process, doc)));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void RescanAfterEditDropsChangedTagAndTagsNewMatch(bool bookmarks)
        {
            var doc = NewDocument();
            var process = Scan(doc, bookmarks);
            // The first grey becomes "blue" and the middle paragraph gets a colour, so one tag is
            // stale and one match is new.
            var grey = Tags(process, doc)[1].Range;
            grey.Text = "blue";
            var second = doc.Content.Paragraphs.Cast<Paragraph>().ElementAt(1).Range;
            second.Text = "A colour here.\r";

            // The range runs from the document start to the end of the edited paragraph.
            // AnalyzeExistingTagsForRange may widen docStart and docEnd and lists the changed
            // tags. Those are deleted before the widened span is scanned again.
            int start = 0, end = second.End, docStart = start, docEnd = end, preCount;
            IList<object> changed;
            process.AnalyzeExistingTagsForRange(ref start, ref end, ref docStart, ref docEnd, out changed, out preCount);
            process.DeleteTags(changed);
            Rescan(process, doc, doc.Range(docStart, docEnd));

            // "blue" is untagged, and the new colour in the middle paragraph sits between the
            // first colour and the last paragraph's two tags.
            Assert.Equal("colour>color@colour colour>color@colour grey>gray@gray colour>color@colour", Describe(Tags(process, doc)));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void NavigateBetweenTags(bool bookmarks)
        {
            var doc = NewDocument();
            var process = Scan(doc, bookmarks);
            var tags = Tags(process, doc);

            Assert.Equal(tags[0].Range.Start, ((IStyleGuardTag)process.FindTagByLocation(TagLocation.First)).Range.Start);
            Assert.Equal(tags[3].Range.Start, ((IStyleGuardTag)process.FindTagByLocation(TagLocation.Last)).Range.Start);

            // The pane records the match it shows; stepping starts from there.
            tags[1].Range.Select();
            process.CurMatchRangeStart = tags[1].Range.Start;
            process.CurMatchRangeEnd = tags[1].Range.End;
            // A forward step also moves the Word selection to the tag it finds.
            var next = (IStyleGuardTag)process.FindNextTagByDirection(SearchDirection.Forward, doc.Application.Selection);
            Assert.Equal(tags[2].Range.Start, next.Range.Start);
            Assert.Equal(next.Range.Start, doc.Application.Selection.Start);
            process.CurMatchRangeStart = next.Range.Start;
            process.CurMatchRangeEnd = next.Range.End;
            var previous = (IStyleGuardTag)process.FindNextTagByDirection(SearchDirection.Backward, doc.Application.Selection);
            Assert.Equal(tags[1].Range.Start, previous.Range.Start);

            // Worked example: paragraphs take 20 and 14 characters, so the third paragraph's grey
            // starts at 36. Searching from 33 finds it 3 away, while the first grey at 14 is 19
            // away.
            int distance = process.DefaultTagSearchDistance;
            var nearest = (IStyleGuardTag)process.GetNearestTag(tags[2].Range.Start - 3, ref distance, SearchDirection.BackwardAndForward);
            Assert.Equal(tags[2].Range.Start, nearest.Range.Start);

            // Tagged text deleted before the next scan: no first tag, and the search ends.
            doc.Content.Text = "Plain text.";
            Assert.Null(process.FindTagByLocation(TagLocation.First));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ApplyOneThenApplyAll(bool bookmarks)
        {
            var doc = NewDocument();
            var process = Scan(doc, bookmarks);
            object matched;
            IList<object> deleted;

            var applied = Tags(process, doc)[1].GetMatchID();
            // ApplyMatch reports the tags it removed, and the caller must pass them to DeleteTags.
            process.ApplyMatch(applied, out matched, out deleted);
            process.DeleteTags(deleted);
            Assert.Equal("The colour is gray.\rNothing here.\rA grey colour again.", doc.Content.Text.TrimEnd('\r'));
            Assert.Equal(3, Tags(process, doc).Count);
            Assert.Null(process.GetTagByMatchID(applied));

            // ApplyMatchAll from the colour tag replaces both colours, leaving only the third
            // paragraph's grey tagged.
            process.ApplyMatchAll(Tags(process, doc)[0].GetMatchID(), out matched, out deleted);
            process.DeleteTags(deleted);
            Assert.Equal("The color is gray.\rNothing here.\rA grey color again.", doc.Content.Text.TrimEnd('\r'));
            Assert.Equal("grey>gray@gray", Describe(Tags(process, doc)));
        }

        [Fact]
        public void XmlNodeTagFollowsItsNodeThroughChanges()
        {
            var doc = NewDocument();
            var process = Scan(doc, false);
            var tag = (XmlNodeTag)Tags(process, doc)[0];

            // GetMatchID is the string form of the MatchID Guid.
            Assert.Equal(tag.GetMatchID(), tag.MatchID.ToString());
            var id = Guid.NewGuid();
            tag.MatchID = id;
            Assert.Equal(id, tag.MatchID);

            // Underline off, then on again: each conversion reads the node made by the one before.
            process.RemoveUnderline(tag);
            Assert.Equal(TagType.SGGlobalTag, tag.Type);
            process.ShowUnderline(tag);
            Assert.Equal(TagType.SGTag, tag.Type);
            Assert.Equal("SGTag", tag.XmlNode.BaseName);
            Assert.Equal("colour", tag.Range.Text);

            // A tag whose style no loaded collection holds, as in a document tagged on another machine.
            UserSettings.AllUserStyleCollections.Clear();
            var orphan = process.GetTag(tag.XmlNode);
            Assert.Null(orphan.GetStyle());
            Assert.Null(orphan.GetRule());
        }

        [Theory, InlineData(false), InlineData(true)]
        public void IgnoredRuleIsNotTaggedAgain(bool bookmarks)
        {
            var doc = NewDocument();
            var process = Scan(doc, bookmarks);
            StyleRule rule;
            bool resetMenu;

            // The returned 2 matches the two colour tags, and the rule is marked ignored.
            Assert.Equal(2, process.IgnoreMatch(Tags(process, doc)[0].GetMatchID(), out rule, out resetMenu));
            Assert.True(rule.Ignored);
            // A full rescan does not tag the ignored rule again, so only the two greys remain.
            Rescan(process, doc, doc.Content);

            Assert.Equal("grey>gray@gray grey>gray@gray", Describe(Tags(process, doc)));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void CommentAtTheMatchHoldsItsSuggestion(bool bookmarks)
        {
            var doc = NewDocument();
            var process = Scan(doc, bookmarks);

            process.AddComment(Tags(process, doc)[0].GetMatchID(), false);

            var comment = doc.Content.Comments.Cast<Comment>().Single();
            Assert.Equal("colour", comment.Scope.Text);
            // The comment's text reads "Replace <match> with <suggestion>".
            Assert.Contains("Replace <colour> with <color>", comment.Range.Text);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void RemoveTagsOfOneRule(bool bookmarks)
        {
            var doc = NewDocument();
            var process = Scan(doc, bookmarks);

            // The rule of the first grey tag is removed, which clears both grey tags and leaves
            // the colours.
            process.RemoveTagsByRuleID(Tags(process, doc)[1].GetRuleID());

            Assert.Equal("colour>color@colour colour>color@colour", Describe(Tags(process, doc)));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void RemoveAllTagsKeepsTheText(bool bookmarks)
        {
            var doc = NewDocument();
            var process = Scan(doc, bookmarks);

            process.RemoveAllTags();

            Assert.Empty(Tags(process, doc));
            // Removing every tag leaves the document text exactly as written.
            Assert.Equal(Text, doc.Content.Text.TrimEnd('\r'));
        }
    }
}
