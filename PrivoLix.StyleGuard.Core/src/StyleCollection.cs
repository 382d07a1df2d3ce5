/*
 * Holds one style collection package, a password-protected zip with a dictionary.xml of styles and
 * templates, a license.xml and a logo, and moves it between disk and in-memory dictionaries.
 * Loading sets FileName, can validate the license against a registry key and the current machine,
 * then extracts and parses dictionary.xml. All templates are filled before any style, so template
 * rules can be expanded into each style. Saving writes a fresh dictionary.xml and zip, then
 * rewrites the license entry through UpdateLicenseFile. Setters and list edits raise OnModified
 * and set the static Modified flag shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Windows.Forms.Design;
using System.Windows.Forms;

using Ionic.Zip;
using StyleGuard.WebServices;

namespace PrivoLix.StyleGuard.Core
{
  [DefaultProperty("StyleGuard Collection")]
  public class StyleCollection
  {
    /// <summary>
    /// Raised by NotifyChange with both sender and argument null, so handlers learn only that
    /// something changed, not what.
    /// </summary>
    public event CollectionModified_EventHandler OnModified;
    public delegate void CollectionModified_EventHandler(object sender, CollectionModified_EventHandler e);

    /// <summary>
    /// Entry names inside the package. Both are extracted into StyleGuardSystem.StylesPath only
    /// long enough to be read and are then deleted. LoadLicenseFile lowers both sides before
    /// comparing; GetDictionary compares the lowered entry name to this constant, which is already
    /// lower case.
    /// </summary>
    private const string LicenseFileName = "license.xml";
    private const string DictionaryFileName = "dictionary.xml";

    /// <summary>
    /// Attribute names on each License element of license.xml. ValidateLicenseFile reads them, and
    /// CreateNewLicenseFile and SaveStylesCollection write them, so changing a value here changes
    /// the file format in both directions.
    /// </summary>
    public const String AttributeActivationMode = "activationmode";
    public const String AttributeActivationParameter = "activationparam";
    public const String AttributeAllowEditPassword = "alloweditpwd";
    public const String AttributeMachineName = "machine";
    public const String AttributeLicenseDurationInDays = "licenselengthindays";
    public const String AttributeExpirationDate = "exprdate";
    public const String AttributeApplication = "application";

    #region Properties

    /// <summary>
    /// Like most editable properties here, the setter calls NotifyChange on every assignment. That
    /// includes assignments made while a file is loaded or a license is read, so a subscriber
    /// attached before a load sees a burst of notifications.
    /// </summary>
    private ActivationModes _activationmode;
    [Category("Licensing"), Description("Licensing mode.")]
    public ActivationModes ActivationMode
    {
      set
      {
        _activationmode = value;
        NotifyChange();
      }
      get
      {
        return _activationmode;
      }
    }

    /// <summary>
    /// Compared with the registry activation key in ValidateLicenseFile, ignoring case; when empty,
    /// any non-empty key passes. In EmbeddedKey mode an empty value is replaced by a new Guid
    /// whenever a license node is built.
    /// </summary>
    private string activationparam;
    [Category("Licensing"), Description("Activation parameter. Guid if ActivationMode is Embedded Key.  URL if WebService")]
    public string ActivationParameter
    {
      set
      {
        activationparam = value;
        NotifyChange();
      }
      get
      {
        return activationparam;
      }
    }

    /// <summary>
    /// Stored in the license under alloweditpwd and reloaded from it by ValidateLicenseFile; this
    /// class writes and reads it but makes no comparison against it.
    /// </summary>
    private string _editingpassword;
    [Category("Licensing"), Description("Password to enable editing of this file")]
    public string EditingPassword
    {
      set
      {
        _editingpassword = value;
        NotifyChange();
      }
      get
      {
        return _editingpassword;
      }
    }

    /// <summary>
    /// Overwritten from the license only when the stored value parses as a number greater than
    /// zero, so a zero or absent value keeps whatever was already in memory.
    /// </summary>
    private double _licenselength;
    [Category("Licensing"), Description("Number of days for the license")]
    public double LicenseLengthInDays
    {
      set
      {
        _licenselength = value;
        NotifyChange();
      }
      get
      {
        return _licenselength;
      }
    }

    /// <summary>
    /// Set to Environment.MachineName by Activate, and written to the license only when
    /// CreateNewLicenseFile is told the collection is activated. EmbeddedKey and WebService
    /// validation needs it to equal the current machine name exactly.
    /// </summary>
    [Browsable(false)]
    public string MachineName { get; set; }

    /// <summary>
    /// DateTime.MinValue means no expiration is set, and it is written as an empty attribute.
    /// Validation requires ExpirationDate &gt;= DateTime.UtcNow, so an unset date fails the
    /// EmbeddedKey and WebService checks.
    /// </summary>
    [Browsable(false)]
    public DateTime ExpirationDate { get; set; }

    private ApplicationType _applicationType;

    /// <summary>
    /// Read from the id attribute of the Styles element. A document without one gets a new Guid on
    /// every load, so such a collection keeps a stable ID only once it has been saved.
    /// </summary>
    private Guid _id;
    [Category("General"), Description("The unique ID for this collection")]
    public Guid ID 
    {
      set
      {
        _id = value;
        NotifyChange();
      }
      get
      {
        return _id;
      }
    }

    private String _name;
    [Category("Collection"), Description("The name of this collection")]
    public String Name 
    {
      set
      {
        _name = value;
        NotifyChange();
      }
      get
      {
        return _name;
      }
    }

    private String _author;
    [Category("General"), Description("The author for this collection")]
    public String Author
    {
      set
      {
        _author = value;
        NotifyChange();
      }
      get
      {
        return _author;
      }
    }

    private String _copyright;
    [Category("General"), Description("The copyright string for this collection")]
    public String Copyright
    {
      set
      {
        _copyright = value;
        NotifyChange();
      }
      get
      {
        return _copyright;
      }
    }

    private String _description;
    [Category("General"), Description("The descrription for this collection")]
    public String Description
    {
      set
      {
        _description = value;
        NotifyChange();
      }
      get
      {
        return _description;
      }
    }

     private String _creationdate;
   [Category("Collection"), Description("Date of last save"), ReadOnly(true)]
    public String CreationDate
    {
      set
      {
        _creationdate = value;
        NotifyChange();
      }
      get
      {
        return _creationdate;
      }
    }

     /// <summary>
     /// Path of the package on disk. GetDictionary, GetLogoFile, LoadLicenseFile, UpdateLicenseFile
     /// and ValidateActivation all open or name this file, so it must be set before any of them
     /// run. A .sgcollection ending selects ZipCustomPassword and any other ending ZipPassword. The
     /// ending also picks the StylesList capacity and the fallback Priority.
     /// </summary>
     private String _filename;
    [Category("Collection"), Description("The file name for the collection"), ReadOnly(true)]
    public String FileName
    {
      set
      {
        _filename = value;
        NotifyChange();
      }
      get
      {
        return _filename;
      }
    }

    /// <summary>
    /// Bare file name of the logo as stored in the package and in the logo attribute; GetLogoFile
    /// finds the zip entry by comparing it with entry names, ignoring case.
    /// </summary>
    private String _logofile;
    [Browsable(false)]
    public String LogoFile
    {
      set
      {
        _logofile = value;
        NotifyChange();
      }
      get
      {
        return _logofile;
      }
    }

    /// <summary>
    /// Editor-facing view of the logo. Setting a full path whose last part is logo.png stores just
    /// logo.png in LogoFile, which raises NotifyChange. The full path is kept in LogoFileRuntime so
    /// a save can add that file to the zip. The getter returns the bare name.
    /// </summary>
    [Category("Collection"), Description("The logo file name for the collection"), Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
    public String Logo
    {
      set
      {
        this.LogoFile = new FileInfo(value).Name;
        LogoFileRuntime = value;
      }
      get
      {
        return _logofile;
      }
    }

    /// <summary>
    /// Path on disk of the logo to zip up on save. GetLogoFile points it at the extracted copy
    /// under the temp StyleGuard folder; when it is empty, saving falls back to the bare LogoFile
    /// name.
    /// </summary>
    [Browsable(false)]
    public string LogoFileRuntime { get; set; }

    /// <summary>
    /// Set from Activated at the end of each XML load, set true by Activate, and set false when a
    /// matching license node has mode Unknown.
    /// </summary>
    [Browsable(false)]
    public bool Enabled { get; set; }

    [Browsable(false)]
    public bool Activated { get; set; }

    [Browsable(false)]
    public bool Updated { get; set; }

    /// <summary>
    /// Taken from the priority attribute when present. Otherwise it comes from FileName: 99 for a
    /// path ending in \ap.styleguard, 0 for one ending in \my.sgcollection, and 50 for anything
    /// else or when FileName is null.
    /// </summary>
    [Browsable(false)]
    public Int32 Priority { get; set; }

    private String _version;
    [Category("Collection"), Description("The version for this collection")]
    public String Version
    {
      set
      {
        _version = value;
        NotifyChange();
      }
      get
      {
        return _version;
      }
    }

    private Double _price;
    [Category("General"), Description("The price for this collection")]
    public Double Price
    {
      set
      {
        _price = value;
        NotifyChange();
      }
      get
      {
        return _price;
      }
    }

    private String _purchaseurl;
    [Category("General"), Description("The URL of where to purchase this collection")]
    public String PurchaseURL
    {
      set
      {
        _purchaseurl = value;
        NotifyChange();
      }
      get
      {
        return _purchaseurl;
      }
    }

    private String _publisherurl;
    [Category("General"), Description("The URL for the publisher of this collection")]
    public String PublisherURL
    {
      set
      {
        _publisherurl = value;
        NotifyChange();
      }
      get
      {
        return _publisherurl;
      }
    }

    /// <summary>
    /// Alphabetical dictionary of categones
    /// </summary>
    [Browsable(false)]
    public Dictionary<StyleCategory, bool> CategoryList { get; set; }

    /// <summary>
    /// Fast-access dictionary for all styles indexed by style guid
    /// </summary>
    [Browsable(false)]
    public Dictionary<Guid, Style> StylesList { get; set; }

    /// <summary>
    /// Static, so one flag is shared by every collection instance. The loading constructor resets
    /// it to false, and NotifyChange sets it only when OnModified has a subscriber.
    /// </summary>
    [Browsable(false)]
    public static bool Modified = false;

    /// <summary>
    /// Hold queued up styles until commit is done outside a sort operation
    /// </summary>
    [Browsable(false)]
    public Dictionary<Guid, Style> PendingStylesList { get; set; }

    /// <summary>
    /// Fast-access dictionary for guid lookup per source id
    /// </summary>
    [Browsable(false)]
    public Dictionary<string, Style> StylesListSourceID { get; set; }

    /// <summary>
    /// Set to true if adding entries to an existing collection
    /// </summary>
    [Browsable(false)]
    private bool EnableUpdates { get; set; }

        ///<summary>
    /// All templates for this collection
    ///</summary>
    [Browsable(false)]
    public Dictionary<Guid, StyleTemplate> Templates { get; set; }

    /// <summary>
    /// The query runs again on each enumeration, so it reflects later edits; styles come out
    /// highest Importance first, and those whose Enabled is false are left out.
    /// </summary>
    [Browsable(false)]
    public IEnumerable<Style> EnabledStyles
    {
      get
      {
        return (from entry in StylesList where entry.Value.Enabled orderby entry.Value.Importance descending select entry.Value);
      }
    }

    [Browsable(false)]
    public IEnumerable<Style> AllStyles
    {
      get
      {
        return (from entry in StylesList orderby entry.Value.Importance descending select entry.Value);
      }
    }

    /// <summary>
    /// Orders by the dictionary's bool value, so false entries come before true ones. The loader
    /// only ever adds true, which leaves categories in the dictionary's enumeration order. Each
    /// item is the category's enum name as text.
    /// </summary>
    [Browsable(false)]
    public IEnumerable<String> EnabledCategories
    {
      get
      {
        return (from entry in CategoryList orderby entry.Value select entry.Key.ToString());
      }
    }

    /// <summary>
    /// List of styles to ignore (not flag for this collection
    /// </summary>
    [Browsable(false)]
    public List<Guid> IgnoreStyles { get; set; }

    [Browsable(false)]
    public Dictionary<Guid, string> CustomNotes { get; set; }
    #endregion 

    #region Constructor
    /// <summary>
    /// Default constructor. Used to create a new collection active in memory.
    /// </summary>
    public StyleCollection()
    {
      // FileName is still null when InitializeStyleListData runs here, so a new collection always
      // gets a StylesList with the default capacity.
      InitializeLicenseData();
      InitializeStyleListData();
      FileName = null;
      Enabled = false;
    }

    /// <summary>
    /// Constructor used to load a collection from a file
    /// </summary>
    /// <param name="file">The name of the file to load</param>
    public StyleCollection(String file)
    {
      // The lists are not created here. LoadStylesCollection(XmlDocument) finds StylesList null
      // and creates them after FileName has been set, which lets the ap.styleguard capacity take
      // effect. Resetting the static Modified clears the flag for every instance.
      EnableUpdates = false;
      Modified = false;
      Updated = false;
      Enabled = false;

      InitializeLicenseData();

      try
      {
        LoadStylesCollection(file);
      }
      catch (Exception ex)
      {
        StyleGuardTrace.Log(StyleGuardTraceType.Error, "Unable to load specified styleguard file.", ex);
        // Exact type comparison: only an exception whose type is exactly ZipException, such as one
        // raised while GetDictionary opens the archive outside its try, gets the corrupted-file
        // message. Anything else, including subclasses and the plain exceptions GetDictionary
        // builds inside its try, is rethrown unchanged after logging.
        if (ex.GetType() == typeof(ZipException)) 
        {
          throw new Exception("StyleGuard detected a corrupted or invalid style collection file.");
        }
        throw;
      }
    }

    /// <summary>
    /// The 4650 capacity pre-sizes the dictionary for a collection whose file ends in
    /// ap.styleguard, so a large load does not keep regrowing it; every other collection starts at
    /// the default size. All lookup collections are replaced, so calling this discards any loaded
    /// styles, templates, notes and ignores.
    /// </summary>
    private void InitializeStyleListData()
    {
      // If this is the AP collection add some buffer to the initial capacity to accomodate growth...
      StylesList = FileName != null && FileName.EndsWith(@"ap.styleguard", StringComparison.OrdinalIgnoreCase) ? new Dictionary<Guid, Style>(4650) : new Dictionary<Guid, Style>();             
      PendingStylesList = new Dictionary<Guid, Style>();
      Templates = new Dictionary<Guid, StyleTemplate>();
      CategoryList = new Dictionary<StyleCategory, bool>();
      StylesListSourceID = new Dictionary<string, Style>();
      IgnoreStyles = new List<Guid>();
      CustomNotes = new Dictionary<Guid, string>();
    }

    /// <summary>
    /// Puts every license field back to its unlicensed state: not activated, no expiration, zero
    /// days, empty parameter, password and machine, and WebService mode. It runs before any file is
    /// read, so a load that finds no matching license node keeps these values.
    /// </summary>
    private void InitializeLicenseData()
    {
      Activated = false;
      ExpirationDate = DateTime.MinValue;
      LicenseLengthInDays = 0;
      ActivationParameter = string.Empty;
      EditingPassword = string.Empty;
      MachineName = string.Empty;
      ActivationMode = ActivationModes.WebService;
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Errors are logged and swallowed, so a failed import may leave the collection partly filled
    /// while the caller sees no exception.
    /// </summary>
    public void ImportApFile(String file, List<string> topicStyles)
    {
      try
      {
        LoadApFile(file, topicStyles);
      }
      catch (Exception e)
      {
        StyleGuardTrace.Log(StyleGuardTraceType.Error, "Unable to load styles file.", e);
      }
    }

    /// <summary>
    /// Replaces {arg1}, {arg2} and so on with the template's arguments in list order. For text "use
    /// {arg1}, not {arg2}" with arguments colour and color, the result is "use colour, not color".
    /// Placeholders past the argument count stay literal. {arg10} is not touched by the {arg1} pass
    /// because the closing brace is part of the pattern. Replacements run in sequence, so an
    /// argument that itself contains {arg2} is substituted by the later pass.
    /// </summary>
    string ApplyArgs(string text, Template temp)
    {
      int i = 1;

      foreach (string str in temp.Argument)
        text = text.Replace("{arg" + i++ + "}", str);
      return text;
    }

    /// <summary>
    /// Add a new pre-created style template to the collection.
    /// </summary>
    /// <param name="template">The template to add.</param>
    public void AddTemplate(StyleTemplate template)
    {
      // Dictionary.Add throws ArgumentException when a template with the same ID is already
      // present, and that happens before NotifyChange runs.
      Templates.Add(template.ID, template);
      NotifyChange();
    }

    /// <summary>
    /// Delete a template from the collection
    /// </summary>
    /// <param name="id">The id of the template to remove.</param>
    public void DeleteTemplate(Guid id)
    {
      // Removing an ID that is not present changes nothing, but the change notification is still
      // raised.
      Templates.Remove(id);
      NotifyChange();
    }
    /// <summary>
    /// Add a new style to the collection.
    /// </summary>
    /// <param name="style">The style to add.</param>
    public void AddStyle(Style style)
    {
      // A style whose SourceID is already indexed replaces the existing style instead of being
      // added next to it. For example, with style A indexed under source X, adding style B with
      // source X gives B the ID of A; both dictionaries then hold B under the keys A used.
      // ContainsKey throws ArgumentNullException for a null SourceID, so callers must supply at
      // least an empty string.
      if (StylesListSourceID.ContainsKey(style.SourceID)) 
      {
        Style origStyle = StylesListSourceID[style.SourceID];
        style.ID = origStyle.ID;// use original guid instead of newly generated one

        // Also add to StylesListSourceID collection
        StylesListSourceID[style.SourceID] = style;
        // Also add to StylesList collection
        StylesList[StylesListSourceID[style.SourceID].ID] = style;
      }
      else 
      {
        // New styles go in under their own ID, and Add throws on a duplicate ID. Empty source IDs
        // are never indexed, which is also why an empty SourceID can never take the branch above.
        StylesList.Add(style.ID, style);
        if (!string.IsNullOrEmpty(style.SourceID))
          StylesListSourceID.Add(style.SourceID, style);
      }
      NotifyChange();
    }

    /// <summary>
    /// Update a style to the collection.
    /// </summary>
    /// <param name="style">The style to add.</param>
    public void UpdateStyle(Style style)
    {
      // The indexer adds or replaces by ID without touching StylesListSourceID, so a changed
      // SourceID leaves the source index pointing at the earlier object.
      StylesList[style.ID] = style;
      NotifyChange();
    }

    /// <summary>
    /// Delete a style from the collection
    /// </summary>
    /// <param name="id">The id of the style to remove.</param>
    public void DeleteStyle(Guid id)
    { 
      // Reading StylesList[id] throws KeyNotFoundException for an unknown ID before anything is
      // removed. The source-index entry is dropped first, while the style is still there to read
      // its SourceID from.
      if (! string.IsNullOrEmpty(StylesList[id].SourceID))
        StylesListSourceID.Remove(StylesList[id].SourceID);
      StylesList.Remove(id);
      NotifyChange();
    }

    /// <summary>
    /// Activate the license.
    /// </summary>
    /// 
    public void Activate()
    {
      // update the styles file AND the license file with:
      // ExpirationDate, LicenseLengthInDays, & MachineName...
      switch (ActivationMode)
      {
        // Unknown, EmbeddedKey and WebService all record this machine's name and rewrite the
        // license with the activated flag, which adds the machine attribute. NoActivation and any
        // other mode skip the license update but still reach the lines below.
        case ActivationModes.Unknown:
        case ActivationModes.EmbeddedKey:
        case ActivationModes.WebService:      // send to server and activate...
          MachineName = Environment.MachineName;
          UpdateLicenseFile(true);
          break;
      }

      // These are set even when UpdateLicenseFile failed, because that method logs its errors
      // instead of throwing.
      Activated = true;
      Enabled = true;
    }

    /// <summary>
    /// Validate the license to enable it for use
    /// </summary>
    public bool ValidateActivation()
    {
      // if the user has a registry entry for this file name, step through the
      // items and see if it is valid.
      var activationKey = StyleGuardSystem.GetRegistryValue(new FileInfo(FileName).Name); 
      // The activation key is read from the registry under the package's bare file name. That
      // lookup and the FileInfo it needs run outside the try, so a null FileName throws to the
      // caller. Activated is cleared first so that any early return or failure below reports
      // false.
      Activated = false;

      try
      {

        // Extracts and parses license.xml from the package. Null means no such entry was found, so
        // validation fails without touching the license fields.
        var xmlLicense = LoadLicenseFile();
        if (xmlLicense == null)
        {
          return false;
        }

        // ValidateLicenseFile also copies the matching node's mode, parameter, password, machine,
        // duration and expiration into this object, so those properties change here even when
        // validation fails.
        Activated = ValidateLicenseFile(xmlLicense, activationKey, Settings.CurrentAppType);
        if (this.Activated) 
        {
          if (ActivationMode == ActivationModes.EmbeddedKey || ActivationMode == ActivationModes.WebService) 
          {
            if (string.IsNullOrEmpty(ActivationParameter)) 
            {
              // When a key-based mode is activated with no activation parameter, the
              // application-wide UpdateMessage registry value is set to an empty string.
              StyleGuardSystem.SetAppRegistryValue("UpdateMessage", "");
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception, including one from the license parser, counts as not activated.
        StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleCollection: ValidateActivation() - Exception", ex);

        Activated = false;
      }
      return Activated;
    }

    /// <summary>
    /// Extract the dictionary file from the styles package
    /// </summary>
    /// <returns>The name of the file</returns>
    public string GetDictionary()
    {
      // The ZipFile is opened before the try, so an error while opening the archive propagates as
      // it is. This is where the StyleCollection(string) constructor can receive a ZipException.
      using (ZipFile zip = new ZipFile(FileName))
      {
        try
        {
          // The password depends only on the file extension: .sgcollection packages use
          // ZipCustomPassword and all others ZipPassword. GetLogoFile, LoadLicenseFile and
          // UpdateLicenseFile make the same choice, and SaveStylesCollection makes it from the
          // target name.
          if (this.FileName.EndsWith(".sgcollection", StringComparison.OrdinalIgnoreCase))
          {
            zip.Password = StyleGuardSystem.ZipCustomPassword;
          }
          else
          {
            zip.Password = StyleGuardSystem.ZipPassword;
          }

          bool found = false;

          string newFileName = Path.Combine(StyleGuardSystem.StylesPath, DictionaryFileName);

          foreach (ZipEntry zipEntry in zip)
          {
            // Only an entry named dictionary.xml at the archive root matches, in any letter case.
            // Any copy already at the target path is deleted first, so the extraction always
            // leaves this package's file.
            if(zipEntry.FileName.ToLower() == DictionaryFileName) 
            {
              if (File.Exists(newFileName))
              {
                File.Delete(newFileName);
              }
              zipEntry.Extract(StyleGuardSystem.StylesPath, ExtractExistingFileAction.OverwriteSilently);

              found = true;
              break;
            }
          }
          // This exception is caught by the handler below and wrapped again, so the caller sees
          // the generic extraction message with this text appended directly after it.
          if (!found)
          {
            throw new Exception("No dictionary file found in the specified StyleGuard file: " + FileName);
          }
        }
        catch (Exception ex)
        {
          throw new Exception("Unable to extract dictionary from styles package." + ex.Message);
        }
      }
      // The returned path is built by plain concatenation rather than Path.Combine, so it names
      // the extracted file only when StylesPath ends with a directory separator. The caller has to
      // delete the file after reading it.
      return StyleGuardSystem.StylesPath + DictionaryFileName;
    }

    /// <summary>
    /// Extract the logo file from the package and store it in the Logo property
    /// </summary>
    private void GetLogoFile()
    {
      // Copies the logo entry into a StyleGuard folder under the system temp directory and points
      // LogoFileRuntime at it. Errors are logged, never thrown, so an absent or unreadable logo
      // does not stop a load. A null LogoFile raises NullReferenceException inside the try and is
      // logged the same way.
      using (ZipFile zip = new ZipFile(FileName))
      {
        try
        {
          if (this.FileName.EndsWith(".sgcollection", StringComparison.OrdinalIgnoreCase))
          {
            zip.Password = StyleGuardSystem.ZipCustomPassword;
          }
          else
          {
            zip.Password = StyleGuardSystem.ZipPassword;
          }
          foreach (ZipEntry zipEntry in zip)
          {
            if (zipEntry.FileName.ToLower() == LogoFile.ToLower())
            {
              // Path.GetTempPath returns a path ending in a separator, so plain concatenation
              // names a StyleGuard folder directly inside the temp directory.
              String logoTempFilePath = Path.GetTempPath() + "StyleGuard";
              if (!System.IO.Directory.Exists(logoTempFilePath))
              {
                System.IO.Directory.CreateDirectory(logoTempFilePath);
              }
              // Save the logo file in a temp location and set the Logo property to the new path for runtime use...
              LogoFileRuntime = Path.Combine(logoTempFilePath, LogoFile);
              // An existing file of that name is reused without extracting again, whichever
              // package it came from. LogoFileRuntime has already been set, so the reused copy
              // still gives a usable path.
              if (File.Exists(LogoFileRuntime))
              {
                break;
              }
              zipEntry.Extract(logoTempFilePath, ExtractExistingFileAction.OverwriteSilently);
              break;
            }
          }
        }
        catch (IOException ioex)
        {
          // IO failures are logged as a warning naming the logo and the collection, and any other
          // failure as an error; neither stops the load.
          StyleGuardTrace.Log(StyleGuardTraceType.Warning, string.Format("Logo file {0} for collection '{1}' already exists.", LogoFile, Name), ioex);
        }
        catch (Exception ex)
        {
          StyleGuardTrace.Log(StyleGuardTraceType.Error, "An unhandled exception occurred while attempting to extract the logo for the collection", ex);
        }
      }
    }

    /// <summary>
    /// Converts the file into a Styles XmlDocument through ImportAPFactory and merges it with
    /// LoadStylesCollection. The same metadata, template and style rules then apply, including the
    /// pending-list behaviour when styles already exist. Exceptions propagate; ImportApFile is the
    /// variant that logs them.
    /// </summary>
    public void LoadApFile(String file, List<string> topicStyles)
    {
      XmlDocument doc = ImportAPFactory.GetImportAP().GetStylesOutOfFile(file, topicStyles);
      LoadStylesCollection(doc);
    }

    public void LoadStylesCollection(XmlDocument xmlDoc)
    {
      // True only on the first load through the loading constructor, before the lists exist. A
      // second load into the same instance keeps the existing lists, so the two documents merge.
      if (StylesList == null)
      {
        InitializeStyleListData();
      }

      // A non-empty collection switches to update mode, and styles from this document are
      // collected in PendingStylesList instead of StylesList and StylesListSourceID. EnableUpdates
      // is never set back to false after construction, so later loads on this instance also go to
      // the pending list. Each load that finds StylesList non-empty drops earlier pending styles
      // by creating a new pending list.
      if (StylesList.Count > 0)
      {
        EnableUpdates = true;
        PendingStylesList = new Dictionary<Guid, Style>();
      }

      // The document must have a Styles element with name, version and logo attributes; if one is
      // absent, NullReferenceException is thrown. Name and Version are always overwritten, so a
      // merge takes them from the last document loaded. The other metadata attributes are
      // optional, and when absent they leave the current value as it is.
      Name = xmlDoc.GetElementsByTagName("Styles")[0].Attributes["name"].Value;
      Version = xmlDoc.GetElementsByTagName("Styles")[0].Attributes["version"].Value;
      if (xmlDoc.GetElementsByTagName("Styles")[0].Attributes["author"] != null)
      {
        Author = xmlDoc.GetElementsByTagName("Styles")[0].Attributes["author"].Value;
      }
      // A document without an id gets a fresh Guid, so merging such a document also replaces the
      // collection's existing ID.
      if (xmlDoc.GetElementsByTagName("Styles")[0].Attributes["id"] != null)
      {
        ID = new Guid(xmlDoc.GetElementsByTagName("Styles")[0].Attributes["id"].Value);
      }
      else
      {
        ID = Guid.NewGuid();
      }

      CultureInfo ci = CultureInfo.CreateSpecificCulture("en-US");  // To avoid issues where client price values are culture dependent (decimal point)
      if (xmlDoc.GetElementsByTagName("Styles")[0].Attributes["copyright"] != null)
      {
        Copyright = xmlDoc.GetElementsByTagName("Styles")[0].Attributes["copyright"].Value;
      }
      if (xmlDoc.GetElementsByTagName("Styles")[0].Attributes["description"] != null)
      {
        Description = xmlDoc.GetElementsByTagName("Styles")[0].Attributes["description"].Value;
      }
      if (xmlDoc.GetElementsByTagName("Styles")[0].Attributes["purchaseurl"] != null)
      {
        PurchaseURL = xmlDoc.GetElementsByTagName("Styles")[0].Attributes["purchaseurl"].Value;
      }
      if (xmlDoc.GetElementsByTagName("Styles")[0].Attributes["publisherurl"] != null)
      {
        PublisherURL = xmlDoc.GetElementsByTagName("Styles")[0].Attributes["publisherurl"].Value;
      }
      if (xmlDoc.GetElementsByTagName("Styles")[0].Attributes["price"] != null)
      {
        // Parsing with en-US turns a price attribute of 12.5 into 12.5 on every machine, whatever
        // decimal separator the user's culture uses.
        Price = Convert.ToDouble(xmlDoc.GetElementsByTagName("Styles")[0].Attributes["price"].Value, ci);
      }
      if (xmlDoc.GetElementsByTagName("Styles")[0].Attributes["priority"] != null)
      {
        // An explicit priority attribute wins over the file name. Otherwise a path ending in
        // \ap.styleguard gets 99, one ending in \my.sgcollection gets 0, and anything else gets
        // 50.
        Priority = Convert.ToInt32(xmlDoc.GetElementsByTagName("Styles")[0].Attributes["priority"].Value, ci);
      }
      else
      {
        // If priority is not provided as an attribute, base it off the file
        // The AP should be last to force final matches
        if (FileName != null && FileName.EndsWith(@"\ap.styleguard", StringComparison.InvariantCultureIgnoreCase))
          Priority = 99;
        else if (FileName != null && FileName.EndsWith(@"\my.sgcollection", StringComparison.InvariantCultureIgnoreCase))
          Priority = 0;
        else
          Priority = 50;
      }


      // Must come after FileName is set, because GetLogoFile reopens the package to find this
      // entry.
      LogoFile = xmlDoc.GetElementsByTagName("Styles")[0].Attributes["logo"].Value;
      GetLogoFile();

      // Load the Style Templates
      foreach (XmlElement styletemp in xmlDoc.GetElementsByTagName("StyleTemplate"))
      {
        // All StyleTemplate elements are loaded in a pass of their own before any Style is read,
        // so a style may refer to a template that appears later in the file. Each one needs id,
        // name and description attributes.
        StyleTemplate template = new StyleTemplate() { ParentCollection = this, ID = new Guid(styletemp.Attributes["id"].Value), Name = styletemp.Attributes["name"].Value, Description = styletemp.Attributes["description"].Value };
        // Arguments are read as arg1, arg2 and so on until the first absent number; with arg1,
        // arg2 and arg4 present, only two are read.
        int i = 1;
        // Read arguments.
        while (styletemp.Attributes["arg" + i.ToString()] != null)
        {
          template.AddArgument(styletemp.Attributes["arg" + i.ToString()].Value);
          i++;
        }
        foreach (XmlElement rule in styletemp.GetElementsByTagName("Rule"))
        {
          // Defaults for absent optional attributes: empty title and description, ignore case
          // true, regular expression type, order 0, do not stop when matched, Section scope and
          // Informational category. match and suggest are required, and an unknown type name makes
          // Enum.Parse throw.
          template.AddRule(new Guid(rule.Attributes["id"].Value),
                           rule.Attributes["title"] == null ? "" : rule.Attributes["title"].Value,
                           rule.Attributes["match"].Value,
                           rule.Attributes["suggest"].Value,
                           rule.Attributes["description"] == null ? "" : rule.Attributes["description"].Value,
                           false,
                           rule.Attributes["ignorecase"] == null || System.Convert.ToBoolean(rule.Attributes["ignorecase"].Value),
                           rule.Attributes["type"] == null ? RuleType.RegularExpression : (RuleType)Enum.Parse(typeof(RuleType), rule.Attributes["type"].Value),
                           false,
                           rule.Attributes["order"] == null ? 0 : System.Convert.ToInt32(rule.Attributes["order"].Value),
                           rule.Attributes["stopwhenmatched"] != null && System.Convert.ToBoolean(rule.Attributes["stopwhenmatched"].Value),
                           rule.Attributes["scope"] == null ? RuleScope.Section.ToString(): rule.Attributes["scope"].Value,
                           rule.Attributes["category"] == null ? RuleCategory.Informational.ToString(): rule.Attributes["category"].Value,
                           null);
        }
        // Add throws ArgumentException when a template with this ID is already loaded, which ends
        // the merge of a document that repeats a template.
        Templates.Add(template.ID, template);
      }

      // Load the Styles
      foreach (XmlElement style in xmlDoc.GetElementsByTagName("Style"))
      {
        Style s = new Style();
        s.ParentCollection = this;
        // id, name, description and importance are required attributes. sourceID, chapter and type
        // are optional and default to empty strings and the enum's default value.
        s.ID = new Guid(style.Attributes["id"].Value);
        s.SourceID = style.HasAttribute("sourceID") ? style.Attributes["sourceID"].Value : "";
        s.Chapter = style.HasAttribute("chapter") ? style.Attributes["chapter"].Value : "";
        // Type is no longer required and MS Collections don't have a type anymore
        s.Type = (StyleType)(style.HasAttribute("type") ? Enum.Parse(typeof(StyleType), style.Attributes["type"].Value) : default(StyleType));
        s.Name = style.Attributes["name"].Value;
        // An empty description is stored as a single space.
        s.Description = string.IsNullOrEmpty(style.Attributes["description"].Value) ? " " : style.Attributes["description"].Value;
        // Parsed with the current culture; this value drives the descending sort in EnabledStyles
        // and AllStyles.
        s.Importance = Convert.ToInt32(style.Attributes["importance"].Value);

        // A style whose sourceID is already indexed is skipped entirely, so the first definition
        // of a source wins, both within one document and across merges. Styles with an empty
        // sourceID are never indexed and always pass. In update mode pending styles are not
        // indexed, so this check does not see them.
        if (!StylesListSourceID.ContainsKey(s.SourceID))
        {
          // MS COLLECTIONS - handle missing category
          string tmpCategory = ValueIfExists(style.Attributes["category"]);

          // Category text maps to the enum only by its exact, case-sensitive name. An absent or
          // empty value, Reference, or any unrecognised name falls back to Dictionary_Terms.
          // Inorganic Compound written with a space is accepted as well as the enum name.
          if (tmpCategory == "" || tmpCategory == "Reference")
          {
            s.Category = StyleCategory.Dictionary_Terms;
          }
          else if (tmpCategory == StyleCategory.Reference_Topics.ToString())
          {
            s.Category = StyleCategory.Reference_Topics;
          }
          else if (tmpCategory == StyleCategory.Ignore_Terms.ToString())
          {
            s.Category = StyleCategory.Ignore_Terms;
          }
          else if (tmpCategory == StyleCategory.Reference_Terms.ToString())
          {
            s.Category = StyleCategory.Reference_Terms;
          }
          else if (tmpCategory == StyleCategory.Compound.ToString())
          {
            s.Category = StyleCategory.Compound;
          }
          else if (tmpCategory == StyleCategory.Translation.ToString())
          {
            s.Category = StyleCategory.Translation;
          }
          else if (tmpCategory == "Inorganic Compound" || tmpCategory == StyleCategory.Inorganic_Compound.ToString())
          {
            s.Category = StyleCategory.Inorganic_Compound;
          }
          else if (tmpCategory == StyleCategory.Ignore_Style.ToString())
          {
            s.Category = StyleCategory.Ignore_Style;
            // Ignored styles add only their ID to IgnoreStyles; their links, templates and rules
            // are never read.
            IgnoreStyles.Add(s.ID);
            continue;// don't add to style list at all
          }
          else if (tmpCategory == StyleCategory.Custom_Notes.ToString())
          {
            try
            {
              // Custom notes keep only the description, keyed by style ID. A duplicate ID makes
              // Add throw, and the catch skips that style without logging, so the first note for
              // an ID is the one kept.
              CustomNotes.Add(s.ID, s.Description);
              s.Category = StyleCategory.Custom_Notes;
              continue; // don't add to style list at all
            }
            catch
            {
              continue; // don't add to style list at all
            }
          }
          else
          {
            s.Category = StyleCategory.Dictionary_Terms;
          }



          // Records each category used by at least one loaded style; the value added here is
          // always true.
          if (!CategoryList.ContainsKey(s.Category))
          {
            CategoryList.Add(s.Category, true);
          }
          

          // GetElementsByTagName searches all descendants, so Link elements are found whether they
          // sit directly under the style or inside the Links wrapper that SaveStylesCollection
          // writes. name, url, img and alttext are required attributes.
          foreach (XmlElement Link in style.GetElementsByTagName("Link")) { 
            StyleLink l = new StyleLink();
            l.Name = Link.Attributes["name"].Value;
            l.Url = Link.Attributes["url"].Value;
            l.LinkType = StyleLinkType.Web;
            // The link type defaults to Web. Enum.IsDefined matches names exactly, so an unknown
            // or differently cased type keeps Web instead of throwing.
            if (Link.Attributes["type"] != null)
            {
              var typeStr = Link.Attributes["type"].Value;
              if (Enum.IsDefined(typeof(StyleLinkType), typeStr)) {
                l.LinkType = (StyleLinkType)Enum.Parse(typeof(StyleLinkType), typeStr);
              }
            }
            l.Image = Link.Attributes["img"].Value;
            l.AlternateText = Link.Attributes["alttext"].Value;

            // Links stays null for a style without links, and SaveStylesCollection writes a Links
            // element only when it is not null.
            if (s.Links == null)
              s.Links = new List<StyleLink>();
            s.Links.Add(l);
          }

          // Handle Templates
          foreach (XmlElement StyleTemplate in style.GetElementsByTagName("Template"))
          {
            // A Template element on a style names a StyleTemplate by id and carries the argument
            // values to substitute into that template's rules.
            Template template = new Template();
            template.ID = new Guid(StyleTemplate.Attributes["id"].Value);

            int i = 1;
            // Read arguments.
            while (StyleTemplate.Attributes["arg" + i.ToString()] != null)
            {
              template.Argument.Add(StyleTemplate.Attributes["arg" + i.ToString()].Value);
              i++;
            }

            if (s.Templates == null)
              s.Templates = new Dictionary<Guid, Template>();
            s.Templates.Add(template.ID, template);

            // Templates[template.ID] throws KeyNotFoundException when the style names a template
            // that is not in the collection. Each template rule is expanded through ApplyArgs into
            // a new rule on the style with a fresh Guid, so expanded rule IDs differ on every
            // load. The style keeps the Template and its arguments, which is what a save writes
            // back.
            foreach (KeyValuePair<Guid, StyleRule> rule in Templates[template.ID].Rules)
            {
              string match = ApplyArgs(rule.Value.MatchExpression, template);
              string suggest = ApplyArgs(rule.Value.SuggestionExpression, template);
              string title = ApplyArgs(rule.Value.Title, template);
              string desc = ApplyArgs(rule.Value.AdditionalDescription, template);
              s.AddRule(Guid.NewGuid(),
                        title,
                        match,
                        suggest,
                        desc,
                        rule.Value.AutoCorrect,
                        rule.Value.IgnoreCase,
                        rule.Value.Type,
                        true,
                        rule.Value.Order,
                        rule.Value.StopCheckingWhenMatched,
                        rule.Value.Scope.ToString(),
                        rule.Value.Category.ToString(),
                        s);
            }
          }

          // Rules without an order attribute are numbered by their position among such rules. With
          // three rules that have no order, order 5 and no order, the orders become 1, 5 and 2,
          // because an explicit order does not advance the counter.
          int ruleCtr = 1;//defaults ordering to match rule order as dictated by the user
          // Handle Rules
          foreach (XmlElement rule in style.GetElementsByTagName("Rule"))
          {
            // Uses the same defaults as template rules except for order. The descendant search
            // also picks up Rule elements nested anywhere inside the style.
            s.AddRule(new Guid(rule.Attributes["id"].Value),
                      rule.Attributes["title"] == null ? "" : rule.Attributes["title"].Value,
                      rule.Attributes["match"].Value,
                      rule.Attributes["suggest"].Value,
                      rule.Attributes["description"] == null ? "" : rule.Attributes["description"].Value,
                      false,
                      rule.Attributes["ignorecase"] == null ||  System.Convert.ToBoolean(rule.Attributes["ignorecase"].Value),
                      rule.Attributes["type"] == null ? RuleType.RegularExpression : (RuleType)Enum.Parse(typeof(RuleType), rule.Attributes["type"].Value),
                      false,
                      rule.Attributes["order"] != null ? Convert.ToInt32(rule.Attributes["order"].Value) : ruleCtr++,
                      rule.Attributes["stopwhenmatched"] != null && System.Convert.ToBoolean(rule.Attributes["stopwhenmatched"].Value),
                      rule.Attributes["scope"] == null ? RuleScope.Section.ToString(): rule.Attributes["scope"].Value,
                      rule.Attributes["category"] == null ? RuleCategory.Informational.ToString(): rule.Attributes["category"].Value,
                      s);
          }
          // A style ID already present in StylesList, whether from an earlier document or from
          // earlier in this one, is replaced by a new Guid, so the Add below cannot collide with
          // it.
          if (StylesList.ContainsKey(s.ID))
          {
            s.ID = Guid.NewGuid();
          }
          // In update mode the style waits in PendingStylesList. It is not indexed by source and
          // is not seen through StylesList, EnabledStyles or AllStyles.
          if (EnableUpdates)
          {
            PendingStylesList.Add(s.ID, s);
          }
          else
          {
            // StylesListSourceID.Add cannot meet a duplicate here, because styles with an already
            // indexed sourceID were skipped above.
            StylesList.Add(s.ID, s);
            if (!string.IsNullOrEmpty(s.SourceID))
              StylesListSourceID.Add(s.SourceID, s);
          }
        }
      }

      // Enabled takes whatever value Activated had before this XML was read: the
      // ValidateActivation result when the file load checked activation, otherwise the earlier
      // value.
      Enabled = Activated;
    }

    public void LoadStylesCollection(String file, bool checkActivation = true)
    {
      // FileName has to be set first, because ValidateActivation, GetDictionary and GetLogoFile
      // all open the package by this name.
      FileName = file;
      // Passing false skips license validation: the license fields are not read from the file, and
      // Activated, and so Enabled, keep their earlier values.
      if (checkActivation)
      {
        ValidateActivation();
      }
      XmlDocument doc = new XmlDocument();
      // A null XmlResolver stops the parser from fetching external DTDs or entities that the
      // dictionary refers to.
      doc.XmlResolver = null;
      doc.Load(GetDictionary());
      // The extracted dictionary is deleted once it has been parsed into memory; if Load throws,
      // this line is skipped and the file stays in StylesPath.
      File.Delete(StyleGuardSystem.StylesPath + DictionaryFileName);
      LoadStylesCollection(doc);
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Save the collection to its existing file.
    /// </summary>
    public void SaveStylesCollection()
    {
      // Writes back to the package the collection was loaded from, so FileName must be set.
      SaveStylesCollection(this.FileName);
    }
    
    /// <summary>
    /// Save the collection to a different file. This will deactivate the styles
    /// since the file name is registered on disk as user activated.
    /// </summary>
    /// <param name="filename"></param>
    public void SaveStylesCollection(String filename)
    {
      // Styles are written in ascending Name order; the query runs lazily when the loop below
      // enumerates it.
      var sorted = from entry in StylesList orderby entry.Value.Name ascending select entry;

      XmlDocument doc = new XmlDocument();
      XmlNode decNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
      doc.AppendChild(decNode);

      // Write the meta-data for the collection
      XmlNode styles = doc.CreateElement("Styles");
      styles.Attributes.Append(NewAttribute(doc, "id", this.ID.ToString()));
      styles.Attributes.Append(NewAttribute(doc, "name", this.Name));
      styles.Attributes.Append(NewAttribute(doc, "version", this.Version));
      styles.Attributes.Append(NewAttribute(doc, "logo", this.LogoFile));
      // Save time in UTC, formatted with the current culture; LoadStylesCollection does not read
      // this attribute back.
      styles.Attributes.Append(NewAttribute(doc, "date", DateTime.UtcNow.ToShortDateString() + " " + DateTime.UtcNow.ToShortTimeString()));
      styles.Attributes.Append(NewAttribute(doc, "author", this.Author));
      styles.Attributes.Append(NewAttribute(doc, "copyright", this.Copyright));
      styles.Attributes.Append(NewAttribute(doc, "description", this.Description));
      styles.Attributes.Append(NewAttribute(doc, "purchaseurl", this.PurchaseURL));
      styles.Attributes.Append(NewAttribute(doc, "publisherurl", this.PublisherURL));
      styles.Attributes.Append(NewAttribute(doc, "price", this.Price.ToString()));
      styles.Attributes.Append(NewAttribute(doc, "priority", this.Priority.ToString()));

      // Write the styles
      foreach (var entry in sorted)
      {
        XmlNode style = doc.CreateElement("Style");
        style.Attributes.Append(NewAttribute(doc, "id", entry.Value.ID.ToString()));
        // sourceID, chapter and type are always written; an empty sourceID reloads as a style with
        // no source-index entry.
        style.Attributes.Append(NewAttribute(doc, "sourceID", entry.Value.SourceID));
        style.Attributes.Append(NewAttribute(doc, "chapter", entry.Value.Chapter));
        style.Attributes.Append(NewAttribute(doc, "type", entry.Value.Type.ToString()));
        style.Attributes.Append(NewAttribute(doc, "name", entry.Value.Name));
        style.Attributes.Append(NewAttribute(doc, "category", entry.Value.Category.ToString()));
        style.Attributes.Append(NewAttribute(doc, "description", entry.Value.Description));
        style.Attributes.Append(NewAttribute(doc, "importance", entry.Value.Importance.ToString()));

        if (entry.Value.Links != null)
        {
          XmlNode links = doc.CreateElement("Links");
          foreach (StyleLink link in entry.Value.Links)
          {
            XmlElement node = doc.CreateElement("Link");
            node.Attributes.Append(NewAttribute(doc, "name", link.Name));
            node.Attributes.Append(NewAttribute(doc, "url", link.Url));
            node.Attributes.Append(NewAttribute(doc, "img", link.Image.ToString()));
            node.Attributes.Append(NewAttribute(doc, "alttext", link.AlternateText));
            node.Attributes.Append(NewAttribute(doc, "type", link.LinkType.ToString()));
            links.AppendChild(node);
          }
          style.AppendChild(links);
        }

        if (entry.Value.Templates != null)
        {
          foreach (KeyValuePair<Guid, Template> template in entry.Value.Templates)
          {
            XmlElement node = doc.CreateElement("Template");
            node.Attributes.Append(NewAttribute(doc, "id", template.Value.ID.ToString()));

            // Argument values are written as arg1, arg2 and so on in list order, the same
            // numbering the loader reads up to its first gap.
            int i = 1;
            foreach (string arg in template.Value.Argument)
              node.Attributes.Append(NewAttribute(doc, "arg" + i++, arg));
            style.AppendChild(node);
          }
        }

        // Rules are written in Order sequence together with their order attribute, so a reload
        // keeps the sequence without using the positional counter. Temporary rules are left out.
        foreach (KeyValuePair<Guid, StyleRule> rule in from r in entry.Value.Rules.Cast<KeyValuePair<Guid, StyleRule>>() orderby r.Value.Order select r)
        {
          if (rule.Value.IsTemporary == false)
          {
            style.AppendChild(CreateRuleElement(doc, rule.Value));
          }
        }

        styles.AppendChild(style);
      }

      // Write the templates
      foreach (KeyValuePair<Guid, StyleTemplate> template in this.Templates)
      {
        // StyleTemplate elements are written after all styles; the loader reads templates in a
        // separate pass first, so this order does not matter for reloading.
        XmlNode styletemplate = doc.CreateElement("StyleTemplate");
        styletemplate.Attributes.Append(NewAttribute(doc, "id", template.Value.ID.ToString()));
        styletemplate.Attributes.Append(NewAttribute(doc, "name", template.Value.Name));
        styletemplate.Attributes.Append(NewAttribute(doc, "description", template.Value.Description));
        int i = 1;
        // A template is saved with the names from ArgumentNames, while a style's Template element
        // carries argument values.
        foreach (ArgumentName argname in template.Value.ArgumentNames)
          styletemplate.Attributes.Append(NewAttribute(doc, "arg" + i++, argname.Name));
        foreach (KeyValuePair<Guid, StyleRule> rule in template.Value.Rules)
        {
          if (rule.Value.IsTemporary == false)
          {
            styletemplate.AppendChild(CreateRuleElement(doc, rule.Value));
          }
        }
        styles.AppendChild(styletemplate);
      }


      // The document is staged as dictionary.xml in the target file's directory, where the zip
      // below picks it up; the finally block removes it.
      doc.AppendChild(styles);
      FileInfo info = new FileInfo(filename);
      doc.Save(info.DirectoryName + "\\dictionary.xml");

      // Look for license and create one if one wasn't found
      var currentLicense = LoadLicenseFile();
      // Without an existing license, one License node is built from the in-memory fields, with no
      // application, expiration or machine attribute. It only seeds UpdateLicenseFile, which
      // rebuilds the entry for the running application.
      if (currentLicense == null)
      {
        currentLicense = new XmlDocument();
        XmlNode declNode = currentLicense.CreateXmlDeclaration("1.0", "UTF-8", null);
        currentLicense.AppendChild(declNode);

        XmlNode license = currentLicense.CreateElement("License");
        // EmbeddedKey needs a parameter to compare keys against, so an empty one gets a new Guid,
        // and Unknown is saved as WebService. Both assignments change the live properties and
        // raise NotifyChange.
        if (this.ActivationMode == ActivationModes.EmbeddedKey && string.IsNullOrEmpty(this.ActivationParameter))
        {
          this.ActivationParameter = Guid.NewGuid().ToString();
        }
        if (this.ActivationMode.Equals(ActivationModes.Unknown))
        {
          this.ActivationMode = ActivationModes.WebService;
        }

        license.Attributes.Append(NewAttribute(currentLicense, AttributeActivationMode, ActivationMode.ToString()));
        license.Attributes.Append(NewAttribute(currentLicense, AttributeActivationParameter, ActivationParameter));
        license.Attributes.Append(NewAttribute(currentLicense, AttributeAllowEditPassword, EditingPassword));
        license.Attributes.Append(NewAttribute(currentLicense, AttributeLicenseDurationInDays, LicenseLengthInDays.ToString()));
        currentLicense.AppendChild(license);
      }

      // Write the file: Save replaces the old one only once the new archive is written, and the
      // staged dictionary goes either way
      try
      {
        // A new archive is built from scratch, so nothing else from the old package, the license
        // included, is carried over by this step.
        using (ZipFile zip = new ZipFile())
        {
          if (filename.EndsWith(".sgcollection", StringComparison.OrdinalIgnoreCase))
          {
            zip.Password = StyleGuardSystem.ZipCustomPassword;
          }
          else
          {
            zip.Password = StyleGuardSystem.ZipPassword;
          }
          if (string.IsNullOrEmpty(this.LogoFileRuntime))
	            {
              this.LogoFileRuntime = this.LogoFile;
	            }
          // Both files go to the archive root. AddFile throws when the logo path does not exist,
          // and the finally block still removes the staged dictionary.
          zip.AddFile(this.LogoFileRuntime, "");
          zip.AddFile(info.DirectoryName + "\\dictionary.xml", "");
          zip.Save(filename);
        }
      }
      finally
      {
        // Runs whether or not the zip succeeded; an exception from saving still reaches the caller
        // after this cleanup, and the license update is then skipped.
        File.Delete(info.DirectoryName + "\\dictionary.xml");
      }

      // put this here since we have to rewrite the file to zip it up anyways
      // and this way we generate the license.xml file if it didn't exist or was
      // older without these attributes.
      UpdateLicenseFile(false, currentLicense);
    }



    /// <summary>
    /// Writes a ProductLicenses document to licenseFilePath. It keeps every License node of other
    /// application types and replaces the node for appType with one built from this object's
    /// fields. Returns true only when the file was saved; on failure the partly written file is
    /// deleted and false is returned. A null curLicenseXmlDoc throws inside the try, so it also
    /// gives false.
    /// </summary>
    public bool CreateNewLicenseFile(XmlDocument curLicenseXmlDoc, ApplicationType appType, string licenseFilePath, bool activated)
    {
      bool okToRestart = false;

      try
      {
        var xmlDocument = new XmlDocument();
        XmlNode declNode = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDocument.AppendChild(declNode);

        var licenses = xmlDocument.CreateElement("ProductLicenses");


        foreach (XmlElement xmlNode in curLicenseXmlDoc.GetElementsByTagName("License"))
        {
          // A node without an application attribute counts as belonging to the running
          // application, and a name that does not parse counts as Unknown.
          var appTypeStr = ValueIfExists(xmlNode.Attributes[StyleCollection.AttributeApplication]);
          ApplicationType curAppType;
          if (string.IsNullOrWhiteSpace(appTypeStr))
          {
            // the attribute does not exist, this is a StyleGuard license node.  StyleGuard doesn't have an 'application' attrbiute...
            curAppType = Settings.CurrentAppType;
          }
          else if (!Enum.TryParse<ApplicationType>(appTypeStr, true, out curAppType))
          {
            // this shouldn't happen, it is unknown...
            curAppType = ApplicationType.Unknown;
          }

          // Only nodes for other applications are copied. ImportNode with deep set to false copies
          // the element and its attributes but none of its child nodes.
          if (curAppType != appType)
          {
            var elCopy = xmlDocument.ImportNode(xmlNode, false);
            licenses.AppendChild(elCopy);
          }
        }


        // The new node gets an application attribute only for applications other than
        // StyleGuardStudio. A Studio node keeps the attribute-less form, which the parsing above
        // maps to the running application.
        XmlNode license = xmlDocument.CreateElement("License");

        if (license.Attributes == null)
        {
          StyleGuardTrace.Debug(StyleGuardTraceType.Warning, "StyleCollection: CreateNewLicenseFile() - License Attributes was NULL", null);
          return false;
        }

                //only adds app type for new apps, but not for existing defaults
        if (appType != ApplicationType.StyleGuardStudio)
                    license.Attributes.Append(NewAttribute(xmlDocument, AttributeApplication, appType.ToString()));

        // Same defaults as a new license written during a save: a generated Guid for an empty
        // EmbeddedKey parameter, and WebService in place of Unknown; both change the live
        // properties.
        if (this.ActivationMode == ActivationModes.EmbeddedKey && string.IsNullOrEmpty(this.ActivationParameter))
        {
          this.ActivationParameter = Guid.NewGuid().ToString();
        }
        if (this.ActivationMode.Equals(ActivationModes.Unknown))
        {
          this.ActivationMode = ActivationModes.WebService;
        }

        license.Attributes.Append(NewAttribute(xmlDocument, AttributeActivationMode, ActivationMode.ToString()));
        // Always set to en-US since the Activation Parameter needs to be formatted consistently...
        CultureInfo ci = CultureInfo.CreateSpecificCulture("en-US");
        license.Attributes.Append(NewAttribute(xmlDocument, AttributeActivationParameter, ActivationParameter));
        license.Attributes.Append(NewAttribute(xmlDocument, AttributeAllowEditPassword, EditingPassword));
        license.Attributes.Append(NewAttribute(xmlDocument, AttributeLicenseDurationInDays, LicenseLengthInDays.ToString()));
        // An unset expiration is written as an empty string. A set one uses the en-US form
        // M/d/yyyy h:mm:ss tt, the first pattern ValidateLicenseFile accepts with the invariant
        // culture.
        license.Attributes.Append(NewAttribute(xmlDocument, AttributeExpirationDate, ExpirationDate == DateTime.MinValue ? string.Empty : ExpirationDate.ToString("M/d/yyyy h:mm:ss tt", ci)));
        StyleGuardTrace.Log(StyleGuardTraceType.Informational, string.Format("CreateNewLicenseFile() - Expiration date = {0}", ExpirationDate == DateTime.MinValue ? "<NOT SET>" : ExpirationDate.ToString("M/d/yyyy h:mm:ss tt", ci)), null);
        if (activated)
        {
          // The machine attribute is written only when activated. SaveStylesCollection passes
          // false, so after a save the node has no machine name, and key-based validation fails
          // its machine check until Activate runs again.
          license.Attributes.Append(NewAttribute(xmlDocument, AttributeMachineName, MachineName));
        }
        licenses.AppendChild(license);
        xmlDocument.AppendChild(licenses);

        // Any old file at the path is removed before the new one is saved.
        if (File.Exists(licenseFilePath))
        {
          File.Delete(licenseFilePath);
        }
        xmlDocument.Save(licenseFilePath);
        okToRestart = true;
      }
      catch (Exception ex)
      {
        // Cleanup is best effort: if the partial file cannot be deleted, that is logged and the
        // method still returns false.
        StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleCollection: CreateNewLicenseFile() - Exception:", ex);
        try
        {
          if (File.Exists(licenseFilePath))
          {
            File.Delete(licenseFilePath);
          }
        }
        catch (Exception exc)
        {
          StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleCollection: CreateNewLicenseFile() - ** WARNING ** delete new license file operation failed.", exc);
        }
        okToRestart = false;
      }
      return okToRestart;
    }

    /// <summary>
    /// Rebuilds license.xml through CreateNewLicenseFile in a temp StyleGuard folder and swaps it
    /// into the package named by FileName. That holds even after SaveStylesCollection has written
    /// to a different path. When no license document is given, it is loaded from the package. Every
    /// exception is logged and swallowed, so callers cannot tell whether the license changed.
    /// </summary>
    public void UpdateLicenseFile(bool activated, XmlDocument curLicenseXmlDocument = null)
    {
      try 
      {
        // if it is null, read it...
        if (curLicenseXmlDocument == null)
        {
          curLicenseXmlDocument = LoadLicenseFile();
        }
        // Processing goes on with a null document; CreateNewLicenseFile then fails inside its try
        // and returns false, so the package is left unchanged.
        if (curLicenseXmlDocument == null)
        {
          StyleGuardTrace.Log(StyleGuardTraceType.Warning, string.Format("StyleCollection: UpdateLicenseFile() - ** Warning ** Failed to get/load the existing license file -->{0}<--", FileName), null);
        }

        // create a new license file in the temp location using the info.
        var tempLicensePath = Path.Combine(Path.GetTempPath(), @"StyleGuard\");
        if (!System.IO.Directory.Exists(tempLicensePath))
        {
          System.IO.Directory.CreateDirectory(tempLicensePath);
          // A failed directory creation is only logged. The later save of the license file then
          // fails, and that shows up as a false return from CreateNewLicenseFile.
          if (!System.IO.Directory.Exists(tempLicensePath))
          {
            StyleGuardTrace.Log(StyleGuardTraceType.Error, string.Format("StyleCollection: UpdateLicenseFile() - Failed to create temp directory -->{0}<--", tempLicensePath), null);
          }
        }
        tempLicensePath = Path.Combine(tempLicensePath, StyleCollection.LicenseFileName);
        if (CreateNewLicenseFile(curLicenseXmlDocument, Settings.CurrentAppType, tempLicensePath, activated))
        {
          using (ZipFile zip = new ZipFile(FileName))
          {
            if (this.FileName.EndsWith(".sgcollection", StringComparison.OrdinalIgnoreCase))
            {
              zip.Password = StyleGuardSystem.ZipCustomPassword;
            }
            else
            {
              zip.Password = StyleGuardSystem.ZipPassword;
            }

            if (string.IsNullOrEmpty(this.LogoFileRuntime))
	          {
              this.LogoFileRuntime = this.LogoFile;
	          }
            
            // Any existing license entry is removed before the new file is added at the root, so
            // the archive ends up with a single license entry.
            if (zip.SelectEntries(StyleCollection.LicenseFileName).Count > 0)
            {
              zip.RemoveEntry(StyleCollection.LicenseFileName);
            }
            
            zip.AddFile(tempLicensePath, "");


            // Saves the whole package back to its own path with the license replaced; the temp
            // license file is deleted only after this succeeds.
            zip.Save(FileName);
          }
          File.Delete(tempLicensePath);
        }
      }
      catch (Exception ex)
      {
        StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleCollection: UpdateLicenseFile() - Exception:", ex);
      }
    }
        
    /// <summary>
    /// Finds the first License node whose application equals appType, where an absent attribute
    /// counts as the running application. It loads that node's fields into this object and decides
    /// validity from its mode. Returns false when no node matches, when there are no nodes, or when
    /// anything throws.
    /// </summary>
    public bool ValidateLicenseFile(XmlDocument licenseXmlDocument, string activationKey, ApplicationType appType)
        {
      bool validForProduct = false;

      try
      {
        var curLic = licenseXmlDocument.GetElementsByTagName("License");
        if (curLic.Count == 0)
        {
          // this should never happen...
          return false;
        }


        foreach (XmlElement xmlNode in curLic)
        {
          var appTypeStr = ValueIfExists(xmlNode.Attributes[StyleCollection.AttributeApplication]);
          ApplicationType curAppType;
          if (string.IsNullOrWhiteSpace(appTypeStr))
          {
            // the attribute does not exist, this is a StyleGuard license node.  StyleGuard doesn't have an 'application' attrbiute...
            curAppType = Settings.CurrentAppType;
          }
          else if (!Enum.TryParse<ApplicationType>(appTypeStr, true, out curAppType))
          {
            // this shouldn't happen, it is unknown...
            curAppType = ApplicationType.Unknown;
          }

          if (curAppType == appType)
          {
            ActivationModes modes;
            // Matching is case-insensitive; an absent or unrecognised mode falls back to the
            // enum's default value.
            ActivationMode = Enum.TryParse<ActivationModes>(ValueIfExists(xmlNode.Attributes[StyleCollection.AttributeActivationMode]), true, out modes) ? modes : default(ActivationModes);
            ActivationParameter = ValueIfExists(xmlNode.Attributes[StyleCollection.AttributeActivationParameter]);
            EditingPassword = ValueIfExists(xmlNode.Attributes[StyleCollection.AttributeAllowEditPassword]);
            MachineName = ValueIfExists(xmlNode.Attributes[StyleCollection.AttributeMachineName]);
            double licenseDurationInDays;
            if (double.TryParse(ValueIfExists(xmlNode.Attributes[StyleCollection.AttributeLicenseDurationInDays]), out licenseDurationInDays) && (licenseDurationInDays > 0))
            {
              this.LicenseLengthInDays = licenseDurationInDays;
            }

            // Treat expiration date as last second of the day specified. Allow it to be GIVEN as a day at midnight...
            var expirationDate = DateTime.MinValue;
            var formats = new[] { "M/d/yyyy h:mm:ss tt", "M/d/yyyy" };
            // Parsed with the invariant culture in either form, a date with an AM/PM time or a
            // date alone. A date alone becomes midnight at the start of that day. A value that
            // fails to parse leaves ExpirationDate at its earlier value.
            DateTime.TryParseExact(ValueIfExists(xmlNode.Attributes[StyleCollection.AttributeExpirationDate]), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out expirationDate);
            if (expirationDate != DateTime.MinValue)
            {
              ExpirationDate = expirationDate;
            }

            // NoActivation is always valid. EmbeddedKey and WebService need a non-empty registry
            // key, an expiration at or after the current UTC time, and a stored machine name equal
            // to this machine's. An empty parameter then accepts any key; otherwise the key must
            // equal the parameter, ignoring case. Unknown and any mode not listed are invalid.
            switch (ActivationMode)
            {
              case ActivationModes.Unknown: //mods unlock after release
                validForProduct = false;
                Enabled = false;
                break;
              case ActivationModes.NoActivation:  // Always consider it valid...
                validForProduct = true;
                break;
              case ActivationModes.EmbeddedKey:   // for CAS - match guid
              case ActivationModes.WebService:    // check with server to see if it is valid
                if (string.IsNullOrEmpty(activationKey) == false && ExpirationDate >= DateTime.UtcNow && Environment.MachineName == MachineName)
                {

                  if (string.IsNullOrEmpty(ActivationParameter))
                  {
                    validForProduct = true;
                  }
                  else
                  {
                    if (ActivationParameter.ToUpper() == activationKey.ToUpper())
                    {
                      validForProduct = true;
                    }
                  }
                }
                break;
            }
            // Stops at the first matching node, so later nodes for the same application are
            // ignored.
            break;
          }

        }
        

      }
      catch(Exception ex)
      {
        StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleCollection: ValidateLicenseFile() - Exception: (Activated status returned == false)", ex);
        validForProduct = false;
      }

      
      return validForProduct;
    }

    /// <summary>
    /// Extracts license.xml from the package into StylesPath, parses it with external resolution
    /// disabled and deletes the extracted copy. Returns null when there is no such entry or
    /// extraction fails. The ZipFile is opened outside the try, so errors opening the package
    /// propagate.
    /// </summary>
    public XmlDocument LoadLicenseFile()
    {
      XmlDocument xmlLicense = null;

      using (ZipFile zip = new ZipFile(FileName))
      {
        try
        {
          if (this.FileName.EndsWith(".sgcollection", StringComparison.OrdinalIgnoreCase))
          {
            zip.Password = StyleGuardSystem.ZipCustomPassword;
          }
          else
          {
            zip.Password = StyleGuardSystem.ZipPassword;
          }

          bool found = false;

          string newFileName = Path.Combine(StyleGuardSystem.StylesPath, LicenseFileName);

          foreach (ZipEntry zipEntry in zip)
          {
            if (zipEntry.FileName.ToLower() == LicenseFileName.ToLower())
            {
              if (File.Exists(newFileName))
              {
                File.Delete(newFileName);
              }
              zipEntry.Extract(StyleGuardSystem.StylesPath, ExtractExistingFileAction.OverwriteSilently);

              found = true;
              break;
            }
          }
          if (!found)
          {
            StyleGuardTrace.Log(StyleGuardTraceType.Informational, "StyleCollection: LoadLicenseFile() - No license file found.", null);

            // This happens if the password is wrong which means the file is corrupt..
            return null;
          }

            // If parsing fails after this point, the catch logs it and the method returns this
            // empty document instead of null, leaving the extracted file on disk.
            xmlLicense = new XmlDocument();
            xmlLicense.XmlResolver = null;
            xmlLicense.Load(StyleGuardSystem.StylesPath + LicenseFileName);
            File.Delete(StyleGuardSystem.StylesPath + LicenseFileName);
        }
        catch (Exception ex)
        {
          StyleGuardTrace.Log(StyleGuardTraceType.Error, "StyleCollection: LoadLicenseFile() - Exception:", ex);
        }
      }
      return xmlLicense;
    }

    /// <summary>
    /// Writes every rule attribute the loader reads, under the same names. AutoCorrect is not
    /// written, and the loader always passes false for it.
    /// </summary>
    private static XmlElement CreateRuleElement(XmlDocument doc, StyleRule rule)
    {
      XmlElement r = doc.CreateElement("Rule");
      r.Attributes.Append(NewAttribute(doc, "id", rule.ID.ToString()));
      r.Attributes.Append(NewAttribute(doc, "match", rule.MatchExpression));
      r.Attributes.Append(NewAttribute(doc, "suggest", rule.SuggestionExpression));
      r.Attributes.Append(NewAttribute(doc, "title", rule.Title));
      r.Attributes.Append(NewAttribute(doc, "description", rule.AdditionalDescription));
      r.Attributes.Append(NewAttribute(doc, "ignorecase", rule.IgnoreCase.ToString()));
      r.Attributes.Append(NewAttribute(doc, "order", rule.Order.ToString()));
      r.Attributes.Append(NewAttribute(doc, "stopwhenmatched", rule.StopCheckingWhenMatched.ToString()));
      r.Attributes.Append(NewAttribute(doc, "scope", rule.Scope.ToString()));
      r.Attributes.Append(NewAttribute(doc, "type", rule.Type.ToString()));
      r.Attributes.Append(NewAttribute(doc, "category", rule.Category.ToString()));
      return r;
    }

    /// <summary>
    /// Creates an attribute owned by doc; the caller still has to append it to an element.
    /// </summary>
    private static XmlAttribute NewAttribute(XmlDocument doc, string name, string value)
    {
      XmlAttribute attr = doc.CreateAttribute(name);
      attr.Value = value;
      return attr;
    }

    /// <summary>
    /// Turns an absent attribute into an empty string, so callers can parse or compare the result
    /// without a null check.
    /// </summary>
    private static string ValueIfExists(XmlAttribute attr)
    {
      if (attr == null)
        return "";
      return attr.Value;
    }

    /// <summary>
    /// With no subscriber nothing happens, not even the Modified flag, so changes made before a
    /// handler is attached are not recorded.
    /// </summary>
    private void NotifyChange()
    {
      if (OnModified != null)
      {
        OnModified(null, null);
        Modified = true;
      }
    }
    #endregion
  }




}
