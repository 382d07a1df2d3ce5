/*
 * Keeps style-guard match tags as Word XML nodes in a document, and adds, finds and deletes them
 * through the Word interop object model. The short InsertTag overload gathers the XML nodes from
 * the search base to the end of the match and calls the full overload with a count of -1. The full
 * overload recounts the tags in front of the match and shifts the target range by the characters
 * those tags add. It then checks or re-finds the text with FixInsertNodeRange and settles clashes
 * with FindEmbeddedTagsWithinNewTag before adding the node and its attributes. The insertTagOffset
 * field carries extra shift from one insertion to the next until ResetInsertTagOffset clears it,
 * and lookups use XPath queries or scan a range's nodes by element name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using System.Linq;
using System.Diagnostics;
using Debug = System.Diagnostics.Debug;
using Math = System.Math;

namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// Implementation of IMatchList that keeps the style guard objects in
    /// the XMLNodes object of the document. In this implementation,
    /// and IStyleGuardTag is an Word.XMLNode.
    /// </summary>
    public class MatchListXmlNodes : IMatchList<XMLNodes, XmlNodeTag, XmlNodeTags>, IDisposable
    {
        /// <summary>
        /// XML namespace prefix mapping.
        /// </summary>
        private const string prefixMapping = "xmlns:x=\"http://style-guard.com/StyleGuard.xsd\"";
        /// <summary>
        /// Word document that every range, query and insertion here works on; only the public
        /// constructor sets it.
        /// </summary>
        protected readonly Microsoft.Office.Interop.Word.Document document;

        /// <summary>
        /// Extra character shift, beyond two per counted tag, that AdjustRange adds to match
        /// positions. InsertTag raises it by the start shift FixInsertNodeRange reports and lowers
        /// it by one when an existing tag is marked for deletion.
        /// </summary>
        private int insertTagOffset = 0;

        /// <summary>
        /// The private parameterless constructor means outside code can only create an instance
        /// through the constructor that takes a document.
        /// </summary>
        private MatchListXmlNodes()
        { }

        public MatchListXmlNodes(Microsoft.Office.Interop.Word.Document doc)
        {
            document = doc;
        }

        public void Dispose() {
            // Interface method: currently does nothing
        }

        /// <summary>
        /// Returns true only when docObject casts to an XMLNode whose tag name begins with the name
        /// of the requested type. A null object or one that fails the cast gives false, and the
        /// failed cast is also traced. SGAnyTag accepts either prefix.
        /// </summary>
        public bool IsStyleGuardTag(object docObject, TagType tagType)
        {
            if (docObject == null)
            {
                return false;
            }

            XMLNode node; 
            try
            {
                // A failed cast throws, and the catch below turns that into a false result instead
                // of letting it propagate.
                node = (XMLNode)docObject;
            }
            catch (Exception)
            {
                StyleGuardTrace.Debug(StyleGuardTraceType.Error, "In MatchListXMLNodes: IsStyleGuardTag() - Object was not a Document XMLNode object!");
                return false;
            }

            XmlNodeTag tag = new XmlNodeTag(node);
            bool isSGTag = false;
            // Any TagType value not listed here leaves isSGTag false.
            switch (tagType)
            {
                case TagType.SGTag:
                    isSGTag = tag.Name.StartsWith( TagType.SGTag.ToString());
                    break;
                case TagType.SGGlobalTag:
                    isSGTag = tag.Name.StartsWith(TagType.SGGlobalTag.ToString());
                    break;
                case TagType.SGAnyTag:
                    isSGTag = tag.Name.StartsWith(TagType.SGTag.ToString()) || tag.Name.StartsWith(TagType.SGGlobalTag.ToString());
                    break;
            }

            return isSGTag;
        }

        /// <summary>
        /// Errors from deleting are logged and swallowed, so callers such as InsertTag go on even
        /// when the node stays in the document.
        /// </summary>
        public void DeleteTag(XmlNodeTag tag)
        {
            try
            {
                tag.Delete();
            }
            catch (Exception ex)
            {
                
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "MatchListXmlNodes: DeleteTag - Exception Deleting XMLNode", ex);
            }
        }

        /// <summary>
        /// Sets the carried shift back to zero, so that later AdjustRange calls apply only the two
        /// characters for each counted tag.
        /// </summary>
        public void ResetInsertTagOffset()
        {
            insertTagOffset = 0;
        }

        /// <summary>
        /// Sets start and end for a match from its base, offset and length. The first pair is the
        /// unshifted position and is only traced for comparison. The final start adds
        /// insertTagOffset plus two characters for each of the count tags in front of the match,
        /// and end keeps the length. Example: base 100, offset 10, length 5, count 3,
        /// insertTagOffset 1 traces (110,115) before and (117,122) after.
        /// </summary>
        public void AdjustRange(ref object start, ref object end, int _base, int offset, int length, int count)
        {
            start = (object) (_base + offset);
            end = (object) (_base + offset + length);
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, string.Format("\t-- (Before Adjustment): start = {0}; end = {1}", start, end));
            // Adjust tag offset/range: SGTags are two characters long
            start = (object)(_base + offset + insertTagOffset + count * 2);
            end = (object)((int)start + length);
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, string.Format("\t-- (After Adjustment):  start = {0}; end = {1}", start, end));
        }

        /// <summary>
        /// Inserts an SGTag into the document
        /// </summary>
        /// <param name="matchid">The Guid for the match</param>
        /// <param name="styleid">The Guid for the style</param>
        /// <param name="ruleid">The Guid for the rule</param>
        /// <param name="_base">Base of search</param>
        /// <param name="_end">End of search</param>
        /// <param name="offset">Offset from range start</param>
        /// <param name="length">Length of selection</param>
        /// <param name="matchingText">Text of the match</param>
        /// <param name="correctionText">Text of the correction</param>
        /// <param name="global">Is this match global</param>
        /// <param name="hasRevisions">Does the document have revisions</param>
        public IStyleGuardTag InsertTag(Guid matchid, Guid styleid, Guid ruleid, int _base, int _end, int offset, int length, string matchingText, string correctionText, bool global, bool hasRevisions)
        {
            // The range runs from the search base to the end of the match, so its node collection
            // covers the tags that could sit in front of it. A count of -1 makes the full overload
            // recount those tags.
            object start = _base;
            object end = _base + offset + length;
            Range range = document.Range(ref start, ref end);
            XMLNodes xmlNodes = range.XMLNodes;
            int count = -1;
            return InsertTag(matchid, styleid, ruleid, _base, _end, offset, length, matchingText, correctionText, global, ref  xmlNodes, ref count, hasRevisions);
        }

        /// <summary>
        /// Inserts an SGTag into the document
        /// </summary>
        /// <param name="matchid">The Guid for the match</param>
        /// <param name="styleid">The Guid for the style</param>
        /// <param name="ruleid">The Guid for the rule</param>
        /// <param name="_base">Base of search</param>
        /// <param name="_end">End of search</param>
        /// <param name="offset">Offset from range start</param>
        /// <param name="length">Length of selection</param>
        /// <param name="matchingText">Text of the match</param>
        /// <param name="correctionText">Text of the correction</param>
        /// <param name="global">Is this match global</param>
        public IStyleGuardTag InsertTag(Guid matchid, Guid styleid, Guid ruleid, int _base, int _end, int offset, int length, string matchingText, string correctionText, bool global, ref XMLNodes xmlNodes, ref int count, bool hasRevisions)
        {
            // newNode stays null unless the Add call below returns a node, and the final return
            // then gives null.
            XMLNode newNode = null;
            // Without a document or a node collection, nothing is inserted.
            if (document == null || xmlNodes == null)
            {
                return null;
            }

            // Insure current node count is consistent w/ what we think it is
            int newCount = 0,
                docEnd = document.Content.End;
            object start = _base,
                   end = -1;
            Range r;

            int prevEnd = -1;

            // A negative count means the tags in front of the match are unknown, so they are
            // counted again. Each pass widens the range by two characters per tag counted so far
            // and repeats until the count stops changing. Example: the first pass counts 2 tags up
            // to _base+offset+insertTagOffset; the next pass reaches 4 characters further and, if
            // it still finds 2, the loop ends with count 2. prevEnd keeps the end of the last
            // counted node, and it stays -1 when count is given.
            if (count < 0)
            {
                while (newCount != count)
                {
                    count = newCount;
                    // Math.Min keeps the range end inside the document content.
                    end = Math.Min(docEnd, _base + offset + insertTagOffset + (count * 2));
                    r = document.Range(ref start, ref end);
                    newCount = r.XMLNodes.Count;
                    // XMLNodes is 1-based, so index newCount is the node at the highest index. A
                    // node that starts at or past the range end is not counted.
                    if (newCount > count && r.XMLNodes[newCount].Range.Start >= (int)end)
                    {
                        newCount--;
                    }
                    if (newCount > 0) {
                        prevEnd = r.XMLNodes[newCount].Range.End;
                    }
                }
            }

            object newStart = null,
                   newEnd = null;

            // The count settled above and insertTagOffset both feed the shift.
            AdjustRange(ref newStart, ref newEnd, _base, offset, length, count);

            // Text > 1 character: Check to see if destination range is same as previous xml element
            if (count > 0 && (int)newStart <= prevEnd)
            {
                // When the shifted start lands at or before the end of the last counted tag, the
                // whole target moves back one character. Example: newStart 117 with prevEnd 117
                // and length 5 becomes (116,121).
                newStart = (int)newStart - 1;
                newEnd = (int)newEnd - 1;
            }

            // Set to 1 only when this method turns screen updating off, so the finally block turns
            // it back on only in that case.
            int ScreenUpdateState = -1;
            // Becomes true when matchingText ends in whitespace. The range text is then rewritten
            // before the node is added, and the finally block puts the user's selection back.
            bool hasTextToSkip = false;
            int selectStart = -1,
                selectEnd = -1;

            Range newRange = null;
            XmlNodeTag tagToDelete = null;
            try
            {
                // Collect all XML nodes inside our new SGTag
                object localStart = (int)newStart,
                        localEnd = Math.Min(docEnd, (int)newEnd + 1);

                // The collection covers the target plus one trailing character, capped at the
                // document end.
                XMLNodes nodesInNewTag = document.Range(ref localStart, ref localEnd).XMLNodes;
                //      Can't add an element that already exists
                if (nodesInNewTag.Count == 1)
                {
                    // When exactly one node lies there and its text equals matchingText ignoring
                    // case, that node is returned as the tag. count and insertTagOffset are then
                    // left unchanged.
                    XMLNode node = nodesInNewTag[1];
                    string nodeText = node.Range.Text;
                    if (!string.IsNullOrEmpty(nodeText) && nodeText.Length == matchingText.Length && string.Compare(nodeText, matchingText, true) == 0)
                    {
                        return new XmlNodeTag(node);
                    }
                }

                newRange = document.Range(ref newStart, ref newEnd);

                tagToDelete = null;

                // FixInsertNodeRange can move newRange onto the real matching text. It returns the
                // start shift, or 0 when the text already matched. A negative result skips
                // insertion, and the method then returns null.
                int adj = FixInsertNodeRange(ref newRange, _end, matchingText, ref nodesInNewTag, hasRevisions);

                if (adj >= 0)
                {
                    // A null correctionText counts as length 0. A false result means an existing
                    // tag covers or overlaps the range, so no node is added.
                    bool delIt = FindEmbeddedTagsWithinNewTag(newRange.Start, newRange.End, correctionText?.Length ?? 0, out tagToDelete);
                    // The shift is recorded before delIt is checked, so it is kept even when the
                    // new tag is then skipped.
                    insertTagOffset += adj;
                    if (tagToDelete != null)
                    {
                        insertTagOffset--;        // One node will be deleted
                    }

                    if (delIt)
                    {
                        // Screen updating is switched off only if it was on.
                        if (document.Application.ScreenUpdating)
                        {
                            ScreenUpdateState = 1;
                            document.Application.ScreenUpdating = false;
                        }

                        if (tagToDelete != null)
                        {
                            DeleteTag(tagToDelete);
                        }
                        else if (adj > 0 && nodesInNewTag != null && nodesInNewTag.Count > 0)
                        {
                            // When the range was moved and no single tag is marked, every node
                            // found in the first target area is deleted. The nodes are copied into
                            // a list first, so the deletes run over a fixed list rather than over
                            // the COM collection.
                            List<XmlNodeTag> nodeTags = new List<XmlNodeTag>(nodesInNewTag.Count);
                            nodeTags.AddRange(nodesInNewTag.Cast<XMLNode>().Select(xmlNode => new XmlNodeTag(xmlNode)));

                            foreach (XmlNodeTag nodeTag in nodeTags)
                                nodeTag.Delete();
                        }

                        // Add the XMLNode (SGTag)
                        object missing = System.Type.Missing;
                        // The global element name is used only for global matches while
                        // informational matches are hidden. Other global matches get SGTag but
                        // still carry the global attribute added below.
                        string nodeName = TagType.SGTag.ToString();

                        if (!UserSettings.ShowInformational && global)
                        {
                            nodeName = TagType.SGGlobalTag.ToString();
                        }

                        // xmlNodes.Add takes the range as a by-ref object, so it is boxed here.
                        object newNodeRange = newRange;
                        // The test finds trailing whitespace: "foo  " has length 5 and trimmed
                        // length 3, giving 2.
                        if (matchingText.Length - matchingText.TrimEnd() .Length > 0)
                        {
                            try
                            {
                                // The selection is saved before the range text is rewritten with
                                // every space turned into a non-breaking space. Outlook reads
                                // Application.Selection and other hosts read the active window's
                                // selection. Any exception here is ignored, and if the selection
                                // was never read, selectStart stays -1 so the finally block does
                                // not restore it.
                                Range curRange = Settings.IsOutlookApp ? document.Application.Selection.Range : document.Application.ActiveWindow.Selection.Range;
                                selectStart = curRange.Start;
                                selectEnd = curRange.End;
                                ((Range)newNodeRange).Text = matchingText.Replace(' ', '\u00A0');
                            }
                            catch (Exception)
                            {
                            }
                            hasTextToSkip = true;
                        }
                        
                        // The namespace URI matches prefixMapping, which lets the XPath lookups
                        // below find the node.
                        newNode = xmlNodes.Add(nodeName, "http://style-guard.com/StyleGuard.xsd", ref newNodeRange);
                        if (newNode == null)
                        {
                            StyleGuardTrace.Debug(StyleGuardTraceType.Warning, string.Format("+++ Insert Tag: ** New XMLNode == NULL"));
                        }

                        if (newNode != null)
                        {
                            // count is by ref, so a caller that passes the same variable again has
                            // this new tag included in the shift without a recount.
                            count++;
                            // The node text is set back to the original matchingText, and newRange
                            // is reread from the node so the selection restore measures against
                            // the node's range.
                            if (hasTextToSkip)
                            {
                                // Ensures that text range is correct after inserting node
                                newNode.Text = matchingText;
                                newRange = newNode.Range;
                                newNodeRange = newNode.Range;
                            }

                            // Attributes are required...
                            newNode.Attributes.Add("matchid", "", ref missing).NodeValue = matchid.ToString();
                            // Together with matchid, these attributes are stored on the node.
                            // GetAllTagsByMatchID filters on matchid and GetAllTagsByRuleID on
                            // ruleid.
                            newNode.Attributes.Add("suggestion", "", ref missing).NodeValue = correctionText;
                            newNode.Attributes.Add("matchtext", "", ref missing).NodeValue = matchingText;
                            newNode.Attributes.Add("styleid", "", ref missing).NodeValue = styleid.ToString();
                            newNode.Attributes.Add("ruleid", "", ref missing).NodeValue = ruleid.ToString(); 
                        }
                        else
                        {
                            StyleGuardTrace.Log(StyleGuardTraceType.Error, string.Format("Insert Tag: Failed to insert {3}node at [{0},{1}]; matchText = '{2}'\n", newRange.Start, newRange.End, matchingText, (global) ? "global " : ""));
                        }

                        // Only set for global matches
                        if (global && newNode != null)
                        {
                            // The value is "2" when the matching text is longer than the
                            // correction and "1" otherwise. Example: "colour" (6) against "color"
                            // (5) gives "2".
                            newNode.Attributes.Add("global", "", ref missing).NodeValue = (matchingText.Length > correctionText.Length) ? "2" : "1";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // newRange is only logged when it exists, which also means the exception was
                // thrown after the target range was made.
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Creating new XML node", ex);
                // The range is logged only once it was made
                if (newRange != null)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, string.Format("--- range = ({0}, {1}); range.Text = {2}", newRange.Start, newRange.End, newRange.Text));
                    Range prev = newRange.Duplicate;
                    // Example: newRange (25,30) widens to (5,60), before is 20, and the log shows
                    // 20 characters, then the 5 bracketed, then the rest.
                    prev.Start -= 20;
                    prev.End += 30;
                    string contextText = prev.Text;
                    // The context window is up to 20 characters before and 30 after; near the
                    // document start or end it holds fewer.
                    int before = newRange.Start - prev.Start;
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, string.Format("--- Text = {0}[{1}]{2}", contextText.Substring(0, before), contextText.Substring(before, newRange.Text.Length), contextText.Substring(before + newRange.Text.Length)));
                }
            }
            finally
            {
                if (hasTextToSkip)
                {
                    try
                    {
                        if (selectStart >= 0)
                        {
                            int tagStart = newRange.Start;
                            int tagEnd = newRange.End;

                            // When the saved selection lies inside the tagged range, each end
                            // moves forward one when it is at or past the range start and once
                            // more when it is past the range end. Then that span is selected.
                            // Example: selection (50,52) inside (48,55) becomes (51,53).
                            if (newRange != null && selectStart >= tagStart && selectEnd <= tagEnd)
                            {
                                if (selectStart >= newRange.Start)
                                {
                                    selectStart++;
                                }
                                if (selectStart > newRange.End)
                                {
                                    selectStart++;
                                }

                                if (selectEnd >= newRange.Start)
                                {
                                    selectEnd++;
                                }
                                if (selectEnd > newRange.End)
                                {
                                    selectEnd++;
                                }
                                object start1 = selectStart;
                                object end1 = selectEnd;
                                document.Range(ref start1, ref end1).Select();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Restores screen updating only if this call turned it off.
                if (ScreenUpdateState == 1)
                {
                    document.Application.ScreenUpdating = true;
                }
            }

            // The existing-node return at the top of the try skips this line. Here a successful
            // Add is wrapped, and a failed or skipped insertion gives null.
            return newNode == null ? null : new XmlNodeTag(newNode);
        }

        /// <summary>
        /// Checks that rangeIn holds matchingText. If it does not, it searches forward from the
        /// range start up to maxEnd and moves rangeIn onto the hit. It returns how far the start
        /// moved, 0 when the text already matched, and -1 when the text is not found or cannot be
        /// resolved. Any negative value, including a match that begins before the original start,
        /// makes InsertTag skip insertion.
        /// </summary>
        private static int FixInsertNodeRange(ref Range rangeIn, int maxEnd, string matchingText, ref XMLNodes nodesInNewTag, bool hasRevisions)
        {
            // The work is done on a duplicate, so rangeIn changes only when a result is accepted.
            Range range = rangeIn.Duplicate;
            int adjustCount  = 0;

            // Before comparing, the end moves one character for each node starting strictly inside
            // the range and one more for each node ending before the range end, to take in tag
            // characters.
            if (nodesInNewTag != null && nodesInNewTag.Count > 0)
            {
                foreach (XMLNode xmlNode in nodesInNewTag)
                {
                    if (xmlNode.Range.Start > range.Start && xmlNode.Range.Start < range.End)
                    {
                        adjustCount++;
                    }

                    if (xmlNode.Range.End < range.End)
                    {
                        adjustCount++;
                    }
                }
                range.End += adjustCount;
            }

            string possibleMatchText = Util.GetRangeText(range.Document, range, false, hasRevisions);

            int adjustStartCount = 0;
            // The length test uses range.Text while the content test uses Util.GetRangeText. The
            // content comparison ignores case.
            if (string.IsNullOrEmpty(possibleMatchText) || range.Text.Length != matchingText.Length || string.Compare(possibleMatchText, matchingText, true) != 0)
            {
                // Attempt to fix it by search for the text in the approximate location...

                int origStart = rangeIn.Start;
                int origEnd = rangeIn.End;

                // The search window runs from the current start to maxEnd, which InsertTag passes
                // as the end of the search.
                range.End = maxEnd;

                range.Find.ClearFormatting();
                range.Find.Replacement.ClearFormatting();
                range.Find.Wrap = WdFindWrap.wdFindStop;
                range.Find.Forward = true;
                // For ".  " only the two spaces are searched for, and the period is taken in by
                // moving the start back below.
                range.Find.Text = (matchingText == ".  ") ? "  " : matchingText;

                object missingObj = System.Reflection.Missing.Value;
                // FindText is left missing, so Find.Text set above is used. The search is
                // case-sensitive with wildcards off, unlike the earlier case-insensitive
                // comparison.
                object matchCase = true;
                object matchWholeWord = Type.Missing;
                object matchWildcards = false;
                object matchSoundsLike = Type.Missing;
                object matchAllWordForms = Type.Missing;
                object forward = Type.Missing;
                object wrap = Type.Missing;
                object format = Type.Missing;
                object replaceWith = Type.Missing;
                object replace = Type.Missing;
                object matchKashida = Type.Missing;
                object matchDiacritics = Type.Missing;
                object matchAlefHamza = Type.Missing;
                object matchControl = Type.Missing;

                if (range.Find.Execute(ref missingObj, ref matchCase, ref matchWholeWord, ref matchWildcards, ref matchSoundsLike,
                                             ref matchAllWordForms, ref forward, ref wrap, ref format, ref replaceWith, ref replace,
                                             ref matchKashida, ref matchDiacritics, ref matchAlefHamza, ref matchControl))
                {
                    // These resets touch only the duplicate; rangeIn has not been changed at this
                    // point.
                    if (range.Text == null)
                    {
                        range.Start = origStart;
                        range.End = origEnd;
                        return -1;
                    }

                    // Make sure we account for lookahead and don't cross paragraph boundary
                    if (matchingText == ".  " && range.Text == "  ")
                    {
                        // Try to expand the range in the paragraph to include the '.'
                        for (int x = -10; x < 0; x++)
                        {
                            // The start moves back one character at a time, up to ten times, until
                            // the range reads ".  ". Example: a hit at (200,202) becomes (199,202)
                            // if position 199 holds the period.
                            range.Start--;
                            if (range.Text == ".  ")
                            {
                                break;
                            }
                        }
                        if (range.Text != ".  ")
                        {
                            range.Start = origStart;
                            range.End = origEnd;
                            return -1;
                        }
                    }

                    rangeIn.Start = range.Start;
                    rangeIn.End = range.End;
                    // Example: an original start of 117 and a found start of 119 give 2.
                    adjustStartCount = range.Start - origStart; // Match start should be same
                }
                else
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, string.Format("--- FixInsertNodeRange: ** FAILED ** to find matching text. Original range ({0}, {1}), new range ({2}, {3}); range.Text = \"{4}\", matchingText = \"{5}\"\n", origStart, origEnd, range.Start, range.End, range.Text, matchingText));
                    // A failed search returns -1.
                    adjustStartCount = -1;
                }
            }

            // When the text matched but the end was widened for embedded nodes, rangeIn takes the
            // widened end while 0 is still returned.
            if (adjustStartCount > 0 || adjustCount > 0)
            {
                rangeIn.Start = range.Start;
                rangeIn.End = range.End;
            }

            return adjustStartCount;
        }

        /// <summary>
        /// Checks to see if we're inserting a new tag over top an existing tag.
        /// If the new tag covers the existing tag, we'll delete the existing tag and continue
        /// If the existing tag covers/overlaps the new tag, then the new tag is not inserted
        /// </summary>
        /// <param name="start">start location of new tag</param>
        /// <param name="end">end location of new tag</param>
        /// <param name="correctionTextLength">length of the correction text</param>
        /// <param name="tagToDelete">The existing tag to be deleted, null if none</param>
        /// <returns>True if the new tag can be inserted here</returns>
        public bool FindEmbeddedTagsWithinNewTag(int start, int end, int correctionTextLength, out XmlNodeTag tagToDelete)
        {
            // Only the first node in a window from one character before start to two after end is
            // examined. An exact match shifted by one, (start+1,end+1), is replaced when the
            // correction is non-empty and otherwise blocks the new tag. A node that starts at or
            // before end is deleted if it lies within start+1 to end+1 and otherwise blocks.
            // Example with start 100 and end 105: (101,106) is exact, (102,104) is deleted, and
            // (99,103) blocks.
            bool addTag = true;
            tagToDelete = null;

            // The window is clamped to the document content.
            object localStart = Math.Max(0, start - 1),
                    localEnd = Math.Min(document.Content.End, end + 2);

            XMLNodes nodes = document.Range(ref localStart, ref localEnd).XMLNodes;

            if (nodes.Count >= 1)
            {
                XMLNode node = nodes[1];
                if (node.Range.Start == start + 1 && node.Range.End == end + 1)
                {
                    if (correctionTextLength > 0)
                    {
                        tagToDelete = new XmlNodeTag(node);
                    }
                    else
                    {
                        addTag = false;
                    }
                }
                else if (node.Range.Start <= end)
                {
                    if (node.Range.Start >= start + 1 && (end + 1 >= node.Range.End))
                    {
                        tagToDelete = new XmlNodeTag(node); // delete existing node
                    }
                    else
                    {
                        addTag = false; // Ignore - Existing node overlapping or surrounding our new tag
                    }
                }
            }

            return addTag;
        }

        public int Count()
        {
            // Counts every XML node in the document, not only style-guard tags.
            return document.XMLNodes.Count;
        }

        public XmlNodeTag GetTagByMatchID(String matchid)
        {
            // Gives the first entry of the list, or null when no tag has that match id.
            XmlNodeTags tags = GetAllTagsByMatchID(matchid);
            return (tags.Count > 0 ? tags[0] : null);
        }

        public XmlNodeTags GetAllTagsByRuleID(string ruleid)
        {
            // Selects SGTag and SGGlobalTag elements in the mapped namespace whose ruleid equals
            // the argument; the value is placed between double quotes in the expression.
            string xPath = "(/x:SGTag|/x:SGGlobalTag)[@ruleid=\"" + ruleid + "\"]";
            return new XmlNodeTags(document.SelectNodes(xPath, prefixMapping, true));
        }

        public XmlNodeTags GetAllTagsByMatchID(string matchid)
        {
            // Same query as the rule lookup, filtered on the matchid attribute instead.
            string xPath = "(/x:SGTag|/x:SGGlobalTag)[@matchid=\"" + matchid + "\"]";
            return new XmlNodeTags(document.SelectNodes(xPath, prefixMapping, true));
        }

        public XmlNodeTag GetFirstTag(int startLocation)
        {
            // Only SGTag elements count, not global ones. The first one, in the order SelectNodes
            // returns them, that starts strictly after startLocation is returned, and null comes
            // back when none does.
            if (document.SelectNodes("/x:SGTag", prefixMapping, true) != null)
                foreach (XMLNode node in document.SelectNodes("/x:SGTag", prefixMapping, true))
                    if (node.Range.Start > startLocation)
                        return new XmlNodeTag(node);

            return null;
        }

        public XmlNodeTag GetLastTag()
        {
            try
            {
                // Takes the node at the highest index of the SGTag results. Any exception,
                // including indexing an empty result, gives null.
                XMLNodes nodes = document.SelectNodes("/x:SGTag", prefixMapping, true);
                return new XmlNodeTag(nodes[nodes.Count]);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the StyleGuard tags in the document.
        /// </summary>
        public XmlNodeTags GetAllTags()
        {
            XmlNodeTags tags = new XmlNodeTags();

            // Scans the nodes of the whole document content and keeps both tag kinds.
            XMLNodes nodes = GetObjectsInRange(document.Content.Start, document.Content.End);

            tags.AddRange(nodes.Cast<XMLNode>().Where(item => IsStyleGuardTag(item, TagType.SGAnyTag)).Select(item => new XmlNodeTag(item)));

            return tags;
        }

        public XmlNodeTags GetTagsInRange(int start, int end, TagType type)
        {
            XmlNodeTags tags = new XmlNodeTags();

            // A null collection from an out-of-range or empty span leaves the returned list empty.
            XMLNodes nodes = GetObjectsInRange(start, end);

            if (nodes != null)
                tags.AddRange(nodes.Cast<XMLNode>().Where(item => IsStyleGuardTag(item, type)).Select(item => new XmlNodeTag(item)));

            return tags;
        }

        /// <summary>
        /// This method returns the XMLNodes object for the given range of the document
        /// </summary>
        public XMLNodes GetObjectsInRange(int start, int end)
        {
            // Both ends are clamped to the document. A span with start at or past end, including
            // an empty span, gives null.
            if (start < 0)  // Occurs when tag was already deleted?
            {
                start = 0;
            }
            if (end > document.Content.End) // Occurs when tag was already deleted?
            {
                end = document.Content.End;
            }
            if (start >= end)
            {
                return null;
            }
            object range_start = start;
            object range_end = end;
            return document.Range(ref range_start, ref range_end).XMLNodes;
        }

        public XMLNodes GetObjectsInRange(Range range)
        {
            // A null range gives null.
            if (range == null)
            {
                return null;
            }

            return range.XMLNodes;
        }

        /// <summary>
        /// Looks for an SGTag by BaseName, so global tags are not found: first at location, then in
        /// a window widened by distance forward, backward or both. Among the nodes in the window it
        /// keeps the first, then a closer one, and stops at the first that is not closer. distance
        /// is set to the gap to the tag found and is left unchanged when none is found. Example:
        /// location 100, distance 50, both ways, tags at 60, 95, 130 give 95 and distance 5.
        /// </summary>
        public XmlNodeTag GetNearestTag(int location, ref int distance, SearchDirection direction)
        {
            XMLNode nearestTag = null;

            int insertTagStart = location;
            int insertTagEnd = location;

            // First try to find one that intersects
            XMLNodes nodes = GetObjectsInRange(insertTagStart, insertTagEnd);
            if (nodes != null && nodes.Count > 0)
            {
                foreach (XMLNode node in nodes)
                {
                    if (node.BaseName == "SGTag")
                    {
                        nearestTag = node;
                        break;
                    }
                }
            }

            // No intersecting SGTag...
            if (nearestTag == null)
            {
                if (direction == SearchDirection.Forward || direction == SearchDirection.BackwardAndForward)
                {
                    insertTagEnd = insertTagEnd + distance;
                }
                if (direction == SearchDirection.Backward || direction == SearchDirection.BackwardAndForward)
                {
                    insertTagStart = insertTagStart - distance;
                }

                // The widened window is clamped by GetObjectsInRange, so a window reaching past
                // the document edges still works.
                nodes = GetObjectsInRange(insertTagStart, insertTagEnd);
                if (nodes != null && nodes.Count > 0)
                {
                    foreach (XMLNode node in nodes)
                    {
                        if (node.BaseName == "SGTag")
                        {
                            if (nearestTag != null)
                            {
                                if (Math.Abs(node.Range.Start - location) >= Math.Abs(nearestTag.Range.Start - location))
                                {
                                    break;
                                }
                                nearestTag = node;  // Closer tag...
                            }
                            else
                            {
                                nearestTag = node;
                            }
                        }
                    }
                }
            }

            if (nearestTag != null)
            {
                distance = Math.Abs(nearestTag.Range.Start - location);
            }
            return (nearestTag == null) ? null : new XmlNodeTag(nearestTag);
        }
    }
}
