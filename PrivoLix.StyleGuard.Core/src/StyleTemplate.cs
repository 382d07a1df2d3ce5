using System;
using System.Collections.Generic;

namespace PrivoLix.StyleGuard.Core
{
    /// <summary>
    /// A rule template; styles instantiate its rules with their own arguments.
    /// </summary>
    public class StyleTemplate : StyleBase
    {
        private readonly List<ArgumentName> _argumentNames = new List<ArgumentName>();

        public IEnumerable<ArgumentName> ArgumentNames { get { return _argumentNames; } }

        public void AddArgument(string name)
        {
            _argumentNames.Add(new ArgumentName { Name = name });
        }
    }

    public class ArgumentName
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A style's use of a StyleTemplate: the template id and the argument values.
    /// </summary>
    public class Template
    {
        public Guid ID { get; set; }
        public List<string> Argument { get; private set; }

        public Template()
        {
            Argument = new List<string>();
        }
    }

    public class StyleLink
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string Image { get; set; }
        public string AlternateText { get; set; }
        public StyleLinkType LinkType { get; set; }
    }

    /// <summary>
    /// Marks a StyleCategory member that is kept only for older collections.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DeprecatedCategoryAttribute : Attribute
    {
    }
}
