/*
 * Wraps a Word bookmark that marks a style-rule match in a document, recording which style and
 * rule matched and painting the bookmarked text with a wavy underline whose kind and colour depend
 * on whether the tag is informational. Callers save the range's original underline with
 * SetFormattingFonts so that RestoreFormatting, ConvertTag and Delete can later put it back. Style
 * and rule objects are resolved lazily from the stored GUIDs by searching the style collections in
 * UserSettings. Tags chain through Next and Prev, and Delete clears every link along that chain in
 * both directions before restoring formatting and removing the bookmark.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Word;

namespace PrivoLix.StyleGuard.Core
{
    public class BookmarkTag : IBookmarkTag, IStyleGuardTag
    {
        /// <summary>
        /// Generated names are this prefix followed by a GUID with its hyphens removed, so every
        /// generated name is 4 + 32 = 36 characters long.
        /// </summary>
        public const string BookmarkTagPrefix = "_SG_";

        // *****************************************
        // Static initialized field values
        // For Document formatting markup
        internal const WdUnderline SGErrorTagUnderLine = WdUnderline.wdUnderlineWavyDouble;
        internal const WdUnderline SGSuggestionTagUnderLine = WdUnderline.wdUnderlineWavy;
        internal const WdColor SGErrorTagColor = WdColor.wdColorViolet;
        internal const WdColor SGSuggestionTagColor = WdColor.wdColorGreen;

        // Formatting applied to tagged ranges
        private static WdUnderline _formattingErrorFontUnderline = SGErrorTagUnderLine;
        private static WdColor _formattingErrorFontUnderlineColor = SGErrorTagColor;
        private static WdUnderline _formattingSuggestionFontUnderline = SGSuggestionTagUnderLine;
        private static WdColor _formattingSuggestionFontUnderlineColor = SGSuggestionTagColor;
        // *****************************************

        private Style _style;
        private StyleRule _rule;

        /// <summary>
        /// Name is still null here, so CreateName always produces a fresh prefixed GUID name for a
        /// new tag.
        /// </summary>
        public BookmarkTag()
        {
            Name = CreateName();
            IsHidden = true;
            Type = TagType.None;
            Next = null;
            Prev = null;
        }

        #region IBookmarkTag Members

        public TagType Type { get; set; }
        public string Global { get; set; }
        public Guid? MatchID { get; set; }
        public string Suggestion { get; set; }
        public Guid? StyleID { get; set; }
        public Guid? RuleID { get; set; }

        /// <summary>
        /// Assigning Style bypasses the StyleID lookup; reading it only calls GetStyle while
        /// nothing is cached.
        /// </summary>
        public Style Style { get { return _style ?? (_style = GetStyle()); } set { _style = value; } }
        /// <summary>
        /// The lazy lookup needs both StyleID and RuleID to be set and the style to be found in
        /// UserSettings; otherwise Rule reads as null.
        /// </summary>
        public StyleRule Rule { get { return _rule ?? (_rule = GetRule()); } set { _rule = value; } }

        #endregion

        #region IStyleGuardTag

        public string Name { get; set; }
        public IStyleGuardTag Next { get; set; }
        public IStyleGuardTag Prev { get; set; }
        public string MatchingText { get; set; }
        public Range Range { get; set; }
        public bool Ignore { get; set; }

        #endregion

        public Bookmark Bookmark { get; set; }

        public WdUnderline OriginalFontUnderline { get; set; }
        public WdColor OriginalFontUnderlineColor { get; set; }

        /// <summary>
        /// Informational tags get the single wavy green markup and all others the double wavy
        /// violet markup.
        /// </summary>
        public WdUnderline FontUnderline { get { return IsInformational ? _formattingSuggestionFontUnderline : _formattingErrorFontUnderline; } }
        public WdColor FontUnderlineColor { get { return IsInformational ? _formattingSuggestionFontUnderlineColor : _formattingErrorFontUnderlineColor; } }

        public bool IsHidden { get; private set; }
        public bool IsInformational { get; set; }

        /// <summary>
        /// Call this before markup is applied, since it copies whatever underline the font has at
        /// that moment; a null font leaves any earlier saved values unchanged.
        /// </summary>
        public void SetFormattingFonts(Font originalFont)
        {
            if (originalFont == null)
                return;

            OriginalFontUnderline = originalFont.Underline;
            OriginalFontUnderlineColor = originalFont.UnderlineColor;
        }

        public void RestoreFormatting(Range range)
        {
            try
            {
                var currentFontUnderLine = range.Font.Underline;
                var currentFontUnderLineColor = range.Font.UnderlineColor;

                var originalUnderline = OriginalFontUnderline;
                var originalUnderlineColor = OriginalFontUnderlineColor;

                // Any underline value above 99999 is simply cleared to no underline, without using
                // the saved original and without touching the colour.
                if ((int)currentFontUnderLine > 99999)
                {
                    range.Font.Underline = WdUnderline.wdUnderlineNone;
                    return;
                }

                // Underline and colour are checked separately and reset only when they still match
                // a markup value, so an underline the user changed afterwards, e.g. to a single
                // line, is left alone.
                if (currentFontUnderLine.Equals(_formattingErrorFontUnderline) ||
                    currentFontUnderLine.Equals(_formattingSuggestionFontUnderline))
                    range.Font.Underline = originalUnderline;
                if (currentFontUnderLineColor.Equals(_formattingErrorFontUnderlineColor) ||
                    currentFontUnderLineColor.Equals(_formattingSuggestionFontUnderlineColor))
                    range.Font.UnderlineColor = originalUnderlineColor;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Failures are logged rather than thrown: a COM message about a deleted object is
                // only a warning, any other error is logged as an error.
                if (!ex.Message.Contains("Object has been deleted"))
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "BookmarkTag: RestoreFormatting() - COM Exception Occurred.", ex);
                }
                else
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Warning, "BookmarkTag: RestoreFormatting() - ** WARNING ** Bookmark object already deleted.", null);
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "BookmarkTag: RestoreFormatting() - Exception", ex);
            }
        }

        /// <summary>
        /// Bookmark must be set before calling, and a single underline already on the range is kept
        /// rather than overwritten by the markup.
        /// </summary>
        public void ReApplyFormatting()
        {
            // Re-apply SG underline to catch deletion case - only if there is no default underline
            if (Bookmark.Range.Font.Underline != WdUnderline.wdUnderlineSingle)
            {
                Bookmark.Range.Font.Underline = FontUnderline;
                Bookmark.Range.Font.UnderlineColor = FontUnderlineColor;
            }
        }

        public string GetMatchID()
        {
            // A Guid? without a value turns into an empty string, not null, which is why GetStyle
            // and GetRule test with IsNullOrEmpty before parsing.
            return MatchID.ToString();
        }

        public string GetSuggestion()
        {
            return Suggestion;
        }

        public string GetRuleID ()
        {
            return RuleID.ToString();
        }

        public string GetMatchingText() {
            return MatchingText;
        }

        public string GetStyleID()
        {
            return StyleID.ToString();
        }

        public string GetGlobal()
        {
            return Global;
        }

        /// <summary>
        /// Returns null when StyleID is unset or no user style collection contains it.
        /// </summary>
        public Style GetStyle()
        {
            var styleIdStr = GetStyleID();
            Guid styleId;
            if (!string.IsNullOrEmpty(styleIdStr) && Guid.TryParse(styleIdStr, out styleId))
                return FindStyle(styleId);

            return null;
        }

        /// <summary>
        /// Any exception during the lookup, including from the Rules indexer, is logged and turned
        /// into a null result.
        /// </summary>
        public StyleRule GetRule()
        {
            try
            {
                var styleIdStr = GetStyleID();
                var ruleIdStr = GetRuleID();

                Guid styleId;
                Guid ruleId;
                if(!string.IsNullOrEmpty(styleIdStr) && !string.IsNullOrEmpty(ruleIdStr) && Guid.TryParse(styleIdStr, out styleId) && Guid.TryParse(ruleIdStr, out ruleId))
                {
                    var sgStyle = FindStyle(styleId);
                    if (sgStyle != null)
                        return sgStyle.Rules[ruleId];
                }
            }
            catch(Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In BookmarkTag: GetRule - Exception occurred", ex);
            }

            return null;
        }

        /// <summary>
        /// Uses the given style instead of searching UserSettings; unlike the parameterless
        /// overload, it does not catch exceptions from the Rules indexer.
        /// </summary>
        public StyleRule GetRule(Style style)
        {
            if (style == null)
                return null;

            var ruleIdStr = this.GetRuleID();
            Guid ruleId;
            if (!string.IsNullOrEmpty(ruleIdStr) && Guid.TryParse(ruleIdStr, out ruleId))
                return style.Rules[ruleId];

            return null;
        }

        /// <summary>
        /// Type changes first, so it holds the new value even if the formatting step throws; SGTag
        /// applies markup, SGGlobalTag restores the saved underline, and other types change only
        /// Type. Bookmark must be set.
        /// </summary>
        public void ConvertTag(TagType newTagType)
        {
            Type = newTagType;
            switch (newTagType)
            {
                case TagType.SGTag:
                    Bookmark.Range.Font.Underline = FontUnderline;
                    Bookmark.Range.Font.UnderlineColor = FontUnderlineColor;
                    break;
                case TagType.SGGlobalTag:
                    RestoreFormatting(Bookmark.Range);
                    break;
            }
        }

        /// <summary>
        /// Unlinks this tag from the neighbouring tags in its linked list, restores the
        /// original underline formatting of the bookmarked range and deletes the bookmark.
        /// </summary>
        /// <returns>True if the bookmark is removed or already gone, false if an exception occurs.</returns>
        public bool Delete()
        {
            // A tag with no bookmark counts as already deleted, and its Next and Prev links are
            // left as they are.
            if (Bookmark == null)
                return true;

            // *************************************
            // This is to fix a bug introduced when GetTags() returns sorted objects.
            // If the bookmark collection is not in ascending order, the linked list will
            // be bogus and this method will delete multiple bookmarks.
            // This is a workaround and not a long-term solution.
            try
            {
                // Example: for a chain A, B, C with Delete called on C, this loop clears C.Prev
                // and B.Next, then B.Prev and A.Next, so no backward link survives.
                IStyleGuardTag item = Prev;
                IStyleGuardTag current = this;

                // If the Prev (prior) items exist...
                while (item != null)
                {
                    // Then break the link (cleanly at the current item references
                    current.Prev = null;
                    // Clearing Next before moving on means the walk follows only the saved item
                    // reference, so it terminates even though links are being removed.
                    item.Next = null;

                    // Move down the line to the next object to be unlinked
                    current = item;
                    item = item.Prev;
                }

                // Cleanup for later items
                item = Next;
                // Mirrors the loop above in the forward direction, so after both loops no tag
                // reachable from this one keeps a link.
                current = this;

                // If the Next (later) items exist...
                while (item != null)
                {
                    // Then break the link (cleanly at the current item references)
                    current.Next = null;
                    item.Prev = null;

                    // Move to the next object to unlink
                    current = item;
                    item = item.Next;
                }
                // *************************************

                RestoreFormatting(Bookmark.Range);
                // RestoreFormatting catches and logs its own errors, so a failure there does not
                // stop the bookmark from being deleted.
                Bookmark.Delete();
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // A bookmark that Word reports as already deleted is treated as success, like a
                // missing one; any other failure falls through to return false.
                if (!ex.Message.Contains("Object has been deleted"))
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "BookmarkTag: Delete() COM Exception Occurred.", ex);
                }
                else
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Warning, "BookmarkTag: Delete() ** WARNING ** Bookmark object already deleted.", null);
                    return true;
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "BookmarkTag: Delete() Exception Occurred.", ex);
            }

            return false;
        }

        private string CreateName()
        {
            // An existing non-blank Name is kept, so a name is generated at most once per tag.
            if (!string.IsNullOrWhiteSpace(Name))
                return Name;

            var guid = Guid.NewGuid().ToString();
            return string.Format("{0}{1}", BookmarkTagPrefix, guid.Replace("-", ""));
        }

        /// <summary>
        /// Collections are searched in order and the first one containing the ID wins; null is
        /// returned when none does.
        /// </summary>
        private static Style FindStyle(Guid styleId)
        {
            return (from col in UserSettings.AllUserStyleCollections
                    where col.StylesList.ContainsKey(styleId)
                    select col.StylesList[styleId]).FirstOrDefault();
        }

        /// <summary>
        /// A missing style or any lookup failure is recorded through the debug trace and yields
        /// null instead of throwing.
        /// </summary>
        private static StyleRule GetRule(Guid guidStyleID, Guid guidRuleID)
        {
            try
            {
                var style = FindStyle(guidStyleID);
                if (style == null)
                {
                    StyleGuardTrace.Debug(StyleGuardTraceType.Informational, string.Format("No Style Found for Style ID {0}", guidStyleID), null);
                    return null;
                }

                return style.Rules[guidRuleID];
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Debug(StyleGuardTraceType.Informational, "MatchListBookmarks: GetRule - Failure getting StyleRule from IDs", ex);
            }

            return null;
        }
    }
}
