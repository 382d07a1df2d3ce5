/*
 * Static helpers that strip angle-bracket tags and &nbsp; entities from text, test for ASCII
 * letters or digits, and detect Unix-like platforms.
 */
using System;
using System.Text.RegularExpressions;

namespace PrivoLix.StyleGuard.Common
{
    public class Util
    {
        public static string StripTagsAndWhiteSpace(string text)
        {
            string result = text;
            // The lazy match removes each shortest '<...>' span, so "a<b>c" becomes "ac"; "<>" and
            // tags spanning lines are kept.
            result = Regex.Replace(result, "<.+?>", "");
            result = Regex.Replace(result, "&nbsp;", " ");
            return result;
        }
        public static bool IsAlphaNumeric(char c)
        {
            // ASCII only, so 'é' returns false.
            if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool IsMacOS()
        {
            return (PlatformID.MacOSX == Environment.OSVersion.Platform
                || PlatformID.Unix == Environment.OSVersion.Platform);
        }
    }
}
