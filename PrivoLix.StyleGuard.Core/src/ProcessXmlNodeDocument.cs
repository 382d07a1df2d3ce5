using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// Implements specific behaviors for the XML Node tagging model
    /// </summary>
    public class ProcessXmlNodeDocument : ProcessDocumentBase
    {
        /// <summary>
        /// The match list is bound to the document given to the constructor and is never replaced.
        /// </summary>
        private readonly MatchListXmlNodes _matchList;

        private ProcessXmlNodeDocument() { /* disallow empty constructor */ }

        public ProcessXmlNodeDocument(Document doc) : base(doc) 
        {
            _matchList = new MatchListXmlNodes(doc);
        }

        #region Xml Node Only implementations (& globals)

        /// <summary>
        /// Creates an StyleGuardTag from an XMLNode object
        /// </summary>
        /// <param name="node">XMLNode object</param>
        /// <returns>StyleGuardTag which is holding the XMLNode passed in</returns>
        public override IStyleGuardTag GetTag(object node)
        {
            // A non-XMLNode argument fails the cast; this is logged and null is returned.
            if (node == null) return null;
            try { return new XmlNodeTag((XMLNode)node); }
            catch (Exception e) 
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "In ProcessXmlNodeDocument: GetTag() - Failed with Exception.", e);
            }
            return null;
        }

        /// <summary>
        /// Returns StyleGuardTags by ruleID
        /// </summary>
        /// <param name="ruleID">RuleId : Corresponds with the Type attribute</param>
        /// <returns></returns>
        public override IList<object> GetTagsByRuleID(string ruleID)
        {
            List<object> objTags = new List<object>();
            // A blank rule ID yields an empty list rather than null.
            if (string.IsNullOrWhiteSpace(ruleID)) return objTags;

            var sgRules = _matchList.GetAllTagsByRuleID(ruleID);
            objTags.AddRange((from tag in sgRules.Cast<XmlNodeTag>() select tag).Cast<object>());
            return objTags;
        }

        /// <summary>
        /// Returns StyleGuardTags by MatchID
        /// </summary>
        /// <param name="matchID">MatchID : Corresponds with the MatchID attribute</param>
        /// <returns></returns>
        public override IList<object> GetTagsByMatchID(string matchID)
        {
            var objTags = new List<object>();
            if (string.IsNullOrWhiteSpace(matchID)) return objTags;

            var nodes = _matchList.GetAllTagsByMatchID(matchID);
            objTags.AddRange((from tag in nodes.Cast<XmlNodeTag>() select tag).Cast<object>());
            return objTags;
        }

        /// <summary>
        /// Gets the total tag count for the StyleGuardTags objects passed as a parameter
        /// </summary>
        /// <param name="sgTags">StyleGuardTags object</param>
        /// <returns>Total number of tags within the sgTags object</returns>
        public override int GetTagCount(object sgTags, bool sgTagsOnly = false)
        {
            if (sgTags == null) return 0;
            try
            {
                ValidateObjectType(sgTags, typeof(XmlNodeTags));
                return ((XmlNodeTags)sgTags).GetTagCount(sgTagsOnly);
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: GetTagCount() - Exception: ", e);
            }
            return 0;
        }

        /// <summary>
        /// GetTagMatchID - returns the match id associated with the StyleGuardTag object.
        /// </summary>
        /// <param name="tag">StyleGuardTag object</param>
        /// <returns></returns>
        public override String GetTagMatchID(object tag)
        {
            try
            {
                ValidateObjectType(tag, typeof(XMLNode), true);
                var nodeAdapter = new XmlNodeTag((XMLNode)tag);
                return (nodeAdapter.MatchID == null) ? string.Empty : nodeAdapter.MatchID.ToString();
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: GetTagMatchID - Failed.", e);
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets a Tag by MatchID. Note that this just returns the first one with the matching
        /// MatchID attribute.
        /// </summary>
        /// <param name="matchId"></param>
        /// <returns></returns>
        public override object  GetTagByMatchID(string matchID)
        {
            if (string.IsNullOrWhiteSpace(matchID)) return null;
             var tags = _matchList.GetAllTagsByMatchID(matchID);
            if (tags == null || tags.Count == 0) return null;
            return tags[0];
        }

        /// <summary>
        /// Analyzes the specified range for Tags that have been modified since the last pass through
        /// and returns a list of XMLNodes objects with all the information needed to update the document.
        /// </summary>
        /// <param name="start">starting range location</param>
        /// <param name="end">ending range location</param>
        /// <param name="docStart">document starting range location</param>
        /// <param name="docEnd">document ending range location</param>
        /// <param name="modifiedTags">returns a listof modified tags that should be removed and reanalyzed</param>
        /// <param name="preRangeTagCount">number of tags prior to the range</param>
        /// <remarks>
        /// If moving tag = 16 and curPreTagsCount = 24 then there were already 24 tags before the
        /// analyzed range so this tag in the document is the 24 + 16.  The starting point is 48 + 24.
        /// Multiply by 2 to find document text position.
        /// </remarks>
        public override void AnalyzeExistingTagsForRange(ref int start, ref int end, ref int docStart,
            ref int docEnd, out IList<object> modifiedTags, out int preRangeTagCount)
        {
            modifiedTags = new List<object>();
            preRangeTagCount = 0;

            try
            {
                foreach (XMLNode node in document.XMLNodes)
                {
                    var sgTag = new XmlNodeTag(node);
                    //Because we search two paragraphs back from where the user clicked on, we need double the
                    //end address so that we can analyze any new tags.
                    end = end + 2;

                    StyleGuardTrace.Debug(StyleGuardTraceType.Informational,
                        string.Format("\t\t++ (end += 2) = {0}\n", end), null);
                    Range nodeRange = sgTag.Range;

                    //Past the end location we're looking at, stop checking StyleGuardTags now
                    if (nodeRange.Start > end)
                    {
                        //Check for modified text
                        if (nodeRange.Text != sgTag.GetMatchingText())
                        {
                            modifiedTags.Add(sgTag);
                            end = node.Range.End;
                        }
                        // The 2 added at the top of this iteration is taken back so that end
                        // reflects the last counted node.
                        end = end - 2;

                        StyleGuardTrace.Debug(StyleGuardTraceType.Informational,
                            string.Format("\t\t++ After (nodeRange.Start > end) check, end = {0}\n", end), null);

                        break;
                    }
                    //Inside the range we're looking at, or with modified Tag contents, the tag is reanalyzed.
                    else if (nodeRange.End >= (start + 2) || (nodeRange.Text == null ||
                        nodeRange.Text.Length != sgTag.GetMatchingText().Length))
                    {
                        //Find the low range and high range of the document changed Word text by
                        //subtracting the location out of range adjustment that will happen.
                        //Preceeding tags that don't get modified = curPreTagsCount
                        //modifiedTags.Count = number of additional tags that have been modified,
                        //the *2 accounts for the '\r' tag positions.
                        docStart = Math.Min(docStart, nodeRange.Start -
                            ((preRangeTagCount + modifiedTags.Count) * 2) - 1);
                        docEnd = Math.Max(docEnd, nodeRange.End -
                            ((preRangeTagCount + modifiedTags.Count) * 2) - 1);

                        modifiedTags.Add(sgTag);
                    }
                    else
                    {
                        // Untouched nodes before the window count toward preRangeTagCount. start
                        // moves by 2 for each, to allow for that node's markup offset.
                        ++preRangeTagCount;
                        // start must stay in step with preRangeTagCount, or later nodes would be
                        // wrongly judged as inside the range.
                        start = start + 2;

                    }
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: GetModifiedTags() Exception", e);
            }
        }

        /// <summary>
        /// Delete tags from the document.
        /// </summary>
        /// <param name="tags"></param>
        public override void DeleteTags(IList<object> tags)
        {
            if (tags == null) return;
            try
            {
                foreach (var tag in tags)
                {
                    ValidateObjectType(tag, typeof(XmlNodeTag));
                    ((XmlNodeTag)tag).Delete();
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlDocument: DeleteTags() Exception:", e);
            }
        }

        /// <summary>
        /// Gets Error Count, does not update the Undo Stack based on changes.
        /// Note: for this to work, you need to ensure undo stack changed events are being tracked.
        /// </summary>
        /// <returns></returns>
        public override int 
            GetErrorCount()
        {
            return _GetErrorCount();
        }

        /// <summary>
        /// Counts the xml nodes in the document
        /// </summary>
        /// <returns></returns>
        private int _GetErrorCount()
        {
            // -1 is returned when the XPath query throws, so callers can tell a failure apart from
            // zero tags.
            int count = -1;
            try
            {
                const string query = @"/x:SGTag";
                var ruleList = 
                    document.SelectNodes(query, "xmlns:x=\"http://style-guard.com/StyleGuard.xsd\"", true);
               count = (ruleList) == null ? 0 : ruleList.Count;                
               
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "In ProcessDocument: _GetErrorCount() - Exception", e);
            }
            return count;
        }

        /// <summary>
        /// Gets current tag count in the document
        /// </summary>
        /// <returns></returns>
        public override int GetTotalCurrentTagCount()
        {
            return _GetErrorCount();
        }

        /// <summary>
        /// Applies the style suggestion to all tags with the StyleGuardTag Type under the
        /// RangeStart to RangeEnd area (the last located match)
        ///
        /// This is a performance optimized routine.
        /// /// </summary>
        /// <param name="matchID">match id of the tag to change and all other tags with the same properties</param>
        /// <param name="matchedNode">Returns the StyleGuardTag item from this where the match was last applied at</param>
        /// <param name="deletedNodes">Returns the xml nodes that were deleted</param>
        public override void ApplyMatch(String matchID, out object matchedNode, out IList<object> deletedNodes)
        {
            matchedNode = null;
            deletedNodes = null;
            try
            {
                var sgTags = _matchList.GetAllTagsByMatchID(matchID);
                // The match whose start equals the current match range start is remembered so its
                // replaced text can be selected afterwards.
                if (sgTags.Count > 0)
                {
                    deletedNodes = new List<object>(sgTags.Count);
                    foreach (XmlNodeTag tag in sgTags)
                    {
                        deletedNodes.Add(tag);
                        if (CurMatchRangeStart == tag.Range.Start)
                            matchedNode = tag;
                    }
                    // Every deleted tag is listed before the suggestions are applied, because
                    // applying them alters the tag ranges.
                    ApplyMatchToTags(sgTags, matchedNode, true, true);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: ApplyMatch - Failed", e);
            }
        }

        /// <summary>
        /// Applies the style suggestion to all tags with a StyleGuardTag type under the RangeStart and
        /// RangeEnd areas for ALL matches (not just the last match), except ones which would incorrectly
        /// infect columnar data values incorrectly.
        ///
        /// This is a performance optimized routine.
        /// </summary>
        /// <param name="matchID">match id of a tag, tags with the same rule id will be processed</param>
        /// <param name="matchedNode">Returns the Tag item from this where the match was last applied at</param>
        /// <param name="deletedTags">Returns the tag objects that were deleted</param>
        public override void ApplyMatchAll(String matchID, out object matchedNode, out IList<object> deletedTags)
        {
            matchedNode = null;
            deletedTags = null;
            try
            {
                if (string.IsNullOrWhiteSpace(matchID)) return;

                var sgMatches = _matchList.GetAllTagsByMatchID(matchID);
                deletedTags = new List<object>(sgMatches.Count);

                // The tags of a match that share a rule apply that rule once
                foreach (XmlNodeTag match in sgMatches.GroupBy(t => t.GetRuleID()).Select(group => group.First()))
                {
                    //Get the rule ID for the match so we can get all tags in the document
                    //that fall under this rule and process them
                    var rid = match.GetRule().ID.ToString();
                    var sgTags = _matchList.GetAllTagsByRuleID(rid);
                    foreach (XmlNodeTag tag in sgTags)
                    {
                        if (CurMatchRangeStart == tag.Range.Start)
                        {
                            matchedNode = tag;
                        }
                        deletedTags.Add(tag);
                    }
                    // updateLastDocumentText is false here, unlike ApplyMatch.
                    ApplyMatchToTags(sgTags, matchedNode, true, false);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: ApplyMatchAll - Failed", e);
            }
        }

        protected override void ApplyMatchToTags(object tags, object curMatchTag, bool selectChangedText, bool updateLastDocumentText)
        {
            try
            {
                var sgTags = (XmlNodeTags)tags;
                var curSgMatchTag = (XmlNodeTag)curMatchTag;

                foreach (XmlNodeTag tag in sgTags)
                {
                    Range r = tag.Range;
                    string suggestion = tag.GetSuggestion();
                    if (!string.IsNullOrWhiteSpace(suggestion))
                    {
                        ApplySuggestionToRange(suggestion, r);
                        // The selection is adjusted only for the current match, using the
                        // suggestion's length: text replaced at 10 with a 5-character suggestion
                        // is selected from 10 to 15.
                        if (curSgMatchTag != null && (curSgMatchTag.Range.Start == tag.Range.Start) && selectChangedText)
                        {
                            r.End = r.Start + suggestion.Length;
                            r.Select();
                        }
                        //Undo Stack
                        IncrementUndoItemsDelegate(document, 2, updateLastDocumentText);
                    }
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlDocument: ApplyMatchInternal - Failed", e);
            }
        }


        /// <summary>
        /// Removes the XML Node which is SGTag or SGGlobalTag on the top level document object and
        /// restores the text to the SuggestionExpression value (as in, back to what it was before
        /// StyleGuard found the error).
        ///
        /// Performance: High performance b/c it deletes all tags of the same MatchID from the document
        /// and their instances, and the StyleRule object for this MatchID is kept for further improved
        /// performance (ie, keeps StyleRules in the Spell Check Style Dictionary for future use regarding
        /// this match).
        /// </summary>
        /// <param name="matchid">Match ID of the tag</param>
        /// <param name="ignoredStyleRule">Returns the StyleRule object that has been ignored</param>
        /// <param name="resetContextMenu">Returns true if the context menu must be re-initialized</param>
        /// <returns></returns>
        public override int IgnoreMatch(String matchid, out StyleRule ignoredStyleRule, out bool resetContextMenu)
        {
            ignoredStyleRule = null;
            resetContextMenu = false;
            try
            {
                XmlNodeTags tags = _matchList.GetAllTagsByMatchID(matchid);
                if (tags.Count > 0)
                {
                    // All tags of one match ID share a rule, so the first tag's rule stands for
                    // the whole set.
                    StyleRule rule = tags[0].GetRule();
                    ignoredStyleRule = rule;
                    rule.Ignored = true;
                    // The rule is removed from the dictionary before its tags are deleted, so
                    // later analysis passes do not put them back.
                    Dictionary.RemoveStyleEntry(rule);

                    //Check for the Ignore context menu flag
                    var matchingTags =
                        _matchList.GetAllTagsByRuleID(rule.ID.ToString());
                    foreach (XmlNodeTag tag in matchingTags)
                    {
                        // The context menu must be rebuilt only when the current match is among
                        // the tags being removed. This check runs before deletion, while the
                        // ranges are still valid.
                        if (tag.Range.Start == CurMatchRangeStart
                            && tag.Range.End == CurMatchRangeEnd)
                        {
                            resetContextMenu = true;
                            break;
                        }
                    }

                    // The count is read before deletion removes the nodes from the document.
                    var retVal = matchingTags.Count;
                    foreach (XmlNodeTag node in matchingTags)
                    {
                        node.Delete();
                    }
                    return retVal;
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: IgnoreMatch Failed", e);
            }
            return 0;
        }

        /// <summary>
        /// Gets all the statistics about Tags added to the document and the Styles matching the
        /// tags
        /// </summary>
        /// <param name="matchCount">Returns the total match count</param>
        /// <param name="dictionaryFixes">Returns the Key/Value pair list of Fixes</param>
        /// <param name="dictionaryMatches">Returns the Key/Value pair list of Matches</param>
        public override void GetTaggingStatistics(ref int matchCount,
            ref Dictionary<StyleCategory, int> dictionaryFixes,
            ref Dictionary<StyleCategory, int> dictionaryMatches)
        {
            // Without informational display, only the XPath count of SGTag nodes is reported; the
            // category dictionaries stay unchanged.
            matchCount = _matchList.Count();

            //If there are no matches, then nothing to do - just return
            if (matchCount <= 0) return;

            //Quick statistics if not showing informational items
            if (!UserSettings.ShowInformational)
            {
                matchCount = GetErrorCount();
                return;
            }

            var items = _matchList.GetAllTags();

            foreach (XmlNodeTag tag in items)
            {
                // Global tags are subtracted, so matchCount covers SGTag nodes only.
                if (!tag.Type.Equals(TagType.SGTag))
                {
                    matchCount -= 1;
                    continue;
                }
                Style style = tag.GetStyle();
                StyleRule rule = tag.GetRule();
                if (rule != null && style != null)
                {
                    //For Matches with Category.Ignore_Terms in them (Rule.IsInformational)
                    //we need to increment the count BUT not update the document.
                    //This is the only time that the value is in the dictionary matches variable
                    if (rule.IsInformational && UserSettings.ShowInformational)
                    {
                        if (dictionaryMatches.ContainsKey(style.Category))
                            dictionaryMatches[style.Category] += 1;
                        else
                            dictionaryMatches.Add(style.Category, 1);
                    }
                    else
                    {
                        //Count the fixes
                        if (dictionaryFixes.ContainsKey(style.Category))
                            dictionaryFixes[style.Category] += 1;
                        else
                            dictionaryFixes.Add(style.Category, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all xmlNodes from document in a performance optimized way.
        /// </summary>
        public override void RemoveAllDocumentNodes()
        {
            try
            {
                // need to check if there are any matches at all
                var nodesToDelete = new List<XMLNode>(1024);

                foreach (XMLNode node in document.XMLNodes)
                {
                    if (node.BaseName == "SGTag" || node.BaseName == "SGGlobalTag")
                        nodesToDelete.Add(node);
                }

                // if there are no matches, do nothing
                if (nodesToDelete.Count <= 0) return;

                int oldScreenUpdating;
                int oldTrackChanges;
                // Track changes is disabled so that removing the markup is not recorded as a
                // document revision. It is turned back on even if a delete throws.
                Util.TemporaryDisableTrackChanges(document, out oldScreenUpdating, out oldTrackChanges);

                try
                {
                    foreach (XMLNode node in nodesToDelete)
                        node.Delete();
                }
                finally
                {
                    Util.ReenableTemporaryTrackChanges(document, oldScreenUpdating, oldTrackChanges);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In RemoveAllXMLNodesInDoc: node deletion failed.", e);
            }
        }

        /// <summary>
        /// Removes Tags from the document that match a particular rule ID
        /// </summary>
        /// <param name="ruleId"></param>
        public override void RemoveTagsByRuleID(string ruleid)
        {
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational,
                String.Format("ProcessXMLDocukment: RemoveTagsByRuleID called with ruleID == {0}", ruleid ?? "null"), null);

            var nodesToDelete = new List<XMLNode>();
            try
            {
                nodesToDelete.AddRange(_matchList.GetAllTagsByRuleID(ruleid).Select(tag => tag.XmlNode));
                foreach (XMLNode node in nodesToDelete)
                    node.Delete();
            }
            catch (Exception e)
            {
                //Failed to remove single node: Returned, node.Delete did not remove node for ReEvaluateRepositoryLoad. This may be before we have a XMLNode, so don't crash
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In RemoveTagsByRuleID: Exception", e);
            }
        }

        /// <summary>
        /// Removes Document Level Tags (these consist of Global Tags but maybe in the future other
        /// types of document level tags)
        /// 
        /// only erase the global tags when we are closing the word doc.
        /// </summary>
        /// <param name="onSave"></param>
        public override bool RemoveAllTags(bool onSave = false)
        {
            var nodesToDelete = new List<XMLNode>(48);
            bool rc = false;
            // -1 marks the saved state as not captured, since finally re-enables track changes
            // even when nothing was deleted or the scan threw.
            int oldScreenUpdating = -1, oldTrackChanges = -1;
            try
            {
                foreach (XMLNode node in document.XMLNodes)
                {
                    if (node.BaseName == TagType.SGTag.ToString() ||
                        node.BaseName == TagType.SGGlobalTag.ToString())
                        nodesToDelete.Add(node);
                }

                // Track changes is disabled only when there is something to delete. The finally
                // block still re-enables it either way.
                if (nodesToDelete.Count > 0)
                {
                    Util.TemporaryDisableTrackChanges(document,
                        out oldScreenUpdating, out oldTrackChanges);

                    foreach (XMLNode node in nodesToDelete)
                        node.Delete();
                }

                rc = true;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: RemoveAllTags Exception", ex);
            }
            finally
            {
                Util.ReenableTemporaryTrackChanges(document,
                    oldScreenUpdating, oldTrackChanges);
            }
            return rc;
        }

        /// <summary>
        /// Bookmarks the range of a matched set of tags of a tag by MatchID
        /// </summary>
        /// <remarks>Requires a Tag because it converts the XmlNode tag object to a Range before
        /// creating a bookmark, and it converts it in the base object due to project responsibility
        /// seperation issues - core having dependency on setting bookmarks and ranges</remarks>
        /// <param name="matchID">Tag's Match ID</param>
        public override void BookmarkMatchLocations(string matchid)
        {
            int insertionCount = 0;
            try
            {
                // Earlier match bookmarks are cleared first, so only the current match ID stays
                // bookmarked.
                ClearAllMatchedBookmarks();
                var matches = _matchList.GetAllTagsByMatchID(matchid);
                foreach (XmlNodeTag match in matches)
                {
                    var startOffset = (object) match.Range.Start;
                    var endOffset = (object)match.Range.End;
                    object matchRange = document.Range(ref startOffset, ref endOffset);
                                       
                    //Bookmark Name:
                    //SG_ + MatchID without dashes "-" in mapping + "_" + rangeStartLocation
                    var bookmarkName = ("SG_" + matchid.Replace("-", "") + "_" + match.Range.Start);

                    document.Bookmarks.Add(
                        bookmarkName, ref matchRange);
                    ++insertionCount;

                }
                // One undo item is recorded for each bookmark added, so the undo tracking stays in
                // step with the document.
                if (insertionCount > 0) IncrementUndoItemsDelegate(document,
                    insertionCount, false);
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "In ProcessXMLNodeDocument: BookmarkMatchLocations failed.", e);
            }
        }

        /// <summary>
        /// Removes StyleGuard Bookmarks, but ONLY bookmarks with a special identity 
        /// </summary>
        public override void ClearAllMatchedBookmarks()
        {
            if (document == null) return;
            int insertionCount = 0;
            try
            {
                // Collection was modified: we can't iterate over the result of document.Bookmarks
                // itself, because we are removing items from the collection.  Thus, we must collect
                // the bookmarks we want to remove in a seperate collection, and then delete them
                // after iterating over document.Bookmarks.
                var bookmarksToRemove = new List<Bookmark>();
                foreach (Bookmark book in document.Bookmarks)
                {
                    // Only bookmarks with the "SG_" prefix, as created in BookmarkMatchLocations,
                    // are removed; the user's own bookmarks are kept.
                    if (book.Name.StartsWith("SG_"))
                        bookmarksToRemove.Add(book);
                }

                // We have collected the bookmarks to remove, now delete them
                foreach (var bm in bookmarksToRemove)
                {
                    ++insertionCount;
                    bm.Delete();
                }

                if (insertionCount > 0) IncrementUndoItemsDelegate(document,
                    insertionCount, false);
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Failed ClearAllMarkups", ex);
            }
        }

        /// <summary>
        /// Checks a range of text before processing for whitespace that has been changed or
        /// deleted.  If any portions of the whitespace have changed, the text is set with 
        /// a special character so that these sections can be excluded when evaluating for errors.
        /// </summary>
        /// <param name="range">Reference to range with text to be tagged</param>
        /// <param name="rangeText">Reference to range text</param>
        /// <param name="preRangeTagCount">The number of Xml Nodes which came from the analyze existing tags for range method.</param>
        /// <param name="document">Reference to active word document</param>
        public override void ProcessRange(ref Range range, ref string rangeText, int preRangeTagCount, bool hasRevisions)
        {
            try
            {
                //Don't process empty text ranges
                if (!String.IsNullOrEmpty(rangeText) && rangeText != "\r")
                {
                    //Handle the case where text was selected with track changes on and hidden,
                    //or selection started at the end of a paragraph making it look like it
                    //hasn't changed; remove the special character from the text.
                    string checkText = Util.GetRangeText(document, range, false, hasRevisions);

                    // Hyperlink and comment markers are inserted only when the text read with
                    // revisions differs in length from the text passed in.
                    if (checkText.Length != rangeText.Length)
                    {

                        // Some text has been deleted, make sure all comments have been
                        // replaced to isolate them from matching beyond their ending point.
                        if (range.Comments.Count > 0)
                        {
                            foreach (var comment in range.Comments)
                            {
                                // The marker position is relative to the range start. Each '\a'
                                // insert shifts later characters by one, so several comments shift
                                // one another's positions.
                                int pos = ((Comment)comment).Scope.Start - range.Start;
                                checkText = checkText.Insert(pos, "\a");
                            }
                        }


                        // process the hyperlinks
                        foreach (Match m in IsHyperlinkRegex.Matches(rangeText))
                        {
                            // One extra '\a' past the hyperlink length keeps a match from running
                            // into the character after the link.
                            int len = m.Length + 1;  // + 1 because we want an ending character 
                            int pos = m.Index; 

                            var stars = new StringBuilder();
                            stars.Append('\a', len); 
                            try
                            {
                                // m.Index comes from rangeText but is inserted into checkText,
                                // which may already hold comment markers. A failed insert is
                                // logged and the loop goes on.
                                checkText = checkText.Insert(pos, stars.ToString());
                            }
                            catch (Exception ex)
                            {
                                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Insert text operation failed.", ex);
                            }
                        }
                    }
                    //Add necessary tags to the rule set
                    AnalyzeSection(checkText, range.Start, range.End,
                        RuleScope.Section, range, preRangeTagCount, hasRevisions);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "In ProcessXmlNodeDocument: ProcessRange Failed", e);
            }
        }

        /// <summary>
        /// Analysis function.
        /// </summary>
        /// <param name="text">The text to analyze.</param>
        /// <param name="locBase">Offset from beginning of document where analysis was initiated (typically "start" of a range).</param>
        /// <param name="locEnd">End of range to analyze.</param>
        /// <param name="scope">Scope of document from where analysis was initiated.</param>
        /// <param name="sectionRange">Section range to process</param>
        /// <param name="curPreTagsCount">Section precount of preceding tags</param>
        public override void AnalyzeSection(String text,
            int locBase, int locEnd, RuleScope scope, Range sectionRange,
            int curTagCount, bool hasRevisions)
        {
            // The search dictionary is rebuilt before each analysis so that ignored or removed
            // rules are not matched.
            Dictionary.BuildSearchDictionary();
            _matchList.ResetInsertTagOffset();

            //Set up the TST Dictionary and lists for searching
            Tst.TstDictionary tstDict = Dictionary.TstDictSection;
            List<StyleRule> styleList = scope == RuleScope.Section ? Dictionary.StyleSectionRules :
                Dictionary.StyleDocumentRules;

            if (scope == RuleScope.Section)
            {
                #region TST Search & Processing
                try
                {
                    Tst.TstDictionaryEntry tstEntry;
                    XMLNodes tstXmlNodes = null;
                    string searchText = string.Copy(text); // use a copy of text b/c we are going to modify searchText - no need to modify original, we've already split the string into words.
                    int searchPos = 0; // offset into string

                    char prev = '\0';
                    int curTstTagsCount = curTagCount;

                    bool showInformational = UserSettings.ShowInformational;
                    while (0 < searchText.Length)
                    {
                        #region find and insert matches
                        // Search (find then insert)
                        tstEntry = tstDict.Find(searchText, prev, true);

                        int searchLen = 0;
                        if (tstEntry != null)
                        {
                            searchLen = tstEntry.Key.Length;
                            var curStyle = ((StyleRule)tstEntry.Value).ParentStyle;

                            if (curStyle.Category != StyleCategory.Ignore_Terms)
                            {
                                var searchMatch = Guid.NewGuid();
                                var curRuleID = ((StyleRule)tstEntry.Value).ID;
                                var curStyleRule = curStyle.Rules[curRuleID];
                                bool bSuggestionItemsDiffer = true;
                                string strMatchingText = searchText.Substring(0, searchLen);
                                string strSuggestedText = curStyleRule.SuggestionExpression;
                                bool itemsDiffer = (strMatchingText != strSuggestedText);
                                if (curStyleRule.IgnoreCase)
                                {
                                    //This part is a bit tricky...
                                    if ((strMatchingText.ToUpper() == strMatchingText)
                                        && (strMatchingText.ToUpper() == strSuggestedText.ToUpper()))
                                    {
                                        //If we're ignoring case and the suggested text
                                        //and the match are the same size and it's UPPERCASE ignore
                                        itemsDiffer = false;
                                        // Clearing the suggestion leaves itemsDiffer false, so
                                        // an all-uppercase match that equals the suggestion apart
                                        // from case is only tagged when informational display
                                        // applies. It is then inserted with an empty suggestion.
                                        strSuggestedText = null; //force these requal
                                    }
                                }
                                if (itemsDiffer
                                    || ((showInformational) && (curStyleRule.Category
                                    == RuleCategory.ErrorAndInformational)))
                                {
                                    char curChar;
                                    if (strSuggestedText != null && (strMatchingText[0] == Char.ToUpper(strMatchingText[0]))
                                        && !String.IsNullOrWhiteSpace(text) && (!string.IsNullOrEmpty(strSuggestedText) &&
                                        strSuggestedText.Length > 1))
                                    {
                                        // When the match starts a sentence or follows an opening
                                        // quote, bracket or parenthesis, the suggestion is
                                        // capitalized before comparing. A capitalized word at a
                                        // sentence start that equals the capitalized suggestion is
                                        // then not tagged.
                                        if ((searchPos == 0) ||
                                            ((curChar = text[searchPos - 1]) == '\r' ||
                                            curChar == (char)0x201C ||
                                            curChar == '"' ||
                                            curChar == '[' ||
                                            curChar == '(' ||
                                            (curChar == ' ' && searchPos > 1 && ".!?;:".IndexOf(text[searchPos - 2]) > -1) ||
                                            (searchPos > 2 && (text[searchPos - 2] == '\"' || text[searchPos - 2] == ((char)0x201D)) && @".!?;".IndexOf(text[searchPos - 3]) > -1)))
                                        {
                                            char strSuggestion = char.ToUpper(strSuggestedText[0]);
                                            strSuggestedText = strSuggestion + strSuggestedText.Substring(1);
                                            if (strSuggestedText == strMatchingText)
                                                bSuggestionItemsDiffer = false;
                                        }
                                    }
                                    if (bSuggestionItemsDiffer)
                                    {
                                        bool documentLevel = curStyleRule.Scope == RuleScope.Document;
                                        // A negative tag count from the caller is passed on as -1
                                        // for every insert in this pass, instead of the running
                                        // count.
                                        if (curTagCount < 0)
                                            curTstTagsCount = -1;
                                        // The section's XMLNodes collection is fetched only when
                                        // the first match is inserted, and then shared by
                                        // reference with InsertTag for the rest of the pass.
                                        if (tstXmlNodes == null)
                                        {
                                            tstXmlNodes = sectionRange.XMLNodes;
                                        }
                                        _matchList.InsertTag(searchMatch, curStyle.ID, curRuleID,
                                            locBase, locEnd, searchPos, searchLen, strMatchingText,
                                            itemsDiffer ? strSuggestedText : "", documentLevel,
                                            ref tstXmlNodes, ref curTstTagsCount, hasRevisions);
                                    }
                                }
                            }
                        }
                        #endregion

                        // After processing found item (if found), operate in the word characters of the current
                        // word(s) until a word boundary is hit going forward, ie, "!" etc in paren. statement like
                        // (this!)
                        #region process the word
                        // Operate until space detected
                        while ((searchLen < searchText.Length) && // make sure we're not at the end of the string
                            (IsAlphaNumeric(searchText[searchLen]) || 
                            // need to special case for when we have a number, (ie, 200,000) - continue processing if we come
                            // across a comma, or a decimal.  need to special case again for number tenths (ie, 200,000.123)
                            ((searchText[searchLen] == '.' || searchText[searchLen] == ',') && (searchLen + 1) < searchText.Length &&
                            searchText[searchLen + 1] >= '0' && searchText[searchLen + 1] <= '9')))
                            ++searchLen;

                        // If no search keys found in string, move onto the next char.
                        if (searchLen == 0)
                            ++searchLen;
                        #endregion

                        // Go forward until we have to stop again
                        #region search items forward until we hit a word boundary

                        // After processing the word, skip the whitespace that follows it so that
                        // the next search starts at the next non-whitespace character.
                        while (searchLen < searchText.Length)
                        {
                            char curChar = searchText[searchLen];
                            if (curChar != ' ' && curChar != '\r' && curChar != '\n')
                                break;
                            ++searchLen;
                        }
                        // Stop when the end of the text has been reached
                        if (searchLen >= searchText.Length)
                            break;
                        #endregion

                        //Remove the last searched string from the search variable,
                        //keeping the previous character for normalization in the Tst search
                        if (searchLen > 0) prev = searchText[searchLen - 1];
                        searchText = searchText.Substring(searchLen);
                        // searchPos tracks the offset of searchText within the original text.
                        // Capitalization checks and tag positions depend on it staying in step
                        // with each Substring.
                        searchPos += searchLen;
                    }
                }
                catch (Exception ex)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error,
                        "In AnalyzeSection (searching the '\\r' literals): ", ex);
                }
                #endregion

                // Regular Expression and pattern/replace dictionary search.
                StyleRule currentRule = null;
                try
                {
                    Style lastfoundStyle = null;
                    // Iterate all rules in document
                    foreach (StyleRule rule in styleList)
                    {
                        // Only the TST search path uses the shared tags-count reference, so the
                        // insert offset is reset before every rule's own inserts.
                        _matchList.ResetInsertTagOffset();
                        bool curTagFound = false;
                        currentRule = rule;
                        // After a rule with StopCheckingWhenMatched finds something, later rules
                        // of the same parent style are skipped. Rules of one style must therefore
                        // be adjacent in styleList for this to hold.
                        if (lastfoundStyle == null || rule.ParentStyle != lastfoundStyle)
                        {
                            lastfoundStyle = null;
                            if (rule.Type == RuleType.RegularExpression)
                            {
                                foreach (Match m in rule.RegularExpression.Matches(text))
                                {
                                    #region Match m in rule.RegularExpression.Matches(text)
                                    var matchedGuid = Guid.NewGuid();
                                    var curStyle = rule.ParentStyle;
                                    var matchedRuleID = rule.ID;
                                    var documentLevel = (rule.Scope ==
                                        RuleScope.Document);
                                    string origText = text.Substring(m.Index, m.Length);
                                    //Remove '\r' from the end of the tagged string
                                    origText = origText.TrimEnd(new[] { '\r', '\v', ' ' });
                                    string suggestedText = "";
                                    if (!String.IsNullOrEmpty(rule.SuggestionExpression))
                                        suggestedText = m.Result(rule.SuggestionExpression);

                                    // suggested text is not always set
                                    if (origText != suggestedText)
                                    {
                                        _matchList.InsertTag(matchedGuid, curStyle.ID, matchedRuleID,
                                            locBase, locEnd, m.Index, origText.Length,
                                            origText, suggestedText, documentLevel, hasRevisions);
                                        curTagFound = true;
                                    }
                                    #endregion
                                }
                            }
                            else // pattern/replace type - this process is also for pattern/replace GROUP type
                            {
                                var matchedGuid = Guid.NewGuid();
                                var curStyle = rule.ParentStyle;
                                var matchedRuleID = rule.ID;
                                string found = Evaluator.Match(rule.MatchExpression, text);
                                // suggested text is not always used, but retrieve.
                                Dictionary<int, string> suggested = !string.IsNullOrEmpty(rule.SuggestionExpression) ?
                                    Evaluator.Fix(rule.SuggestionExpression, text) : Evaluator.GetFixList();

                                if (found.Length > 0)
                                {
                                    // Example Match String:
                                    // 140,7,152,29,795,7,840,31,967,7,1014,31
                                    // 140,7,152,29
                                    // Semantics: 140 = Match index, 7 = Match length.. etc... (hence divisor= 2)
                                    int matchIndex = 0;
                                    string[] foundItems = found.Split(",".ToCharArray());
                                    for (int i = 0; i < foundItems.Length; i += 2)
                                    {
                                        // find the associated suggestion, if present
                                        string suggestedText = null;
                                        if (suggested.ContainsKey(matchIndex))
                                        {
                                            suggestedText = suggested[matchIndex];
                                        }

                                        // Both numbers index into the analyzed text, not the
                                        // document. InsertTag receives locBase to map them to
                                        // document positions.
                                        var mi = int.Parse(foundItems[i]);
                                        var ml = int.Parse(foundItems[i + 1]);

                                        _matchList.InsertTag(matchedGuid, curStyle.ID,
                                            matchedRuleID, locBase, locEnd, mi, ml,
                                            text.Substring(mi, ml), suggestedText, false, hasRevisions);

                                        // matchIndex counts pairs, not string items, so the Nth
                                        // pair picks up suggestion N from the Fix dictionary. A
                                        // pair with no entry there is tagged with a null
                                        // suggestion.
                                        ++matchIndex;
                                    }
                                    curTagFound = true;
                                }
                            }
                            if (curTagFound && rule.StopCheckingWhenMatched)
                                lastfoundStyle = rule.ParentStyle;
                        }
                    }
                }
                catch (Exception exception)
                {
                    string msg = string.Empty;
                    if (currentRule != null)
                        msg = string.Format(
                            "Collection: {0}; Style: {1} Rule: {2}; Desc: {3}",
                            currentRule.ParentStyle.ParentCollection.Name,
                            currentRule.ParentStyle.Name, currentRule.Order,
                            currentRule.AdditionalDescription);
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "Failed - " + msg, exception);
                }
            }
        }

        /// <summary>
        /// Finds a tag by searching in a direction from the spelling cursor position
        /// </summary>
        /// <param name="searchDirection"></param>
        /// <returns></returns>
        public override object FindNextTagByDirection(SearchDirection searchDirection, Selection curSelection)
        {
            if (curSelection == null) return null;   
            return FindNextTagByDirection(searchDirection, curSelection, _matchList.GetNearestTag);
        }

        /// <summary>
        /// Finds a tag by location
        /// </summary>
        /// <param name="tagLocation"></param>
        /// <returns></returns>
        public override object FindTagByLocation(TagLocation tagLocation)
        {
            try
            {
                XmlNodeTag tag;
                switch (tagLocation)
                {
                    case TagLocation.First:
                        // 0 is passed as the starting position for finding the first tag.
                        tag = _matchList.GetFirstTag(0);
                        break;
                    case TagLocation.Last:
                        tag = _matchList.GetLastTag();
                        break;
                    default:
                        throw new InvalidOperationException(
                            "Unhandled TagLocation Case");

                }
                if (tag == null)
                    StyleGuardTrace.Debug(StyleGuardTraceType.Warning,
                        "ProcessXmlNodeDocument: FindTagByLocation returned null object.", null);
                // Selecting a null tag returns without doing anything, so a missing tag only logs
                // a warning.
                SelectMatchedTag(tag);
                return tag;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: FindTagByLocation - Exception", ex);
            }
            return null;
        }

        /// <summary>
        /// Gets the nearest tag
        /// </summary>
        /// <param name="curRange"></param>
        /// <returns></returns>
        public override object GetAsYouWriteNearestTag(Range curRange)
        {
            int distance = 100;  // start at X distance away for show
            // The midpoint of the current range is used as the search origin, starting at a
            // distance of 100.
            int location = (curRange.Start + curRange.End) / 2;

            // do a bidirectional search, start at X distance and branch out by 50 for each iteration
            // until we find something or are too far away.
            return _matchList.GetNearestTag(location, ref distance, SearchDirection.BackwardAndForward);
        }

        /// <summary>
        /// Gets tag index of passed in word
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public override int GetTagIndex(object tag)
        {
            if (tag == null) return -1;

            try
            {
                ValidateObjectType(tag, typeof(XmlNodeTag));
                var t = (XmlNodeTag)tag;

                // index should be "non-globally tag included" b/c we don't count them.
                // Sets always only from a document level operation.
                return GetTagCount(_matchList.GetTagsInRange(document.Content.Start, t.Range.Start, TagType.SGTag), true);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // A tag deleted since the last lookup only logs a warning and returns -1.
                if (e.Message.Contains("Object has been deleted"))
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Warning,
                        "ProcessXmlNodeDocument: GetTagIndex() ** Warning ** Object was deleted already when this call was made, returning default value (-1)", null);
                }

                else
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error,
                        "ProcessXmlNodeDocument: GetTagIndex() COMException", e);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: GetTagIndex() Exception", e);
            }
            return -1;
        }

        /// <summary>
        /// Gets the nearest tag by location.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="distance"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public override object GetNearestTag(int location,
                                             ref int distance,
                                             SearchDirection direction)
        {
            return _matchList.GetNearestTag(location, ref distance, direction);
        }

        /// <summary>
        /// Make a tag show up as an error
        /// </summary>
        /// <param name="tag"></param>
        public override void ShowUnderline(object tag)
        {
            if (tag == null) return;

            ValidateObjectType(tag, typeof(XmlNodeTag));
            var t = (XmlNodeTag)tag;
            // Converting a global tag to an SGTag makes it show as an error again; tags of other
            // names are left as they are.
            if (t.Name == TagType.SGGlobalTag.ToString())
                t.ConvertTag(TagType.SGTag);
        }

        /// <summary>
        /// Remove a tag from showing up as an error
        /// </summary>
        /// <param name="tag"></param>
        public override void RemoveUnderline(object tag)
        {
            if (tag == null) return;

            ValidateObjectType(tag, typeof(XmlNodeTag));
            var t = (XmlNodeTag)tag;
            if (t.Name == TagType.SGTag.ToString())
                t.ConvertTag(TagType.SGGlobalTag);
        }

        /// <summary>
        /// Rebuilds the document level match list based on what is currently in the document
        ///
        /// Used to be O(DocGlobalTags) + O(XmlNodes)  this is optimized to get rid of the leading
        /// O(DocGlobalTags) and is processed when "dump tags" is called as is all the code for this model
        /// </summary>
        public override void RebuildDocLevelMatchList()
        {
            DateTime t1 = DateTime.Now;

            // Only tags that carry a global attribute are rebuilt here; both tag kinds are
            // selected because either one can be toggled.
            var nodes = document.SelectNodes("(/x:SGTag|/x:SGGlobalTag)[@global]", "xmlns:x=\"http://style-guard.com/StyleGuard.xsd\"", true);
            if (nodes == null) return;
            if (nodes.Count > 0)
            {
                var dictGuids = new Dictionary<string, XmlNodeTag>(256);
                var dictInformationalMatches = new Dictionary<XmlNodeTag, string>(32);
                var dictMatchIdFixups = new Dictionary<string, XmlNodeTag>(64);
                foreach (XMLNode node in nodes)
                {
                    var sgNode = new XmlNodeTag(node);
                    string matchingText = sgNode.GetMatchingText();
                    string suggestedText = sgNode.GetSuggestion();

                    //Dictionary entry logic:
                    if (matchingText.Length > suggestedText.Length)
                    {
                        if (!dictGuids.ContainsKey(matchingText.ToLower()))
                            dictGuids.Add(matchingText.ToLower(), sgNode);
                        continue;
                    }

                    // A tag whose suggestion is already a recorded matching text is hidden. Global
                    // "2" keeps it for informational display; "1" also turns it into a global tag.
                    if (dictGuids.ContainsKey(suggestedText.ToLower()))
                    {
                        //remove from view
                        if (UserSettings.ShowInformational)
                        {
                            sgNode.Global = "2";
                        }
                        else
                        {
                            sgNode.Global = "1";
                            RemoveUnderline(sgNode);
                        }                        
                        continue;
                    }

                    // Informational matches are held back until every longer match has been
                    // recorded, since their visibility depends on the complete dictGuids.
                    if (sgNode.GetRule().IsInformational)
                    {
                        dictInformationalMatches.Add(sgNode, suggestedText);
                        continue;
                    }

                    ShowUnderline(sgNode);
                    // The first tag for each suggestion is kept, and its match ID is later copied
                    // to the recorded node whose text equals that suggestion.
                    if (!dictMatchIdFixups.ContainsKey(suggestedText))
                        dictMatchIdFixups.Add(suggestedText, sgNode);
                }

                //Because of use order, we have to do informational matches last
                foreach (var match in dictInformationalMatches)
                {
                    if (dictGuids.ContainsKey(match.Value.ToLower()))
                        RemoveUnderline(match.Key);
                    else
                        ShowUnderline(match.Key);
                }

                foreach (var match in dictMatchIdFixups)
                {
                    XmlNodeTag mstNode;
                    Guid mstNodeGuid;
                    // The match ID is copied only when it parses as a Guid. Otherwise the recorded
                    // node keeps its own match ID.
                    if (dictGuids.TryGetValue(match.Key.ToLower(), out mstNode) 
                        && Guid.TryParse(match.Value.GetMatchID(), out mstNodeGuid))
                    {
                        mstNode.MatchID = mstNodeGuid;
                    }
                }
            }

            StyleGuardTrace.Log(StyleGuardTraceType.Informational,
                string.Format("RebuildDocLevelMatchList: + document level XML nodes: {0}. time: {1}",
                nodes.Count, DateTime.Now - t1), null);
        }

        /// <summary>
        /// Selects the matched text as given by the StyleGuardTag object
        /// </summary>
        /// <param name="tag">StyleGuardTag object</param>
        public override void SelectMatchedTag(object tag)
        {
            if (tag == null) return;

            ValidateObjectType(tag, typeof(XmlNodeTag));
            var t = (XmlNodeTag)tag;
            t.Range.Select();
            ScrollIntoView(t.Range);
            // Selecting a match also bookmarks all locations sharing its match ID, clearing any
            // earlier SG_ bookmarks.
            BookmarkMatchLocations(t.GetMatchID());
        }

        /// <summary>
        /// Add Document Comment on Tag
        /// </summary>
        /// <param name="matchid">Match ID of the tags to comment on</param>
        /// <param name="moveToNext">Move the insertion point to the next position</param>
        /// <returns></returns>
        /// <remarks>
        /// moveToNext is in here only because the Word Doc version of this method needs to move the
        /// insert point to a new position - or it will cause an exception when we're not looking for
        /// it.
        /// </remarks>
        public override object AddComment(string matchid, bool moveToNext)
        {
            object curCommentRange = null;
            int commentCount = 0;

            try
            {
                foreach (XmlNodeTag tag in _matchList.GetAllTagsByMatchID(matchid))
                {
                    ++commentCount;
                    var node = tag.XmlNode;

                    string suggestion = tag.GetSuggestion();
                    // Tags with a null suggestion get no comment. An empty suggestion gets a
                    // comment that omits the replacement line.
                    if (suggestion != null)
                    {
                        var style = tag.GetStyle();

                        //Create comment message to display
                        object commentMessage = string.Format("Created By StyleGuard:\r\n\r\n");

                        if (suggestion.Length > 0)
                        {
                            commentMessage +=
                                string.Format("Suggestion: Replace <{0}> with <{1}>", tag.GetMatchingText(), suggestion);
                        }
                        commentMessage += string.Format("\r\n\r\n<{0}>\r\n\r\n{1}", style.Name, Util.Strip(style.Description));
                        node.Range.Comments.Add(node.Range, ref commentMessage);
                        // The last node that got a comment is returned, or null if there were
                        // none.
                        curCommentRange = node;

                    }
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error,
                    "ProcessXmlNodeDocument: AddComment - Failed", e);
            }
            return curCommentRange;
        }

        #endregion
    }
}
