/*
 * Describes one checking rule of a style: its match and suggestion expressions, scope, category
 * and flags, with a Next link to another rule. Most edited properties call NotifyChange when set.
 * That marks the parent style Edited and StyleCollection as modified, and raises OnModified with
 * this rule, but only while a handler is subscribed. Browsable(false) hides the internal and
 * expression members from property grids, so a grid shows only the Properties category. isEquals
 * compares the editable settings of two rules.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrivoLix.StyleGuard.Core
{
    public class StyleRule
    {
        /// <summary>
        /// StyleRule CollectionModified_EventHandler
        /// </summary>
        public event CollectionModified_EventHandler OnModified;

        /// <summary>
        /// Delegate for the CollectionModified_EventHandler
        /// </summary>
        public delegate void CollectionModified_EventHandler(object sender, CollectionModified_EventHandler e, StyleRule rule);


        [System.ComponentModel.Browsable(false)]
        public bool IsIssue
        {
            // For example, an Informational rule with a non-empty SuggestionExpression is an
            // issue, while an Informational rule without one is not. Any other category always
            // counts as an issue.
            get { return ((!string.IsNullOrEmpty(SuggestionExpression)) || (RuleCategory.Informational != Category)); }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsInformational
        {
            get { return ((Category == RuleCategory.Informational)); }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsErrorAndInformational
        {
            get { return ((Category == RuleCategory.ErrorAndInformational)); }
        }


        string _title;
        [System.ComponentModel.Browsable(false)]
        public string Title
        {
            get { return _title; }
            // Every setter of this kind stores the value first and then calls NotifyChange, so
            // handlers read the new value.
            set { _title = value; NotifyChange(); }
        }


        RuleType _type;
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Category("Properties")]
        public RuleType Type
        {
            get { return _type; }
            set { _type = value; NotifyChange(); }
        }

        RuleScope _scope;
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Category("Properties")]
        public RuleScope Scope
        {
            get { return _scope; }
            set { _scope = value; NotifyChange(); }
        }

        RuleCategory _category;
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Category("Properties")]
        public RuleCategory Category
        {
            get { return _category; }
            set { _category = value; NotifyChange(); }
        }


        bool _stopChecking = false;
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Category("Properties")]
        public bool StopCheckingWhenMatched
        {
            get { return _stopChecking; }
            set { _stopChecking = value; NotifyChange(); }
        }


        bool _ignoreCase = false;
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Category("Properties")]
        public bool IgnoreCase
        {
            get { return _ignoreCase; }
            set { _ignoreCase = value; NotifyChange(); }
        }

        bool _autoCorrect = false;
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Category("Properties")]
        public bool AutoCorrect
        {
            get { return _autoCorrect; }
            set { _autoCorrect = value; NotifyChange(); }
        }

        /// <summary>
        /// ID, Ignored and Order are plain auto-properties: setting them raises no change notice
        /// and leaves the style and collection unmodified.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Guid ID { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool Ignored { get; set; }

        [System.ComponentModel.Browsable(false)]
        public int Order { set; get; }

        string _matchexpr;
        [System.ComponentModel.Browsable(false)]
        public string MatchExpression
        {
            get { return _matchexpr; }
            set { _matchexpr = value; NotifyChange(); }
        }

        string _suggestexpr;
        [System.ComponentModel.Browsable(false)]
        public string SuggestionExpression
        {
            get { return _suggestexpr; }
            set { _suggestexpr = value; NotifyChange(); }
        }

        string _additionaldesc;
        [System.ComponentModel.Browsable(false)]
        public string AdditionalDescription
        {
            get { return _additionaldesc; }
            set { _additionaldesc = value; NotifyChange(); }
        }

        [System.ComponentModel.Browsable(false)]
        public Style ParentStyle { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool IsTemporary { get; set; }

        [System.ComponentModel.Browsable(false)]
        public Regex RegularExpression { get; set; }

        [System.ComponentModel.Browsable(false)]
        public StyleRule Next { get; set; }

        /// <summary>
        /// Changes made while no handler is subscribed update only the field. The parent style and
        /// StyleCollection.Modified are left as they were. With a handler present, a rule without a
        /// ParentStyle still sets the static Modified flag.
        /// </summary>
        private void NotifyChange()
        {
            if (this.OnModified != null)
            {
                if (null != ParentStyle)
                    ParentStyle.Type = StyleType.Edited;
                StyleCollection.Modified = true;
                this.OnModified(null, null, this);
            }
        }

        /// <summary>
        /// Check if the rule match with the other rule
        /// returns:    true - if the rule match the target rule
        ///             false - if not
        /// </summary>
        /// <param name="r">target rule to compare</param>
        /// <returns>true - if the rule match the target rule; false - if not</returns>
        public bool isEquals(StyleRule r)
        {
            // ID, ParentStyle, IsTemporary, RegularExpression and Next are not compared, so two
            // rules from different styles can be equal. Scope and Type are compared through their
            // names. A null argument throws.
            return ((IgnoreCase == r.IgnoreCase) && (Ignored == r.Ignored) && (MatchExpression == r.MatchExpression) && (Title == r.Title)
                && (SuggestionExpression == r.SuggestionExpression) && (StopCheckingWhenMatched == r.StopCheckingWhenMatched) && (Order == r.Order)
                && (IsInformational == r.IsInformational) && (AdditionalDescription == r.AdditionalDescription)
                && Scope.ToString() == r.Scope.ToString() && (AutoCorrect == r.AutoCorrect) && (Type.ToString() == r.Type.ToString()) && (Category == r.Category));
        }

    }
}
