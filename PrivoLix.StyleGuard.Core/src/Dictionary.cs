using System;
using System.Collections.Generic;
using System.Linq;
using Tst;

namespace PrivoLix.StyleGuard.Core
{
    public static class Dictionary
    {
        private static int _totalStylesCount = -1, _totalRulesCount = -1;
        public static List<StyleRule> StyleSectionRules;
        public static List<StyleRule> StyleDocumentRules;
        public static TstDictionary TstDictSection { get; private set; }
        // Clears the cached search dictionary data.
        public static void Clear()
        {
            //Used when we need to force reload of the rules: when new style is added/removed/modified.
            //If 'null', app re-creates the dictionary.
            if (TstDictSection == null) return;
            TstDictSection = null;
            StyleSectionRules = null;
            StyleDocumentRules = null;
            _totalRulesCount = _totalStylesCount = 0;
        }
        // Returns number of styles enabled.
        public static int EnabledStylesCount()
        {
            return _totalStylesCount >= 0 ? _totalStylesCount : 0;
        }
        // Returns number of rules enabled.
        public static int EnabledRulesCount()
        {
            return _totalRulesCount >=0 ? _totalRulesCount : 0;
        }
        /// <summary>
        /// This function removes rule from current RuleSearch dictionary.
        /// It will removed only the rule and the rule will be added back once the user press OK button in settings dialog.
        /// </summary>
        public static void RemoveStyleEntry(StyleRule rule)
        {
            if(rule.Type == RuleType.Literal)
            {
                TstDictSection.Remove(rule.MatchExpression);
            }
            else
            {
                var ruleList = rule.Scope == RuleScope.Section ? StyleSectionRules : StyleDocumentRules;
                var pos = ruleList.FindIndex((r)=> r.ID == rule.ID);
                if(pos >= 0)
                    ruleList.RemoveAt(pos);
            }
        }
        // Called from 'Check Style' Service
        public static TstDictionary BuildTestSearchDictionary()
        {
            BuildSearchDictionary();
            return TstDictSection;
        }
        /// <summary>
        /// Builds dictionaries from rules.
        /// </summary>
        internal static void BuildSearchDictionary()
        {
            var start = DateTime.Now;
            //optimization
            if (TstDictSection != null)
                return;

            Clear();    //We need it because user might "check style" during settings dialog and we will be stuck without loaded any rules.
            if (TstDictSection != null)
                return;

            TstDictSection = new TstDictionary();
            StyleSectionRules = new List<StyleRule>();
            StyleDocumentRules = new List<StyleRule>();
            try
            {
                List<Guid> ignore = new List<Guid>();
                UserSettings.AllUserEnabledCustomNotes = new Dictionary<Guid, string>();
                //Creating ignore list.
                foreach (var sc in UserSettings.EnabledCollections)
                {
                    ignore.AddRange(sc.IgnoreStyles);
                    foreach (var key in sc.CustomNotes.Keys)
                    {
                        try
                        {
                            UserSettings.AllUserEnabledCustomNotes.Add(key, sc.CustomNotes[key]);
                        }
                        catch
                        { }
                    }
                }
                _totalStylesCount = 0;
                _totalRulesCount = 0;
                foreach (var sc in UserSettings.EnabledCollections)
                {
                    List<StyleRule> textList = new List<StyleRule>(), docList = new List<StyleRule>();
                    foreach (var stl in sc.EnabledStyles)
                    {
                        if (ignore.Contains(stl.ID)) continue;  //if user asked to ignore - we do not load any rule for this style.
                        _totalStylesCount++;
                        foreach (var r in stl.GetRules(RuleScope.Section))
                            AddStyleRule(r, textList);
                        foreach (var r in stl.GetRules(RuleScope.Document))
                            AddStyleRule(r, docList);
                    }
                    StyleSectionRules.InsertRange(0, textList);   //We add from top so that rules are member of latest style add to dictionary.
                    StyleDocumentRules.InsertRange(0, docList);
                }
            }
            catch (Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "In BuildSearchDictionary: ", e);
            }
        }
        private static void AddStyleRule(StyleRule rule, List<StyleRule> ruleList)
        {
            //If rule is informational and user wishes to disable hence we skip this rule.
            if (rule.IsInformational && !UserSettings.ShowInformational)
                return;
            if (rule.Type == RuleType.Literal)
            {
                try
                {
                    if (!string.IsNullOrEmpty(rule.MatchExpression)) //To Avoid error while adding in dictionary
                    {
                        TstDictSection.Add(rule.MatchExpression, rule, rule.IgnoreCase);
                        _totalRulesCount++;
                    }
                    rule.Next = null;
                }
                catch (InvalidOperationException)
                {
                   var entry = TstDictSection.Find(rule.MatchExpression);
                   if(entry != null)
                   {
                       var r = (StyleRule)entry.Value;
                       rule.Next = r.Next;
                       r.Next = rule;
                       entry.IgnoreCase = entry.IgnoreCase || rule.IgnoreCase;
                       _totalRulesCount++;
                   }                    
                }
            }
            else
            {
                //this is quick and ditry hack - if user wants to ignore a term we reject it here, rather than going deeper in workflow.
                if (rule.ParentStyle.Category == StyleCategory.Ignore_Terms)
                {
                    RemoveStyleEntry(rule);
                    return;
                }
                else
                {
                    ruleList.Add(rule);
                    _totalRulesCount++;
                }
            }
        }
    }
}
