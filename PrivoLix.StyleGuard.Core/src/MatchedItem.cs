/*
 * Holds one style-rule match found in a text: the rule, where the match starts, the matched text
 * and its suggested replacement, plus the text on each side of it and two flags set by the caller.
 */
namespace PrivoLix.StyleGuard.Core
{
    public class MatchedItem
    {
        public StyleRule styleRule { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public string text { get; set; }
        public string suggestion { get; set; }
        public string leftContext { get; set; }
        public string rightContext { get; set; }
        public bool leftContextEndText { get; set; }
        public bool rightContextEndText { get; set; }

        public MatchedItem(StyleRule rule, int startPos, string matchingText, string replacement, string textLeftContext, string textRightContext, bool leftEnd, bool rightEnd)
        {
            styleRule = rule;
            start = startPos;
            // Length is copied from matchingText once, so a null matchingText throws here and
            // later changes to text leave length unchanged.
            length = matchingText.Length;
            text = matchingText;
            suggestion = replacement;
            leftContext = textLeftContext;
            rightContext = textRightContext;
            leftContextEndText = leftEnd;
            rightContextEndText = rightEnd;
        }
    }
}
