using System;
using System.Collections.Generic;

namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// A style of a collection: its rules, links and template instances.
    /// </summary>
    public class Style : StyleBase
    {
        public string SourceID { get; set; }
        public string Chapter { get; set; }
        public int Importance { get; set; }
        public StyleCategory Category { get; set; }
        public List<StyleLink> Links { get; set; }
        public Dictionary<Guid, Template> Templates { get; set; }

        /// <summary>
        /// A style is checked when its importance reaches the user's setting and its category is switched on.
        /// </summary>
        public bool Enabled
        {
            get
            {
                bool categoryEnabled;
                return Importance >= UserSettings.Importance &&
                    (ParentCollection == null || !ParentCollection.CategoryList.TryGetValue(Category, out categoryEnabled) || categoryEnabled);
            }
        }

        /// <summary>
        /// The description as a format pattern: its literal braces are doubled.
        /// </summary>
        public string FormattedDescription
        {
            get { return (Description ?? string.Empty).Replace("{", "{{").Replace("}", "}}"); }
        }
    }
}
