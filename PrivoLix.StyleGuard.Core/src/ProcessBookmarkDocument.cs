using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Find = Microsoft.Office.Interop.Word.Find;
using Range = Microsoft.Office.Interop.Word.Range;
using Variant = System.Object;
using Selection = Microsoft.Office.Interop.Word.Selection;
using Word = Microsoft.Office.Interop.Word;
using System.Text.RegularExpressions;

namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// Keeps style-rule matches as hidden Word bookmarks tracked in a MatchListBookmarks list.
    /// Every document edit here keeps that list and the bookmarks in step.
    /// </summary>
    public class ProcessBookmarkDocument : ProcessDocumentBase
    {
        private readonly MatchListBookmarks _matchList;

        private ProcessBookmarkDocument()
        {}

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="doc">The Document to Process.</param>
        public ProcessBookmarkDocument(Word.Document doc)
            : base(doc)
        {
            _matchList = new MatchListBookmarks(doc);
        }

        /// <summary>
        /// A count of the number of bookmark IDs that doc processing would assign to the document if it were to analyize the entire document.
        /// </summary>
        /// <param name="sgTags"></param>
        /// <param name="sgTagsOnly">If true, only counts SG Tags and ignored SG Terms. If false, counts ALL tags, including 
        /// IgnoreIndicator, InformationalIndicator, HyperLinkIndicator, HyperlinkDeleteError, HyperlinkInsertError, and ErrorIndicator.
        /// Or it can return 1 if there is a global info notice.</param>
        /// <returns></returns>
        public override int GetTagCount(Variant sgTags, bool sgTagsOnly = false)
        {
            // A null or non-BookmarkTags argument returns 0. The type failure is logged rather
            // than thrown.
            if (sgTags == null) { return 0; }

            try
            {
                ValidateObjectType(sgTags, typeof(BookmarkTags));

                return ((BookmarkTags)sgTags).GetTagCount(sgTagsOnly);
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In ProcessBookmarkDocument: GetTagCount() - Exception: ", e);
            }

            return 0;
        }

        /// <summary>
        /// Returns the SGTag for a given Word Field. Returns null if not found.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public override IStyleGuardTag GetTag(Variant node)
        {
            if (node == null) { return null; }
            try
            {
                // A non-Bookmark node fails the cast and is logged, and null is returned.
                var bookmark = (Word.Bookmark)node;
                var tag = _matchList.BookmarkTags.GetBookmarkTagByBookmarkName(bookmark);
                return tag;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: GetTag - Failed with Exception.", ex);
            }
            return null;
        }

        /// <summary>
        /// Gets all of the SGStyleTags by a given RuleID
        /// </summary>
        /// <param name="ruleID"></param>
        /// <returns></returns>
        public override IList<object> GetTagsByRuleID(string ruleID)
        {
            var taglist = new List<object>();

            // A blank rule ID returns an empty list, never null.
            if (string.IsNullOrWhiteSpace(ruleID))
            {
                return taglist;
            }

            var tags = _matchList.GetAllTagsByRuleID(ruleID);
            //Why return a generic version of tags? because its a list of BookmarkTags which can't be cast directly to a list of objects... no prob, let LINQ do it for us..
            taglist.AddRange(tags.Cast<object>());

            return taglist;
        }

        /// <summary>
        /// Returns the SGStyleTags by a given Match ID.
        /// </summary>
        /// <param name="matchID"></param>
        /// <returns></returns>
        public override IList<object> GetTagsByMatchID(string matchID)
        {
            var taglist = new List<object>();

            if (String.IsNullOrWhiteSpace(matchID)) { return taglist; }

            var tags = _matchList.GetAllTagsByMatchID(matchID);
            //Why return a generic version of tags? because its a list of BookmarkTags which can't be cast directly to a list of objects... no prob, let LINQ do it for us..
            taglist.AddRange(tags.Cast<object>());
            return taglist;
        }

        /// <summary>
        /// Gets the match ID of a given SG Tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public override string GetTagMatchID(Variant tag)
        {
            try
            {
                if (tag != null)
                {
                    ValidateObjectType(tag, typeof(Word.Bookmark), true);
                    var doctag = _matchList.BookmarkTags.GetBookmarkTagByBookmarkName((Word.Bookmark)tag);

                    // An unknown bookmark yields an empty string, the same as a null tag or a
                    // failure.
                    var matchid = doctag != null ? doctag.MatchID.ToString() : string.Empty;

                    return matchid;
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: GetTagMatchID - Failed.", ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Get the first SGTag with the given matchid.
        /// </summary>
        /// <param name="matchID"></param>
        /// <returns></returns>
        public override Variant GetTagByMatchID(string matchID)
        {
            //Null test on the matchid param ~ returns null.
            //Don't want NRE's getting thrown here or downstream....
            if (String.IsNullOrWhiteSpace(matchID))
            {
                return null;
            }

            //We've got SG Matchids... this returns a colletion of bookmarktags that have this id.
            var bmtTags = _matchList.GetAllTagsByMatchID(matchID);
            // Only the first tag of the match is returned. A null or empty result returns null.
            return bmtTags == null || bmtTags.Count == 0 ? null : bmtTags[0];
        }

        /// <summary>
        /// If a tag was previously flagged as informational, and the text does not match the highlight text, 
        /// the flag must be removed and the ProcessBookmarkDocument for context re-processes the text.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="docStart"></param>
        /// <param name="docEnd"></param>
        /// <param name="modifiedTags"></param>
        public override void AnalyzeExistingTagsForRange(ref int start,
                                                        ref int end,
                                                        ref int docStart,
                                                        ref int docEnd,
                                                        out IList<object> modifiedTags,
                                                        out int preRangeTagCount)
        {
            modifiedTags = new List<object>();
            preRangeTagCount = 0;
            //Important to turn off "hidden" bookmarks in order to properly look at the bookmarks in the document...
            _matchList.EnableShowHiddenBookmarks(false);

            try
            {
                // The check range starts up to 10 characters before start and never below 0, and
                // it ends at most at the content end. start = 25 checks from 15; start = 4 checks
                // from 0.
                var tmpStart = start - 10 > 0 ? start - 10 : 0;
                var tmpEnd = end < document.Content.End ? end : document.Content.End;
                Range checkRange = document.Range(tmpStart, tmpEnd);

                foreach (Word.Bookmark item in checkRange.Bookmarks)
                {
                    var removeFlag = false;
                    
                    var tag = (BookmarkTag)GetTag(item);
                    if (tag != null)
                    {
                        var bookmarkRange = item.Range;
                        //when we add a tag to document text the tag start is right where the text begins.
                        //we need to find out if the start of the tag is just at the end of our anticipate rule start
                        //and also flag the tag for removal and reprocessing if there is text between the tag start and the anticipated rule start.
                        if (bookmarkRange.Text != tag.GetMatchingText() || bookmarkRange.End == start)
                        {
                            modifiedTags.Add(tag);
                            removeFlag = true;
                        }

                        // For a bookmark that ends exactly at start, the single character just
                        // after it loses any tag formatting, because typing at that point can
                        // inherit the tag's underline.
                        if (bookmarkRange.Start < start && bookmarkRange.End == start)
                        {
                            var r = bookmarkRange.Duplicate;
                            r.Start = bookmarkRange.End;
                            r.End = bookmarkRange.End + 1;
                            _matchList.RemoveBookmarkFormatting(r, false, false);
                            // A tag already added above is not added twice.
                            if (!removeFlag) { modifiedTags.Add(tag); }
                        }
                    }
                }

                // Stray tag underlines left after edits are cleared within the same widened range.
                ValidateModifiedRange(checkRange);
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: GetModifiedTags() Exception", e);
            }
            finally
            {
                //re-enable showing hidden bookmarks..
                _matchList.EnableShowHiddenBookmarks(true);
            }
        }

        /// <summary>
        /// Deletes a single bookmark tag from the document..
        /// </summary>
        /// <param name="tags"></param>
        public override void DeleteTags(IList<object> tags)
        {
            if (tags == null) { return; }

            // Track changes is switched off only if it was on, so tag removal is not recorded as
            // revisions. The finally restores the views even if a cast or delete throws.
            Boolean trkChanges = document.TrackRevisions;
            var oldScreenUpdating = -1;
            var oldTrackChanges = -1;
            try
            {
                if (trkChanges)
                {
                    Util.TemporaryDisableTrackChanges(document, out oldScreenUpdating, out oldTrackChanges);
                }
                foreach (var item in tags)
                {
                    // Every item must be a BookmarkTag. Any other object throws, and the tags
                    // already handled stay deleted.
                    var tag = (BookmarkTag)item;
                    tag.Delete();
                    _matchList.BookmarkTags.Remove(tag);
                }
            }
            finally
            {
                if (trkChanges)
                {
                    Util.ReenableTemporaryTrackChanges(document, oldScreenUpdating, oldTrackChanges);
                }
            }
        }

        /// <summary>
        /// Gets a count for the errors in the document based on the bookmark
        /// </summary>
        /// <returns></returns>
        public override int GetErrorCount()
        {
            return _GetErrorCount();
        }

        /// <summary>
        /// Only SGTags are counted, and global and informational tags are excluded.
        /// GetTotalCurrentTagCount returns this same number.
        /// </summary>
        private int _GetErrorCount()
        {
            return
                (from item in _matchList.BookmarkTags
                 where item.Type.Equals(TagType.SGTag)
                 select item).Count();
        }

        /// <summary>
        /// Returns a count of the total number of tags currently in the document.
        /// </summary>
        /// <returns></returns>
        public override int GetTotalCurrentTagCount()
        {
            return _GetErrorCount();
        }

        /// <summary>
        /// Applies the StyleGuard match the the user's clicked on.
        /// </summary>
        /// <param name="matchID"></param>
        public override void ApplyMatch(string matchID, out Variant matchedTag, out IList<Variant> deletedTags)
        {
            matchedTag = null;
            deletedTags = null;
            if (String.IsNullOrWhiteSpace(matchID))
            {
                return;
            }

            try
            {
                var tags = _matchList.GetAllTagsByMatchID(matchID);
                if (tags.Count > 0)
                {
                    //removed deleted SG tags from the original list..
                    deletedTags = new List<object>(tags.Count);
                    foreach (var tag in tags)
                    {
                        deletedTags.Add(tag);
                        //If the current range start is the same as the current tag range start, flag the return tag to update the revision bar...
                        if (this.CurMatchRangeStart == tag.Range.Start) { matchedTag = tag; }
                    }

                    //by pasing the base class's version of the alltags collection, the base class modifies the doc only. It doesnt remove the items from the 
                    //list as we are enumerating through it
                    ApplyMatchToTags(tags, matchedTag, true, true);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: ApplyMatch - Failed", e);
            }
        }

        /// <summary>
        /// Applies the given match to the document for all instances.
        /// </summary>
        /// <param name="matchID"></param>
        public override void ApplyMatchAll(string matchID, out Variant matchedTag, out IList<Variant> deletedTags)
        {
            matchedTag = null;
            deletedTags = null;
            if (String.IsNullOrWhiteSpace(matchID)) { return; }

            try
            {
                var tagsGroup = _matchList.GetAllTagsByMatchID(matchID);

                deletedTags = new List<object>(tagsGroup.Count);
                // For each rule of the match's tags, every tag of that rule is applied once.
                foreach (var tag in tagsGroup.GroupBy(t => t.GetRuleID()).Select(group => group.First()))
                {
                    var ruleID = tag.GetRule().ID.ToString();

                    var tagsInGroups = _matchList.GetAllTagsByRuleID(ruleID);
                    foreach (var tagInGroup in tagsInGroups)
                    {
                        //If the current doc range start is the same as the tag range start, return it to update the revision bar.
                        if (this.CurMatchRangeStart == tagInGroup.Range.Start) { matchedTag = tagInGroup; }
                        deletedTags.Add(tagInGroup);
                    }

                    // matchedTag may carry over from an earlier rule group when the current group
                    // has no tag at the cursor.
                    ApplyMatchToTags(tagsInGroups, matchedTag, true, false);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: ApplyMatchAll - Failed", e);
            }
        }

        /// <summary>
        /// Applies each tag's suggestion to its range. The document is edited only; the caller removes the tags.
        /// </summary>
        protected override void ApplyMatchToTags(Variant tags, Variant curMatchTag, bool moveToEndOfWord, bool updateLastDocumentText)
        {
            try
            {
                var curBmt = (BookmarkTag)curMatchTag;
                foreach (var tag in (BookmarkTags)tags)
                {
                    var r = tag.Range;
                    var suggestion = tag.GetSuggestion();
                    if (!string.IsNullOrWhiteSpace(suggestion))
                    {
                        ApplySuggestionToRange(suggestion, r);
                        if (curBmt != null && curBmt.Range.Start == tag.Range.Start && moveToEndOfWord)
                        {
                            r.End = r.Start + suggestion.Length;
                            r.Select();
                        }
                        IncrementUndoItemsDelegate(document, 1, updateLastDocumentText);
                    }
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: ApplyMatchToTags - Failed", e);
            }
        }

        /// <summary>
        /// Based on tag id, applies an IGNORE REGEX to the rule for the session
        /// </summary>
        /// <param name="matchid"></param>
        /// <param name="ignoredStyleRule"></param>
        /// <param name="resetContextMenu"></param>
        /// <returns></returns>
        public override int IgnoreMatch(string matchid, out StyleRule ignoredStyleRule, out bool resetContextMenu)
        {
            var trkChanges = document.TrackRevisions;
            var oldScreenUpdating = -1;
            var oldTrackChanges = -1;
            ignoredStyleRule = null;
            resetContextMenu = false;
            var deletedTagsCount = 0;
            try
            {
                if (trkChanges)
                {
                    Util.TemporaryDisableTrackChanges(document, out oldScreenUpdating, out oldTrackChanges);
                }

                // The rule comes from the first tag only, and the return value counts that rule's
                // tags. An empty group returns 0 and leaves ignoredStyleRule null.
                var tagGroup = _matchList.GetAllTagsByMatchID(matchid);
                if (tagGroup.Count > 0)
                {
                    var rule = tagGroup[0].GetRule();

                    ignoredStyleRule = rule;

                    // The rule is flagged ignored and taken out of the search dictionary before
                    // its tags go, so the next rebuild will not tag it again.
                    rule.Ignored = true;

                    Dictionary.RemoveStyleEntry(rule);

                    var tagsInRule = _matchList.GetAllTagsByRuleID(rule.ID.ToString());

                    //If ignoring the rule causes the current cursor position to change,
                    //set resetContextMenu = true so the Revision bar gets reset to match not found..
                    foreach (var tag in tagsInRule)
                    {
                        // The context menu is reset only when a removed tag covers exactly the
                        // current match range.
                        if (tag.Range.Start == this.CurMatchRangeStart && tag.Range.End == this.CurMatchRangeEnd)
                        {
                            resetContextMenu = true;
                            break;
                        }
                    }

                    deletedTagsCount = tagsInRule.Count;

                    foreach (var tag in tagsInRule)
                    {
                        _matchList.BookmarkTags.DeleteTag(tag);
                    }

                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: IgnoreMatch Failed", e);
            }
            finally
            {
                if (trkChanges)
                {
                    Util.ReenableTemporaryTrackChanges(document, oldScreenUpdating, oldTrackChanges);
                }
            }

            return deletedTagsCount;
        }

        /// <summary>
        /// Gets stats for all the Style Guard Tags combining any tags that are both informational and errors..
        /// </summary>
        /// <param name="matchCount"></param>
        /// <param name="dictionaryFixes"></param>
        /// <param name="dictionaryMatches"></param>
        public override void GetTaggingStatistics(ref int matchCount, ref Dictionary<StyleCategory, int> dictionaryFixes, ref Dictionary<StyleCategory, int> dictionaryMatches)
        {
            // The count starts from every tracked tag. Global tags are subtracted in the loop
            // below.
            matchCount = _matchList.Count();
            if (matchCount <= 0) { return; }

            //this isn't an option when not showing color informational tags...
            if (!UserSettings.ShowInformational)
            {
                matchCount = GetErrorCount();
                return;
            }

            
            var tags = _matchList.GetAllTags();
            foreach (var item in tags)
            {
                var curStyle = item.GetStyle();
                var rule = item.GetRule();
                if (item.Type == TagType.SGGlobalTag)
                {
                    matchCount = matchCount - 1;
                    continue;
                }

                if (rule == null || curStyle == null) { continue; }

                // Informational rules are counted as matches per category, and all others as
                // fixes. Tags without a rule or style are skipped but still counted in matchCount.
                if (rule.IsInformational && UserSettings.ShowInformational)
                {
                    if (dictionaryMatches.ContainsKey(curStyle.Category))
                    {
                        dictionaryMatches[curStyle.Category] = dictionaryMatches[curStyle.Category] + 1;
                    }
                    else
                    {
                        dictionaryMatches.Add(curStyle.Category, 1);
                    }
                }
                else
                {
                    if (dictionaryFixes.ContainsKey(curStyle.Category))
                    {
                        dictionaryFixes[curStyle.Category] = dictionaryFixes[curStyle.Category] + 1;
                    }
                    else
                    {
                        dictionaryFixes.Add(curStyle.Category, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all the tags with a given rule id from both the BookmarkTags list and the doc as well.
        /// </summary>
        /// <param name="ruleid"></param>
        public override void RemoveTagsByRuleID(string ruleid)
        {
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, string.Format("ProcessBookmarkDocukment: RemoveTagsByRuleID called with ruleID == {0}", String.IsNullOrWhiteSpace(ruleid) ? "NA" : ruleid));

            try
            {
                // A blank or unknown rule ID removes nothing. The ID is only logged as "NA" when
                // blank.
                var tags = _matchList.GetAllTagsByRuleID(ruleid);
                if (tags != null)
                {
                    foreach (var tag in tags)
                    {
                        _matchList.BookmarkTags.DeleteTag(tag);
                    }
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In RemoveTagsByRuleID: Exception", e);
            }
        }

        /// <summary>
        /// Called from IgnoreTags to remove all the Bookmark markup that SG embeds into the documents.
        /// </summary>
        public override void RemoveAllDocumentNodes()
        {
            try
            {
                //Important.. In order to find the bookmarks in af iven range
                //Need to set hidden bookmarks to false so document.Bookmarks does not return hidden bookmarks.
                _matchList.EnableShowHiddenBookmarks(false);
                // Only bookmarks named with the "_SG_" prefix are collected. They are copied into
                // a list first, so deleting them does not alter the collection being enumerated.
                var nodes = document.Bookmarks.Cast<Microsoft.Office.Interop.Word.Bookmark>().Where(bm => bm.Name.StartsWith("_SG_")).ToList();
                if (nodes.Count > 0)
                {
                    int oldScreenUpdating = -1;
                    int oldTrackChanges = -1;
                    try
                    {
                        Util.TemporaryDisableTrackChanges(document, out oldScreenUpdating, out oldTrackChanges);
                        //Working with collections sucks.. the Bookmark object is a COM Object that represents the
                        //location in the document that contains the bookmark.
                        //During a foreach loop, when a Bookmark Object is deleted, the item.Range.Select() operation will
                        //cause an exception and undo the delete and attempt to Find the bookmark... causes an exception
                        foreach (Word.Bookmark node in nodes)
                        {
                            try
                            {
                                    // A failed delete is logged, and the remaining bookmarks are
                                    // still processed.
                                    node.Delete();
                            }
                            catch (Exception e)
                            {
                                StyleGuardTrace.Log(StyleGuardTraceType.Warning, "ProcessBookmarkDocument: RemoveAllDocumentNodes() - node deletion failed.", e);
                                //May throw if the item range is empty, ignore the exception on purpose..
                            }
                        }

                    }
                    finally
                    {
                        Util.ReenableTemporaryTrackChanges(document, oldScreenUpdating, oldTrackChanges);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException comex)
            {
                //Sometimes the following exception is thrown, but is actually harmless...
                //"Object has been deleted. The parameter is incorrect: Set rng = nod.Range"
                //  This can be ignored. Called when "Remove All Tags" is clicked, but no
                //  SG Bookmark nodes are in the document.
                if (!comex.Message.Contains("Object has been deleted"))
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Informational, "ProcessBookmarkDocument: RemoveAllDocumentNodes() COM Exception:",
                        comex);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: RemoveAllDocumentNodes() Exception:",
                        e);
            }

            //Don't forget to enable showing hidden bookmarks again
            _matchList.EnableShowHiddenBookmarks(true);
        }

        /// <summary>
        /// Called from IgnoreTags to remove ALL SG markup from the document (xml and bookmarks).
        /// </summary>
        /// <param name="onSave">If true, remove bookmarks and tagging, but leave underlines..</param>
        public override bool RemoveAllTags(bool onSave = false)
        {
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, string.Format("ProcessBookmarkDocument: RemoveAllTags invoked, onSave = {0}", onSave));

            var success = false;
            var oldScreenUpdating = -1;
            var oldTrackChanges = -1;
            try
            {
                // Track changes is switched off unconditionally here. The finally restores the
                // saved views on every path.
                Util.TemporaryDisableTrackChanges(document, out oldScreenUpdating, out oldTrackChanges);

                var allTags = _matchList.GetAllTags();

                if (allTags.Count > 0)
                {
                    // On save, tags only get their original formatting back, so bookmarks and
                    // tracking stay in place.
                    if (onSave)
                    {
                        foreach (var tg in allTags)
                        {
                            tg.RestoreFormatting(tg.Range);
                        }
                    }
                    else
                    {
                        //You can't enumerate a list and remove its items at the same time, thus creat a new list...
                        foreach (var tg in new BookmarkTags(allTags))
                        {
                            _matchList.BookmarkTags.DeleteTag(tg);
                        }

                        if (_matchList.BookmarkTags.Count != 0)
                        {
                            // Throwing here skips the node and formatting cleanup, and the method
                            // returns false.
                            throw (new Exception("** WARNING ** Not all the bookmark tags objects in the tracking collection were deleted!"));
                        }
                    }
                }

                //delete xml nodes in the document..
                if (!onSave)
                {
                    RemoveAllDocumentNodes();
                }
                // Leftover tag formatting is cleared over the whole document in both modes.
                _matchList.RemoveBookmarkFormatting(document.Content, true, true);

                success = true;
            }
            catch (System.Runtime.InteropServices.COMException comex)
            {
                //strange things were happening trying to retrieve the different tags to remove, resulting in some NRE's being thrown..
                //all that should be required is that document.Content is valid to be able to call this function and cleanup after a conversion to remove
                //SG content from the document...
                if (comex.Message.Contains("Object has been deleted"))
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Warning, "ProcessBookmarkDocument: RemoveAllTags() ** Warning ** Bookmarks/Content was deleted already.");
                }
                else
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: RemoveAllTags - COMException:", comex);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: RemoveAllTags - Exception", e);
            }
            finally
            {
                Util.ReenableTemporaryTrackChanges(document, oldScreenUpdating, oldTrackChanges);
            }
            return success;
        }

        /// <summary>
        /// Restores underline formatting to all SGTags in the document when the revision bar is closed.
        /// </summary>
        public override void RestoreAllTags()
        {
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, "ProcessBookmarkDocument: In RestoreAllTags()");
            foreach (var tag in _matchList.BookmarkTags)
            {
                try
                {
                    // Only SGTags get their fonts and underline back. Global and other tags stay
                    // plain. A failure on one tag does not stop the rest.
                    if (tag.Type == TagType.SGTag)
                    {
                        tag.SetFormattingFonts(tag.Bookmark.Range.Font);
                        tag.Bookmark.Range.Font.Underline = tag.FontUnderline;
                        tag.Bookmark.Range.Font.UnderlineColor = tag.FontUnderlineColor;
                    }
                }
                catch (Exception e)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Warning, "ProcessBookmarkDocument: RestoreAllTags() - Error setting formatting. Exception: ", e);
                }
            }
            return;
        }

        /// <summary>
        /// Removes the bookmark and nodes in the given range, (if any).
        /// Only removes those bookmarks IDs that have been designated as "TAGS"
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        private void RemoveTagsInRange(int start, int end)
        {
            try
            {
                Range doc = document.Range(start, end);
                // All SG tag types in the range are deleted, through DeleteTags, so track changes
                // is suspended for the deletion.
                var bookmarkTags = GetBookmarkTagsInRange(doc, TagType.SGAnyTag);
                var list = bookmarkTags.ToList<object>();
                if (list.Count > 0) { DeleteTags(list); }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In ProcessBookmarkDocument/ProcessRange: RemoveTagsInRange Failed", e);
            }
        }

        /// <summary>
        /// This method adds the SG Bookmark Tag markup to a given word range as well as the document wide tags.
        /// Called from:
        ///     -  DocBackgroundProcessor (ProcessDocument())
        ///     -  ProcessBookmarkDocument (AnalyzeSection())
        /// </summary>
        /// <param name="range">The document range to process in.</param>
        /// <param name="rangeText">The text of the range.</param>
        public override void ProcessRange(ref Range range, ref string rangeText, int preRangeTagCount, bool hasRevisions)
        {
            try
            {
                // Empty text and a lone paragraph mark have nothing to check, so the section is
                // skipped.
                if (!String.IsNullOrEmpty(rangeText) && rangeText != "\r")
                {
                    //this returns a "cleaned up" copy of the text range..
                    //Replaces any links, and comments with white space so that proper
                    //adjustments to location can be made for insertion..
                    var newText = Util.GetRangeText(document, range, false, hasRevisions);

                    // A length difference between Word's range text and the cleaned text means
                    // comments or hyperlinks changed the character count. Placeholder characters
                    // are inserted so that offsets in newText line up with document positions.
                    if (newText.Length != rangeText.Length)
                    {
                        //Clean up for block quote text inside Hyperlinks and Text inside comments
                        //which leaves the marker tokens which mess up the text processing..
                        if (range.Comments.Count > 0)
                        {
                            foreach (Word.Comment comment in range.Comments)
                            {
                                var index = comment.Scope.Start - range.Start;
                                newText = newText.Insert(index, "\u0007");
                            }
                        }

                        var hyperMatches = ProcessDocumentBase.IsHyperlinkRegex.Matches(rangeText);
                        foreach (Match m in hyperMatches)
                        {
                            // Each hyperlink match is padded with m.Length + 1 placeholder
                            // characters at its index in the original text. A match of length 10
                            // at index 7 inserts 11 characters at 7. A failed insert is logged,
                            // and processing continues with the remaining links.
                            var length = m.Length + 1;
                            var index = m.Index;

                            var markerToken = new StringBuilder();
                            markerToken.Append('\u0007', length);

                            try
                            {
                                newText = newText.Insert(index, markerToken.ToString());
                            }
                            catch (Exception e2)
                            {
                                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Insert text operation failed.", e2);
                            }
                        }
                    }

                    // The analysis sees the padded text, but it is still anchored at range.Start,
                    // so match offsets map to document positions.
                    AnalyzeSection(newText, range.Start, range.End, RuleScope.Section, range, preRangeTagCount, hasRevisions);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In ProcessBookmarkDocument: ProcessRange Failed", e);
            }
        }

        /// <summary>
        /// This method adds the tags and bookmarks for a given text section in the document.
        ///    Function is Called from:
        ///    -  DocBackgroundProcessor -> ProcessDocument
        ///    -  ProcessBookmarkDocument -> ProcessRange -> Above (on the cleaned up newText version of text)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="locBase"></param>
        /// <param name="locEnd"></param>
        /// <param name="scope"></param>
        /// <param name="sectionRange"></param>
        public override void AnalyzeSection(string text, int locBase, int locEnd, RuleScope scope, Range sectionRange, int curTagCount, bool hasRevisions)
        {
            try
            {
                //Don't let the MS Word engine see the hidden bookmarks...
                _matchList.EnableShowHiddenBookmarks(false);

                //Rebuild the TST Dictionaries based on current rules...
                Dictionary.BuildSearchDictionary();

                _matchList.ResetInsertTagOffset();

                Tst.TstDictionary tstDictionary = Dictionary.TstDictSection;

                var rules = (scope == RuleScope.Section) ? Dictionary.StyleSectionRules : Dictionary.StyleDocumentRules;

                //Adds tags to explicit subject verb and other general misc document style items..
                if (scope == RuleScope.Section)
                {
                    StyleRule currentRule = null;
                    try
                    {
                        var outText = string.Copy(text);
                        var textPos = 0;
                        var textDelimiter = '\0';
                        var lastTextPos = textPos;
                        var showInformational = UserSettings.ShowInformational;
                        var tst_start = sectionRange.Start;
                        int tag_start = -1;
                        int info_start = -1;
                        // The loop walks the text one token at a time, and textPos always holds
                        // the offset of outText's first character within text. The TST lookup is
                        // tried at every token start, with textDelimiter set to the last character
                        // consumed before that token.
                        while (0 < outText.Length)
                        {
                            var entry = tstDictionary.Find(outText, textDelimiter, true);

                            var termLenght = 0;
                            if (entry != null)
                            {
                                StyleRule rule = (StyleRule)entry.Value;

                                termLenght = entry.Key.Length;

                                var processRule = false;
                                IStyleGuardTag bmt_prev = null;
                                IStyleGuardTag bmt_next = null;
                                // A dictionary entry holds a chain of rules for the same term
                                // through Next. Every rule in the chain is tried against the same
                                // matched text.
                                while (rule != null)
                                {
                                    var style = rule.ParentStyle;
                                    if (style.Category != StyleCategory.Ignore_Terms)
                                    {
                                        var id = System.Guid.NewGuid();
                                        var ruleID = rule.ID;
                                        var styleRule = style.Rules[ruleID];

                                        var termText = outText.Substring(0, termLenght);
                                        var suggestion = styleRule.SuggestionExpression;

                                        // A plain difference between the text and the suggestion
                                        // counts as a match. An IgnoreCase rule still does not
                                        // match when the text is all upper case and equals the
                                        // suggestion apart from case, so "USA" against "usa" is
                                        // not flagged. In that case no suggestion is offered
                                        // either.
                                        var matchFound = termText != suggestion;
                                        if (styleRule.IgnoreCase && termText.ToUpper() == termText && termText.ToUpper() == suggestion.ToUpper())
                                        {
                                            matchFound = false;
                                            suggestion = null;
                                        }
                                    
                                        // Informational hits are tagged only when the user shows
                                        // them and the rule is ErrorAndInformational. Otherwise
                                        // only real differences are tagged.
                                        if (matchFound || (showInformational && styleRule.Category == RuleCategory.ErrorAndInformational)) //Ignore Informationals while in editing...
                                        {
                                            processRule = true;
                                            //If we are adjusting case, do not change case due to insert methods. (This is where special logic around case is found).
                                            if (suggestion != null && termText[0] == char.ToUpper(termText[0]) && !string.IsNullOrWhiteSpace(text) && !String.IsNullOrEmpty(suggestion) && suggestion.Length > 1)
                                            {
                                                var startOfSentence = true;
                                                if (textPos != 0)
                                                {
                                                    var cChar = text[textPos - 1];
                                                    // The term counts as a sentence start when it is at
                                                    // offset 0, or when the preceding character is CR,
                                                    // an opening quote, '[' or '('. It also counts after
                                                    // a space preceded by one of . ! ? ; :, and after a
                                                    // closing quote preceded by one of . ! ? ;. For
                                                    // example, in "end. Foo" the term "Foo" at offset 5
                                                    // sees ' ' at 4 and '.' at 3, so it is a sentence
                                                    // start.
                                                    if (cChar != '\r' && cChar != '“' && cChar != '"' && cChar != '[' && cChar != '('
                                                        && (cChar != ' ' || textPos < 2 || ".!?;:".IndexOf(text[textPos - 2]) == -1)
                                                        && (textPos < 3 || (text[textPos - 2] != '"' && text[textPos - 2] != '”') || ".!?;".IndexOf(text[textPos - 3]) == -1))
                                                    {
                                                        startOfSentence = false;
                                                    }
                                                }

                                                if (startOfSentence)
                                                {
                                                    //Smart case: capitalize the suggestion at the start of a sentence..
                                                    suggestion = String.Concat(Char.ToUpper(suggestion[0]).ToString(), suggestion.Substring(1));
                                                    if (suggestion == termText) { processRule = false; }
                                                }
                                            }

                                            if (processRule)
                                            {
                                                var documentRule = (styleRule.Scope == RuleScope.Document);

                                                // Only a real match carries the suggestion. An
                                                // informational-only tag is inserted with an empty
                                                // suggestion. tag_start and info_start come back as
                                                // document positions used for stale-tag removal
                                                // below.
                                                bmt_next = _matchList.InsertTag(id, style.ID, ruleID, locBase, locEnd, textPos, termLenght, termText, matchFound ? suggestion : "", documentRule, out tag_start, out info_start, hasRevisions);

                                                // Tags created for the same term by successive rules
                                                // in the chain are linked both ways. The earlier tag
                                                // takes the later tag's Name.
                                                if (bmt_next != null && bmt_prev != null)
                                                {
                                                    bmt_next.Prev = bmt_prev;
                                                    bmt_prev.Next = bmt_next;
                                                    bmt_prev.Name = bmt_next.Name;
                                                }
                                                bmt_prev = bmt_next;
                                            }
                                        }
                                    }
                                    
                                    rule = rule.Next;
                                }

                                if (processRule)
                                {
                                    //Remove stale tags between the last processed term and this one..
                                    if (lastTextPos != textPos && tag_start > tst_start)
                                    {
                                        RemoveTagsInRange(tst_start, tag_start);
                                    }
                                    // lastTextPos points just past the matched term. The check
                                    // after the loop uses it to decide whether anything trailed
                                    // the last match.
                                    lastTextPos = textPos + termLenght;
                                    // tst_start moves forward only when InsertTag reports a
                                    // non-negative info_start. Otherwise the next stale range is
                                    // still measured from the earlier start.
                                    if (info_start >= 0) { tst_start = info_start; }
                                }
                            }

                            //Skip Alpha Chars
                            while (termLenght < outText.Length &&
                                (ProcessDocumentBase.IsAlphaNumeric(outText[termLenght])
                                || ((outText[termLenght] == '.' || outText[termLenght] == ',')
                                    && (termLenght + 1 < outText.Length && outText[termLenght + 1] >= '0' && outText[termLenght + 1] <= '9'))))
                            {
                                termLenght++;
                            }

                            //If we didn't move advance any character, move to first non-printing
                            if (termLenght == 0) { termLenght++; }

                            // Spaces, CR and LF after the token are consumed with it, so the next
                            // lookup starts at the next printable character.
                            while (outText.Length > termLenght && " \r\n".Contains(outText[termLenght]))
                            {
                                termLenght++;
                            }

                            // Reaching the end of outText exits here, so the Substring below never
                            // gets an offset past the string.
                            if (termLenght >= outText.Length) { break; }
                             
                            // The last character consumed becomes the delimiter passed to the next
                            // Find call. After "word " that is ' '.
                            if (termLenght > 0) { textDelimiter = outText[termLenght - 1]; }

                            outText = outText.Substring(termLenght);
                            textPos += termLenght;
                        }

                        //Check if we need to remove the last tag...
                        var removeTop = text[text.Length - 1] == '\r' ? 1 : 0;
                        if (text[0] == '\uF0FC') { ++removeTop; } //Also bypass comment indicators...
                        if (lastTextPos < text.Length - removeTop)
                        {
                            RemoveTagsInRange(tst_start, sectionRange.End);
                        }
                    }
                    catch(Exception ex)
                    {
                        StyleGuardTrace.Log(StyleGuardTraceType.Error, "In AnalyzeSection (searching the '\\r' literals): ", ex);
                    }

                    currentRule = null;
                    try
                    {
                        Style curStyle = null;
                        foreach (var rule in rules)
                        {
                            // The insert offset is reset before each rule, because each rule
                            // reports match positions relative to the original text.
                            _matchList.ResetInsertTagOffset();
                            var processed = false;

                            currentRule = rule;
                            // curStyle is set only after a StopCheckingWhenMatched rule has
                            // matched. Later rules with the same ParentStyle are then skipped,
                            // until a rule from another style clears it again.
                            if (curStyle == null || rule.ParentStyle != curStyle)
                            {
                                curStyle = null;
                                if (rule.Type == RuleType.RegularExpression)
                                {
                                    foreach (Match m in rule.RegularExpression.Matches(text))
                                    {
                                        var id = System.Guid.NewGuid();
                                        var style = rule.ParentStyle;
                                        var ruleID = rule.ID;
                                        bool isdocrule = rule.Scope == RuleScope.Document;
                                        String matchstr = text.Substring(m.Index, m.Length);
                                        // Trailing CR (13), vertical tab (11) and spaces are
                                        // trimmed from the match. The tag length comes from the
                                        // trimmed string, while m.Index is still the start.
                                        matchstr = matchstr.TrimEnd(new Char[] { Convert.ToChar(13), Convert.ToChar(11), ' ' });

                                        string suggstr;

                                        // The suggestion is the regex Result substitution of the
                                        // rule's SuggestionExpression, so group references in it
                                        // are filled from this match.
                                        if (!String.IsNullOrEmpty(rule.SuggestionExpression))
                                            suggstr = m.Result(rule.SuggestionExpression);
                                        else
                                            suggstr = "";

                                        // only insert the tag if there is a string to display
                                        if (matchstr != suggstr)
                                        {
                                            _matchList.InsertTag(id, style.ID, ruleID, locBase, locEnd,
                                                m.Index, matchstr.Length, matchstr, suggstr, isdocrule, hasRevisions);
                                            processed = true;
                                        }
                                    }
                                }
                                else
                                {
                                    var id = System.Guid.NewGuid();
                                    var style = rule.ParentStyle;
                                    var ruleID = rule.ID;

                                    var matched = Evaluator.Match(rule.MatchExpression, text);
                                    // Without a SuggestionExpression, the fix list is taken from
                                    // the evaluator as it stands after the Match call.
                                    var suggestions = !String.IsNullOrEmpty(rule.SuggestionExpression) ? Evaluator.Fix(rule.SuggestionExpression, text) : Evaluator.GetFixList();

                                    if (matched.Length > 0)
                                    {
                                        var suggCounter = 0;
                                        // The evaluator result is a flat comma list of
                                        // start,length pairs, such as "4,3,20,5" for matches at 4
                                        // (length 3) and 20 (length 5). Suggestions are keyed by
                                        // pair index: 0, 1, and so on.
                                        var matchedValues = matched.Split(",".ToCharArray());
                                        for (var curIndex = 0; curIndex < matchedValues.Length; curIndex += 2)
                                        {
                                            string suggstr = null;
                                            // A pair with no suggestion at its index is tagged
                                            // with a null suggestion.
                                            if (suggestions.ContainsKey(suggCounter))
                                            {
                                                suggstr = suggestions[suggCounter];
                                            }

                                            var matchStart = int.Parse(matchedValues[curIndex]);
                                            var matchLength = int.Parse(matchedValues[curIndex + 1]);

                                            // All pairs from one rule share the same id, and the
                                            // tags are never treated as document-scope.
                                            _matchList.InsertTag(id, style.ID, ruleID, locBase, locEnd,
                                                matchStart, matchLength,
                                                text.Substring(matchStart, matchLength),
                                                suggstr, false, hasRevisions);

                                            ++suggCounter;
                                        }
                                        processed = true;
                                    }
                                }

                                //Check if matched by rule, and stop checking in either case.
                                if (processed && rule.StopCheckingWhenMatched)
                                {
                                    curStyle = rule.ParentStyle;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The failing rule is identified in the log by its collection, style,
                        // order and description. Rules after the failing one are not processed in
                        // this call.
                        var data = string.Empty;
                        if (currentRule != null)
                        {
                            data = string.Format("Collection: {0}; Style: {1} Rule: {2}; Desc: {3}", currentRule.ParentStyle.ParentCollection.Name, currentRule.ParentStyle.Name, currentRule.Order, currentRule.AdditionalDescription);
                        }
                        StyleGuardTrace.Log(StyleGuardTraceType.Error, "Failed - " + data, e);
                    }
                }
            }
            finally
            {
                //re-enable showing hidden bookmarks..
                _matchList.EnableShowHiddenBookmarks(true);
            }
        }

        /// <summary>
        /// Finds the next SG Tag based on a direction (Forward/Backward/Forward+Backward) based on location (Word Range.Start..)
        /// </summary>
        /// <param name="searchDirection"></param>
        /// <param name="curSelection"></param>
        /// <returns></returns>
        public override Variant FindNextTagByDirection(SearchDirection searchDirection, Selection curSelection)
        {
            if (curSelection == null) { return null; }

            return FindNextTagByDirection(searchDirection, curSelection, _matchList.GetNearestTag);
        }

        /// <summary>
        /// Finds a tag based on given direction.
        /// </summary>
        /// <param name="tagLocation"></param>
        /// <returns></returns>
        public override Variant FindTagByLocation(TagLocation tagLocation)
        {
            try
            {
                BookmarkTag tag;

                switch (tagLocation)
                {
                    case TagLocation.First:
                        // Only First and Last are handled. Any other value throws and is logged,
                        // and null is returned.
                        tag = _matchList.GetFirstTag(0);
                        break;
                    case TagLocation.Last:
                        tag = _matchList.GetLastTag();
                        break;
                    default:
                        throw new InvalidOperationException("Unhandled TagLocation Case"); 
                }

                // A null tag is only logged. SelectMatchedTag ignores null, so null is returned.
                if (tag == null) { StyleGuardTrace.Debug(StyleGuardTraceType.Warning, "ProcessBookmarkDocument: FindTagByLocation returned null object."); }

                SelectMatchedTag(tag);

                return tag;
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: FindTagByLocation - Exception", e);
            }
            return null;
        }

        /// <summary>
        /// Gets the N nearest tag by passed in range..
        /// </summary>
        /// <param name="curRange"></param>
        /// <returns></returns>
        public override Variant GetAsYouWriteNearestTag(Range curRange)
        {
            var distance = 100;
            // The search centres on the selection midpoint within 100 characters both ways. A
            // selection 10..20 searches around 15.
            var mid = (curRange.Start + curRange.End) / 2;
            return _matchList.GetNearestTag(mid, ref distance, SearchDirection.BackwardAndForward);
        }

        /// <summary>
        /// Gets the tag index for a bookmark tag...
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public override int GetTagIndex(Variant tag)
        {
            if (tag == null) { return -1; }

            try
            {
                ValidateObjectType(tag, typeof(BookmarkTag));
                var bookmarkTag = (BookmarkTag)tag;

                // The index is the number of SG tags from the document start through this tag's
                // end, so it includes the tag itself. The first tag gives 1.
                return GetTagCount(_matchList.GetTagsInRange(document.Content.Start, bookmarkTag.Bookmark.Range.End, TagType.SGTag), true);
            }
            catch (System.Runtime.InteropServices.COMException comex)
            {
                //Ignore if just throwing errors that refer to deleted things... would just over load with useless info..
                if (comex.Message.Contains("Object has been deleted"))
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Warning, "ProcessBookmarkDocument: GetTagIndex() ** Warning ** Object was deleted already when this call was made, returning default value (-1)");
                    return -1;
                }
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: GetTagIndex() COMException", comex);
                return -1;
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: GetTagIndex() Exception", e);
            }

            return -1;
        }

        /// <summary>
        /// Gets the nearest tag based on document range location and direction..
        /// </summary>
        /// <param name="location"></param>
        /// <param name="distance"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public override Variant GetNearestTag(int location, ref int distance, SearchDirection direction)
        {
            return _matchList.GetNearestTag(location, ref distance, direction);
        }

        /// <summary>
        /// Selects a StyleGuard Match in the document.
        /// </summary>
        /// <param name="tag"></param>
        public override void SelectMatchedTag(Variant tag)
        {
            if (tag == null) { return; }

            ValidateObjectType(tag, typeof(BookmarkTag));

            var bookmark = (BookmarkTag)tag;

            //Cursor positioning..
            bookmark.Range.Select();

            ScrollIntoView(bookmark.Range);
        }

        /// <summary>
        /// Adds a Word Comment to the document for a given Match ID.
        /// </summary>
        /// <param name="matchid"></param>
        /// <param name="moveToNext"></param>
        /// <returns></returns>
        public override Variant AddComment(string matchid, bool moveToNext)
        {
            Variant retTag = null;
            var cmtCount = 0;
            try
            {
                var group = _matchList.GetAllTagsByMatchID(matchid);
                foreach (var tag in group)
                {
                    // Only SGTags receive comments, and tags with a null suggestion are skipped.
                    // An empty suggestion gives a comment without the replace line.
                    if (tag.Type != TagType.SGTag) { continue; }

                    ++cmtCount;
                    var suggestion = tag.Suggestion;

                    if (suggestion != null)
                    {
                        var style = tag.GetStyle();

                        Variant commentObject = string.Format("Created By StyleGuard:\r\n\r\n");
                        if (suggestion.Length > 0)
                        {
                            commentObject += string.Format("Suggestion: Replace <{0}> with <{1}>",
                                                           tag.MatchingText, suggestion);
                        }

                        commentObject += string.Format("\r\n\r\n<{0}>\r\n\r\n{1}", style.Name, Util.Strip(style.Description));

                        tag.Bookmark.Range.Comments.Add(tag.Bookmark.Range, ref commentObject);
                        // The return value is the last tag that received a comment, or null when
                        // none did. moveToNext is not used.
                        retTag = tag;
                    }
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: AddComment - Failed", e);
            }
            return retTag;
        }


        /// <summary>
        /// Uses the MS Word Document API to determine if any Bookmarks exists for a given word selection object.
        /// </summary>
        /// <param name="selection"></param>
        /// <param name="getAllBookmarks"></param>
        /// <returns></returns>
        public override int BookmarksInSelection(Selection selection, bool getAllBookmarks = true)
        {
            if (selection == null) { return 0; }

            // The show-hidden setting is changed only when getAllBookmarks is true, and it is
            // restored without a finally, so an exception in between leaves it off.
            if (getAllBookmarks) { _matchList.EnableShowHiddenBookmarks(false); }
            var selBms = selection.Bookmarks.Count;
            if (getAllBookmarks) { _matchList.EnableShowHiddenBookmarks(true); }

            return selBms;
        }

        /// <summary>
        /// Gets the bookmarks collection for a given word range.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public override Word.Bookmarks GetBookmarksInRange(Range range, bool getAllBookmarks = true)
        {
            if (range == null) { return null; }

            //turn this off allows MS Word to use the entire collection, some of which are hidden..
            if (getAllBookmarks) { _matchList.EnableShowHiddenBookmarks(false); }

            // The collection is returned after the setting is restored, so what it contains when
            // read later may follow the restored setting.
            var bms = range.Bookmarks;

            //turn it back on once were back..
            if (getAllBookmarks) { _matchList.EnableShowHiddenBookmarks(true); }

            return bms;
        }

        /// <summary>
        /// Gets the bookmark tags contained within a given word range.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public override BookmarkTags GetBookmarkTagsInRange(Range range, TagType type)
        {
            if (range == null) { return null; }
            // The show-hidden setting is restored without a finally, so an exception in
            // GetTagsInRange leaves it off.
            _matchList.EnableShowHiddenBookmarks(false);

            var tags = _matchList.GetTagsInRange(range.Start, range.End, type); ;

            _matchList.EnableShowHiddenBookmarks(true);

            return tags;
        }

        /// <summary>
        /// Shows the underline version of a StyleGuard Match..
        /// </summary>
        /// <param name="tag"></param>
        public override void ShowUnderline(Variant tag)
        {
            if (tag == null) { return; }
            ValidateObjectType(tag, typeof(BookmarkTag));

            var bmt = (BookmarkTag)tag;
            // ShowUnderline and RemoveUnderline only toggle between SGTag and SGGlobalTag. Other
            // tag types are left as they are.
            if (bmt.Type.Equals(TagType.SGGlobalTag)) { bmt.ConvertTag(TagType.SGTag); }
        }

        /// <summary>
        /// Removes the underline formatting from the StyleGuard Match in the doc.
        /// </summary>
        /// <param name="tag"></param>
        public override void RemoveUnderline(Variant tag)
        {
            if (tag == null) { return; }
            ValidateObjectType(tag, typeof(BookmarkTag));

            var bmt = (BookmarkTag)tag;
            if (bmt.Type.Equals(TagType.SGTag)) { bmt.ConvertTag(TagType.SGGlobalTag); }
        }

        /// <summary>
        /// Rebuild the document level match list after Document Has been processed..
        /// </summary>
        public override void RebuildDocLevelMatchList()
        {
            var start = DateTime.Now;
            var bmts = _matchList.GetAllTags();
            
            if (bmts == null) { return; }
            if (bmts.Count > 0)
            {
                // Only tags with a Global value are considered, in document order, so a term is
                // seen before any later tag whose suggestion refers to it.
                var usedAfterGlobalList = (from bm in bmts
                                   where bm.Global != null
                                   orderby bm.Range.Start ascending
                                   select bm).ToList();

                if (usedAfterGlobalList.Count > 0)
                {
                    var suggTerms = new Dictionary<string, BookmarkTag>(256);

                    var informationalMatches = new Dictionary<BookmarkTag, string>(32);
                    var suggTags = new Dictionary<string, BookmarkTag>(64);

                    foreach (var curBmt in usedAfterGlobalList)
                    {
                        var curMt = curBmt.MatchingText;
                        var curSg = curBmt.Suggestion;
                        // A tag whose matching text is longer than its suggestion registers that
                        // text, lower-cased, as a term. The first tag for each term wins.
                        if (curMt.Length > curSg.Length)
                        {
                            if (!suggTerms.ContainsKey(curMt.ToLower()))
                            {
                                suggTerms.Add(curMt.ToLower(), curBmt);
                            }
                        }
                        else
                        {
                            // A tag whose suggestion is a registered term is marked as global.
                            // With informational display on it gets "2" and keeps its underline;
                            // with it off it gets "1" and its underline is removed.
                            if (suggTerms.ContainsKey(curSg.ToLower()))
                            {
                                if (UserSettings.ShowInformational)
                                {
                                    curBmt.Global = "2";
                                }
                                else
                                {
                                    curBmt.Global = "1";
                                    this.RemoveUnderline(curBmt);
                                }
                            }
                            else if (curBmt.GetRule().IsInformational)
                            {
                                // Informational tags are decided after the full pass, so terms
                                // registered later in the document still count. A tag with the
                                // same key added twice would throw here.
                                informationalMatches.Add(curBmt, curSg);
                            }
                            else
                            {
                                ShowUnderline(curBmt);
                                //If it is the first time we are adding the information, add it to the ToolTip of the Match ID
                                if(!suggTags.ContainsKey(curSg))
                                {
                                    suggTags.Add(curSg, curBmt);
                                }
                            }
                        }
                    }

                    // An informational tag is hidden when its suggestion matches a registered
                    // term, and shown otherwise.
                    foreach (var kvp in informationalMatches)
                    {
                        if (suggTerms.ContainsKey(kvp.Value.ToLower()))
                        {
                            RemoveUnderline(kvp.Key);
                        }
                        else
                        {
                            ShowUnderline(kvp.Key);
                        }
                    }

                    //Mark matchIDs For Tool Tips...
                    foreach (KeyValuePair<string, BookmarkTag> kvp in suggTags)
                    {
                        BookmarkTag suggMatch;
                        if (suggTerms.TryGetValue(kvp.Key.ToLower(), out suggMatch))
                        {
                            suggMatch.MatchID = kvp.Value.MatchID;
                        }
                    }

                }
            }
            // The log covers every tracked tag, not only the global ones.
            StyleGuardTrace.Log(StyleGuardTraceType.Informational, String.Format("RebuildDocLevelMatchList: Total number of bookmarks = {0}. Process time = {1}", bmts.Count, (DateTime.Now - start)));
        }

        /// <summary>
        /// After a range is modified it always needs to be checked if there is a Stray Formatting Around it.. If soo remove it..
        /// </summary>
        /// <param name="modifiedRange"></param>
        private void ValidateModifiedRange(Range modifiedRange)
        {
            var invalidRanges = new List<Range>();
            if(modifiedRange == null) { return;}

            try
            {
                foreach (TagFormats item in Enum.GetValues(typeof(TagFormats)))
                {
                    // The search starts on the last character of the modified range, clamped to
                    // the document's last character, and runs backward. With modifiedRange.End =
                    // 50, it starts on [49,50) when the document is longer.
                    Range start = document.Range(Math.Min(modifiedRange.End, document.Content.End - 1), modifiedRange.End);
                    var searchCapable = true;

                    start.Find.ClearFormatting();
                    start.Find.Forward = false;
                    start.Find.Format = true;
                    start.Find.Wrap = Word.WdFindWrap.wdFindStop;

                    switch (item)
                    {
                        case TagFormats.formatError:
                            start.Find.Font.Underline = Word.WdUnderline.wdUnderlineWavyDouble;
                            break;
                        case TagFormats.formatSuggestion:
                            start.Find.Font.Underline = Word.WdUnderline.wdUnderlineWavy;
                            break;
                        // Only the two tag underline styles are searched. Any other TagFormats
                        // value is skipped.
                        default:
                            continue;
                    }

                    start.Find.Execute();

                    while (start.Find.Found)
                    {
                        var duplicateRange = start.Duplicate;
                        var bmks = start.Bookmarks;

                        // Underline of a tag style with no bookmark on it is stray and gets
                        // cleared.
                        if (bmks.Count == 0)
                        {
                            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, @"	++Validation Range Contained Non-Tagged SG Formatting");

                            invalidRanges.Add(duplicateRange);
                        }
                        else
                        {
                            foreach (Word.Bookmark bmk in bmks)
                            {
                                var r = bmk.Range;
                                // Bookmarked parts of the found run are cut out. What lies before
                                // a bookmark is queued, and the range continues after the
                                // bookmark's end. Only the unbookmarked parts lose their
                                // underline.
                                if (r.Start == duplicateRange.Start)
                                {
                                    duplicateRange.Start = r.End;
                                    duplicateRange.End = start.End;
                                }
                                else
                                {
                                    duplicateRange.End = r.Start;
                                    invalidRanges.Add(duplicateRange.Duplicate);
                                    duplicateRange.Start = duplicateRange.End = r.End;
                                }
                            }

                            if (duplicateRange.Start != duplicateRange.End)
                            {
                                invalidRanges.Add(duplicateRange.Duplicate);
                            }
                        }

                        if (!searchCapable) { break; }

                        // The backward search continues while the found text still reaches into
                        // the modified range. Once it passes the range start, the search is set up
                        // once, forward, from the range end, for the same underline. searchCapable
                        // stops the loop after that next pass.
                        if (start.End >= modifiedRange.Start)
                        {
                            start.Find.Execute();
                        }
                        else
                        {
                            var underline = start.Find.Font.Underline;
                            start = document.Range(Math.Max(0, modifiedRange.End) ,
                                                Math.Min(modifiedRange.End, document.Content.End - 1));
                            searchCapable = false;

                            start.Find.ClearFormatting();
                            start.Find.Forward = true;
                            start.Find.Format = true;
                            start.Find.Wrap = Word.WdFindWrap.wdFindStop;
                            start.Find.Font.Underline = underline;
                            start.Find.Execute();
                        }
                    }
                }

                // Underlines are cleared only after both searches, so clearing does not disturb a
                // search still running.
                foreach (var inRange in invalidRanges)
                {
                    inRange.Font.Underline = Word.WdUnderline.wdUnderlineNone;
                    inRange.Font.UnderlineColor = Word.WdColor.wdColorAutomatic;
                }
            }
            catch (Exception ex)
            {
             
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: ValidateModifiedRange(): threw an unhandled exception. ", ex);
            }

            return;
        }
    }
}
