/*
 * Starts the DalveDex build that matches the installed Outlook, or handles the uninstall and
 * startup-shortcut flags. Main reads the install directory, the Outlook version and the Outlook
 * bitness from the registry. Each lookup tries the native key first and the Wow6432Node key
 * second. Any lookup that fails shows a German error box and returns without starting anything. On
 * success it starts x86 or x64 DalveDex.exe with the remaining arguments. An unhandled exception
 * is logged, shown to the user and ends the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using NLog;

namespace DalveDex.Launcher
{
  using static System.Environment;
  using static System.IO.Directory;
  using static System.IO.Path;
  using static System.Diagnostics.Process;

  /// <summary>
  /// Resolves the installed DalveDex and Outlook from the registry, then starts the DalveDex
  /// build whose bitness matches Outlook and passes on the caller's arguments.
  /// </summary>
  internal class Program
  {
    /// <summary>
    /// The logger is configured by NLog and records each resolved value, so a failed start can be
    /// traced afterwards.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Main reads the default value of this key, such as "Outlook.Application.16", and keeps only
    /// the part after the last dot.
    /// </summary>
    private const string OutlookVersionRegistryKey = "HKEY_CLASSES_ROOT\\Outlook.Application\\CurVer";
    private const string OutlookVersionRegistryKeyReflected = "HKEY_CLASSES_ROOT\\Wow6432Node\\Outlook.Application\\CurVer";
    /// <summary>
    /// Main replaces $VERSION$ with the version number, so "16" gives ...\Office\16.0\Outlook, and
    /// reads the Bitness value there.
    /// </summary>
    private const string OutlookBitnessRegistryKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Office\\$VERSION$.0\\Outlook";
    private const string OutlookBitnessRegistryKeyReflected = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\Office\\$VERSION$.0\\Outlook";
    private const string OutlookBitnessRegistryValue = "Bitness";
    /// <summary>
    /// This list is checked only after the bitness lookup, so an unlisted version with a Bitness
    /// value is still rejected.
    /// </summary>
    private static readonly string[] SupportedOutlookVersions = { "12", "14", "15", "16" };

    private const string DalveDexInstallDirRegistryKey = "HKEY_LOCAL_MACHINE\\Software\\Brirenix\\DalveDex";
    private const string DalveDexInstallDirRegistryKeyReflected = "HKEY_LOCAL_MACHINE\\Software\\Wow6432Node\\Brirenix\\DalveDex";
    private const string X86Path = "x86\\DalveDex.exe";
    private const string X64Path = "x64\\DalveDex.exe";

    private const string ShortcutArgument = "-shortcut";
    private const string UninstallArgument = "-uninstall";

    private static void Main(string[] args)
    {
      // The handler is attached before anything else, so registry, shortcut and file errors all
      // end in the same message box.
      AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

      var arguments = new List<string>();
      arguments.AddRange(args);

      // Uninstall is checked first and returns before any lookup, so it works even when DalveDex
      // or Outlook is missing.
      if (arguments.Any(a => a == UninstallArgument))
      {
        RemoveConfigFilesAndShortcut();
        return;
      }

      if (arguments.Any(a => a == ShortcutArgument))
      {
        // The shortcut flag is removed so it is not passed on to DalveDex. All other arguments
        // are forwarded.
        arguments.RemoveAll(a => a == ShortcutArgument);
        CreateShortcut();
      }

      // Passing "" reads the key's default value, and a missing key gives null, so the ?? falls
      // back to the Wow6432Node key. A value that is not a string makes the cast throw, and that
      // exception reaches OnUnhandledException.
      var dalveDexInstallationDirectory = (string) Registry.GetValue(DalveDexInstallDirRegistryKey, "", null) ?? (string) Registry.GetValue(DalveDexInstallDirRegistryKeyReflected, "", null);
      Logger.Info("DalveDex installation directory: {0}", dalveDexInstallationDirectory);

      if (dalveDexInstallationDirectory == null)
      {
        ShowNoDalveDexMessage();
        return;
      }

      var outlookVersion = (string) Registry.GetValue(OutlookVersionRegistryKey, "", null) ?? (string) Registry.GetValue(OutlookVersionRegistryKeyReflected, "", null);
      Logger.Info("Outlook version: {0}", outlookVersion);

      if (outlookVersion == null)
      {
        ShowNoOutlookMessage();
        return;
      }

      // For example, "Outlook.Application.15" becomes "15". A value with no dot stays unchanged.
      outlookVersion = outlookVersion.Split('.').Last();

      string outlookBitness;

      // Version 12 is set to x86 without any registry read, so the Bitness value is looked up only
      // for the other versions.
      if (outlookVersion == "12")
      {
        outlookBitness = "x86";
      }
      else
      {
        outlookBitness = (string) Registry.GetValue(OutlookBitnessRegistryKey.Replace("$VERSION$", outlookVersion), OutlookBitnessRegistryValue, null) ??
                         (string) Registry.GetValue(OutlookBitnessRegistryKeyReflected.Replace("$VERSION$", outlookVersion), OutlookBitnessRegistryValue, null);
      }

      Logger.Info("Outlook bitness: {0}", outlookBitness);

      if (!SupportedOutlookVersions.Any(t => t == outlookVersion) || outlookBitness == null)
      {
        ShowNoOutlookMessage();
        return;
      }

      // Only the exact strings "x64" and "x86" pick a subfolder, for example C:\Dir plus
      // x64\DalveDex.exe.
      switch (outlookBitness)
      {
        case "x64":
          dalveDexInstallationDirectory = Combine(dalveDexInstallationDirectory, X64Path);
          break;
        case "x86":
          dalveDexInstallationDirectory = Combine(dalveDexInstallationDirectory, X86Path);
          break;
      }

      // Every argument is followed by one space, so ["-hidden", "a"] becomes "-hidden a ", and an
      // empty list gives "".
      var dalveDexArguments = arguments.Aggregate(string.Empty, (current, arg) => current + arg + " ");

      Logger.Info("DalveDex executable: {0}", dalveDexInstallationDirectory);
      Logger.Info("Arguments: {0}", dalveDexArguments);

      // Process.Start launches DalveDex and does not wait for it, so the launcher exits as soon as
      // Main returns.
      Start(dalveDexInstallationDirectory, dalveDexArguments);
    }

    private static void ShowNoDalveDexMessage()
    {
      MessageBox.Show(
        "Es konnte keine gültige DalveDex Installation auf Ihrem Rechner gefunden werden. Bitte installieren Sie DalveDex erneut.",
        "DalveDex", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    private static void ShowNoOutlookMessage()
    {
      MessageBox.Show(
        "Es konnte keine gültige Microsoft Outlook Installation auf Ihrem Rechner gefunden werden. Bitte installieren Sie eine unterstützte Microsoft Outlook Version.",
        "DalveDex", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// Writes DalveDex.lnk into the user's Startup folder, pointing back at this launcher with
    /// "-hidden". If the file already exists, it is overwritten.
    /// </summary>
    private static void CreateShortcut()
    {
      var shell = new IWshRuntimeLibrary.WshShell();
      // RemoveConfigFilesAndShortcut builds the same Startup path, so any change here must be made
      // there too.
      var shortcutTargetPath = GetFolderPath(SpecialFolder.Startup) + "\\DalveDex.lnk";

      var createdShortcut = (IWshRuntimeLibrary.IWshShortcut) shell.CreateShortcut(shortcutTargetPath);

      createdShortcut.Description = "Startet DalveDex bei jedem Start von Microsoft Windows";
      // The shortcut points at this launcher, not at DalveDex.exe, so at logon the bitness is
      // resolved again and -hidden is passed on.
      createdShortcut.TargetPath = Assembly.GetExecutingAssembly().Location;
      createdShortcut.Arguments = "-hidden";
      createdShortcut.IconLocation = Assembly.GetExecutingAssembly().Location;
      createdShortcut.Save();
    }

    private static void RemoveConfigFilesAndShortcut()
    {
      if (File.Exists(GetFolderPath(SpecialFolder.Startup) + "\\DalveDex.lnk"))
      {
        File.Delete(GetFolderPath(SpecialFolder.Startup) + "\\DalveDex.lnk");
      }

      // The per-user DalveDex folder under roaming application data is deleted recursively with
      // all its contents.
      var dalveDexConfigPath = Combine(GetFolderPath(SpecialFolder.ApplicationData), "Brirenix", "DalveDex");

      if (Exists(dalveDexConfigPath))
      {
        Delete(dalveDexConfigPath, true);
      }
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // The handler assumes the thrown object is an Exception, and Exit(1) ends the process even
      // after the box is dismissed.
      var exception = (Exception) e.ExceptionObject;
      Logger.Error(exception, "Unhandled exception occured");
      MessageBox.Show("Ein unbekannter Fehler ist aufgetreten: " + exception.Message, "DalveDex", MessageBoxButtons.OK, MessageBoxIcon.Error);
      Exit(1);
    }
  }
}
