/*
 * Tracks match tags as Word bookmarks whose names start with "_SG_" and keeps them in step with an
 * in-memory BookmarkTags collection. InsertTag works out a document range from a base, an offset
 * and a running correction, checks that range against the matched text with
 * FixInsertBookmarkRange, resolves clashes with existing tags, then adds the bookmark, underlines
 * it and records it. The lookups (first, last, nearest, in range, by location) read the document's
 * bookmarks in a range and map each one back to its tracked tag by name, so a bookmark that is
 * missing from the collection is treated as no tag. Word lists bookmarks named with a leading
 * underscore only while Bookmarks.ShowHidden is on, so each lookup calls
 * EnableShowHiddenBookmarks() first and the restoring call in a finally block. The count behind
 * that pairing is static and shared by all instances, while the saved setting belongs to each
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;

namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// For doc-level. Perform actions pertaining to the MatchList (replacements, corrections).
    /// Contains references to inline tags (bookmarks) associated with custom Tag object.
    /// Use this if DOC changes (ex. bookmark destroyed).
    /// </summary>
    public partial class MatchListBookmarks : IMatchList<Bookmarks, BookmarkTag, BookmarkTags>, IDisposable
    {
        /// <summary>
        /// In-memory mirror of the tags added through InsertBookmarkTag; every lookup that starts
        /// from a document bookmark resolves it here through GetBookmarkTagByBookmarkName.
        /// </summary>
        public readonly BookmarkTags BookmarkTags;
        private readonly Document _document;
        /// <summary>
        /// Running sum of the shifts that FixInsertBookmarkRange returned for earlier insertions.
        /// AdjustRange adds it to every new start, so a drift found at one match also moves the
        /// later ones until ResetInsertTagOffset clears it.
        /// </summary>
        private int _insertTagOffset;
        /// <summary>
        /// The document's own ShowHidden value, captured when the shared count goes from 0 to 1 and
        /// written back when it returns to 0.
        /// </summary>
        private bool _documentShowHiddenBookmarkOption;
        /// <summary>
        /// Window size, in characters, for the chunked scans in GetFirstTag and GetLastTag.
        /// </summary>
        private const int SEARCH_DOCUMENT_SIZE_MIN = 5000;
        /// <summary>
        /// Number of enable calls still waiting for their restore call, shared by every instance
        /// because it is static. Nested enable/restore pairs leave ShowHidden on until the
        /// outermost restore.
        /// </summary>
        private static int _hiddenBookmarkReferenceCount = 0;

        private MatchListBookmarks()
        {

        }

        /// <summary>
        /// Binds the list to one document. The collection starts empty and is filled only by
        /// InsertBookmarkTag.
        /// </summary>
        public MatchListBookmarks(Document doc)
        {
            _document = doc;
            BookmarkTags = new BookmarkTags();
        }

        public void Dispose(){}

        /// <summary>
        /// Clears the drift gathered by earlier insertions; without this a new pass would start
        /// with every range shifted by the old total.
        /// </summary>
        public void ResetInsertTagOffset()
        {
            _insertTagOffset = 0;
        }

        /// <summary>
        /// Computes start = base + offset + running drift and end = start + length, boxed because
        /// Document.Range takes ref object. Example: base 100, offset 20, drift 3, length 5 gives
        /// the range (123, 128).
        /// </summary>
        public void AdjustRange(ref object start, ref object end, int @base, int offset, int length, int count = -1)
        {
            start = @base + offset + _insertTagOffset;
            end = (int)start + length;
        }

        public IStyleGuardTag InsertTag(
            Guid matchid,
            Guid styleid,
            Guid ruleid,
            int @base,
            int end,
            int offset, 
            int length,
            String matchingText,
            String correctionText,
            bool global,
            bool hasRevisions)
        {
            var start = (object)@base;
            var rangeend = (object)(@base + offset + length);
            _document.Range(ref start, ref rangeend);
            int range_start;
            int range_offset;
            // Passes on to the overload with out values and discards the tag start and end it
            // reports.
            return InsertTag(matchid, styleid, ruleid, @base, end, offset, length, matchingText, correctionText, global, out range_start, out range_offset, hasRevisions);
        }

        /// <summary>
        /// Inserts a hidden "_SG_" bookmark tag over the match. tagStart and infoStart return the
        /// tag's start and end, or -1 when the match text was not found where it was expected.
        /// </summary>
        public IStyleGuardTag InsertTag(Guid matchid, Guid styleid, Guid ruleid, int @base, int end, int offset, int length,
            String matchingText, String correctionText, bool global, out int tagStart, out int infoStart, bool hasRevisions)
        {
            // Both out values stay -1 when the match cannot be placed.
            tagStart = infoStart = -1;
            object start = null, rangeEnd = null;
            AdjustRange(ref start, ref rangeEnd, @base, offset, length);
            var range = _document.Range(ref start, ref rangeEnd);
            // May move the range to where the matched text really is; a negative result means it
            // was not found, so no tag is made and the drift is left as it was.
            var adj = FixInsertBookmarkRange(ref range, end, matchingText, hasRevisions);
            if (adj < 0)
            {
                return null;
            }
            // Adds this match's shift to the drift, so matches later in the same pass are moved by
            // the same amount before they are checked.
            _insertTagOffset += adj;
            tagStart = range.Start;
            infoStart = range.End;

            BookmarkTag tagToDelete;
            // The out values are already set here, so they can hold the found range even when null
            // is returned. False means the new range partly overlaps another tag, or repeats one
            // exactly while having no correction text.
            if (!FindEmbeddedTagsWithinNewTag(range.Start, range.End, correctionText?.Length ?? 0, out tagToDelete))
            {
                return null;
            }
            // An existing tag that the new range covers, or matches exactly, is removed first, so
            // the new tag never contains an older one.
            if (tagToDelete != null)
            {
                DeleteTag(tagToDelete);
            }

            // Global becomes "2" when the matched text is longer than the correction and "1"
            // otherwise, and stays null for non-global matches. Example: "utilize" (7 characters)
            // corrected to "use" (3) gives "2". A null or empty correction marks the tag
            // informational.
            var bmt = new BookmarkTag
            {
                // Global matches become SGGlobalTags only when informational display is off, as in MatchListXmlNodes.
                Type = !UserSettings.ShowInformational && global ? TagType.SGGlobalTag : TagType.SGTag,
                MatchID = matchid,
                StyleID = styleid,
                RuleID = ruleid,
                MatchingText = matchingText,
                Suggestion = correctionText,
                Global = global ? ((matchingText.Length > (correctionText?.Length ?? 0)) ? "2" : "1") : null,
                IsInformational = String.IsNullOrEmpty(correctionText),
                Range = range
            };
            // Runs before InsertBookmarkTag, which reads bmt.FontUnderline and
            // bmt.FontUnderlineColor when it underlines the new bookmark.
            bmt.SetFormattingFonts(range.Font);
            InsertBookmarkTag(bmt);
            // InsertBookmarkTag logs and swallows its failures and leaves Bookmark unset, so a
            // null Bookmark is how a failed insert shows up here.
            return bmt.Bookmark == null ? null : bmt;
        }

        public IStyleGuardTag InsertTag(
            Guid matchid,
            Guid styleid,
            Guid ruleid,
            int _base,
            int _end,
            int offset,
            int length,
            String matchingText,
            String correctionText,
            bool global,
            ref Bookmarks bookmarks,
            ref int count,
            bool hasRevisions)
        {
            return null;
        }

        /// <summary>
        /// Makes three attempts to line the range up with matchingText: an exact check, a slide by
        /// the index of a shortened prefix, and a Word Find up to maxEnd. It returns the shift from
        /// the original start (0 when nothing moved) or -1 on failure. rangeIn is changed only when
        /// an attempt succeeds.
        /// </summary>
        private static int FixInsertBookmarkRange(
            ref Range rangeIn,
            int maxEnd,
            String matchingText,
            bool hasRevisions)
        {
            // Works on a duplicate so rangeIn keeps its position until a match is confirmed.
            var rangeCopy = rangeIn.Duplicate;
            var rangeTextTmp = Util.GetRangeText(rangeCopy.Document, rangeCopy, false, hasRevisions);
            // Accepts the range when its text, read through Util.GetRangeText (which is given
            // hasRevisions), equals matchingText ignoring case, and its raw Text has the same
            // length.
            if (!String.IsNullOrEmpty(rangeTextTmp)
                && rangeCopy.Text.Length == matchingText.Length
                && String.Compare(rangeTextTmp, matchingText, true) == 0)
            {
                return 0; // No adjustment needed
            }

            var origRangeStart = rangeCopy.Start;
            var origRangeEnd = rangeCopy.End;

            // Searches the current text for matchingText minus its last two characters and slides
            // both ends by the index found. Example: range text "s utili" for "utilize" finds
            // "utili" at 2, so the range moves 2 characters right and is checked again.
            if (matchingText.Length > 2)
            {
                var adjust = rangeTextTmp.IndexOf(matchingText.Substring(0, matchingText.Length - 2));
                if (adjust > 0)
                {
                    rangeCopy.Start += adjust;
                    rangeCopy.End += adjust;
                }
                rangeTextTmp = Util.GetRangeText(rangeCopy.Document, rangeCopy, false, hasRevisions);
                if (!String.IsNullOrEmpty(rangeTextTmp)
                    && rangeCopy.Text.Length == matchingText.Length
                    && String.Compare(rangeTextTmp, matchingText, true) == 0)
                {
                    rangeIn.Start = rangeCopy.Start;
                    rangeIn.End = rangeCopy.End;
                    // Returns the slide, 2 in the example above, which the caller adds to the
                    // running drift.
                    return adjust;
                }
            }

            // Last attempt: stretches the range to maxEnd and runs a forward, case-sensitive,
            // non-wildcard Find that stops at the range end. On a hit, Find redefines rangeCopy as
            // the found text.
            rangeCopy.End = maxEnd;
            rangeCopy.Find.ClearFormatting();
            rangeCopy.Find.Replacement.ClearFormatting();
            // For ".  " only the two spaces are searched; the period is found afterwards by
            // stepping back from the hit.
            rangeCopy.Find.Text = matchingText == ".  " ? "  " : matchingText;
            rangeCopy.Find.Wrap = WdFindWrap.wdFindStop;
            rangeCopy.Find.Forward = true;

            // Type.Missing leaves each optional Find.Execute argument at its default. The first
            // argument is the FindText slot, so Find.Text set above is the text searched for.
            var replaceWhat = Type.Missing;
            object matchCase = true;
            var matchWholeWord = Type.Missing;
            object matchWildcards = false;
            var matchsoundex = Type.Missing;
            var matchAllWordForms = Type.Missing;
            var forward = Type.Missing;
            var format = Type.Missing;
            var matchKashida = Type.Missing;
            var replaceWith = Type.Missing;
            var replace = Type.Missing;
            var matchFuzzy = Type.Missing;

            if (rangeCopy.Find.Execute(ref replaceWhat, ref matchCase, ref matchWholeWord,
                    ref matchWildcards, ref matchsoundex, ref matchAllWordForms,
                    ref forward, ref format, ref matchKashida, ref replaceWith,
                    ref replace, ref matchFuzzy))
            {
                if (rangeCopy.Text == null)
                {
                    rangeCopy.Start = origRangeStart;
                    rangeCopy.End = origRangeEnd;
                    return -1; // Not found, no adjustent
                }
                // first search pass gets the trailing double space character, now fix the extra trailing two spaces for the "."
                if (matchingText == ".  " && rangeCopy.Text == "  ")
                {
                    for (var i = -10; i < 0; i++)
                    {
                        rangeCopy.Start--;
                        if (rangeCopy.Text == ".  ")
                        {
                            break;
                        }
                    }
                    if (rangeCopy.Text != ".  ")
                    {
                        rangeCopy.Start = origRangeStart;
                        rangeCopy.End = origRangeEnd;
                        return -1;
                    }
                }
                rangeIn.Start = rangeCopy.Start;
                rangeIn.End = rangeCopy.End;
                // Example: original start 100 and a hit at 104 gives 4. If stepping back for ".  "
                // puts the start before the original one, the result is negative and InsertTag
                // treats it as not found.
                return rangeCopy.Start - origRangeStart;
            }
            // Logs the original bounds together with the stretched range that was searched.
            StyleGuardTrace.Log(StyleGuardTraceType.Error, String.Format("--- FixInsertNodeRange: FAILED to find matching text. Original range ({0}, {1}), new range ({2}, {3}); range.Text = \"{4}\", matchingText = \"{5}\"\n",
                origRangeStart, origRangeEnd, rangeCopy.Start, rangeCopy.End, rangeCopy.Text, matchingText), null);
            return -1; //fail
        }

        /// <summary>
        /// Will mark the bookmark for deletion if matching an existing bookmark.
        /// EXE-572: Update bookmarks when replacing existing ones
        /// </summary>
        /// <param name="start">new bookmark starting position</param>
        /// <param name="end">new bookmark ending position</param>
        /// <param name="correctionTextLength">Is correction/replacement text prventing replacement?</param>
        /// <param name="tagToDelete">nulled if no bookmarks to delete</param>
        /// <returns>Returns true if found, false if overlapping or inside another bookmark</returns>
        public bool FindEmbeddedTagsWithinNewTag(int start, int end, int correctionTextLength, out BookmarkTag tagToDelete)
        {
            var allow = true; // other bookmarks must be deleted
            tagToDelete = null;

            var rStart = (object)start;
            var rEnd = (object)end;
            var tagsInRange = _document.Range(ref rStart, ref rEnd)
                .Bookmarks.Cast<Bookmark>()
                .Where(bm => bm.Name.StartsWith("_SG_"))
                .ToList();
            if (tagsInRange.Count >= 1)
            {
                var bmInRange = tagsInRange[0];

                if (bmInRange.Range.Start == start && bmInRange.Range.End == end) // exactly same start and end positions
                {
                    if(correctionTextLength > 0)
                    {
                        // The lookup can return null for a bookmark that is not tracked; DeleteTag
                        // then only logs a warning.
                        tagToDelete = BookmarkTags.GetBookmarkTagByBookmarkName(bmInRange);
                    }
                    else // skip if automatic replacement has no replacement text
                    {
                        allow = false;
                    }
                }
                else if (bmInRange.Range.Start >= start && end >= bmInRange.Range.End)
                {
                    // other bookmark completely covered by new tag and needs to be removed
                    tagToDelete = BookmarkTags.GetBookmarkTagByBookmarkName(bmInRange);
                }
                else // both start and end are not inside node bookmark, should not be allowed
                {
                    allow = false;
                }
            }
            return allow;
        }

        /// <summary>
        /// Counts every bookmark in the document, including ones not made here. ShowHidden is
        /// switched on and restored directly, without the shared count that
        /// EnableShowHiddenBookmarks uses.
        /// </summary>
        public int Count()
        {
            bool originalHiddenBookmarkSetting = _document.Bookmarks.ShowHidden;
            _document.Bookmarks.ShowHidden = true;
            var result = _document.Bookmarks.Count;
            _document.Bookmarks.ShowHidden = originalHiddenBookmarkSetting;
            return result;
        }

        /// <summary>
        /// Returns the first tracked tag with this match id, or null when there is none.
        /// </summary>
        public BookmarkTag GetTagByMatchID(String matchid)
        {
            var list = BookmarkTags.GetBookmarkTagsByMatchID(matchid);
            if (list.Count <= 0)
            {
                return null;
            }
            return list[0];
        }

        /// <summary>
        /// A tag is kept only if its tracked range overlaps (start, end) by at least one character:
        /// with (10, 20), a tag at (19, 25) is kept and one at (20, 25) is not. Bookmarks with no
        /// tracked tag map to null and are dropped.
        /// </summary>
        public BookmarkTags GetTagsInRange(int start, int end, TagType type)
        {
            var tags = new BookmarkTags();
            try
            {
                EnableShowHiddenBookmarks();
                var docBookmarks = GetObjectsInRange(start, end);
                if (docBookmarks != null)
                {
                    if (type == TagType.SGAnyTag)
                    {
                        tags.AddRange(docBookmarks.Cast<Bookmark>()
                                .Select(item => BookmarkTags.GetBookmarkTagByBookmarkName(item))
                                .Where(tag => tag != null && tag.Range.End > start && tag.Range.Start < end));
                    }
                    else
                    {
                        tags.AddRange(docBookmarks.Cast<Bookmark>()
                                .Select(item => BookmarkTags.GetBookmarkTagByBookmarkName(item))
                                .Where(tag => tag != null && tag.Type == type && tag.Range.End > start && tag.Range.Start < end));
                    }
                }
            }
            finally
            {
                // Restoring in finally keeps the shared count balanced even if the lookup throws.
                EnableShowHiddenBookmarks(restoreOriginalSetting:true);
            }
            return tags;
        }

        /// <summary>
        /// Returns a new collection, but the tag objects in it are the tracked ones.
        /// </summary>
        public BookmarkTags GetAllTagsByRuleID(String ruleid)
        {
            var drList = new BookmarkTags();
            var list = BookmarkTags.GetBookmarkTagsByRuleID(ruleid);
            drList.AddRange(list);
            return drList;
        }

        /// <summary>
        /// Same copying as for rule ids: a new collection holding the tracked tag objects.
        /// </summary>
        public BookmarkTags GetAllTagsByMatchID(String matchid)
        {
            var dmList = new BookmarkTags();
            var list = BookmarkTags.GetBookmarkTagsByMatchID(matchid);
            dmList.AddRange(list);
            return dmList;
        }

        /// <summary>
        /// Scans windows of SEARCH_DOCUMENT_SIZE_MIN characters from the document start: a length
        /// of 12000 gives (0, 5000), (5000, 10000), (10000, 12000). It stops at the first window
        /// holding any bookmark, so if that window has bookmarks but no SGTag the result is null
        /// and later windows are not read.
        /// </summary>
        public BookmarkTag GetFirstTag(int startLocation)
        {
            BookmarkTag firstTag = null;
            var docLen = _document.Content.End;
            int left = 0, right = 0;
            var increment = SEARCH_DOCUMENT_SIZE_MIN;
            right = docLen > SEARCH_DOCUMENT_SIZE_MIN ? increment : docLen;
            // Skips the scan when nothing is tracked or the document is empty, so ShowHidden is
            // not touched.
            if (BookmarkTags.Count != 0 && docLen != 0)
            {
                try
                {
                    EnableShowHiddenBookmarks();
                    while (firstTag == null && left < docLen)
                    {
                        var docBookmarks = GetObjectsInRange(left, right);
                        if (docBookmarks != null && docBookmarks.Count > 0)
                        {
                            var firstBM = docBookmarks.Cast<Bookmark>().Where(x => IsStyleGuardTag(x, TagType.SGTag)).FirstOrDefault();
                            firstTag = BookmarkTags.GetBookmarkTagByBookmarkName(firstBM);
                            break;
                        }
                        left = right;
                        right += increment;
                        if (right > docLen)
                        {
                            right = docLen;
                        }
                    }
                }
                catch (Exception e)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, String.Format("{0}:{1}, threw an exception",
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                        System.Reflection.MethodBase.GetCurrentMethod().Name), e);
                    throw; // rethrow
                }
                finally
                {
                    EnableShowHiddenBookmarks(restoreOriginalSetting: true);
                }
            }
            return firstTag;
        }

        /// <summary>
        /// Mirrors GetFirstTag from the document end: a length of 12000 gives (7000, 12000), (2000,
        /// 7000), (0, 2000). In the first window holding any bookmark, the last SGTag overlapping
        /// the window in collection order wins.
        /// </summary>
        public BookmarkTag GetLastTag()
        {
            BookmarkTag lastTag = null;
            var docLen = _document.Content.End;
            var increment = SEARCH_DOCUMENT_SIZE_MIN;
            int right = docLen, left = docLen > SEARCH_DOCUMENT_SIZE_MIN ? right - SEARCH_DOCUMENT_SIZE_MIN : 0;
            if (BookmarkTags.Count != 0 && docLen != 0)
            {
                try
                {
                    EnableShowHiddenBookmarks();
                    while (lastTag == null && right > 0)
                    {
                        var docBookmarks = GetObjectsInRange(left, right);
                        if (docBookmarks != null && docBookmarks.Count > 0)
                        {
                            var lastBM = docBookmarks.Cast<Bookmark>().Where(x => IsStyleGuardTag(x, TagType.SGTag) && x.End > left && x.Start < right).LastOrDefault();
                            lastTag = BookmarkTags.GetBookmarkTagByBookmarkName(lastBM);
                            break;
                        }
                        // The next window ends where this one began, and its start is clamped at
                        // 0; the loop ends once right reaches 0.
                        right = left;
                        left -= increment;
                        if (left < 0)
                        {
                            left = 0;
                        }
                    }
                }
                catch (Exception e)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, String.Format("{0}:{1}, threw an exception",
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                        System.Reflection.MethodBase.GetCurrentMethod().Name), e);
                    throw; // rethrow
                }
                finally
                {
                    EnableShowHiddenBookmarks(restoreOriginalSetting: true);
                }
            }
            return lastTag;
        }

        public BookmarkTags GetAllTags()
        {
            return BookmarkTags;
        }

        /// <summary>
        /// Clamps the bounds to the document and returns that range's Bookmarks. It returns null
        /// for inverted bounds or when a COM call throws (the exception is logged).
        /// </summary>
        public Bookmarks GetObjectsInRange(int start, int end)
        {
            try
            {
                var docLen = _document.Content.End;

                start = Math.Max(start, 0);
                end = Math.Min(end, docLen);

                // handle wierd edge condition, I start = end = end of doc, find zero tags in that range
                if (start == end && end == _document.Content.End && start != 0)
                {
                    start--;
                }

                if (start > end || end < start)
                {
                    return null; //should never happen
                }

                var docStart = (object)start;
                var docEnd = (object)end;

                return _document.Range(ref docStart, ref docEnd).Bookmarks;
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "MatchListBookmarks: GetTagsInRange() Threw an Exception:", e);
            }
            return null;
        }

        public Bookmarks GetObjectsInRange(Range range)
        {
            return range.Bookmarks;
        }

        /// <summary>
        /// Get tag closest to location (within distance).
        /// </summary>
        /// <param name="location"></param>
        /// <param name="distance">Max distance (modified for distance to tag).</param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public BookmarkTag GetNearestTag(int location, ref int distance, SearchDirection direction)
        {
            BookmarkTag bmt = null;
            try
            {
                EnableShowHiddenBookmarks();
                var boundaryStart = location;
                var boundaryEnd = location;

                if (direction == SearchDirection.Forward || direction == SearchDirection.BackwardAndForward)
                {
                    boundaryEnd += distance;
                }

                if (direction == SearchDirection.Backward || direction == SearchDirection.BackwardAndForward)
                {
                    boundaryStart -= distance;
                }

                var docBookmarks = GetObjectsInRange(boundaryStart, boundaryEnd);
                if (docBookmarks != null && docBookmarks.Count > 0)
                {
                    Bookmark docBookmark = null;
                    switch (direction)
                    {
                        case SearchDirection.BackwardAndForward: // find nearest tag in both directions
                        case SearchDirection.Forward: // search only forward
                            docBookmark = docBookmarks.Cast<Bookmark>()
                                .Where(x => IsStyleGuardTag(x, TagType.SGTag) && x.End >= boundaryStart)
                                .OrderBy(x => Math.Min(Math.Abs(x.Start - location), Math.Abs(x.End - location))) // half relevance for start/end of tag is start is located outside
                                .FirstOrDefault();
                            break;
                        case SearchDirection.Backward: // search only backwards
                            docBookmark = docBookmarks.Cast<Bookmark>()
                                .Where(x => IsStyleGuardTag(x, TagType.SGTag) && x.Start <= boundaryEnd)
                                .OrderBy(x => x.End)
                                .LastOrDefault(); // if two are the same distance away, preference goes to the one end closest to the insert point
                            break;
                    }
                    if (docBookmark != null)
                    {
                        bmt = BookmarkTags.GetBookmarkTagByBookmarkName(docBookmark);
                    }
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "MatchListBooksmarks: GetNearestTag() threw an exception:", e);
                throw;
            }
            finally
            {
                EnableShowHiddenBookmarks(restoreOriginalSetting: true);
            }
            return bmt;
        }

        /// <summary>
        /// Retrieves a tag based on the word before the cursor.
        /// - Two tags overlapping?: returns the tag word before the cursor that will be recolorized.
        /// </summary>
        /// <param name="start">Position of the beginning of the word before the cursor.</param>
        /// <returns></returns>
        public BookmarkTags GetTagByLocation(int start)
        {
            BookmarkTags sgTagByLocation = null;
            if (BookmarkTags.Count <= 0)
            {
                return null;
            }
            try
            {
                EnableShowHiddenBookmarks();
                sgTagByLocation = new BookmarkTags();
                sgTagByLocation.AddRange(BookmarkTags
                    .Where(x => IsStyleGuardTag(x.Bookmark, TagType.SGTag) && x.Bookmark.Start == start));
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "MatchListBooksmarks: GetNearestTag() threw an exception:", e);
                throw;
            }
            finally
            {
                EnableShowHiddenBookmarks(restoreOriginalSetting: true);
            }
            return sgTagByLocation;
         }

        public static void RemoveTagsByMatchID(String matchid)
        {
        }

        /// <summary>
        /// Returns false for null, for objects that do not cast to Bookmark, for names without
        /// "_SG_", and for bookmarks that are not tracked. For SGTag and SGGlobalTag the tracked
        /// type must also match; SGAnyTag and any other value accept every tracked tag.
        /// </summary>
        public bool IsStyleGuardTag(object docObject, TagType tagType)
        {
            // check for null
            if (docObject == null)
            {
                return false;
            }
            Bookmark bookmark;
            try
            {
                bookmark = (Bookmark)docObject;
            }
            catch (Exception)
            {
                StyleGuardTrace.Debug(StyleGuardTraceType.Error, "In MatchListBookmarks: IsStyleGuardTag() - Object was not a Document Bookmark object!", null);
                return false;
            }

            // check for SG prefix
            var isSGTag = bookmark.Name.StartsWith("_SG_");
            if (!isSGTag)
            {
                return false;
            }
            // we have confirmed it is a styleguard tag, now check to see if its in our referenece list
            var tag = BookmarkTags.GetBookmarkTagByBookmarkName(bookmark);
            if (tag == null)
            {
                //** ERROR ** something is not added/removed correctly and tags are not syncronized
                StyleGuardTrace.Debug(StyleGuardTraceType.Error, "MatchListBookmarks: In IsStyleGuardTag ** ERROR ** Bookmark name was identified as a SG Tag but we didn't find the tag in the tracking collection!", null);
                return false;
            }
            // check for type (ignor type check, any type acceptable)
            if (tagType != TagType.SGAnyTag)
            {
                switch (tagType)
                {
                    case TagType.SGTag:
                    case TagType.SGGlobalTag:
                        isSGTag = tag.Type.Equals(tagType);
                        break;
                    default:
                        break;
                }
            }
            return isSGTag;
        }

        /// <summary>
        /// A null tag only logs a warning, and exceptions from the collection are logged and not
        /// rethrown, so callers never see a failure here.
        /// </summary>
        public void DeleteTag(BookmarkTag bmt)
        {
            if (bmt == null)
            {
                StyleGuardTrace.Debug(StyleGuardTraceType.Warning, "In MatchListBookmarks: ** WARNING ** DeleteTag - Bookmark lookup did not find match in tracking system.", null);
                return;
            }
            try
            {
                BookmarkTags.DeleteTag(bmt);
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "MatchListBookmarks: DeleteTag - Exception while deleting tag.", e);
            }
        }

        /// <summary>
        /// MS Word clears formatting away of underlines/colors inside a modified bookmark range.
        /// Reformats the underlines.
        /// </summary>
        /// <param name="rangeToClear">Range to reformat.</param>
        /// <param name="replaceAll">Replace only the first match or all matches?</param>
        /// <param name="searchForward">Search backwards or forward?</param>
        public void RemoveBookmarkFormatting(Range rangeToClear, bool replaceAll = true, bool searchForward = false)
        {
            if (rangeToClear == null) return;
            try
            {
                rangeToClear.Find.ClearFormatting();

                rangeToClear.Find.Font.Underline = WdUnderline.wdUnderlineWavyDouble;
                rangeToClear.Find.Font.UnderlineColor = WdColor.wdColorViolet;

                rangeToClear.Find.Forward = searchForward;

                rangeToClear.Find.Replacement.ClearFormatting();
                rangeToClear.Find.Replacement.Text = "";
                rangeToClear.Find.Replacement.Font.Underline = WdUnderline.wdUnderlineNone;
                rangeToClear.Find.Replacement.Font.UnderlineColor = WdColor.wdColorAutomatic;

                try
                {
                    // Execute the find and replace
                    rangeToClear.Find.Execute(FindText: "", ReplaceWith: Type.Missing,
                        Replace: replaceAll ? WdReplace.wdReplaceAll : WdReplace.wdReplaceOne,
                        Format: true
                        );
                }
                catch (Exception e)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: RemoveAllFormatting() threw an exception for Error Tag Cleanup.", e);
                }

                rangeToClear.Find.ClearFormatting();

                rangeToClear.Find.Font.Underline = WdUnderline.wdUnderlineWavy;
                rangeToClear.Find.Font.UnderlineColor = WdColor.wdColorGreen;

                rangeToClear.Find.Forward = searchForward;

                rangeToClear.Find.Replacement.ClearFormatting();
                rangeToClear.Find.Replacement.Text = "";
                rangeToClear.Find.Replacement.Font.Underline = WdUnderline.wdUnderlineNone;
                rangeToClear.Find.Replacement.Font.UnderlineColor = WdColor.wdColorAutomatic;

                try
                {
                    // Execute the find and replace
                    rangeToClear.Find.Execute(FindText: "", ReplaceWith: Type.Missing,
                        Replace: replaceAll ? WdReplace.wdReplaceAll : WdReplace.wdReplaceOne,
                        Format: true
                        );
                }
                catch (Exception e)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: RemoveAllFormatting() threw an exception for Informational Tag Cleanup.", e);
                }

            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ProcessBookmarkDocument: RemoveAllFormatting() threw an unhandled exception. ", e);
            }
        }

        /// <summary>
        /// Adding a bookmark under an existing name makes Word move that bookmark to the new range.
        /// The tracked tag's Range is then updated to the same bounds so later overlap checks use
        /// the new position.
        /// </summary>
        public void ModifyBookmark(Bookmark bookmark, int start, int end)
        {
            if (bookmark == null) return;
            try
            {
                var rng = bookmark.Range;
                rng.Start = start;
                rng.End = end;
                _document.Bookmarks.Add(bookmark.Name, rng);
                var bm = BookmarkTags.GetBookmarkTagByBookmarkName(bookmark);
                if (bm != null)
                {
                    bm.Range.Start = start;
                    bm.Range.End = end;
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "ModifyBookmark Failed", e);
            }
        }

        /// <summary>
        /// The bookmark is added to the collection only after Bookmarks.Add succeeds; on failure
        /// the error is logged, Bookmark stays null and the collection is unchanged. Global tags
        /// get no underline.
        /// </summary>
        private void InsertBookmarkTag(BookmarkTag bmt)
        {
            if (bmt == null) return;
            try
            {
                var bookmark = _document.Bookmarks.Add(bmt.Name, bmt.Range);

                if (bmt.Type != TagType.SGGlobalTag)
                {
                    bookmark.Range.Font.Underline = bmt.FontUnderline;
                    bookmark.Range.Font.UnderlineColor = bmt.FontUnderlineColor;
                }
                
                bmt.Bookmark = bookmark;
                BookmarkTags.Add(bmt);
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Insert Bookmark Tag Failed", e);
            }
        }

        /// <summary>
        /// Reference-counted switch. Example: the outer enable (0 to 1) saves false and turns
        /// ShowHidden on; a nested enable (1 to 2) changes nothing; the nested restore (2 to 1)
        /// changes nothing; the outer restore (1 to 0) writes false back. A restore when the count
        /// is already 0 still writes the saved value.
        /// </summary>
        public void EnableShowHiddenBookmarks(bool restoreOriginalSetting = false)
        {
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, string.Format("MatchListBookmarks: EnableShowHiddenBookmarks Before >> Current Reference Count: {0}, Restore Setting Option: {1}", MatchListBookmarks._hiddenBookmarkReferenceCount, restoreOriginalSetting), null);

            if (restoreOriginalSetting)
            {
                if (_hiddenBookmarkReferenceCount > 0) //if negative, something is unbalanced
                {
                    _hiddenBookmarkReferenceCount--;
                }
                if (_hiddenBookmarkReferenceCount == 0)
                {
                    _document.Bookmarks.ShowHidden = _documentShowHiddenBookmarkOption;
                }
            }
            else
            {
                if (_hiddenBookmarkReferenceCount == 0)
                {
                    // Only the first enable of a nesting saves the setting, so inner calls do not
                    // record the already-forced true.
                    _documentShowHiddenBookmarkOption = _document.Bookmarks.ShowHidden;
                }
                _hiddenBookmarkReferenceCount++;
                if (!_document.Bookmarks.ShowHidden)
                {
                    _document.Bookmarks.ShowHidden = true;
                }
            }
            StyleGuardTrace.Debug(StyleGuardTraceType.Informational, string.Format("MatchListBookmarks: EnableShowHiddenBookmarks After >> restoreOriginalSetting: {2}, Current Reference Count: {0}, Current Hidden Bookmark Document Setting: {1}", MatchListBookmarks._hiddenBookmarkReferenceCount, _documentShowHiddenBookmarkOption, restoreOriginalSetting), null);
        }

        /// <summary>
        /// Compares the number of document bookmarks, as mapped by name to tracked tags, with the
        /// size of the tracked collection. A mismatch throws an exception that the catch below
        /// logs, so the caller never sees it.
        /// </summary>
        public void ValidateBookmarkTagCollection()
        {
            try
            {
                EnableShowHiddenBookmarks();
                var tmpBookmarkTags = new BookmarkTags();

                var docBookmarks = GetObjectsInRange(_document.Content.Start,_document.Content.End);
                if (docBookmarks != null && docBookmarks.Count > 0)
                {
                    tmpBookmarkTags.AddRange(docBookmarks.Cast<Bookmark>()
                        .Select(item => BookmarkTags.GetBookmarkTagByBookmarkName(item)));
                }
                if (tmpBookmarkTags.Count != this.BookmarkTags.Count)
                {
                    throw new Exception("Internal BookmarkTag Collection does not match the state of the document!");
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                // A "deleted object" COM error is logged only as a warning; any other COM error is
                // logged as an error.
                if (comEx.Message.Contains("Object has been deleted"))
                {
                    // This is ok, we were in a refrences that we didnt know, that the action indeed deleted stuff.
                    StyleGuardTrace.Log(StyleGuardTraceType.Warning, "MatchListBookmarks: ValidationBookmarkTagCollection ** Warning ** Bookmarks were deleted already.", null);
                }
                else // just log error, don't stop Action or notify user
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "MatchListBookmarks: ValidationBookmarkTagCollection - COMException: ", comEx);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "MatchListBookmarks: ValidateBookmarkTagCollection - Exception", e);
            }
            finally
            {
                EnableShowHiddenBookmarks(restoreOriginalSetting:true);
            }
        }

    }
}
