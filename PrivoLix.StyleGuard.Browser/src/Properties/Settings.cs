/*
 * Exposes three application-scoped settings, a version number that defaults to 2 and two
 * activation page addresses, through one shared Default instance. Each getter reads the value
 * stored under its own key and casts it to the property's type.
 */
namespace PrivoLix.StyleGuard.Browser.Properties
{
    /// <summary>
    /// The Browser's settings: the browser version (1 or less builds the previous activation token) and the
    /// activation pages the previous and the current browser navigate to.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Wrapped by Synchronized so the single instance can be read from several threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Application-scoped with no setter: the value comes from the application's configuration
        /// or, failing that, from the default below.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int StyleGuard_Browser_Version
        {
            get { return ((int)(this["StyleGuard_Browser_Version"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://activation.vendor.example/Activate.aspx")]
        public string StyleGuard_Browser_ActivationServer_URLReference
        {
            get { return ((string)(this["StyleGuard_Browser_ActivationServer_URLReference"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://activation.vendor.example/Activate2.aspx")]
        public string StyleGuard_Browser_ActivationServer_URLReference2
        {
            get { return ((string)(this["StyleGuard_Browser_ActivationServer_URLReference2"])); }
        }
    }
}
