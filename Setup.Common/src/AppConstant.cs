using System;
using System.IO;

namespace Setup.Common
{
    /// <summary>
    /// Names, files, shortcuts and addresses shared by the installer and the uninstaller. They
    /// match the rest of the suite: the launcher DalveDex.Launcher.exe reads its install folder
    /// from HKLM\Software\Brirenix\DalveDex and starts x86\ or x64\DalveDex.exe, DalveDex keeps
    /// its data in %AppData%\Brirenix\DalveDex and starts hidden with "-hidden".
    /// </summary>
    public static class AppConstant
    {
        public const string BRIRENIX_FOLDER = "Brirenix";

        /// <summary>
        /// Folder appended to the chosen install path, e.g. "D:\Apps" becomes "D:\Apps\DalveDex".
        /// </summary>
        public const string FolderInstall = "DalveDex";

        /// <summary>
        /// [0] is the product. The others are earlier names of it, whose processes, data folders
        /// and uninstallers are cleared as well.
        /// </summary>
        public static readonly string[] ProductNames =
        {
            "DalveDex", "DalveDex Sync", "Brirenix Sync", "BrirenixSync", "Brirenix Cloud", "BrirenixCloud Sync", "BrirenixCloud"
        };

        public const string FilenameExeStarter = "DalveDex.Launcher.exe";
        public const string FilenameExe = "DalveDex.exe";
        public const string FilenameExeTool = "DalveDexTool.exe";
        public const string FilenameExeUninstaller = "Uninstall.exe";

        /// <summary>
        /// Where DalveDex.exe sat before the x86 and x64 builds got their own folders.
        /// </summary>
        public const string FilenameOldExe = "DalveDex.exe";

        public const string FILENAME_XML_PLUGINCONFIG = "PimPluginConfig.xml";
        public const string FILENAME_LOADER_README = "loader_readme.txt";
        public const string FOLDER_SyncData = "BrirenixSyncData";
        public const string FirewallRule = "DalveDex";
        public const string LogInstaller = "DalveDexSetup.log";
        public const string LogUninstall = "DalveDexUninstall.log";

        /// <summary>
        /// The launcher's switch for the first start after an install: it puts its autostart
        /// shortcut into the user's Startup folder.
        /// </summary>
        public const string PARAM_START_INSTALLED = "-shortcut";

        public const int REQUIRED_SPACE_KB_SYS_1 = 102400;
        public const int REQUIRED_SPACE_KB_PC = 51200;

        /// <summary>
        /// Names of the resources embedded in the installer.
        /// </summary>
        public const string SOURCE_PROGRAM_FILES = "Setup.Resources.ProgramFiles.zip";
        public const string SOURCE_PROGRAM_FILES_UNINSTALL = "Setup.Resources.ProgramFilesUninstall.zip";
        public const string SOURCE_LICENSE_DE = "Setup.Resources.License_DE.rtf";

        public const string URL_ONLINEHELP = "http://www.mailprovider.example/service/redir/emailcenter_sync_client_hilfe.htm";
        public const string URL_DATENSCHUTZ = "http://www.mailprovider.example/service/redir/emailcenter_sync_client_datenschutz.htm";
        public const string PLUGIN_LIST = "http://www.mailprovider.example/service/redir/emailcenter_sync_client_plugins.htm";

        /// <summary>
        /// Shortcut names (without ".lnk"). The autostart one is the same file the launcher writes
        /// and removes.
        /// </summary>
        public const string LNK_DESKTOP = "DalveDex";
        public const string LNK_STARTMENU_SYNC = "DalveDex";
        public const string LNK_STARTMENU_HELP = "DalveDex Hilfe";
        public const string LNK_STARTMENU_UNINSTALL_STARTMENU = "DalveDex entfernen";
        public const string LNK_STARTMENU_UNINSTALL_PROGRAMFOLDER = "DalveDex entfernen";
        public const string LNK_AUTOSTART = "DalveDex";

        public const string LNK_DESCRIPTION_DESKTOP = "Startet DalveDex";
        public const string LNK_DESCRIPTION_STARTMENU_SYNC = "Startet DalveDex";
        public const string LNK_DESCRIPTION_STARTMENU_HELP = "Öffnet die Hilfe zu DalveDex";
        public const string LNK_DESCRIPTION_STARTMENU_UNINSTALL = "Entfernt DalveDex von diesem Rechner";
        public const string LNK_DESCRIPTION_AUTOSTART = "Startet DalveDex bei jedem Start von Microsoft Windows";

        public const string LNK_PARAM_DESKTOP = "";
        public const string LNK_PARAM_STARTMENU = "";
        public const string LNK_PARAM_AUTOSTART = "-hidden";

        /// <summary>
        /// The uninstaller's folder, apart from the install folder that it deletes.
        /// </summary>
        public static readonly string DefaultUninstallLocation = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BRIRENIX_FOLDER, FolderInstall);
    }
}
