/*
 * Holds a named style and its rules, kept in a dictionary keyed by rule Guid. Name and Description
 * changes, and each AddRule call that adds a rule, go through NotifyChange. It sets the status to
 * Editing and, when handlers are attached, marks the style Edited, sets the shared
 * StyleCollection.Modified flag and raises OnModified. AddRule builds each rule and compiles its
 * pattern when the rule is a regular expression. GetRules later filters the rules by scope, ignore
 * flag and the informational setting.
 */
namespace PrivoLix.StyleGuard.Core {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Drawing.Design;
    using System.Text.RegularExpressions;
    using System.ComponentModel;
    using System.Security.Cryptography;
    using Ionic.Zip;

    public class StyleBase {
        /// <summary>
        /// Within this class every raise passes null for both sender and e, so handlers should rely
        /// on s and property only.
        /// </summary>
        public delegate void StyleModified_EventHandler(Object sender, StyleModified_EventHandler e, StyleBase s, string property);
        private string _name;
        private string _desc;
        private ItemStatus _status;
        private StyleType _type;
        public event StyleModified_EventHandler OnModified;

        [Browsable(false)]
        public Guid ID { get; set; }

        [Browsable(false)]
        public StyleCollection ParentCollection { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyChange("Name");
            }
        }
        public ItemStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                // Unlike Name and Description, this raises OnModified directly, so the status
                // stays as assigned and neither Type nor StyleCollection.Modified is touched.
                if (OnModified != null) { OnModified(null, null, this, "Status"); }
            }
        }
        [Browsable(false)]
        public string Description
        {
            get { return _desc; }
            set
            {
                _desc = value;
                NotifyChange("Description");
            }
        }
        [Browsable(false)]
        public StyleType Type
        {
            get { return _type; }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// The status becomes Editing even when no handler is attached; Type and the shared
        /// Modified flag change only when someone is subscribed.
        /// </summary>
        protected void NotifyChange(string property)
        {
            _status = ItemStatus.Editing;
            if (OnModified != null)
            {
                this.Type = StyleType.Edited;
                StyleCollection.Modified = true;
                OnModified(null, null, this, property);
            }
        }

        /// <summary>
        /// Getter for rules filetered by scope
        /// </summary>
        /// <param name="scope">RuleScope Enum [Document|Section|Paragraph|Sentence]</param>
        /// <returns>List of StyleRules</returns>
        public IEnumerable<StyleRule> GetRules(RuleScope scope)
        {
            // default use full list
            var qry = Rules.Where(entry => (entry.Value.Scope == scope) && !entry.Value.Ignored && (entry.Value.IsIssue || (UserSettings.ShowInformational && entry.Value.IsInformational)));
            // The query is deferred, so it reads Rules and UserSettings.ShowInformational each
            // time the result is enumerated, not when GetRules is called.
            return qry.Select(entry => entry.Value);
        }

        private Dictionary<RuleScope, IEnumerable<StyleRule>> rulescache = new Dictionary<RuleScope, IEnumerable<StyleRule>>();
        [Browsable(false)]
        public Dictionary<Guid, StyleRule> Rules = new Dictionary<Guid, StyleRule>();

        public StyleBase() { }

        /// <summary>
        /// Scope and category must be exact enum member names; Enum.Parse throws on an unknown name
        /// before the rule is stored.
        /// </summary>
        public void AddRule(Guid ruleid, string title, string match, string suggest, string desc, bool autocorrect, bool ignorecase, RuleType type, bool temprule, int order, bool stopwhenmatched, string scope, string category, Style parent)
        {
            var r = new StyleRule();
            // A clashing id is replaced, so with key A already present the rule is stored under a
            // new Guid B and callers cannot assume their id became the key.
            if (Rules.ContainsKey(ruleid))
            {
                ruleid = Guid.NewGuid();
            }
            r.ID = ruleid;
            r.Title = title;
            r.MatchExpression = match;
            r.SuggestionExpression = suggest;
            r.AutoCorrect = autocorrect;
            r.AdditionalDescription = desc;
            r.IgnoreCase = ignorecase;
            r.Type = type;
            r.IsTemporary = temprule;
            r.Order = order;
            r.StopCheckingWhenMatched = stopwhenmatched;
            r.Ignored = false;
            r.ParentStyle = parent;
            r.Scope = (RuleScope)System.Enum.Parse(typeof(RuleScope), scope.ToString());
            r.Category = (RuleCategory)System.Enum.Parse(typeof(RuleCategory), category.ToString());
            r.RegularExpression = null;

            // Only regular-expression rules get a compiled Regex; other types keep
            // RegularExpression null.
            if (r.Type == RuleType.RegularExpression)
            {
                try
                {
                    if (r.IgnoreCase)
                    {
                        r.RegularExpression = new Regex(r.MatchExpression, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
                    }
                    else
                    {
                        r.RegularExpression = new Regex(r.MatchExpression, RegexOptions.Multiline | RegexOptions.Compiled);
                    }
                }
                catch
                {
                    // An invalid pattern is swallowed and the rule is still added with a null
                    // RegularExpression.
                    r.RegularExpression = null;
                }
            }

            Rules.Add(ruleid, r);
            // Passing null means handlers receive no property name for rule additions.
            this.NotifyChange(null);
        }

        public void AddRule(StyleRule rule)
        {
            try
            {
                // A duplicate ID makes Add throw, which the empty catch absorbs, so that rule is
                // not added and no notification is sent.
                Rules.Add(rule.ID, rule);
                this.NotifyChange(null);
            }
            catch { }
        }
    }
}
