/*
 * Runs rule scripts through Evaluator. Match collects AddMatch calls as a comma-separated list of
 * offset,length pairs. Fix reads those pairs as matches and maps offsets to FixMatch texts. A
 * script that throws is reported to StyleGuardTrace and gives an empty result.
 */
using PrivoLix.StyleGuard.Core;
using Xunit;

namespace PrivoLix.StyleGuard.Tests
{
    public class JavascriptRuleTests
    {
        [Fact]
        public void MatchAndFixRunTheRuleScript()
        {
            var matches = Evaluator.Match("var re = /colou?r/g, m; while ((m = re.exec(wordDoc)) != null) AddMatch(m.index, m[0].length);", "the colour and color");
            // "colour" starts at 4 with length 6, and "color" starts at 15 with length 5.
            Assert.Equal("4,6,15,5", matches);

            // The fix script loops over matches, which holds the pairs from the preceding Match
            // call, so it fixes offsets 4 and 15.
            var fixes = Evaluator.Fix("for (var i = 0; i < matches.length; i += 2) FixMatch(matches[i], wordDoc.substr(matches[i], 3).toUpperCase());", "the colour and color");
            Assert.Equal("COL", fixes[4]);
            Assert.Equal("COL", fixes[15]);
            Assert.Equal(fixes, Evaluator.GetFixList());

            // A fix text may hold the list's own separator.
            Assert.Equal("1,000 mice", Evaluator.Fix("FixMatch(4, '1,000 mice');", "the colour")[4]);
        }

        [Fact]
        public void ThrowingRuleIsLoggedAndYieldsNoMatch()
        {
            string logged = null;
            // The callback keeps only the title. It is reset to null in finally so later tests
            // don't write into this closure.
            StyleGuardTrace.RegisterTraceWindow((type, title, details) => logged = title);
            try
            {
                Assert.Equal("", Evaluator.Match("throw new Error('broken rule')", "some text"));
                Assert.Equal("Failed in ExecuteMatch throw new Error('broken rule')for document [some text]\n", logged);
                // A failed script does not stop the evaluator; the next script still returns its
                // match.
                Assert.Equal("0,4", Evaluator.Match("AddMatch(0, 4)", "some text"));
            }
            finally
            {
                StyleGuardTrace.RegisterTraceWindow(null);
            }
        }
    }
}
