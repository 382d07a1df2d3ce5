namespace PrivoLix.StyleGuard.Core {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using System.Linq;
    using System.Drawing;
    using System.Text.RegularExpressions;
    using System.ComponentModel;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using Microsoft.Office.Interop.Word;
    using WordApp = Microsoft.Office.Interop.Word.Application;


    /// <summary>
    /// Base class for common document processing, used for analysis/document tagging.
    /// </summary>
    public abstract class ProcessDocumentBase {
        public int CurMatchRangeStart = 0;
        public int CurMatchRangeEnd = 0;
        public string CurMatchId = null;
        public readonly int DefaultTagSearchDistance = 300;

        public delegate void IncrementUndoItemsFunc(Document doc, int undoCount, bool updateLastDocumentText = false);
        public delegate object GetNearestTagFunc(int searchStart, ref int thisDistance, SearchDirection searchDirection);


        public Document document { get; private set; }

        private IncrementUndoItemsFunc _incrementUndoItemsDelegate = null;
        public IncrementUndoItemsFunc IncrementUndoItemsDelegate {
            get { return _incrementUndoItemsDelegate; }
            set { _incrementUndoItemsDelegate = value; }
        }
        protected static readonly Regex IsHyperlinkRegex = new Regex("");


        #region Protected and Public Abstract Methods and Properties
        /// <summary>
        /// Get total errors for document (TagCount).
        /// </summary>
        /// <returns></returns>
        public abstract int GetErrorCount();

        /// <summary>
        /// Get total tags currently in the document (TagCount).
        /// </summary>
        /// <returns></returns>
        public abstract int GetTotalCurrentTagCount();

        /// <summary>
        /// Get total matches (nodes) found in the document.
        /// If sgTags.Count is passed in, the number of issue matches
        /// will be calculated.
        /// </summary>
        /// <param name="sgTags"></param>
        /// <returns></returns>
        public abstract int GetTagCount(object sgTags, bool sgTagsOnly = false);

        /// <summary>
        /// Get Tag/Node index in document.
        /// </summary>
        /// <returns></returns>
        public abstract int GetTagIndex(object tag);

        /// <summary>
        /// Get the match ID attr for the tag.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public abstract string GetTagMatchID(object tag);

        /// <summary>
        /// Get a tag using a matchID.
        /// </summary>
        /// <param name="matchID"></param>
        /// <returns></returns>
        public abstract object GetTagByMatchID(string matchID);

        /// <summary>
        /// Get the closest tag to a write-as-you-go range.
        /// </summary>
        /// <param name="curRange"></param>
        /// <returns></returns>
        public abstract object GetAsYouWriteNearestTag(Microsoft.Office.Interop.Word.Range curRange);

        /// <summary>
        /// Get the nearest tag in either direction (forward/back).
        /// </summary>
        /// <param name="location"></param>
        /// <param name="distance"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public abstract object GetNearestTag(int location, ref int distance, SearchDirection direction);

        /// <summary>
        /// Gets the object from tags of the derived object type
        /// for the selected node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public abstract IStyleGuardTag GetTag(object node);

        /// <summary>
        /// Get list of tagged matches for the doc using
        /// the sample ruleID. Nodes are returned.
        /// </summary>
        /// <param name="ruleID"></param>
        /// <returns></returns>
        public abstract IList<object> GetTagsByRuleID(string ruleID);

        /// <summary>
        /// Get list of tagged matches for the doc using
        /// the sample matchID. Nodes are returned.
        /// </summary>
        /// <param name="matchID"></param>
        /// <returns></returns>
        public abstract IList<object> GetTagsByMatchID(string matchID);

        /// <summary>
        /// Delete matches from the doc that were passed in
        /// using the tags object.
        /// </summary>
        /// <param name="tags"></param>
        public abstract void DeleteTags(IList<object> tags);

        /// <summary>
        /// Finds the next tag using the direction passed in along
        /// with a specified distance to search (backwards/forwards).
        ///
        /// </summary>
        /// <param name="searchDirection"></param>
        /// <returns></returns>
        public abstract object FindNextTagByDirection(SearchDirection searchDirection, Microsoft.Office.Interop.Word.Selection curSelection);

        /// <summary>
        /// Locates a tag by displacing the search start position relative
        /// to the start of the document.
        /// </summary>
        /// <returns></returns>
        public abstract object FindTagByLocation(TagLocation tagLocation);

        /// <summary>
        /// Applies a suggestion to a specific match.
        /// </summary>
        /// <param name="matchId"></param>
        /// <param name="matchedTag"></param>
        /// <param name="deletedTags"></param>
        public abstract void ApplyMatch(string matchId, out object matchedTag, out IList<object> deletedTags);

        /// <summary>
        /// Applies a suggestion to all matches of the same type within the document.
        /// </summary>
        /// <param name="matchId"></param>
        /// <param name="matchedTag"></param>
        /// <param name="deletedTags"></param>
        public abstract void ApplyMatchAll(string matchId, out object matchedTag, out IList<object> deletedTags);

        /// <summary>
        /// Applies the suggestion from the match rule as a replacement for
        /// the Sg match tag.
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="curMatchTag"></param>
        /// <param name="moveToEndOfWord"></param>
        /// <param name="updateLastDocumentText"></param>
        protected abstract void ApplyMatchToTags(object tags, object curMatchTag, bool moveToEndOfWord, bool updateLastDocumentText);

        /// <summary>
        /// Does the action of ignoring a tag plus cleanup/removal from document.
        /// </summary>
        /// <param name="matchid"></param>
        /// <param name="ignoredStyleRule"></param>
        /// <param name="resetContextMenu"></param>
        /// <returns></returns>
        public abstract Int32 IgnoreMatch(string matchid, out StyleRule ignoredStyleRule, out bool resetContextMenu);

        /// <summary>
        /// Does the actual process of moving each section of text,
        /// tagging and performing subsequent scope checks.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="rangeText"></param>
        /// <param name="preRangeTagCount"></param>
        /// <param name="hasRevisions"></param>
        public abstract void ProcessRange(ref Microsoft.Office.Interop.Word.Range range, ref string rangeText, int preRangeTagCount, bool hasRevisions);

        /// <summary>
        /// Process a section of text (used during analysis process).
        /// </summary>
        /// <param name="text"></param>
        /// <param name="locBase"></param>
        /// <param name="locEnd"></param>
        /// <param name="scope"></param>
        /// <param name="sectionRange"></param>
        /// <param name="curTagCount"></param>
        /// <param name="hasRevisions"></param>
        public abstract void AnalyzeSection(string text, int locBase, int locEnd, RuleScope scope, Microsoft.Office.Interop.Word.Range sectionRange, int curTagCount, bool hasRevisions);

        /// <summary>
        /// Gets tagging statistics.
        /// </summary>
        /// <param name="matchCount"></param>
        /// <param name="dictionaryFixes"></param>
        /// <param name="dictionaryMatches"></param>
        public abstract void GetTaggingStatistics(
            ref int matchCount,
            ref Dictionary<StyleCategory, int> dictionaryFixes,
            ref Dictionary<StyleCategory, int> dictionaryMatches
        );

        /// <summary>
        /// Analyzes an existing tag within a range.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="docStart"></param>
        /// <param name="docEnd"></param>
        /// <param name="modifiedTags"></param>
        /// <param name="preRangeTagCount"></param>
        public abstract void AnalyzeExistingTagsForRange(ref int start, ref int end, ref int docStart, ref int docEnd, out IList<object> modifiedTags, out int preRangeTagCount);

        /// <summary>
        /// Removes all SG nodes out of the document.
        /// </summary>
        public abstract void RemoveAllDocumentNodes();

        /// <summary>
        /// Rebuilds the doc level match representation.
        /// </summary>
        public abstract void RebuildDocLevelMatchList();

        /// <summary>
        /// Underline regions on document (shows user regions of interest).
        /// </summary>
        /// <param name="tag"></param>
        public abstract void ShowUnderline(object tag);

        /// <summary>
        /// Removes underlines from the document.
        /// </summary>
        /// <param name="tag"></param>
        public abstract void RemoveUnderline(object tag);

        #endregion

        #region Virtual Public/Protected Methods

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected ProcessDocumentBase() {
        }

        /// <summary>
        /// Constructor to set all instance variables and data
        /// related to the WordDocument that we are currently interacting
        /// with.
        /// </summary>
        /// <param name="doc"></param>
        protected ProcessDocumentBase(Microsoft.Office.Interop.Word.Document doc) {
            document = doc;
        }

        /// <summary>
        /// Adds a comment for the current match to doc
        /// </summary>
        /// <returns></returns>
        public virtual object AddComment(string matchid, bool moveToNext) {
            return null;
        }

        /// <summary>
        /// Get bookmark count.
        /// </summary>
        /// <param name="selection"></param>
        /// <returns></returns>
        public virtual Int32 BookmarksInSelection(Microsoft.Office.Interop.Word.Selection selection, bool getAllBookmarks = true) {
            return 0;
        }

        /// <summary>
        /// Gets all bookmarks or just hyperlink bookmarks, in the specified range of the document.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="getAllBookmarks"></param>
        /// <returns></returns>
        public virtual Microsoft.Office.Interop.Word.Bookmarks GetBookmarksInRange(Microsoft.Office.Interop.Word.Range range, bool getAllBookmarks = true) {
            return null;
        }

        /// <summary>
        /// Gets all BookmarkTags, or just BookmarkTags of the specified TagType, within the specified
        /// Range.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual BookmarkTags GetBookmarkTagsInRange(Microsoft.Office.Interop.Word.Range range, TagType type) {
            return null;
        }

        /// <summary>
        /// Bookmark Match Locations (Text).
        /// </summary>
        /// <param name="matchid"></param>
        public virtual void BookmarkMatchLocations(String matchid) {
        }

        /// <summary>
        /// Clears all bookmarks that have been used for matches in the document.
        /// </summary>
        public virtual void ClearAllMatchedBookmarks() {
        }

        /// <summary>
        /// Removes all tags for the specified ruleid.
        /// </summary>
        /// <param name="ruleid"></param>
        public virtual void RemoveTagsByRuleID(String ruleid) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Remove all tags from the Word document.
        /// </summary>
        /// <returns></returns>
        public virtual Boolean RemoveAllTags(bool onSave = false) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Restores all tags in the document.
        /// </summary>
        public virtual void RestoreAllTags() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Highlights a tag that is selected from the UI/TreeView.
        /// </summary>
        public virtual void SelectMatchedTag(Object tag) {
        }

        /// <summary>
        /// Scroll to the range passed in and sets the current selection
        /// object to the range specified.
        /// </summary>
        /// <param name="range"></param>
        public virtual void ScrollIntoView(Microsoft.Office.Interop.Word.Range range) {
            if (range == null) {
                throw new ArgumentNullException("range");
            }

            foreach (Microsoft.Office.Interop.Word.Window item in document.Windows) {
                object scrollIntoView = true;

                item.ScrollIntoView(range, ref scrollIntoView);
                break;
            }
        }

        /// <summary>
        /// Updates the current tags for the document if we
        /// started in a current analyzed state.
        /// </summary>
        public virtual void UpdateCurrentTags() {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Simple validation function to set internal properties of the class to the given word object
        /// </summary>
        /// <param name="objValidate"></param>
        /// <param name="validationType"></param>
        protected void ValidateObjectType(Object objValidate, Type validationType, Boolean isComObject = false) {

            if (objValidate == null) {
                return;
            }

            try {
                if (!isComObject) {
                    if (objValidate.GetType().Equals(validationType)) {
                        return;
                    }
                }
                else {
                    String fullname = objValidate.GetType().FullName;

                    if (fullname == null || fullname.Equals("System.__ComObject")) {
                        return;
                    }
                }

                throw new ArgumentException("Object was not of the type specified or a COM object!");
            }
            catch(Exception ex) {
                StyleGuardTrace.Debug(StyleGuardTraceType.Error, "ProcessDocumentBase: ValidateObjectType() Exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Determines if the character is alphanumeric or not.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        protected static Boolean IsAlphaNumeric(char c) {
            return ((c >= '0') && (c <= '9')) || ((c >= 'a') && (c <= 'z')) || ((c >= 'A') && (c <= 'Z'));
        }

        /// <summary>
        /// Output performance data results to output window.
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="elapsedValue"></param>
        protected static void OutputPerformanceData(String caption, TimeSpan elapsedValue) {
            if (String.IsNullOrWhiteSpace(caption)) {
                caption = String.Empty;
            }

            String perfDetails = String.Format("** Performance Results For: {0}" + "\r\n\tElapsed Time: {1}", caption, elapsedValue);

            StyleGuardTrace.Log(StyleGuardTraceType.Performance, perfDetails);
        }

        /// <summary>
        /// This action is used to step through tags that are currently present (for the reset to
        /// remove button).
        /// </summary>
        /// <param name="searchDirection"></param>
        /// <param name="curSelection"></param>
        /// <param name="getNearestTagFn"></param>
        /// <returns></returns>
        protected Object FindNextTagByDirection(SearchDirection searchDirection, Microsoft.Office.Interop.Word.Selection curSelection, GetNearestTagFunc getNearestTagFn) {
            if (curSelection == null) {
                return null;
            }

            try {
                int searchStart = curSelection.Start;
                int searchStartInit = curSelection.Start;

                // First we want to reset if the current matched tag start/end + curSelection are
                // both with bounds. Only way to do this is to check either way.
                if (((this.CurMatchRangeStart >= curSelection.Start) && (this.CurMatchRangeEnd <= curSelection.End)) ||
                    ((curSelection.Start >= this.CurMatchRangeStart) && (curSelection.End <= this.CurMatchRangeEnd)))
                {

                    StyleGuardTrace.Debug(StyleGuardTraceType.Informational, "  ++ In FindNextTagByDirection: Current Tag is within Selection.");

                    switch (searchDirection) {
                        case SearchDirection.Forward:
                            // In order to find the next tag after the end of the current one, move forward
                            searchStart = this.CurMatchRangeEnd + 1;
                            break;
                        case SearchDirection.Backward:
                            // When searching in the Backward direction, start just before the current tag.
                            searchStart = (this.CurMatchRangeStart - 1);
                            break;
                        default:
                            break;
                    }
                }

                object tagNode;
                bool pastFirstPass = false;
                DateTime accessTime = DateTime.Now.AddMinutes(1);
                bool searchCondition = false;

                // Go get the next occurring node.
                do {
                    int thisDistance = DefaultTagSearchDistance;
                    tagNode = getNearestTagFn.Invoke(searchStart, ref thisDistance, searchDirection);

                    if (tagNode != null) {
                        // We process here as all the processing is document type relevant, so
                        // delegate this to the specific document types
                        SelectMatchedTag(tagNode);

                        // We exit here since we got a tag.
                        break;
                    }

                    // Step through backwards or forwards
                    switch (searchDirection) {
                        case SearchDirection.Forward:
                            searchStart += thisDistance;

                            // If we are out of bounds in the end direction, reset to the start of the document.
                            if ((searchStart >= this.document.Content.End) && !pastFirstPass) {
                                searchStart = 0;
                                pastFirstPass = true;
                            }

                            searchCondition = ((searchStart < searchStartInit) && pastFirstPass) || !pastFirstPass;
                            break;
                        case SearchDirection.Backward:
                            searchStart -= thisDistance;

                            // If we are out of bounds in the beginning direction, reset to the end of the document.
                            if ((searchStart <= 0) && !pastFirstPass) {
                                searchStart = this.document.Content.End;
                                pastFirstPass = true;
                            }

                            searchCondition = ((searchStart > searchStartInit) && pastFirstPass) || !pastFirstPass;
                            break;
                        default:
                            break;
                    }

                    // If we have been going for one minute, exit
                    if (DateTime.Now > accessTime) {
                        StyleGuardTrace.Debug(StyleGuardTraceType.Error, "  ++ In FindNextTagByDirection: Search Time Limited Exceeded, Aborting Process...");
                        break;
                    }

                    if (!searchCondition) {
                        break;
                    }

                } while (true);

                return tagNode;
            }
            catch (Exception ex) {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Failure In FindNextTagByDirection", ex);
            }

            return null;
        }

        /// <summary>
        /// Applies a Suggestion to a Word range, preserving styles already applied to that range.
        /// </summary>
        /// <param name="suggestion">The string to enter into the Range. Styled text is surrounded
        /// by HTML-style markup tags ("<" and ">").</param>
        /// <param name="r">The Range to modify with the input Suggestion.</param>
        protected void ApplySuggestionToRange(string suggestion, Microsoft.Office.Interop.Word.Range r) {

            // If the suggestion does not contain any styling, simply enter it into the range.
            int start = suggestion.IndexOf('<');
            int end = start;
            if (start < 0 || suggestion.IndexOf('>', end) < 0) {
                r.Text = suggestion;
                return;
            }

            // Since the surrounding HTML-style tags indicate styling,
            // re-enter the text into the range by pasting it as HTML.
            object matchStart = r.Start;

            Microsoft.Office.Interop.Word.Font originalFont = r.Font.Duplicate;

            string s;

            object iDataType;
            object iPasteAppend;
            object oUnit;
            object oCount;
            
            StringBuilder stringBuilder = new StringBuilder();
            Encoding encoding = Encoding.GetEncoding("utf-8");

            String header = @"
                                !DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//TR""
                                html
                                head
                                meta http-equiv=Content-Type content=""text/html; charset={0}""
                                head
                                body
                                !--StartFragment--
                                ";

            header = String.Format(header, encoding.WebName);
            int byteCountHeader = encoding.GetByteCount(@"
                                Version: 1.0
                                StartHTML: {0:000000}
                                EndHTML: {1:000000}
                                StartFragment: {2:000000}
                                EndFragment: {3:000000}
                                ") - 16; // the -16 accounts for the placeholders being replaced by six-digit values
            int byteCountFragHeader = encoding.GetByteCount(header);
            int byteCountSuggestion = encoding.GetByteCount(suggestion);
            int byteCountFromEndFragToEndDoc = encoding.GetByteCount(@"
                                <!--EndFragment-->
                                </body>
                                </html>
                                ");
            int startHTML = byteCountHeader;
            int startFragment = startHTML + byteCountFragHeader;
            int endFragment = startFragment + byteCountSuggestion;
            int endHTML = endFragment + byteCountFromEndFragToEndDoc;

            stringBuilder.AppendFormat(@"
                                Version: 1.0
                                StartHTML: {0:000000}
                                EndHTML: {1:000000}
                                StartFragment: {2:000000}
                                EndFragment: {3:000000}
                                ", startHTML, endHTML, startFragment, endFragment);
            stringBuilder.Append(header);
            stringBuilder.Append(suggestion);
            stringBuilder.Append(@"
                                <!--EndFragment-->
                                </body>
                                </html>
                                ");
            s = stringBuilder.ToString();

            iDataType = WdPasteDataType.wdPasteHTML;

            DataObject data = new DataObject();
            data.SetData(DataFormats.Html, s);

            Clipboard.SetDataObject(data, true);
            
            iPasteAppend = Type.Missing;
            oUnit = Type.Missing;
            oCount = Type.Missing;

            r.PasteSpecial(ref oUnit, ref oCount, ref oUnit, ref iPasteAppend, ref iDataType, ref oUnit, ref oUnit);

            object matchEnd = r.Start;
            Range matchRange = this.document.Range(ref matchStart, ref matchEnd);

            // Re-apply the original underline attributes to the pasted text.
            matchRange.Font.Underline = originalFont.Underline;
            matchRange.Font.UnderlineColor = originalFont.UnderlineColor;
        }
        #endregion
    }

    /// <summary>
    /// An object to store the current selection range in case
    /// the user had a bookmark they were working on. The state
    /// is restored whenever the user reviews the document.
    /// </summary>
    public class RangeWithoutBookmarks {
        public int Start { get; set; }
        public int End { get; set; }

        public bool Valid {
            get { return (Start != -1); }
        }

        private string docName { get; set; }
        private int errorCount { get; set; }
        private int rangeSpan = 50;

        public RangeWithoutBookmarks(int span) {
            rangeSpan = span;
        }

        public void SetRange(string name, int count, int middle, int max) {
            // adjust range
            docName = name;
            errorCount = count;
            Start = middle < rangeSpan ? 0 : middle - rangeSpan;
            End = middle + rangeSpan >= max ? max - 1 : middle + rangeSpan;
        }

        public bool ResetIfFileChanged(string name) {
            if (docName != name) {
                ResetRange();
                return true;
            }
            return false;
        }

        public bool ResetIfCountChanged(int count) {
            if (errorCount != count) {
                ResetRange();
                return true;
            }
            return false;
        }

        public void ResetRange() {
            docName = "";
            errorCount = -1;
            Start = -1;
            End = -1;
        }
    }
}
