/*
 * Converts a source stylebook in XML into the style collection XML used by this library. Each
 * source entry is first given a fresh GUID in StylesIDMap. Each entry then becomes a Style element
 * with a rewritten description, a Links block, and Literal Rule elements derived from phrase
 * patterns in its name and description. Every rule's match text is counted in rulesCache as styles
 * are built, and RemoveDuplicates then keeps one copy of each repeated match. The ID map and
 * counts are instance state, and the factory returns a new instance per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;

namespace PrivoLix.StyleGuard.Core
{
    public class ImportAPFactory
    {
      /// <summary>
      /// Returns a new instance each time, so StylesIDMap and rulesCache start empty for each
      /// import.
      /// </summary>
      public static ImportAP GetImportAP()
      {
          return new ImportAPImp();
      }
    }

    class ImportAPImp : ImportAP
    {
        private XmlDocument stylesDoc;
        private XmlDocument apDoc;

        /// <summary>
        /// Maps each source entry's i attribute to the GUID string used as its Style id. It is
        /// filled before any style is built, so FindStyle and FindLinks can resolve entries that
        /// appear later in the source.
        /// </summary>
        private Dictionary<string, string> StylesIDMap = new Dictionary<string, string>();

        /// <summary>
        /// Counts how many rules, across all styles, carry each match text; a count above 1 marks
        /// that text for RemoveDuplicates.
        /// </summary>
        private Dictionary<string, int> rulesCache = new Dictionary<string, int>();

        /// <summary>
        /// Names that mark a style as a topic. Only GetStylesOutOfFile sets this, so it may be
        /// null.
        /// </summary>
        private List<string> topicStyles;

        private void CreateStylesDoc()
        {
            stylesDoc = new XmlDocument();
            stylesDoc.RemoveAll();
            stylesDoc.AppendChild(stylesDoc.CreateProcessingInstruction("xml", "version='1.0'"));
        }

        /// <summary>
        /// Derives literal rules from a style name and its description by running a fixed series of
        /// phrase patterns, each appending to ruleEntries. Order values are 1-based positions in
        /// that list, and headWord is the term most rules suggest.
        /// </summary>
        private List<XmlElement> FindRules(string name, string desc)
        {
            string headWord = "";
            var ruleEntries = new List<XmlElement>();

            // For a name like "Bible, The", the groups are "Bible" and "The". This produces an
            // informational rule for "The Bible" and a warning rule on "Bible" that suggests "The
            // Bible"; headWord becomes "Bible".
            Match m1 = Regex.Match(name, @"(.*), (The|date of)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (m1.Success)
            {
                var rule1 = CreateRule(m1.Groups[2].Value + " " + m1.Groups[1].Value.Trim(), ruleEntries.Count + 1, "", "", false, RuleCategory.Informational);
                ruleEntries.Add(rule1);
                var rule2 = CreateRule(m1.Groups[1].Value.Trim(), ruleEntries.Count + 1, "", m1.Groups[2].Value + " " + m1.Groups[1].Value.Trim(), false, RuleCategory.Warning);
                ruleEntries.Add(rule2);
                headWord = m1.Groups[1].Value.Trim();
            }
            else
            {
                // Otherwise each comma-separated variant becomes an informational rule: "email,
                // e-mail" gives "email" and "e-mail", and headWord is the first piece untrimmed. A
                // name made only of commas leaves splits empty, and splits[0] throws.
                string[] splits = name.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                headWord = splits[0];
                for (int i = 0; i < splits.Length; i++)
                {
                    if (0 < splits[i].Trim().Length)
                    {
                        var rule = CreateRule(splits[i].Trim(), ruleEntries.Count + 1, "", "", false, RuleCategory.Informational);
                        ruleEntries.Add(rule);
                    }
                }
            }

            // Catches an italic term either before "is acceptable in all references" or after it,
            // and adds an informational rule suggesting headWord. When both are present, group 2
            // (the term before) wins.
            String pattern = @"(<i>(.*?)</i> is)?\s?acceptable in all references\.?\s?(for the|for|to the)?\s*(<i>(.*?)</i>)?";
            m1 = Regex.Match(desc, pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            while (m1.Success)
            {
                if (!String.IsNullOrEmpty(m1.Groups[5].Value) || !String.IsNullOrEmpty(m1.Groups[2].Value))
                {
                    var rule = CreateRule(String.IsNullOrEmpty(m1.Groups[2].Value) ? m1.Groups[5].Value : m1.Groups[2].Value,
                        ruleEntries.Count + 1, "", headWord, false, RuleCategory.Informational);
                    ruleEntries.Add(rule);
                }
                m1 = m1.NextMatch();
            }

            // Flags the run-together spelling. For "ice cream", the error rule matches "icecream"
            // and suggests "ice cream".
            if (desc.StartsWith("<p>Two Words", StringComparison.OrdinalIgnoreCase))
            {
                var rule = CreateRule(name.Replace(" ", ""), ruleEntries.Count + 1, "", name, false, RuleCategory.Error);
                ruleEntries.Add(rule);
            }

            // Each "Not/Never/avoid <i>x</i>", optionally followed by "or <i>y</i>", gives one or
            // two error rules suggesting headWord.
            String pattern1 = @"(Not|Never|avoid)\s*<i>(.*?)</i>(\s*or\s*)?(<i>(.*?)</i>)?";
            m1 = Regex.Match(desc, pattern1, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            while (m1.Success)
            {
                if (!String.IsNullOrEmpty(m1.Groups[2].Value) || !String.IsNullOrEmpty(m1.Groups[5].Value))
                {
                    var rule = CreateRule(m1.Groups[2].Value,
                        ruleEntries.Count + 1, "", headWord, false, RuleCategory.Error);
                    ruleEntries.Add(rule);
                    if (!String.IsNullOrEmpty(m1.Groups[5].Value))
                    {
                        rule = CreateRule(m1.Groups[5].Value,
                            ruleEntries.Count + 1, "", headWord, false, RuleCategory.Error);
                        ruleEntries.Add(rule);
                    }
                }
                m1 = m1.NextMatch();
            }

            // Only the first former name is used: the text up to the next period, with the
            // optional italic tags kept outside group 3, becomes a warning rule.
            String pattern5 = @"(formerly names|formerly known as|formerly the|formerly called)\s*(<i>)?(.*?)(</i>)?\.";
            m1 = Regex.Match(desc, pattern5, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (m1.Success)
            {
                var rule5 = CreateRule(m1.Groups[3].Value, ruleEntries.Count + 1, "", headWord, false, RuleCategory.Warning);
                ruleEntries.Add(rule5);
            }

            String pattern2 = @"(Acronym for)\s*<i>(.*?)</i>";
            m1 = Regex.Match(desc, pattern2, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (m1.Success)
            {
                var last = ruleEntries.ElementAt(ruleEntries.Count - 1);
                var rule2 = CreateRule(m1.Groups[2].Value, ruleEntries.Count + 1, "", "", false, RuleCategory.Informational);
                ruleEntries.Add(rule2);
            }

            // The most recently added rule becomes an error that suggests the preferred term, and
            // its description is cleared; the preferred term itself is added as informational.
            // ElementAt throws if no rule was added earlier.
            String pattern3 = @"(The preferred term is|It is now|It is now the)\s*<i>(.*?)</i>";
            m1 = Regex.Match(desc, pattern3, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (m1.Success)
            {
                var last = ruleEntries.ElementAt(ruleEntries.Count - 1);
                last.SetAttribute("suggest", m1.Groups[2].Value);
                last.SetAttribute("category", RuleCategory.Error.ToString());
                var rule3 = CreateRule(m1.Groups[2].Value, ruleEntries.Count + 1, "", "", false, RuleCategory.Informational);
                last.SetAttribute("description", "");
                ruleEntries.Add(rule3);
            }

            // Like the all-references pattern, but only the first occurrence counts and the rule
            // is a warning.
            String pattern4 = @"(<i>(.*?)</i>)?\s?(is acceptable on second reference|Acceptable on second references for)\s*(<i>(.*?)</i>)?";
            m1 = Regex.Match(desc, pattern4, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (m1.Success)
            {
                if (!String.IsNullOrEmpty(m1.Groups[5].Value) || !String.IsNullOrEmpty(m1.Groups[2].Value))
                {
                    var rule = CreateRule(String.IsNullOrEmpty(m1.Groups[2].Value) ? m1.Groups[5].Value : m1.Groups[2].Value,
                        ruleEntries.Count + 1, "", headWord, false, RuleCategory.Warning);
                    ruleEntries.Add(rule);
                }
            }

            // Once this phrase appears, every italic term anywhere in the description, not only
            // after the phrase, becomes a warning rule.
            if (desc.Contains("In second reference:"))
            {
                String pattern6 = @"(<i>(.*?)</i>)";
                m1 = Regex.Match(desc, pattern6, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                while (m1.Success)
                {
                    if (!String.IsNullOrEmpty(m1.Groups[2].Value))
                    {
                        var rule = CreateRule(m1.Groups[2].Value, ruleEntries.Count + 1, "", headWord, false, RuleCategory.Warning);
                        ruleEntries.Add(rule);
                    }
                    m1 = m1.NextMatch();
                }
            }

            return ruleEntries;
        }

        /// <summary>
        /// Builds a Section-scoped Literal rule with a new GUID. ignorecase is "True" only when the
        /// token equals its lowercase form, so "nasa" gives True and "NASA" gives False.
        /// </summary>
        private XmlElement CreateRule(String token, int order, String desc, String suggestion, Boolean stopCheckingWhenMatch, RuleCategory category)
        {
            XmlElement ruleEntry = stylesDoc.CreateElement("Rule");

            ruleEntry.SetAttribute("id", Guid.NewGuid().ToString());
            ruleEntry.SetAttribute("match", token);
            ruleEntry.SetAttribute("title", "");
            ruleEntry.SetAttribute("suggest", suggestion);
            ruleEntry.SetAttribute("ignorecase", token.CompareTo(token.ToLower()) == 0 ? "True" : "False");
            ruleEntry.SetAttribute("description", desc);
            ruleEntry.SetAttribute("order", order.ToString());
            ruleEntry.SetAttribute("stopwhenmatched", stopCheckingWhenMatch.ToString());
            ruleEntry.SetAttribute("scope", "Section");
            ruleEntry.SetAttribute("type", "Literal");
            ruleEntry.SetAttribute("category", category.ToString());

            return ruleEntry;
        }

        private XmlElement CreateLink(String name, String url, String image, String type, String alttext)
        {
            XmlElement linkEntry = stylesDoc.CreateElement("Link");

            linkEntry.SetAttribute("name", name);
            linkEntry.SetAttribute("url", url);
            linkEntry.SetAttribute("img", image);
            linkEntry.SetAttribute("type", type);
            linkEntry.SetAttribute("alttext", alttext);
            return linkEntry;
        }
        // Used to find decription from import AP file
        // Actually get all the subdominants names from "d" node.
        // add tag around to look more formatted.
        private string FindDescription(XmlElement entry)
        {
            // GetElementsByTagName also returns nested d nodes. Each t attribute becomes one <p>
            // paragraph, and a d node without t throws NullReferenceException.
            XmlNodeList desc = entry.GetElementsByTagName("d");
            string theDescription = "";

            foreach (XmlNode dNode in desc)
            {
                theDescription = theDescription + "<p>" + dNode.Attributes["t"].Value + "</p>";
            }
            return theDescription;
        }

        private XmlElement CreateStyleTemplate(string token)
        {
            XmlElement addedItem = stylesDoc.CreateElement("StyleTemplate");

            addedItem.SetAttribute("id", Guid.NewGuid().ToString());
            addedItem.SetAttribute("match", @"\b" + token + @"\b");
            addedItem.SetAttribute("title", "");
            addedItem.SetAttribute("suggest", "");
            addedItem.SetAttribute("ignorecase", "False");
            addedItem.SetAttribute("description", "");
            addedItem.SetAttribute("order", "1");
            addedItem.SetAttribute("stopwhenmatched", "False");
            addedItem.SetAttribute("scope", "Section");
            addedItem.SetAttribute("type", "RegularExpression");

            return addedItem;
        }

        /// <summary>
        /// Turns one source entry into a Style element. FindLinks rewrites the description before
        /// it is stored, and the name and description may then gain a prefix. FindRules reads the
        /// final name and description, and importance and category are set last.
        /// </summary>
        private XmlElement FindStyle(XmlElement entry, string chapterName)
        {
            // Creating a style template in xmldoc
            var addedItem = stylesDoc.CreateElement("Style");
            // Indexing throws unless SaveStylesIDs has already recorded this entry's i value.
            addedItem.SetAttribute("id", StylesIDMap[entry.Attributes["i"].Value]);
            addedItem.SetAttribute("chapter", chapterName);
            addedItem.SetAttribute("sourceID", entry.Attributes["i"].Value);
            addedItem.SetAttribute("name", entry.Attributes["hw"].Value);
            addedItem.SetAttribute("category", StyleCategory.Reference_Terms.ToString());
            string theDescription = FindDescription(entry);
            //Finding all the explanations, we need other attribute rather than this one so that we avoid confliction with the current search methods.
            addedItem.SetAttribute("importance", "6");
            addedItem.AppendChild(FindLinks(ref theDescription, entry));
            addedItem.SetAttribute("description", theDescription);
            //Getting all the rules(if applicable)
            string styleName = addedItem.GetAttribute("name");
            var sb = new StringBuilder(256);//Almost 2 times faster that default buffer size.

            //Check whether the description starts with a parenthesized part of the style name.
            string desc = addedItem.GetAttribute("description");
            // A description that opens with a parenthesis gets the style name put in front.
            // Example: name "Smith" and "<p>(x) Jr. (y) text</p>". The first ')' is at 5 and the
            // next '(' at 11 (it must lie before 30), so "Jr." is appended to give the name
            // "Smith, Jr.". The description becomes "<p>Smith (x) Jr. (y) text</p>".
            if (desc.Length > 0 && desc.IndexOf("<p>(") == 0)
            {
                int firstClosingParIndex = desc.IndexOf(')');
                sb.Append("<p>");
                sb.Append(styleName.Trim());
                sb.Append(" ");
                int pos = styleName.Trim().Length + 1;
                if (firstClosingParIndex > 0)
                {
                    int siblingParIndex = desc.IndexOf('(', firstClosingParIndex+1);
                    int pos1 = -1;
                    if (siblingParIndex > 0 && siblingParIndex < 30)
                    {
                        if ((pos1 = desc.IndexOf(')', siblingParIndex+1)) > 0)
                        {
                            var moreName = desc.Substring(firstClosingParIndex + 1, siblingParIndex - firstClosingParIndex -1);
                            int index;
                            while ((index = moreName.IndexOf("</b>")) >= 0)
                            {
                                moreName = moreName.Substring(0, index) + moreName.Substring(index + 4);
                            }
                            while ((index = moreName.IndexOf("<b>")) >= 0)
                            {
                                moreName = moreName.Substring(0, index) + moreName.Substring(index + 3);
                            }
                            styleName += ", " + moreName.Trim();
                            addedItem.SetAttribute("name", styleName);
                        }
                    }

                    sb.Append(desc.Substring(3));
                    desc = sb.ToString();

                    // pos is name length + 1, the shift caused by the inserted name, so adding
                    // pos1 gives the second ')' in the new text (19 in the example). Bold tags are
                    // stripped only before that point, and pos shrinks by each removed tag's
                    // length.
                    if (pos1 > 0)
                    {
                        pos += pos1;
                        int index;
                        while ((index = desc.IndexOf("</b>")) > 0 && index < pos)
                        {
                            desc = desc.Substring(0, index) + desc.Substring(index + 4);
                            pos -= 4;
                        }

                        while ((index = desc.IndexOf("<b>")) > 0 && index < pos)
                        {
                            desc = desc.Substring(0, index) + desc.Substring(index + 3);
                            pos -= 3;
                        }
                    }
                    addedItem.SetAttribute("description", desc);
                }
            }

            var ruleEntries = FindRules(styleName, desc);

            // Each rule's match is counted for RemoveDuplicates, and containsSuggestion records
            // whether any rule proposes a replacement.
            bool containsSuggestion = false;
            foreach (var rule in ruleEntries)
            {
                addedItem.AppendChild(rule);
                string match = rule.GetAttribute("match");
                if (rulesCache.ContainsKey(match))
                {
                    rulesCache[match]++;
                }
                else
                {
                    rulesCache.Add(match, 1);
                }
                if (!String.IsNullOrEmpty(rule.GetAttribute("suggest")))
                {
                    containsSuggestion = true;
                }
            }

            // The first matching case wins: no description gives 2 and Dictionary_Terms; a name in
            // topicStyles gives 4 and Reference_Topics; any suggesting rule gives 8; anything else
            // gives 6. The topic check uses the possibly extended name.
            if (String.IsNullOrEmpty(addedItem.GetAttribute("description")))
            {
                addedItem.SetAttribute("importance", "2");
                addedItem.SetAttribute("category", StyleCategory.Dictionary_Terms.ToString());
            }
            else if(topicStyles != null && topicStyles.Contains(addedItem.GetAttribute("name")))
            {
                addedItem.SetAttribute("importance", "4");
                addedItem.SetAttribute("category", StyleCategory.Reference_Topics.ToString());
            }
            else if (containsSuggestion)
            {
                addedItem.SetAttribute("importance", "8");
            }
            else
            {
                addedItem.SetAttribute("importance", "6");
            }

            return addedItem;
        }

        // Writes a value for use inside a quoted script string within an href attribute.
        private static string EscapeScriptString(string value)
        {
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.')
                    sb.Append(c);
                else
                    sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// XPath 1.0 literals have no escape character, so the value is wrapped in whichever quote
        /// it lacks. A value containing both is split at each apostrophe: it's "x" becomes
        /// concat('it', "'", 's "x"').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        /// <summary>
        /// For each match text seen more than once, keeps the Rule whose parent Style has the
        /// longest description and removes the others. Only a strictly longer description displaces
        /// the current pick, so ties keep the earliest in document order. Descriptions of 40, 120
        /// and 120 characters leave only the second.
        /// </summary>
        private void RemoveDuplicates()
        {
            foreach (var match in rulesCache.Keys)
            {
                if (rulesCache[match] > 1)
                {
                    var list = styles.SelectNodes(string.Format("//Rule[@match={0}]",
                        ToXPathLiteral(match)));
                    if (list.Count == 0)
                        continue;
                    var longest = ((XmlElement)list.Item(0).ParentNode).GetAttribute("description").Length;
                    var longestRule = 0;
                    for (int i = 1; i < list.Count; i++)
                    {
                        if (((XmlElement)list.Item(i).ParentNode).GetAttribute("description").Length > longest)
                        {
                            longest = ((XmlElement)list.Item(i).ParentNode).GetAttribute("description").Length;
                            longestRule = i;
                        }
                    }
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i != longestRule)
                        {
                            XmlElement rule = (XmlElement)list.Item(i);
                            rule.ParentNode.RemoveChild(rule);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects a style's links and rewrites its description through ref. Existing anchors stay
        /// as they are, and each distinct URL becomes a Web link. Each bold term pairs, in order,
        /// with the entry's next r node. When that node's id is a known entry, the bold text
        /// becomes an anchor calling ShowStyleBySourceID, and a RelatedStyle link keyed by the term
        /// is added.
        /// </summary>
        private XmlElement FindLinks(ref string description, XmlElement entry)
        {
            var elems = stylesDoc.CreateElement("Links");
            Dictionary<string, StyleLink> linksDic = new Dictionary<string, StyleLink>();
            XmlNodeList linksRelatedStyles = entry.GetElementsByTagName("r"); //AP TST links
            int count = 0;
            Dictionary<string, string> linksMatches = new Dictionary<string, string>();
            description = Regex.Replace(description, @"(<a\s*href\s*=\s*""(.*?)"".*?>(.*?)</a>)",
                match =>
                {
                    StyleLink link = new StyleLink();
                    link.Image = "Other.png";
                    link.LinkType = StyleLinkType.Web;
                    link.Name = match.Groups[3].Value;
                    link.AlternateText = match.Groups[3].Value;
                    link.Url = match.Groups[2].Value;
                    // Keys are URLs here and bold terms below, all in one dictionary, so the first
                    // entry for a key wins.
                    if (!linksDic.ContainsKey(match.Groups[2].Value))
                        linksDic.Add(match.Groups[2].Value, link);
                    return match.Groups[1].Value;
                }, RegexOptions.IgnoreCase);
            description = Regex.Replace(description, @"(<b>(.*?)</b>)",
                match =>
                {
                    // After every r node is used, remaining bold terms stay bold. A term already
                    // linked reuses its id without consuming a node. An unknown id still consumes
                    // one, so later terms pair with the following nodes.
                    if (count == linksRelatedStyles.Count) return match.Groups[1].Value;
                    var id = linksMatches.ContainsKey(match.Groups[2].Value) ? linksMatches[match.Groups[2].Value] : linksRelatedStyles.Item(count++).Attributes["i"].Value;
                    string newId = id;
                    if (StylesIDMap.ContainsKey(newId))
                    {
                        if (!linksMatches.ContainsKey(match.Groups[2].Value))
                        {
                            linksMatches.Add(match.Groups[2].Value, newId);
                        }
                        if (!linksDic.ContainsKey(match.Groups[2].Value))
                        {
                            StyleLink link = new StyleLink();
                            link.Image = "Related.png";
                            link.LinkType = StyleLinkType.RelatedStyle;
                            link.Name = match.Groups[2].Value;
                            link.AlternateText = match.Groups[2].Value;
                            link.Url = match.Groups[2].Value;
                            linksDic.Add(match.Groups[2].Value, link);
                        }
                        return "<a href=\"javascript:window.external.ShowStyleBySourceID('','','" + EscapeScriptString(id) + "')\">" + match.Groups[2].Value + "</a>";
                    }
                    else
                    {
                        return match.Groups[1].Value;
                    }
                }, RegexOptions.IgnoreCase);

            foreach (var link in linksDic)
            {
                XmlElement linkEntry = CreateLink(link.Value.Name, link.Value.Url, link.Value.Image, link.Value.LinkType.ToString(), link.Value.AlternateText);
                elems.AppendChild(linkEntry);
            }
            return elems;
        }
        /// <summary>
        /// Order matters. IDs for all entries are saved before any style is built, because Style
        /// ids and links look up entries that may come later. Duplicates are removed only after
        /// every style has added its rules to rulesCache.
        /// </summary>
        private XmlDocument LoadStyles()
        {
            CreateStylesDoc();
            styles = stylesDoc.CreateElement("Styles");
            styles.SetAttribute("name", "AP Stylebook 2012");
            styles.SetAttribute("version", "1.0");
            styles.SetAttribute("logo", "aplogo.png");
            styles.SetAttribute("date", "4/27/2012 12:00 AM");

            // Selects e elements under c elements whose hw attribute is non-empty; each becomes
            // one Style.
            XmlNodeList entries = this.apDoc.SelectNodes("//c[string-length(@hw)>=1]/e");
            string chapterName = "Social Media";

            SaveStylesIDs(entries);

            for (int entCount = 0; entCount < entries.Count; entCount++)
            {
                XmlElement entry = (XmlElement)entries.Item(entCount);
                var addedItem = FindStyle(entry, chapterName);
                styles.AppendChild(addedItem);
            }

            RemoveDuplicates();

            stylesDoc.AppendChild(styles);

            return stylesDoc;
        }

        /// <summary>
        /// The Styles root being filled. LoadStyles sets it, and RemoveDuplicates then searches for
        /// rules with it.
        /// </summary>
        private XmlElement styles;

        /// <summary>
        /// Leaves topicStyles as any earlier call on this instance set it, or null on a new
        /// instance.
        /// </summary>
        public XmlDocument GetStylesOutOfString(string contents)
        {
            apDoc = new XmlDocument();
            apDoc.LoadXml(contents);
            return LoadStyles();
        }

        public XmlDocument GetStylesOutOfFile(string fileName, List<string> topicStyles)
        {
            apDoc = new XmlDocument();
            apDoc.Load(fileName);
            this.topicStyles = topicStyles;
            return LoadStyles();
        }
        /*
        * 
        * This function map each style with a unique GUID.
        */
        private void SaveStylesIDs(XmlNodeList entries)
        {
            // Creates one new GUID per source entry. Two entries with the same i, or a second load
            // on the same instance, make Add throw.
            for (int count = 0; count < entries.Count; count++)
            {
                XmlElement entry = (XmlElement)entries.Item(count);
                StylesIDMap.Add(entry.Attributes["i"].Value, Guid.NewGuid().ToString());
            }
        }
    }
}
