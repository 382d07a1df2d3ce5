/*
 * Tests the core library: loading a zipped style collection through StyleCollection, licence
 * gating, saving and reloading, importing an AP-style XML book, persisting preferences, building
 * the rule index and analysing text by scope. Each test writes its own files into a fresh folder
 * from TestFiles.UseNewFolder, so state comes from disk rather than from earlier tests. Several
 * steps depend on static state in UserSettings, Dictionary and ProcessDocument, so a test reloads
 * or rebuilds it (UserSettings.Load, BuildSearchDictionary) before checking results.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using PrivoLix.StyleGuard.Core;
using Xunit;

namespace PrivoLix.StyleGuard.Tests
{
    public class CoreTests
    {
        [Fact]
        public void LoadCollectionReadsStylesRulesTemplatesAndLinks()
        {
            var dir = TestFiles.UseNewFolder();
            // WriteCollection returns the path of the collection file it wrote; without a
            // licenseXml argument the collection carries a licence and loads activated.
            var collection = new StyleCollection(TestFiles.WriteCollection(dir, "mini.styleguard"));

            Assert.True(collection.Activated);
            Assert.True(collection.Enabled);
            Assert.Equal("Mini", collection.Name);
            Assert.Equal(3, collection.StylesList.Count);
            // StylesListSourceID is keyed by each style's source id, not by the style's own id
            // used in StylesList.
            var colour = collection.StylesListSourceID["src-colour"];
            Assert.Equal(2, colour.Rules.Count);
            // Of the colour style's two rules, the literal "mouses" to "mice" rule is the one
            // marked temporary.
            Assert.Contains(colour.Rules.Values, r => r.MatchExpression == "mouses" && r.SuggestionExpression == "mice" && r.IsTemporary);
            Assert.Equal(StyleLinkType.RelatedStyle, colour.Links.Single().LinkType);
            // FormattedDescription still holds the "{{color}}" template markup at this point.
            Assert.Equal("Use {{color}}", colour.FormattedDescription);
            // The gray rule is a regular-expression rule, so loading leaves a compiled
            // RegularExpression on it.
            Assert.NotNull(collection.StylesListSourceID["src-gray"].Rules.Values.Single().RegularExpression);
            // LogoFileRuntime names a file on disk, so loading writes the logo out of the
            // collection.
            Assert.True(File.Exists(collection.LogoFileRuntime));
        }

        [Fact]
        public void LoadCollectionWithoutLicenseOrZipIsRefused()
        {
            var dir = TestFiles.UseNewFolder();
            // Passing licenseXml: null writes no licence. The constructor still succeeds, but the
            // collection is neither Activated nor Enabled.
            var unlicensed = new StyleCollection(TestFiles.WriteCollection(dir, "nolicense.styleguard", licenseXml: null));
            Assert.False(unlicensed.Activated);
            Assert.False(unlicensed.Enabled);

            File.WriteAllText(dir + "bad.styleguard", "not a zip");
            // Assert.Throws wants exactly System.Exception, so a file that is not a zip must raise
            // that base type with this message, not a subclass.
            var ex = Assert.Throws<Exception>(() => new StyleCollection(dir + "bad.styleguard"));
            Assert.Equal("StyleGuard detected a corrupted or invalid style collection file.", ex.Message);
        }

        [Fact]
        public void SavedCollectionLoadsBackTheSame()
        {
            var dir = TestFiles.UseNewFolder();
            var collection = new StyleCollection(TestFiles.WriteCollection(dir, "mini.styleguard"));
            // Renaming one style before saving shows that the save writes in-memory edits, not
            // only what was loaded.
            collection.StylesListSourceID["src-teh"].Name = "the typo";

            collection.SaveStylesCollection();
            // FileName is the path the collection was loaded from, so the save overwrites that
            // same file.
            var loaded = new StyleCollection(collection.FileName);

            Assert.True(loaded.Activated);
            Assert.Equal(collection.StylesList.Keys.OrderBy(k => k), loaded.StylesList.Keys.OrderBy(k => k));
            var colour = loaded.StylesListSourceID["src-colour"];
            // Rules is a dictionary, so match expressions are sorted before they are compared.
            Assert.Equal(new[] { "colour", "mouses" }, colour.Rules.Values.Select(r => r.MatchExpression).OrderBy(m => m));
            Assert.Equal(new[] { "mouse", "mice" }, colour.Templates.Values.Single().Argument);
            Assert.Equal("src-gray", colour.Links.Single().Url);
            Assert.Equal(new[] { "word", "plural" }, loaded.Templates.Values.Single().ArgumentNames.Select(a => a.Name));
            Assert.Equal(StyleCategory.Inorganic_Compound, loaded.StylesListSourceID["src-gray"].Category);
            Assert.Equal("the typo", loaded.StylesListSourceID["src-teh"].Name);

            // A save that fails, here on a missing logo, keeps the saved file and leaves no staged dictionary.
            loaded.LogoFileRuntime = dir + "missing.png";
            // ThrowsAny accepts any exception type from the failed save.
            Assert.ThrowsAny<Exception>(() => loaded.SaveStylesCollection());
            // A fresh load reads the file again, showing that the earlier save is still in place.
            Assert.Equal("the typo", new StyleCollection(collection.FileName).StylesListSourceID["src-teh"].Name);
            Assert.False(File.Exists(dir + "dictionary.xml"));
        }

        [Fact]
        public void ImportApFileDerivesStylesAndRules()
        {
            var dir = TestFiles.UseNewFolder();
            // Each e entry has an id (i) and a headword (hw), a d definition whose t text holds
            // escaped HTML, and r elements that refer to other entries by id.
            File.WriteAllText(dir + "ap.xml",
                "<book><c hw='A'><e i='1' hw='Bible, The'><d t='Capitalize when referring to the Scriptures.'/></e>" +
                "<e i='2' hw='email'><d t='The preferred term is &lt;i&gt;email&lt;/i&gt; See &lt;b&gt;Bible&lt;/b&gt;.'/><r i='1'/></e></c></book>");
            // The parameterless constructor starts an empty collection for the import to fill.
            var collection = new StyleCollection();

            collection.ImportApFile(dir + "ap.xml", null);

            Assert.Equal(2, collection.StylesList.Count);
            // Imported styles are keyed by the entry's i attribute, so "1" is the "Bible, The"
            // entry.
            var bible = collection.StylesListSourceID["1"];
            // The inverted headword "Bible, The" yields two rules: "The Bible" itself, and bare
            // "Bible", which suggests "The Bible".
            Assert.Equal(new[] { "Bible", "The Bible" }, bible.Rules.Values.Select(r => r.MatchExpression).OrderBy(m => m));
            Assert.Equal("The Bible", bible.Rules.Values.Single(r => r.MatchExpression == "Bible").SuggestionExpression);
            var email = collection.StylesListSourceID["2"];
            // The email entry's description refers to entry 1 through a ShowStyleBySourceID call,
            // and the entry gets one related-style link.
            Assert.Contains("ShowStyleBySourceID('','','1')", email.Description);
            Assert.Equal(StyleLinkType.RelatedStyle, email.Links.Single().LinkType);
        }

        [Fact]
        public void PreferencesSurviveSaveAndLoad()
        {
            var dir = TestFiles.UseNewFolder();
            // LoadMini loads the mini collection into UserSettings; AllUserStyleCollections later
            // holds exactly that one.
            var collection = TestFiles.LoadMini(dir);
            UserSettings.Importance = 3;
            UserSettings.TaggingModePreference = TaggingMode.Bookmarks;
            collection.Enabled = false;
            collection.CategoryList[StyleCategory.Inorganic_Compound] = false;

            // After saving, the in-memory values are overwritten so that only Load(true) can bring
            // back 3 and Bookmarks.
            UserSettings.Save(false);
            UserSettings.Importance = 9;
            UserSettings.TaggingModePreference = TaggingMode.XmlNodes;
            UserSettings.Load(true);

            Assert.Equal(3, UserSettings.Importance);
            Assert.Equal(TaggingMode.Bookmarks, UserSettings.TaggingModePreference);
            var reloaded = UserSettings.AllUserStyleCollections.Single();
            Assert.False(reloaded.Enabled);
            Assert.False(reloaded.CategoryList[StyleCategory.Inorganic_Compound]);
            // A category that was not switched off stays enabled after the round trip.
            Assert.True(reloaded.CategoryList[StyleCategory.Dictionary_Terms]);
        }

        [Fact]
        public void RuleIndexHoldsEnabledStylesOnly()
        {
            var dir = TestFiles.UseNewFolder();
            var collection = TestFiles.LoadMini(dir);
            // The category is switched off before the index is built, so the gray style is left
            // out of it.
            collection.CategoryList[StyleCategory.Inorganic_Compound] = false;

            var index = Dictionary.BuildTestSearchDictionary();

            // "teh" is below importance 5 and "gray" is in a switched-off category.
            Assert.Equal(1, Dictionary.EnabledStylesCount());
            // The two counted rules both belong to the colour style, the only enabled style.
            Assert.Equal(2, Dictionary.EnabledRulesCount());
            // With these arguments a lookup finds the key at the start of the text whatever its
            // case, but "colours" returns null, so a longer word does not match.
            Assert.Equal("colour", index.Find("COLOUR is", '\0', true).Key);
            Assert.Null(index.Find("colours", '\0', true));
            Assert.Null(index.Find("teh", '\0', true));
            Assert.Empty(Dictionary.StyleSectionRules);
        }

        [Fact]
        public void AnalyzeTextReportsMatchesInTextOrderForEachScope()
        {
            var dir = TestFiles.UseNewFolder();
            // A literal colour rule, a regex grey rule with the default scope, and a regex "again"
            // rule scoped to Document.
            TestFiles.WriteCollection(dir, "text.styleguard", "<Styles name=\"Text\" version=\"1\" logo=\"minilogo.png\">" +
                "<Style id=\"6f1c2a53-0000-4000-8000-000000000060\" name=\"colour\" description=\"d\" importance=\"6\" category=\"Dictionary_Terms\">" +
                "<Rule id=\"6f1c2a53-0000-4000-8000-000000000061\" match=\"colour\" suggest=\"color\" type=\"Literal\" category=\"Error\"/></Style>" +
                "<Style id=\"6f1c2a53-0000-4000-8000-000000000062\" name=\"grey\" description=\"d\" importance=\"6\" category=\"Dictionary_Terms\">" +
                "<Rule id=\"6f1c2a53-0000-4000-8000-000000000063\" match=\"\\bgrey\\b\" suggest=\"gray\" type=\"RegularExpression\" category=\"Error\"/>" +
                "<Rule id=\"6f1c2a53-0000-4000-8000-000000000064\" match=\"\\bagain\\b\" suggest=\"once more\" type=\"RegularExpression\" category=\"Error\" scope=\"Document\"/></Style></Styles>");
            // Load picks up the collection just written; BuildSearchDictionary must run after it
            // so the index holds these rules.
            UserSettings.Load(true);
            ProcessDocument.BuildSearchDictionary();
            const string text = "The colour is grey. A colour again.";
            // Offsets in "The colour is grey. A colour again.": colour at 4, grey at 14 (after "is
            // "), colour at 22, again at 29.
            Func<RuleScope, string> analyze = scope => string.Join(" ", ProcessDocument.AnalyzeText(text, scope).Select(m => m.text + "@" + m.start));

            // A regex hit goes after the literal hit before it.
            Assert.Equal("colour@4 grey@14 colour@22", analyze(RuleScope.Section));
            // Document scope returns only the rule marked scope="Document"; the section scope left
            // it out.
            Assert.Equal("again@29", analyze(RuleScope.Document));
        }

        [Fact]
        public void EmbeddedKeyLicenseNeedsCodeAndUnexpiredDate()
        {
            var dir = TestFiles.UseNewFolder();
            var machine = Environment.MachineName;
            // An EmbeddedKey licence for this machine with an expiry far ahead still fails,
            // because no code is stored for the file.
            var noCode = new StyleCollection(TestFiles.WriteCollection(dir, "keyed.styleguard",
                licenseXml: "<ProductLicenses><License activationmode=\"EmbeddedKey\" exprdate=\"1/1/2999\" machine=\"" + machine + "\"/></ProductLicenses>"));
            Assert.False(noCode.Activated);

            // The code is stored under the collection's file name and removed right after loading,
            // so later tests do not see it. The past expiry alone makes the load refused.
            StyleGuardSystem.SetRegistryValue("expired.styleguard", "code-1");
            var expired = new StyleCollection(TestFiles.WriteCollection(dir, "expired.styleguard",
                licenseXml: "<ProductLicenses><License activationmode=\"EmbeddedKey\" exprdate=\"1/1/2001\" machine=\"" + machine + "\"/></ProductLicenses>"));
            StyleGuardSystem.DeleteRegistryKey("expired.styleguard");
            Assert.False(expired.Activated);
            Assert.False(expired.Enabled);
        }
    }
}
