/*
 * Holds process-wide StyleGuard state and reads and writes its settings under the current user's
 * registry hive. The static constructor reads the admin flag, trace level and tagging-mode option
 * from the per-application key the first time the class is touched, before any Init call. Init
 * checks the API key through InitializeSystem, which also fills the zip passwords. It then
 * resolves the data, styles and preferences folders, creates missing folders and default
 * preferences, and loads user settings, in that order. Registry helpers work either on a common
 * key shared by all app types or on a key for Settings.CurrentAppType.
 */
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Reflection;

namespace PrivoLix.StyleGuard.Core
{
    public static class StyleGuardSystem
    {
        public static string UserKey;
        /// <summary>
        /// Both zip passwords stay null until InitializeSystem accepts the API key.
        /// </summary>
        public static string ZipPassword = null;
        public static string ZipCustomPassword = null;

        /// <summary>
        /// The app key is this path with the string form of Settings.CurrentAppType appended,
        /// giving Software\StyleGuard\&lt;app type&gt; under HKEY_CURRENT_USER; the common key
        /// below is shared by every app type.
        /// </summary>
        private const string DefaultRegistryRootLocation = @"Software\StyleGuard\";
        private const string DefaultCommonRegistryLocation = @"Software\StyleGuard\Common\";
        private const string DefaultAppDataFolder = @"StyleGuard\";

        /// <summary>
        /// Stays empty unless the long Init overload runs for an app type other than
        /// StyleGuardBrowser or Unknown.
        /// </summary>
        private static string _dataPath = string.Empty;

        public static string DataPath { get { return _dataPath; } set { _dataPath = value; } }
        public static string StylesPath {get; set;}
        public static string PreferencesPath {get; set;}
        public static bool IsAdmin { get; set; }
        public static bool HasMultipleTaggingModes { get; set; }
        public static StyleGuardTraceType TraceLevel { get; set; }

        public static string StyleGuardVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// RefreshRibbon raises this event and passes the SettingsChanged method as the second
        /// argument.
        /// </summary>
        public static event SettingsChanged_EventHandler OnSettingsChanged;

        public delegate void SettingsChanged_EventHandler(object sender, SettingsChanged_EventHandler e);

        public static event CollectionsChanged_EventHandler OnCollectionsChanged;

        public delegate void CollectionsChanged_EventHandler(object sender, CollectionsChanged_EventHandler e);

        public enum SystemInitializationState { NotInitialized, Completed, Failed }
        /// <summary>
        /// Starts as NotInitialized in the static constructor. Either Init sets Completed, and only
        /// a missing data directory sets Failed.
        /// </summary>
        public static SystemInitializationState IsSystemInitialized { get; private set; }

        private static bool IsAdminKeySet
        {
            // A missing key or value reads as an empty string here, so the result is then false.
            get { return (GetAppRegistryValue("Admin") == "sgrules"); }
        }

        /// <summary>
        /// Runs once, on first use of the class. Later registry edits are not reflected in these
        /// properties unless they are assigned again.
        /// </summary>
        static StyleGuardSystem()
        {
            IsAdmin = IsAdminKeySet;
            TraceLevel = GetTraceLevelKey();
            HasMultipleTaggingModes = GetMultipleTaggingModeOption();
            IsSystemInitialized = SystemInitializationState.NotInitialized;
        }

        /// <summary>
        /// Removes a regisry key
        /// </summary>
        /// <param name="name">Registry key</param>
        public static void DeleteRegistryKey(string name)
        {
            _DeleteRegistryValue(name, false);
        }

        /// <summary>
        /// Removes a regisry key
        /// </summary>
        /// <param name="name">Registry key</param>
        public static void DeleteAppRegistryKey(string name)
        {
            _DeleteRegistryValue(name, true);
        }

