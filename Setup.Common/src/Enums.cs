namespace Setup.Common
{
    /// <summary>
    /// Bit architecture of Windows OS
    /// </summary>
    public enum BitSystem
    {
        /// <summary>
        /// None comes first so that default(BitSystem) means "not yet checked", which is different
        /// from Unknown, meaning checked but undetermined.
        /// </summary>
        None,       // The bit system of OS has not been determined
        Bit32,      // 32-bit
        Bit64,      // 64-bit
        Unknown     // The OS bit version can not be determined
    };

    /// <summary>
    /// The performed operation option while installation
    /// </summary>
    public enum InstallOption
    {
        /// <summary>
        /// None is the default value. Unknown is for an option that was looked at but could not be
        /// read.
        /// </summary>
        None,           // Operation option has not been determined
        Install,        // Install plug-ins and/or software
        Uninstall,      // Uninstall plug-ins and/or software
        Update,         // Update (if required) and install plug-ins and/or software
        /// <summary>
        /// Still listed so the numbers of Unknown and later values stay the same for stored or
        /// passed values.
        /// </summary>
        Actualize,      // DEPRECATED - Actualize (if required) and install plug-ins and/or software
        Unknown         // Operation option can not be determined
    };

    /// <summary>
    /// Operating systems
    /// </summary>
    public enum OS
    {
        /// <summary>
        /// None also covers a failed detection, while Unknown also covers an OS version that is not
        /// supported.
        /// </summary>
        None,           // Operating system has not been determined or failure of OS determination
        WindowsVista,   // OS Windows Vista
        Windows7,       // OS Windows 7
        Windows8,       // OS Windows 8
        Windows10,      // OS Windows 10
        Unknown         // OS can not be determined or version of OS is not supported
    };

    /// <summary>
    /// The performed operation option while downloading of updater
    /// </summary>
    public enum Option
    {
        /// <summary>
        /// Unknown is first here, so default(Option) is Unknown, not a None value as in the other
        /// enums.
        /// </summary>
        Unknown,        // Option can't be determined
        OnlineExit,     // Close updater while online mode
        OfflineExit,    // Close updater while offline mode
        OfflineStart,   // Start installation with existing valid updater (no new updater available)
        OnlineStart,    // Start installation with new overwritten updater
        SilverlightDownload, // Download Microsoft Silverlight
        SilverlightInstall,   // Install Microsoft Silverlight
        UpdateCheck,         // Check for update 
        StartUpdater,       // Start Installation with updated or actual updater
        StartApplication,    // Set after software installation
        /// <summary>
        /// Has no description of its own. Its meaning comes only from the code that sets and reads
        /// it.
        /// </summary>
        ExitUpdate
    };

    /// <summary>
    /// Bit architecture of Microsoft Outlook
    /// </summary>
    public enum OutlookBit
    {
        /// <summary>
        /// There is no None member, so default(OutlookBit) is Bit32.
        /// </summary>
        Bit32,  // 32-bit
        Bit64   // 64-bit
    };

    /// <summary>
    /// Current version of Outlook Express
    /// </summary>
    public enum OutlookExpressVersion
    {
        None,       // Application not installed
        Actual,     // Actual version
        Unknown     // Version is not actual and not known
    };

    /// <summary>
    /// Down-ported version numbers of Outlook
    /// </summary>
    public enum OutlookVersion
    {
        /// <summary>
        /// The order goes from oldest to newest, so comparing values by order compares release
        /// order between None and Unknown.
        /// </summary>
        None,           // Application not installed
        Outlook2003,    // Outlook version 2003
        Outlook2007,    // Outlook version 2007
        Outlook2010,    // Outlook version 2010
        Outlook2013,    // Outlook version 2013
        Outlook2016,    // Outlook version 2016
        Unknown         // Version is not actual and not known
    };

    /// <summary>
    /// Plugins
    /// </summary>
    public enum Plugin
    {
        /// <summary>
        /// A wider set than PluginType. Several plugin entries here have no matching PluginType
        /// member.
        /// </summary>
        None,
        Outlook,
        OutlookExpress,
        AddressBook,
        WindowsContact,
        WindowsMail,
        WindowsLive
    }

    /// <summary>
    /// Plugin types
    /// </summary>
    public enum PluginType
    {
        /// <summary>
        /// None is the default. There is no Unknown member, unlike most of the enums here.
        /// </summary>
        None,
        Outlook,
        OutlookExpress,
        WindowsContact
    }

    /// <summary>
    /// Setup types
    /// </summary>
    public enum SetupType
    {
        None,   // The setup type has not been determined yet
        Full,   // The setup type of software installation is full
        Minimum,// The setup type of software installation is minimum
        Unknown // The setup type option can not be determined
    };

    /// <summary>
    /// Setup views
    /// </summary>
    public enum SetupView
    {
        /// <summary>
        /// Values are listed in the order the screens appear: intro, path, warning, agreement,
        /// progress, then one of the end views.
        /// </summary>
        None,                   // Default not implemented value
        Intro,                  // Welcome view - Introduction and view of information to be installed
        InstallPath,            // Installation path view
        UpdateLegacyWarning,    // Display of a warning if updating major outated software (old)
        Agreement,              // License agreement accepting before installation
        Progressbar,            // Installation progress view
        InstallSuccess,         // End view - Successful installation
        InstallError,           // End view - Installation error
        InstallFailed,          // End view - Installation failed
        NotInstall,             // End view - Plug-ins and software were not installed
        Invisible,              // Window invisible
        SilverlightRequired,    // Microsoft Silverlight not installed
        /// <summary>
        /// Used when an update is requested but no installed application is found to update.
        /// </summary>
        CannotInstall,           // Updater can't start because we try to update but there is no application installed
        End                     // Exit the installation
    };

    /// <summary>
    /// Version numbers of Microsoft Silverlight
    /// </summary>
    public enum SilverlightVersion
    {
        None,   // Application not installed
        /// <summary>
        /// The boundary between Old and Actual is version 4.0.
        /// </summary>
        Old,    // Old version (less 4.0)
        Actual, // Actual version
        New,    // Installed version is newer than required
        Unknown // Version is not actual and not known
    };

    /// <summary>
    /// Software versions
    /// </summary>
    public enum SoftwareVersion
    {
        /// <summary>
        /// Ordered from absent to newest (None, Legacy, Old, Actual, New), with Unknown outside
        /// that scale.
        /// </summary>
        None,       // Software is not installed yet
        Legacy,     // Software is very old and isn't supported
        Old,        // Software is old
        Actual,     // Software version is actual - up to date
        New,        // Software version is newer
        Unknown     // Software version is not known or undetermined
    };

    /// <summary>
    /// Start parameter of updater
    /// </summary>
    public enum StartParam
    {
        None,       // No start parameters
        /// <summary>
        /// Autostart also needs a start option to be passed.
        /// </summary>
        Autostart,  // Autostart for new installation. Start option is necessary
        Installed,  // Software successfully installed (for setup uses)
        SearchUpdate,// Search for updates without GUI
        Unknown     // Invalid start parameters
    };

    /// <summary>
    /// Update work
    /// </summary>
    public enum Task
    {
        /// <summary>
        /// None and Unknown bracket the real tasks, as in the other state enums.
        /// </summary>
        None,
        DownloadSilverlight,
        InstallSoftware,
        UpdateSoftware,
        InstallSilverlight,
        Unknown
    };

    /// <summary>
    /// Versions of Windows Address Book
    /// </summary>
    public enum WindowsAddressBookVersion
    {
        None,   // Application not installed
        Actual, // Actual version
        Unknown // Version is not actual and not known
    };

    /// <summary>
    /// Versions of Windows Contacts
    /// </summary>
    public enum WindowsContactsVersion
    {
        None,   // Application not installed
        Actual, // Actual version
        Unknown // Version is not actual and not known
    };

    /// <summary>
    /// Versions of Windows Live Mail
    /// </summary>
    public enum WindowsLiveMailVersion
    {
        None,   // Application not installed
        Actual, // Actual version
        Unknown // Version is not actual and not known
    };

    /// <summary>
    /// Versions of Windows Mail
    /// </summary>
    public enum WindowsMailVersion
    {
        None,   // Application not installed
        Actual, // Actual version
        Unknown // Version is not actual and not known
    };
}
