using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrivoLix.StyleGuard.Common;
using Tst;

namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// A class to analyze a document against the rules of the checking style.
    /// 
    /// Actual usage:
    ///  1. A set of base settings must be populated using various static methods
    ///  2. Once the settings are populated, the dictionary can be built using BuildSearchDictionary
    ///  3. Once the dictionary is built and available, the AnalyzeText method can be called.
    /// </summary>
    public static class ProcessDocument
    {
        /// <summary>
        /// Note that these dictionary settings will be static and global...
        /// </summary>
        #region Global Settings
        public static TstDictionary tstDictSection;
        public static List<StyleRule> styleSectionRules;
        public static List<StyleRule> styleDocumentRules;
        #endregion

        public static void ClearDictionary()
        {
            if (tstDictSection != null)
            {
                tstDictSection = null;
                styleSectionRules = null;
                styleDocumentRules = null;
            }
        }

        /// <summary>
        /// Returns a count of the enabled regex and literal rules from all styles
        /// </summary>
        public static int EnabledRulesCount()
        {
            int total = 0;
            if (tstDictSection != null)
            {
                try
                {
                    total += tstDictSection.Count;
                }
                catch (Exception)
                {
                }
            }
            if (styleSectionRules != null)
                total += styleSectionRules.Count;
            if (styleDocumentRules != null)
                total += styleDocumentRules.Count;
            return total;

        }

        /// <summary>
        /// Removes a StyleRule entry. Use when a rule is about to be deleted from the rule list.
        /// </summary>
        /// <param name="rule"></param>
        public static void RemoveStyleEntry(StyleRule rule)
        {
            // Literal rules are keyed by match text; removing one drops whichever dictionary entry
            // has that key, which may belong to another rule with the same text.
            if (rule.Type == RuleType.Literal)
            {
                tstDictSection.Remove(rule.MatchExpression);
            }
            else
            {
                List<StyleRule> list;
                if (RuleScope.Section == rule.Scope)
                {
                    list = styleSectionRules;
                }
                else
                {
                    list = styleDocumentRules;
                }

                int targetElt = list.FindIndex(r => r.ID == rule.ID);
                if (targetElt >= 0)
                    list.RemoveAt(targetElt); // indexes don't matter, it's a lookup list
            }
        }

        public static void BuildSearchDictionary()
        {
            DateTime dictionaryProcStart = DateTime.Now;
            // Always discards any previous dictionary, so the null check below always passes and
            // the build always starts from scratch.
            ClearDictionary();
            if (tstDictSection == null)
            {
                /* Create a dictionary */
                tstDictSection = new TstDictionary();
                styleSectionRules = new List<StyleRule>();
                styleDocumentRules = new List<StyleRule>();
                try
                {
                    DateTime start = DateTime.Now;
                    /* For each style in the enabled collections */
                    foreach (StyleCollection collection in UserSettings.EnabledCollections)
                    {
                        foreach (Style s in collection.EnabledStyles)
                        {
                            /* For each enabled rules in the active scope of the style */
                            foreach (StyleRule sr in s.GetRules(RuleScope.Section))
                            {
                                // Informational section rules are kept only when ShowInformational
                                // is on; document-scope rules are not filtered this way.
                                if (!sr.IsInformational || UserSettings.ShowInformational)
                                {
                                    if (sr.Type == RuleType.Literal)
                                    {
                                        // A failed add, such as a duplicate key, is ignored; the
                                        // first rule with that literal text keeps the entry.
                                        try
                                        {
                                            tstDictSection.Add(sr.MatchExpression, sr, sr.IgnoreCase);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else
                                    {
                                        styleSectionRules.Add(sr);
                                    }
                                }
                            }
                            foreach (StyleRule sr in s.GetRules(RuleScope.Document))
                            {
                                if (sr.Type == RuleType.Literal)
                                {
                                    try
                                    {
                                        tstDictSection.Add(sr.MatchExpression, sr, sr.IgnoreCase);
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    styleDocumentRules.Add(sr);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    /* Just return whatever we managed to get into the dictionary... */
                }
            }
        }

        public static List<MatchedItem> AnalyzeText(string text, RuleScope scope)
        {
            List<MatchedItem> retval = new List<MatchedItem>();

            TstDictionary dict = tstDictSection;
            List<StyleRule> list = null;
            int contextMargin = 50;

            // Builds lazily on first use, so callers need not call BuildSearchDictionary first.
            if (tstDictSection == null)
            {
                BuildSearchDictionary();
            }
            dict = tstDictSection;
            if (RuleScope.Section == scope)
                list = styleSectionRules;
            else
                list = styleDocumentRules;

            /* 1st - must handle the document as text */
            if (RuleScope.Section == scope)
            {
                try
                {
                    StyleCategory gpsIgnore = StyleCategory.Ignore_Terms;
                    gpsIgnore.ToString();

                    DateTime start = DateTime.Now;
                    string docText = string.Copy(text);
                    int position = 0;
                    char prevChar = (char)0;
                    bool informational = UserSettings.ShowInformational;
                    while (docText.Length > 0)
                    {
                        /* Find nearest match from the start of the document */
                        Tst.TstDictionaryEntry entry = dict.Find(docText, prevChar, true);
                        int wordEnd = 0;


                        if (entry != null)
                        {
                            wordEnd = entry.Key.Length;
                            StyleRule rule = (StyleRule)entry.Value;
                            // Document-scope literals share the dictionary, but only section rules
                            // are reported here.
                            if (RuleScope.Section == rule.Scope)
                            {
                                Style theStyle = ((StyleRule)entry.Value).ParentStyle;

                                /* By default, skip GPS exception list items */
                                if (theStyle.Category != gpsIgnore)
                                {
                                    Guid ruleId = Guid.NewGuid();
                                    bool proceed = true;

                                    string foundString = docText.Substring(0, wordEnd);
                                    string repString = rule.SuggestionExpression;
                                    bool matchFound = foundString != repString;
                                    // A match counts as unchanged only if it is already all upper
                                    // case and equals the suggestion ignoring case; then nothing
                                    // is suggested and the hit is dropped unless informational
                                    // rules are shown.
                                    if (rule.IgnoreCase && foundString.ToUpper() == foundString && foundString.ToUpper() == repString.ToUpper())
                                    {
                                        matchFound = false;
                                        repString = null;
                                    }


                                    // Identical found and suggested text is still reported when
                                    // informational display is on and the rule is
                                    // ErrorAndInformational.
                                    if (matchFound || (informational && rule.Category == RuleCategory.ErrorAndInformational))
                                    {
                                        if (repString != null && foundString[0] == char.ToUpper(foundString[0]) && !string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(repString) && repString.Length > 1)
                                        {
                                            // Capitalise the suggestion only at a sentence start:
                                            // text start, after a line break, quote, bracket or
                                            // parenthesis, after ". " style punctuation and a
                                            // space, or after a closing quote that follows ., ! or
                                            // ?. Example: "Done. the" checks '.' two characters
                                            // back.
                                            if (position == 0 || text[position - 1] == '\r' || text[position - 1] == '“' || text[position - 1] == '\"' || text[position - 1] == '[' || text[position - 1] == '(' || (text[position - 1] == ' ' && position >= 2 && ".!?;:".IndexOf(text[position - 2]) != -1) || (position >= 3 && (text[position - 2] == '"' || text[position - 2] == '”') && ".!?".IndexOf(text[position - 3]) != -1))
                                            {
                                                repString = char.ToUpper(repString[0]) + repString.Substring(1, repString.Length - 1);
                                                // Once capitalised, a suggestion equal to the found
                                                // text means the text is already correct, so the hit
                                                // is dropped.
                                                if (repString == foundString)
                                                    proceed = false;
                                            }
                                        }

                                    }
                                    else
                                        proceed = false;

                                    if (proceed)
                                    {
                                        RuleScope ruleScope = rule.Scope;

                                        /* Added where left and right ends of text is reached */
                                        bool reachedLeftEnd = false;
                                        bool reachedRightEnd = false;
                                        MatchedItem matchedItem = new MatchedItem(rule, position,
                                            foundString,
                                            repString,

                                            GetMatchLeftContext(text, position, foundString.Length,
                                                contextMargin, true, out reachedLeftEnd),

                                            GetMatchRightContext(text, position, foundString.Length,
                                                contextMargin, true, out reachedRightEnd),

                                            reachedLeftEnd, reachedRightEnd
                                        );
                                        retval.Add(matchedItem);

                                    }
                                }
                            }
                        }

                        // Extends past the matched key to the end of the whole word, keeping
                        // decimal separators inside numbers such as "3.14" or "1,000", so the next
                        // search never starts mid-word.
                        while (wordEnd < docText.Length && (Common.Util.IsAlphaNumeric(docText[wordEnd]) ||
                             ((docText[wordEnd] == '.' || docText[wordEnd] == ',') &&
                              (wordEnd + 1 < docText.Length) &&
                              (docText[wordEnd + 1] >= '0' && docText[wordEnd + 1] <= '9') )))
                        {
                            wordEnd++;
                        }
                        // With no match at a non-alphanumeric character, step one character so the
                        // loop always advances and ends.
                        if (wordEnd == 0)
                        {
                            wordEnd++;
                        }
                        // Find the next word in the remainder
                        while (docText.Length > wordEnd)
                        {
                            char c = docText[wordEnd];
                            if (c == ' ' || c == '\r' || c == '\n')
                            {
                                wordEnd++;
                                continue;
                            }
                            break;
                        }
                        // Trailing spaces or line breaks end the scan; there is no word left to
                        // look up.
                        if (wordEnd >= docText.Length)
                            break;

                        // The character before the next word is passed to Find so a lookup can
                        // depend on what precedes it.
                        if (wordEnd > 0)
                            prevChar = docText[wordEnd - 1];
                        // docText is always the suffix of text starting at position, so position
                        // indexes the original text for context and sentence-start checks.
                        docText = docText.Substring(wordEnd);
                        position += wordEnd;
                    }

                }
                catch (Exception e)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Error, "In AnalyzeText (searching thr' literals): ", e);
                }
            }


            StyleRule ruleBeingProcessed = null;
            /* 2nd - Must handle the document as regular expressions */
            try
            {
                Style currentStyle = null;
                foreach (StyleRule rule in list)
                {
                    bool addedRegexMatch = false;

                    ruleBeingProcessed = rule;
                    // When a rule with StopCheckingWhenMatched has matched, currentStyle holds
                    // its style and later rules of that style are skipped; this relies on a
                    // style's rules being next to each other in the list.
                    if (null == currentStyle
                        || currentStyle != rule.ParentStyle)
                    {
                        currentStyle = null;
                        if (RuleType.RegularExpression == rule.Type)
                        {
                            foreach (Match mt in rule.RegularExpression.Matches(text))
                            {
                                Guid ruleId = Guid.NewGuid();
                                Style theStyle = rule.ParentStyle;
                                Guid theRuleId = rule.ID;
                                RuleScope ruleScope = rule.Scope;

                                string alternate = String.Empty;
                                string w = text.Substring(mt.Index, mt.Length);
                                // Trailing carriage returns, vertical tabs and spaces are
                                // trimmed so the reported word and its right context start at
                                // the real word end.
                                char[] trimChars = new char[] { '\r', (char)11/*Chr(11) -> vertical tab*/, ' ' }; // Trim carriage return AND vertical tab chars
                                w = w.TrimEnd(trimChars);

                                if (!String.IsNullOrEmpty(rule.SuggestionExpression))
                                {
                                    // The suggestion is a substitution pattern, so group
                                    // references like $1 are filled from this match.
                                    alternate = mt.Result(rule.SuggestionExpression);
                                }

                                // A rewrite that yields the same text is not a hit.
                                if (w != alternate)
                                {
                                    /* Added where left and right ends of text is reached */
                                    bool reachedLeftEnd = false;
                                    bool reachedRightEnd = false;
                                    MatchedItem matchedItem = new MatchedItem(rule, mt.Index,
                                        w,
                                        alternate, 
                                        GetMatchLeftContext(text, mt.Index, w.Length, contextMargin, true, out reachedLeftEnd),
                                        GetMatchRightContext(text, mt.Index, w.Length, contextMargin, true, out reachedRightEnd),
                                        reachedLeftEnd, 
                                        reachedRightEnd
                                    );

                                    // Overlap resolution assumes retval is ordered by start;
                                    // it walks backwards from the end and stops at the first
                                    // item that ends at or before this start.
                                    int start2Diff = matchedItem.start;
                                    int end2Diff = matchedItem.start + matchedItem.length;
                                    bool noOverlap = true;

                                    /* Addressing issue with overlapping - the enclosing match wins */
                                    int j;
                                    for (j = retval.Count - 1; j >= 0; j--)
                                    {
                                        StyleGuardTrace.Log(StyleGuardTraceType.Informational, string.Format("checking item {0} start = {1}; length = {2} -->{3}<--", j, retval[j].start, retval[j].length, retval[j].text));

                                        /* if the previous item's start is less than our current items end...overlapping at all... */
                                        if (retval[j].start < end2Diff)
                                        {
                                            /* if the item's start + length is less than our start... stop looking, we're done.  The rest are lower value.*/
                                            if (retval[j].start + retval[j].length <= start2Diff)
                                                break;

                                            /* If the new match starts before the previous item or reaches its end, it replaces it */
                                            if (start2Diff < retval[j].start || end2Diff >= retval[j].start + retval[j].length)
                                            {
                                                retval.RemoveAt(j);
                                            }
                                            else
                                            {
                                                /* We're done NOW - problems exist with accepting this rule */
                                                noOverlap = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (noOverlap)
                                    {
                                        // j is -1 after a full scan and the insert goes at the
                                        // front; after a break it is the index of the
                                        // preceding item and the insert goes after it.
                                        retval.Insert(j + 1, matchedItem);

                                        addedRegexMatch = true;
                                    }
                                }
                            }


                        }

                        /* Stop checking the rest of this style's rules once a rule that asks for it has matched */
                        if (addedRegexMatch && rule.StopCheckingWhenMatched)
                        {
                            currentStyle = rule.ParentStyle;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string ruleInfo = "";
                if (ruleBeingProcessed != null)
                {
                    // Details of the failing rule are logged; the catch makes one bad rule end
                    // the regex pass but keeps every hit found so far.
                    ruleInfo = string.Format("Collection: {0}; Style: {1} Rule: {2}; Desc: {3}\n", ruleBeingProcessed.ParentStyle.ParentCollection.Name, ruleBeingProcessed.ParentStyle.Name, ruleBeingProcessed.Order, ruleBeingProcessed.AdditionalDescription);
                }
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Failed - " + ruleInfo, e);
            }

            return retval;
        }

        /// <summary>
        /// Sets leftEnd if we hit the left end of the text while attemptig to get the requested number of chars to the left
        /// 
        /// Optionally, apply a rule saying that we'll never put a break between words if the break isn't the length of the margin to
        /// either side of the string.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="margin"></param>
        /// <param name="flexibleMargin"></param>
        /// <returns></returns>
        public static string GetMatchLeftContext(string text, int start, int length, int margin, bool flexibleMargin, out bool leftEnd)
        {
            int len = text.Length;
            int rangeStart = (start > margin) ? start - margin : 0;
            // Widens the left margin back to the start of the word it cuts into, so context never
            // begins mid-word. Example: start 120, margin 50 gives 70, moved back to just after
            // the nearest space.
            if (flexibleMargin && rangeStart > 0 && !char.IsWhiteSpace(text[rangeStart]))
            {
                // Move left end to nearest word boundary
                int newRangeStart = text.Substring(0, rangeStart + 1).LastIndexOfAny(new char[] { ' ', '\n', '\t' });
                rangeStart = -1 == newRangeStart ? 0 : newRangeStart + 1;
            }
            // leftEnd is true only when the context reaches the start of the text.
            leftEnd = 0 == rangeStart;
            return text.Substring(rangeStart, start - rangeStart);
        }

        /// <summary>
        /// Sets rightEnd if we hit the end of the text while attempting to build the right margin
        /// 
        /// Optionally, apply a rule saying that we'll never put a break between words if the break isn't the length of the margin to
        /// either side of the string.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="margin"></param>
        /// <param name="flexibleMargin"></param>
        /// <returns></returns>
        public static string GetMatchRightContext(string text, int start, int length, int margin, bool flexibleMargin, out bool rightEnd)
        {
            int len = text.Length;
            // rangeEnd may lie past the text; it is clamped below.
            int rangeEnd = start + length + margin;
            // If the margin ends inside a word, extend to the next space, newline or tab, or to
            // the text end if there is none.
            if (flexibleMargin && rangeEnd < len && !char.IsWhiteSpace(text[rangeEnd - 1]))
            {
                // Move right end to nearest word boundary
                int newRangeEnd = text.Substring(rangeEnd, text.Length - rangeEnd).IndexOfAny(new char[] { ' ', '\n', '\t' });
                rangeEnd = -1 == newRangeEnd ? len : rangeEnd + newRangeEnd;
            }
            rangeEnd = Math.Min(len, rangeEnd);
            rightEnd = len == rangeEnd;
            return text.Substring(start + length, rangeEnd - start - length);
        }


        /// <summary>
        /// A fixed-margin, trimmed context used without word-boundary adjustment.
        /// </summary>
        public static string GetMatchContext(string text, int start, int length, int margin)
        {
            int len = text.Length;
            int rangeStart = (start > margin) ? start - margin : 0;
            int rangeEnd = start + length + margin;
            rangeEnd = Math.Min(len, rangeEnd);
            return text.Substring(rangeStart, rangeEnd - rangeStart).Trim();
        }

    }
}