        /// <summary>
        /// Opens the chosen key once only to learn whether it exists, closes it, then reopens the
        /// same path writable to delete the named value.
        /// </summary>
        private static void _DeleteRegistryValue(string name, bool isAppKey = false)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "DeleteRegistryValue: Invalid registry key specified.");
                return;
            }

            try
            {
                var regKey = (isAppKey ? GetAppRegistryKey(true) : GetRegistryKey(true));
                // A missing key means there is nothing to delete, so the method returns quietly
                // without logging.
                if (regKey == null)
                {
                    // Key does not exist...
                    return;
                }
                regKey.Close();

                var keyPath = (isAppKey ? DefaultRegistryRootLocation + Settings.CurrentAppType : DefaultCommonRegistryLocation);
                regKey = Registry.CurrentUser.OpenSubKey(keyPath, true);
                if (regKey != null)
                {
                    // DeleteValue throws when the named value is absent; the catch below logs that
                    // case instead of passing it on.
                    using (regKey)
                        regKey.DeleteValue(name);
                }
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "_DeleteRegistryKey", ex);
            }
        }

        /// <summary>
        /// Gets the value of the specified attribute/key
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <returns>Value of the specified attribute</returns>
        public static string GetRegistryValue(string name)
        {
            // GetRegistryKey returns null when the common key is missing. The using block allows a
            // null key, and the private overload then logs and returns an empty string.
            using (var registryKey = GetRegistryKey(true))
                return GetRegistryValue(registryKey, name);
        }

        /// <summary>
        /// Gets the value of the specified attribute/key in the StyleGuard registry key
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <returns>Returns the value of the specified attribute</returns>
        public static string GetAppRegistryValue(string name)
        {
            using (var registryKey = GetAppRegistryKey(true))
                return GetRegistryValue(registryKey, name);
        }

        /// <summary>
        /// Private function to get the registry value
        /// </summary>
        private static string GetRegistryValue(RegistryKey registryKey, string name)
        {
            // A missing key and a blank name give the same result as a missing value: an empty
            // string. Only the first two cases are logged.
            if (registryKey == null || string.IsNullOrWhiteSpace(name))
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "GetRegistryValue: Unable to initialize registry object.");
                return string.Empty;
            }

            object value = registryKey.GetValue(name);
            if (value == null)
            {
                return string.Empty;
            }

            // Values are expected to be strings; the cast throws for other registry kinds such as
            // DWORD.
            return (string)value;
        }

        /// <summary>
        /// Sets the value of the specified attribute/key
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <param name="value">Attribute value</param>
        public static void SetRegistryValue(string name, string value)
        {
            _SetRegistryValue(name, value, false);
        }

        /// <summary>
        /// Sets the value of the specified attribute/key in the StyleGuard registry key
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <param name="value">Attribute value</param>
        public static void SetAppRegistryValue(string name, string value)
        {
            _SetRegistryValue(name, value, true);
        }

        /// <summary>
        /// Private function to set a registry value
        /// </summary>
        private static void _SetRegistryValue(string name, string value, bool isAppKey = false)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "SetRegistryValue: Invalid registry key or attribute name.");
                return;
            }

            var regKey = (isAppKey ? GetAppRegistryKey(true) : GetRegistryKey(true));
            // When the key is missing, CreateSubKey makes it, and it is reopened writable so that
            // SetValue below can write.
            if (regKey == null)
            {
                var keyPath = (isAppKey ? DefaultRegistryRootLocation + Settings.CurrentAppType : DefaultCommonRegistryLocation);
                Registry.CurrentUser.CreateSubKey(keyPath);
                regKey = Registry.CurrentUser.OpenSubKey(keyPath, true);
            }

            regKey.SetValue(name, value);
        }

        private static RegistryKey GetAppRegistryKey(bool writeable)
        {
            string keyPath = DefaultRegistryRootLocation + Settings.CurrentAppType;
            return Registry.CurrentUser.OpenSubKey(keyPath, writeable);
        }

        private static RegistryKey GetRegistryKey(bool writeable)
        {
            return Registry.CurrentUser.OpenSubKey(DefaultCommonRegistryLocation, writeable);
        }

        /// <summary>
        /// Gets the trace level stored in the application registry key
        /// </summary>
        /// <returns>The configured trace level, or None if not set</returns>
        private static StyleGuardTraceType GetTraceLevelKey()
        {
            // The match is case-sensitive, so "Error" or an absent value falls to None.
            var val = GetAppRegistryValue("TraceLevel");
            switch(val)
            {
                case "critical": return StyleGuardTraceType.Critical;
                case "error": return StyleGuardTraceType.Error;
                case "warning": return StyleGuardTraceType.Warning;
                case "informational": return StyleGuardTraceType.Informational;
                default: return StyleGuardTraceType.None;
            }
        }

        private static bool GetMultipleTaggingModeOption()
        {
            try
            {
                // A missing key causes a null dereference and a non-DWORD value makes the int cast
                // fail. Both land in the catch and yield false, so only a stored 1 enables the
                // option.
                var value = GetAppRegistryKey(true).GetValue("EnableMultipleTaggingModes");
                int numValue = (int)value;
                return (1 == numValue);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Initializes StyleGuard System
        /// </summary>
        public static void Init(string apiKey)
        {
            // This overload only checks the key. It leaves DataPath, StylesPath and
            // PreferencesPath unset and loads no settings.
            if (InitializeSystem(apiKey))
                IsSystemInitialized = SystemInitializationState.Completed;
        }

        /// <summary>
        /// Initializes StyleGuard System
        /// </summary>
        public static void Init(string apiKey, bool loadUserCollections, bool refreshRibbon = false)
        {
            if (!InitializeSystem(apiKey))
                return;

            // Only app types other than the browser and Unknown need an installed data directory.
            // Those two skip the check and keep DataPath empty.
            if (!Settings.CurrentAppType.Equals(ApplicationType.StyleGuardBrowser) &&
                !Settings.CurrentAppType.Equals(ApplicationType.Unknown))
            {
                DataPath = GetAppRegistryValue("DataPath");
                if (!Directory.Exists(DataPath))
                {
                    // The message box runs on its own STA thread, as WinForms dialogs require.
                    // Init therefore does not wait for the user, and goes straight on to set
                    // Failed and return.
                    var thread = new Thread(() => { MessageBox.Show("Failed to find the data directory \"" + DataPath + "\".\n\n" + "This is possibly an installation issue. Please reinstall StyleGuard. Contact support@helpdesk.example if the failure continues after a reinstall.", "StyleGuard Error", MessageBoxButtons.OK, MessageBoxIcon.Error); });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();

                    IsSystemInitialized = SystemInitializationState.Failed;
                    return;
                }
            }

            StyleGuardTrace.Log(StyleGuardTraceType.Informational, "DataPath = -->" + DataPath + "<--");

            // For example, <roaming AppData>\StyleGuard\, which is created on first run.
            StylesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DefaultAppDataFolder);
            if (!Directory.Exists(StylesPath))
            {
                Directory.CreateDirectory(StylesPath);
                StyleGuardTrace.Log(StyleGuardTraceType.Informational, "StylesPath -->" + StylesPath + "<-- created.");
            }
            else
                StyleGuardTrace.Log(StyleGuardTraceType.Informational, "StylesPath = -->" + StylesPath + "<--");

            // The trailing backslash matters because the file name is joined by plain
            // concatenation below.
            PreferencesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DefaultAppDataFolder
                + Settings.CurrentAppType + @"\");
            if (!Directory.Exists(PreferencesPath))
            {
                Directory.CreateDirectory(PreferencesPath);
                StyleGuardTrace.Log(StyleGuardTraceType.Informational, "PreferencesPath -->" + PreferencesPath + "<-- created.");
            }
            else
                StyleGuardTrace.Log(StyleGuardTraceType.Informational, "PreferencesPath -->" + PreferencesPath + "<--");

            // When Preferences.xml is absent, UserSettings.Save(false) runs before
            // UserSettings.Load, so loading starts from saved defaults.
            if (!File.Exists(PreferencesPath + "Preferences.xml"))
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Informational, "   +++Preferences.xml does not exist.");
                UserSettings.Save(false);
            }

            StyleGuardTrace.Log(StyleGuardTraceType.Informational, "Load user style collections with param = " + loadUserCollections.ToString());
            UserSettings.Load(loadUserCollections);

            // Raises the size of the shared cache that the static Regex methods use for compiled
            // patterns.
            Regex.CacheSize = 50;

            // Completed is set before RefreshRibbon so that handlers raised from there already see
            // a finished system.
            IsSystemInitialized = SystemInitializationState.Completed;

            if (refreshRibbon)
                RefreshRibbon();
        }

        public static void RefreshRibbon()
        {
            // The event is null when no handler has subscribed, so the call is skipped.
            if (OnSettingsChanged != null)
            {
                OnSettingsChanged(null, SettingsChanged);
            }
        }

        /// <summary>
        /// Persists the user settings by calling UserSettings.Save(true).
        /// </summary>
        public static void SettingsChanged(object o, SettingsChanged_EventHandler e)
        {
            UserSettings.Save(true);
        }

        public static void RefreshDictionary()
        {
            if (OnCollectionsChanged != null)
            {
                OnCollectionsChanged(null, DictionaryChanged);
            }
        }

        public static void DictionaryChanged(object o, CollectionsChanged_EventHandler e)
        {
        }

        private static bool InitializeSystem(string apiKey)
        {
            // The key is compared with a value decrypted at run time. On a mismatch the method
            // returns false and leaves the passwords null and the state unchanged.
            if (apiKey != RijndaelAlgorithm.Decrypt("D7M+8LXQ8OzCC8LRPAZoSo=="))
                return false;

            ZipPassword = RijndaelAlgorithm.Decrypt("MV/4E0Q18YqDfRdgBvWbWG==");
            ZipCustomPassword = RijndaelAlgorithm.Decrypt("gvK5duLwfWCMYjDdwvyvgw==");
            return true;
        }

        public static string MachineName { get { return Environment.MachineName; } }
        public static string UserName { get { return Environment.UserName; } }

        public static string UserDomain
        {
            get
            {
                string domainName = Environment.UserDomainName;
                try
                {
                    // Replaces Environment.UserDomainName with whatever IPGlobalProperties
                    // reports, even an empty string. The Environment value is kept only when this
                    // call throws.
                    domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                }
                catch (Exception ex)
                {
                    StyleGuardTrace.Log(StyleGuardTraceType.Warning, "Cannot get domain name.", ex);
                }
                return domainName;
            }
        }

        public static string GetSystemInformation()
        {
            string os = String.Empty;
            // Yields text of the form "OS: <caption>, Ver: <version>, Type: <architecture>". A
            // failed WMI query adds an empty part and does not throw.
            os = "OS: " + GetOSName() + ", Ver: " + GetOSVersion() + ", Type: " + GetOSArchitecture();
            return os;
        }

        public static string GetOSName()
        {
            try
            {
                string osArchitecture = null;
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                // Each instance overwrites the previous value, so the last one wins, and the
                // result is null when the query returns none. A null Caption throws, and the catch
                // turns that into an empty string.
                foreach (ManagementObject mObject in searcher.Get())
                {
                    osArchitecture = mObject["Caption"].ToString();
                }
                return osArchitecture;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Warning, "No OS Name Found", ex);
                return string.Empty;
            }
        }

        public static string GetOSVersion()
        {
            return Environment.Version.ToString(); 
        }

        public static string GetManufacturer()
        {
            try
            {
                string osArchitecture = null;
                // Same pattern as GetOSName, reading the Manufacturer property of the last
                // instance returned.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject mObject in searcher.Get())
                {
                    osArchitecture = mObject["Manufacturer"].ToString();
                }
                return osArchitecture;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Warning, "No Manufacturer Found", ex);
                return string.Empty;
            }
        }

        public static string GetOSArchitecture()
        {
            try
            {
                string osArchitecture = null;
                // Same pattern again, with OSArchitecture.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject mObject in searcher.Get())
                {
                    osArchitecture = mObject["OSArchitecture"].ToString();
                }
                return osArchitecture;
            }
            catch (Exception ex)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Warning, "No OS Architecure Value Found", ex);
                return string.Empty;
            }
        }
    }
}
