/*
 * Holds user preferences and the list of installed style collections in static state, and stores
 * them in Preferences.xml under StyleGuardSystem.PreferencesPath. Load reads the preference
 * attributes through GetPreferenceSettings, and when asked it rebuilds the collection list from
 * the style files in StyleGuardSystem.StylesPath before applying each collection's and category's
 * enabled flags from that XML. Save writes the same fields back in the element and attribute shape
 * that Load reads, and can then call UpdateInfoMessage, which builds an HTML notice from the
 * collection list and stores it as an app registry value. Save overwrites the whole file, so
 * collection flags survive only if the list was loaded first.
 */
namespace PrivoLix.StyleGuard.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// The class containing the user settings.
    /// </summary>
    public static class UserSettings
    {
        /// <summary>
        /// Indicates if StyleGuard is enabled.
        /// </summary>
        public static bool StyleGuardEnabled;

        /// <summary>
        /// Indicates if auto-scanning is enabled. 
        /// </summary>
        public static bool AutoScanEnabled;

        /// <summary>
        /// Indicates whether to show the trace window.
        /// </summary>
        public static bool ShowTraceWindow;

        /// <summary>
        /// Indicates whether to markup using bookmarks.
        /// </summary>
        public static bool MarkupBookmark;

        /// <summary>
        /// Indicates whether to show informationals.
        /// </summary>
        public static bool ShowInformational;

        /// <summary>
        /// Indicates whether to show issues.
        /// </summary>
        public static bool ShowIssues;

        /// <summary>
        /// The minimum importance level of issues to show. 
        /// </summary>
        public static int Importance;

        /// <summary>
        /// Indicates whether to show warning issues. 
        /// </summary>
        public static bool ShowWarnings;

        /// <summary>
        /// Indicates the tagged node visibility when content tagging mode is activated.
        /// </summary>
        public static TaggingMode TaggingModePreference;

        /// <summary>
        /// The sole name of the file containing user preferences.
        /// </summary>
        private const string PreferencesXmlFileName = "Preferences.xml";

        /// <summary>
        /// The name of the element containing user preferences.
        /// </summary>
        private const string PreferencesElementName = "Preferences";

        /// <summary>
        /// The enabled attribute. Used for defining what style collections are enabled.
        /// </summary>
        private const string AttributeEnabled = "enabled";

        /// <summary>
        /// The AutoScanEnabled attribute.
        /// </summary>
        private const string AttributeAutoScanEnabled = "autoscanenabled";

        /// <summary>
        /// The AttributeBookmark attribute.
        /// </summary>
        private const string AttributeBookmark = "bookmark";

        /// <summary>
        /// The ShowInformationals attribute.
        /// </summary>
        private const string AttributeShowInformationals = "showinformationals";

        /// <summary>
        /// The AttributeTrace attribute.
        /// </summary>
        private const string AttributeTrace = "trace";

        /// <summary>
        /// The ShowIssues attribute.
        /// </summary>
        private const string AttributeShowIssues = "showissues";

        /// <summary>
        /// The AttributeShowWarnings attribute.
        /// </summary>
        private const string AttributeShowWarnings = "showwarnings";

        /// <summary>
        /// The AttributeImportance attribute.
        /// </summary>
        private const string AttributeImportance = "importance";

        /// <summary>
        /// The TaggingMode attribute.
        /// </summary>
        private const string AttributeTaggingMode = "taggingmode";

        /// <summary>
        /// The name of the style collection file.
        /// </summary>
        private const string AttributeFileName = "filename";

        /// <summary>
        /// The name of the style collection.
        /// </summary>
        private const string AttributeName = "name";

        /// <summary>
        /// Initializes static members of the <see cref="UserSettings"/> class.
        /// </summary>
        static UserSettings()
        {
            // These defaults apply until Load finds a preferences file; GetPreferenceSettings then
            // overwrites every preference, using its own fallbacks for missing attributes. Fields
            // not set here, such as MarkupBookmark, ShowInformational and ShowTraceWindow, start
            // as false.
            UserSettings.StyleGuardEnabled = true;
            UserSettings.AutoScanEnabled = true;
            UserSettings.ShowIssues = true;
            UserSettings.Importance = 5;
            UserSettings.ShowWarnings = true;
            UserSettings.TaggingModePreference = TaggingMode.XmlNodes;
            // The list is created here so that Load's Clear and Add calls, the queries below and
            // UpdateInfoMessage work before anything has been loaded.
            UserSettings.AllUserStyleCollections = new List<StyleCollection>();
        }

        /// <summary>
        /// Gets the enabled style collections.
        /// </summary>
        /// <value>The enabled style collections.</value>
        public static IEnumerable<StyleCollection> EnabledCollections
        {
            // The query is deferred, so each enumeration reads the list and each collection's
            // Enabled flag as they are at that moment, not as they were when the property was
            // read.
            get { return from entry in UserSettings.AllUserStyleCollections where entry.Enabled select entry; }
        }

        /// <summary>
        /// Gets the collections.
        /// </summary>
        /// <value>The collections.</value>
        public static IEnumerable<StyleCollection> AllUserCollections
        {
            // A degenerate query such as "from x in s select x" still compiles to a Select call,
            // so callers get a sequence wrapper rather than the List itself and cannot cast it
            // back to add or remove collections.
            get { return from entry in UserSettings.AllUserStyleCollections select entry; }
        }

        /// <summary>
        /// Gets the styles of all enabled style collections.
        /// </summary>
        public static AutoCompleteStringCollection AllUserStyles
        {
            // Each read builds a fresh collection, so changes to the enabled flags show up on the
            // next read. The result is not cached, so callers that read it in a loop rebuild it
            // every time.
            get
            {
                var allStyles = new AutoCompleteStringCollection();

                // Only enabled collections contribute names. A name defined in two enabled
                // collections is added once for each, because this loop does not filter
                // duplicates.
                foreach (StyleCollection entry in UserSettings.EnabledCollections)
                {
                    foreach (Style style in entry.AllStyles)
                    {
                        allStyles.Add(style.Name);
                    }
                }

                return allStyles;
            }
        }

        /// <summary>
        /// Gets or sets all style collections.
        /// </summary>
        public static List<StyleCollection> AllUserStyleCollections { get; set; }

        /// <summary>
        /// Gets or sets all user enabled custom notes.
        /// </summary>
        public static Dictionary<Guid, string> AllUserEnabledCustomNotes { get; set; }

        /// <summary>
        /// Loads the user settings.
        /// </summary>
        /// <param name="loadCollections">
        /// Value indicating whether to include the user style collection files.
        /// </param>
        public static void Load(bool loadCollections)
        {
            // Any exception not caught by the inner per-file handler, for example from a missing
            // styles directory, malformed XML or an unparsable enabled value, ends the whole load
            // here and is only logged. Settings applied before the failure stay in effect.
            try
            {
                var xmlDoc = new XmlDocument();

                // Without a preferences file, the current values (at first, the static
                // constructor's defaults) are kept. The document stays empty, so the later flag
                // pass is skipped as well.
                if (File.Exists(StyleGuardSystem.PreferencesPath + UserSettings.PreferencesXmlFileName))
                {
                    xmlDoc.Load(StyleGuardSystem.PreferencesPath + UserSettings.PreferencesXmlFileName);
                    UserSettings.GetPreferenceSettings(xmlDoc);
                }

                if (loadCollections)
                {
                    // The list is rebuilt from disk, so collection objects held from an earlier
                    // load are no longer part of it.
                    UserSettings.AllUserStyleCollections.Clear();

                    // Add all style collections in the style guard path
                    foreach (string fileName in Directory.GetFiles(StyleGuardSystem.StylesPath))
                    {
                        // The suffix test ignores case, so a file ending in ".StyleGuard" or
                        // ".SGCOLLECTION" is also accepted. Any other file in the folder is
                        // skipped.
                        if (fileName.EndsWith(".styleguard", true, CultureInfo.CurrentCulture) ||
                            fileName.EndsWith(".sgcollection", true, CultureInfo.CurrentCulture))
                        {
                            // A failure in a single file shows a message box and the loop carries
                            // on, so one damaged collection does not stop the others from loading.
                            try
                            {
                                var styleCollection = new StyleCollection(fileName);
                                UserSettings.AllUserStyleCollections.Add(styleCollection);

                                StyleGuardTrace.Log(
                                    StyleGuardTraceType.Informational,
                                    "Found style collection file -->" + fileName + "<--",
                                    null);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(
                                    "An error occurred while loading one of the installed style collections." + fileName +
                                    "'.\r\n\r\nError: " + ex.Message +
                                    "\r\n\r\nUse the StyleGuard Browser to download the style collection again.",
                                    "StyleGuard Add-In Error Message",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                            }
                        }
                    }

                    // This runs after every file has been loaded, because the flags in the XML are
                    // matched against collection objects that must already exist.
                    if (File.Exists(StyleGuardSystem.PreferencesPath + UserSettings.PreferencesXmlFileName))
                    {
                        // Now set the enabled/disabled statuses for each of the style collection files.
                        foreach (XmlElement collectionElement in xmlDoc.GetElementsByTagName("Collection"))
                        {
                            // Each Collection element is checked against every loaded collection
                            // by exact, case-sensitive FileName equality. If two elements name the
                            // same file, the later one's values win. A loaded collection with no
                            // matching element keeps whatever Enabled value its constructor gave
                            // it.
                            foreach (
                                StyleCollection styleCollection in
                                    UserSettings.AllUserStyleCollections)
                            {
                                if (collectionElement.Attributes[UserSettings.AttributeFileName] != null &&
                                    styleCollection.FileName ==
                                    collectionElement.Attributes[UserSettings.AttributeFileName].Value)
                                {
                                    if (collectionElement.Attributes[UserSettings.AttributeEnabled] != null)
                                    {
                                        // Convert.ToBoolean accepts "True" or "False" in any case,
                                        // which matches what Save writes. Any other text throws,
                                        // and the outer catch then ends the load.
                                        styleCollection.Enabled =
                                            Convert.ToBoolean(
                                                collectionElement.Attributes[UserSettings.AttributeEnabled].Value);
                                    }

                                    StyleGuardTrace.Log(
                                        StyleGuardTraceType.Informational,
                                        string.Format(
                                            "Style collection -->{0}<-- is {1}.",
                                            styleCollection.Name,
                                            styleCollection.Enabled
                                                ? "enabled"
                                                : "disabled"),
                                        null);

                                    // GetElementsByTagName searches all descendants, so only
                                    // Category elements inside this Collection element are applied
                                    // to this collection.
                                    foreach (
                                        XmlElement categoryElement in collectionElement.GetElementsByTagName("Category"))
                                    {
                                        StyleCategory styleCategory;
                                        string value = categoryElement.Attributes[UserSettings.AttributeName].Value;

                                        // Most names are compared with the enum member's
                                        // ToString(), which is the form Save writes, so saved
                                        // files read back unchanged.
                                        if (value == StyleCategory.Reference_Topics.ToString())
                                        {
                                            styleCategory = StyleCategory.Reference_Topics;
                                        }
                                        else if (value == StyleCategory.Ignore_Terms.ToString())
                                        {
                                            styleCategory = StyleCategory.Ignore_Terms;
                                        }
                                        else if (value == StyleCategory.Reference_Terms.ToString())
                                        {
                                            styleCategory = StyleCategory.Reference_Terms;
                                        }
                                        else if (value == StyleCategory.Compound.ToString())
                                        {
                                            styleCategory = StyleCategory.Compound;
                                        }
                                        else if (value == "Inorganic Compound" ||
                                                 value == "Inorganic_Compound")
                                        {
                                            styleCategory = StyleCategory.Inorganic_Compound;
                                        }
                                        else if (value == StyleCategory.Translation.ToString())
                                        {
                                            styleCategory = StyleCategory.Translation;
                                        }
                                        else if (value == StyleCategory.Ignore_Style.ToString())
                                        {
                                            styleCategory = StyleCategory.Ignore_Style;
                                        }
                                        else if (value == StyleCategory.Custom_Notes.ToString())
                                        {
                                            styleCategory = StyleCategory.Custom_Notes;
                                        }
                                        else
                                        {
                                            // Any name that matches none of the branches above
                                            // falls back to Dictionary_Terms. An unknown category
                                            // therefore sets the Dictionary_Terms flag instead of
                                            // being ignored.
                                            styleCategory = StyleCategory.Dictionary_Terms;
                                        }

                                        // The indexer assigns the value, so a category that was
                                        // missing from CategoryList is added and an existing one
                                        // is replaced.
                                        styleCollection.CategoryList[styleCategory] =
                                            Convert.ToBoolean(
                                                categoryElement.Attributes[UserSettings.AttributeEnabled].Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "UserSettings: Load() - Exception", ex);
            }
        }

        /// <summary>
        /// Saves the user settings.
        /// </summary>
        /// <param name="updateInfoMessage">
        /// Indicates whether to update the info message after saving.
        /// </param>
        public static void Save(bool updateInfoMessage)
        {
            // Turns null or whitespace-only values into an empty string, so every attribute is
            // written even when a value such as a collection's FileName is missing.
            Func<XmlDocument, string, string, XmlAttribute> attribute = (doc, name, value) =>
            {
                var newAttribute = doc.CreateAttribute(name);
                newAttribute.Value = string.IsNullOrWhiteSpace(value) ? string.Empty : value;
                return newAttribute;
            };

            try
            {
                var xmlDoc = new XmlDocument();
                // The declaration is appended before the root element so that it is the first node
                // in the saved document.
                XmlNode xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

                xmlDoc.AppendChild(xmlDeclaration);

                XmlNode rootElement = xmlDoc.CreateElement("StyleGuard");

                XmlNode preferencesElement = xmlDoc.CreateElement(UserSettings.PreferencesElementName);
                if (preferencesElement.Attributes != null)
                {
                    preferencesElement.Attributes.Append(
                        attribute(
                            xmlDoc, UserSettings.AttributeEnabled, UserSettings.StyleGuardEnabled.ToString()));

                    preferencesElement.Attributes.Append(
                        attribute(
                            xmlDoc, UserSettings.AttributeAutoScanEnabled, UserSettings.AutoScanEnabled.ToString()));

                    preferencesElement.Attributes.Append(
                        attribute(xmlDoc, UserSettings.AttributeBookmark, UserSettings.MarkupBookmark.ToString()));

                    preferencesElement.Attributes.Append(
                        attribute(
                            xmlDoc,
                            UserSettings.AttributeShowInformationals,
                            UserSettings.ShowInformational.ToString()));

                    preferencesElement.Attributes.Append(
                        attribute(xmlDoc, UserSettings.AttributeTrace, UserSettings.ShowTraceWindow.ToString()));

                    preferencesElement.Attributes.Append(
                        attribute(xmlDoc, UserSettings.AttributeShowIssues, UserSettings.ShowIssues.ToString()));

                    preferencesElement.Attributes.Append(
                        attribute(xmlDoc, UserSettings.AttributeImportance, UserSettings.Importance.ToString()));

                    preferencesElement.Attributes.Append(
                        attribute(xmlDoc, UserSettings.AttributeShowWarnings, UserSettings.ShowWarnings.ToString()));

                    preferencesElement.Attributes.Append(
                        attribute(
                            xmlDoc, 
                            UserSettings.AttributeTaggingMode, 
                            UserSettings.TaggingModePreference.ToString()));
                }

                rootElement.AppendChild(preferencesElement);

                XmlNode collectionsElement = xmlDoc.CreateElement("Collections");

                // Every collection is written, enabled or not, so Load can restore disabled ones.
                // If the list is empty, an empty Collections element is written and the flags
                // stored earlier are lost.
                foreach (StyleCollection styleCollectionFile in UserSettings.AllUserStyleCollections)
                {
                    XmlNode collectionElement = xmlDoc.CreateElement("Collection");
                    if (collectionElement.Attributes != null)
                    {
                        collectionElement.Attributes.Append(
                            attribute(xmlDoc, UserSettings.AttributeFileName, styleCollectionFile.FileName));

                        collectionElement.Attributes.Append(
                            attribute(
                                xmlDoc, UserSettings.AttributeEnabled, styleCollectionFile.Enabled.ToString()));

                        foreach (
                            StyleCategory styleCategory in styleCollectionFile.CategoryList.Keys)
                        {
                            XmlNode categoryElement = xmlDoc.CreateElement("Category");
                            if (categoryElement.Attributes != null)
                            {
                                categoryElement.Attributes.Append(
                                    attribute(xmlDoc, UserSettings.AttributeName, styleCategory.ToString()));

                                // Convert.ToString on a bool gives "True" or "False", which
                                // Convert.ToBoolean in Load reads back.
                                categoryElement.Attributes.Append(
                                    attribute(xmlDoc, UserSettings.AttributeEnabled, Convert.ToString(styleCollectionFile.CategoryList[styleCategory])));
                            }

                            collectionElement.AppendChild(categoryElement);
                        }
                    }

                    collectionsElement.AppendChild(collectionElement);
                }

                rootElement.AppendChild(collectionsElement);

                xmlDoc.AppendChild(rootElement);
                // The file is rebuilt and replaced in full on each save; nothing from the previous
                // file is merged in.
                xmlDoc.Save(StyleGuardSystem.PreferencesPath + UserSettings.PreferencesXmlFileName);

                // The notice is refreshed only after a successful save. If the save throws, the
                // catch below skips this step.
                if (updateInfoMessage)
                {
                    UserSettings.UpdateInfoMessage();
                }
            }
            catch (Exception ex)
            {
                // Save failures are logged and not rethrown, so callers get no sign that the file
                // was left unchanged.
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Exception while saving UserSettings", ex);
            }
        }

        /// <summary>
        /// Updates the info message.
        /// </summary>
        public static void UpdateInfoMessage()
        {
            string title, body;
            string infoMessage = string.Empty;

            // The checks run in order: no collections installed, then none enabled, then expired
            // subscriptions. Only the first case that applies produces a message.
            if (UserSettings.AllUserStyleCollections != null &&
                !UserSettings.AllUserStyleCollections.Any())
            {
                title = "You have no style collections installed.";
                body = "StyleGuard can only check for errors after a style collection(s) is installed.<br/><br/>Click <a href='javascript:window.external.DisplayHelpTopic(2)'>here</a> to review how to install an available style collection";

                infoMessage = string.Format(
                        "<div class='infoMessage'><div class='infoMessageTitle'>{0}</div><div class='infoMessageBody'>{1}</div></div>", 
                        title,
                        body);
            }
            else if (!UserSettings.EnabledCollections.Any())
            {
                title = "You have no style collections enabled.";
                body = "StyleGuard only checks style errors for enabled style collections.<br/><br/>Click <a href='javascript:window.external.DisplayHelpTopic(1)'>here</a> to review how to enable a style collection";

                infoMessage = string.Format(
                        "<div class='infoMessage'><div class='infoMessageTitle'>{0}</div><div class='infoMessageBody'>{1}</div></div>",
                        title,
                        body);
            }
            else if (UserSettings.AllUserStyleCollections != null)
            {
                // Several expired collections each add a block, separated by "<br/>". If none
                // qualify, the message stays empty and the empty string is still stored, which
                // clears any earlier notice.
                foreach (StyleCollection styleCollection in UserSettings.AllUserStyleCollections)
                {
                    // A collection qualifies when it is not activated, has an expiration date set
                    // (not DateTime.MinValue), and that date is at or before the current UTC time.
                    // Example: Activated false and ExpirationDate one day before UtcNow gives a
                    // notice; an unset date or a future date gives none.
                    if (!styleCollection.Activated &&
                        !(styleCollection.ExpirationDate == DateTime.MinValue) &&
                        !(styleCollection.ExpirationDate > DateTime.UtcNow))
                    {
                        if (infoMessage.Length > 0)
                        {
                            infoMessage += "<br/>";
                        }

                        // Name and date are HTML-encoded because they are inserted into markup.
                        // The date is converted to local time and formatted with the current
                        // culture's short date pattern.
                        title =
                            string.Format(
                                "Your subscription for the style collection \"{0}\" expired {1}.",
                                WebUtility.HtmlEncode(styleCollection.Name),
                                WebUtility.HtmlEncode(styleCollection.ExpirationDate.ToLocalTime().ToShortDateString()));

                        body =
                            "To continue using this style collection, please renew at the publisher’s website ("
                            + UserSettings.PurchaseLink(styleCollection.PurchaseURL) + ").";

                        infoMessage +=
                            string.Format(
                                "<div class='infoMessage'><div class='infoMessageTitle'>{0}</div><div class='infoMessageBody'>{1}</div></div>",
                                title,
                                body);
                    }
                }
            }

            // The notice is stored, not returned; the HTML is passed on as
            // StyleGuardSystem.SetAppRegistryValue's "InfoMessage" value.
            StyleGuardSystem.SetAppRegistryValue("InfoMessage", infoMessage);
        }

        /// <summary>
        /// Builds the HTML for a purchase link; web addresses become links, anything else is shown as text.
        /// </summary>
        /// <param name="url">The purchase URL.</param>
        /// <returns>The HTML for the purchase link.</returns>
        private static string PurchaseLink(string url)
        {
            // The encoded text serves as both the href and the visible text. WebUtility.HtmlEncode
            // escapes quotes, so the value cannot break out of the quoted attribute.
            string text = WebUtility.HtmlEncode(url);
            Uri uri;
            // Only absolute http or https addresses become links. A relative path, an ftp address
            // or plain wording such as a phone instruction fails this test and is returned as
            // encoded text.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return "<a href=\"" + text + "\" target=\"_blank\">" + text + "</a>";
            }

            return text;
        }

        /// <summary>
        /// Sets a specified preference or the default.
        /// </summary>
        /// <param name="xmlDoc">
        /// The specified Xml Document.
        /// </param>
        public static void GetPreferenceSettings(XmlDocument xmlDoc)
        {
            // Returns the attributes values of the preferences element.
            Func<XmlDocument, string, string> attributeValue = (doc, name) =>
                {
                    // A missing attribute yields an empty string, which the parsers below reject,
                    // so the caller's default is used.
                    string value = string.Empty;

                    // Only the first Preferences element in the document is consulted.
                    if (doc != null && doc.GetElementsByTagName(
                                           UserSettings.PreferencesElementName)[0].Attributes[name] != null)
                    {
                        value =
                            doc.GetElementsByTagName(
                                UserSettings.PreferencesElementName)[0].Attributes[name].Value;
                    }

                    return value;
                };

            // bool.TryParse ignores case and surrounding whitespace, so "True" as written by Save
            // and "true" typed by hand both parse. Anything else, including an empty value,
            // returns the given default.
            Func<string, bool, bool> setBool = (value, defaultResult) =>
                 {
                     bool result;
                     return bool.TryParse(value, out result) ? result : defaultResult;
                 };

            // int.TryParse here uses the current culture. Example: "3" gives 3, while "abc" or an
            // empty value gives the default.
            Func<string, int, int> setNum = (value, defaultResult) =>
                 {
                     int result;
                     return int.TryParse(value, out result) ? result : defaultResult;
                 };

            // Set attributes or defaults
            UserSettings.StyleGuardEnabled = setBool(
                attributeValue(xmlDoc, UserSettings.AttributeEnabled), true);

            // These assignments run whenever a preferences file exists and replace every current
            // value. For example, a missing showissues attribute sets ShowIssues to false even
            // though the static constructor starts it as true.
            UserSettings.AutoScanEnabled = setBool(
                attributeValue(xmlDoc, UserSettings.AttributeAutoScanEnabled), true);

            UserSettings.MarkupBookmark = setBool(
                attributeValue(xmlDoc, UserSettings.AttributeBookmark), false);

            UserSettings.ShowInformational = setBool(
                attributeValue(xmlDoc, UserSettings.AttributeShowInformationals), false);

            UserSettings.ShowTraceWindow = setBool(
                attributeValue(xmlDoc, UserSettings.AttributeTrace), false);

            UserSettings.ShowIssues = setBool(
                attributeValue(xmlDoc, UserSettings.AttributeShowIssues), false);

            UserSettings.ShowWarnings = setBool(
                attributeValue(xmlDoc, UserSettings.AttributeShowWarnings), false);

            // Importance falls back to 5, the same value the static constructor uses, when the
            // attribute is absent or not an integer.
            UserSettings.Importance = setNum(
                attributeValue(xmlDoc, UserSettings.AttributeImportance), 5);

            TaggingMode mode;
            // Parsing ignores case, so "xmlnodes" gives TaggingMode.XmlNodes. Enum.TryParse also
            // accepts numeric strings. A missing or unknown value gives TaggingMode.None, not the
            // XmlNodes default set in the static constructor.
            UserSettings.TaggingModePreference = !Enum.TryParse(
                attributeValue(xmlDoc, UserSettings.AttributeTaggingMode), true, out mode) ? 
                    TaggingMode.None : mode;
        }
    }
}
