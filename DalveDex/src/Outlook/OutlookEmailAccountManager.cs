using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using ZenleRo.Base;
using Microsoft.Win32;

namespace DalveDex.Outlook
{
	/// <summary>
	///  Manager for email accounts in Outlook on Windows.
	/// </summary>
	public class OutlookEmailAccountManager : IEmailAccountManager
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private const string EmailAddressPlaceholder = "{{EMAIL_ADDRESS}}";
		private const string ImapHostnamePlaceholder = "{{IMAP_HOSTNAME}}";
		private const string SmtpHostnamePlaceholder = "{{SMTP_HOSTNAME}}";
		private readonly string _imapHostname;
		private readonly string _smtpHostname;

		private readonly IOutlookManager _outlookManager;
		private const string OutlookVersionRegistryKey = @"HKEY_CLASSES_ROOT\Outlook.Application\CurVer";
		private const string OutlookSetupRegistryKey = @"Software\Microsoft\Office\$VERSION$.0\Outlook\Setup";
		private const string ImportProfileValue = "ImportPRF";
		private readonly string[] _outlookFirstRunValues = { "FirstRun", "First-Run" };

		/// <summary>
		/// Initializes a new instance of the <see cref="OutlookEmailAccountManager" /> class.
		/// </summary>
		/// <param name="imapHostname">Hostname of the IMAP server.</param>
		/// <param name="smtpHostname">Hostname of the SMTP server.</param>
		/// <param name="outlookManager">The outlook manager.</param>
		/// <exception cref="System.ArgumentNullException">outlookManager</exception>
		public OutlookEmailAccountManager(string imapHostname, string smtpHostname, IOutlookManager outlookManager)
		{
			_outlookManager = Precondition.NotNull(outlookManager, "outlookManager");
			_imapHostname = Precondition.NotNull(imapHostname, "imapHostname");
			_smtpHostname = Precondition.NotNull(smtpHostname, "smtpHostname");
		}

		/// <summary>
		/// Creates an account for email for the specified username.
		/// </summary>
		/// <param name="emailAddress">The email address.</param>
		public void CreateAccount(string emailAddress)
		{
			Precondition.NotNull(emailAddress, "username");
			Logger.Debug("Creating email account for {0}", emailAddress);

			// The install check runs first, so a missing Outlook fails before any file is written
			// or process killed.
			var pathToOutlook = FindPathToOutlook();
			Logger.Debug("Path to Outlook: {0}", pathToOutlook);

			// We hard-code the creation of the profile using the templated file for Outlook. We'll create a temporary file
			// for the profile containing user-supplied values and then start Outlook with that profile. Outlook will be then
			// able to configure an account where the user will proceed to create his email account.
			string template = ReadProfileTemplate();
			string tempProfileFile = GenerateTempFilename();
			Logger.Trace("Temporary profile path: {0}", tempProfileFile);
			// Every occurrence of each placeholder is replaced; a template missing one simply
			// keeps no value for it.
			File.WriteAllText(tempProfileFile,
				template.Replace(EmailAddressPlaceholder, emailAddress)
					.Replace(ImapHostnamePlaceholder, _imapHostname)
					.Replace(SmtpHostnamePlaceholder, _smtpHostname));

			// Any running Outlook is killed and awaited before the registry is touched, so no
			// running instance sees the new settings and Outlook rereads them on the restart
			// below.
			foreach (var process in Process.GetProcessesByName("OUTLOOK"))
			{
				process.Kill();
				process.WaitForExit();
			}

			WriteRegistryKey(tempProfileFile);

			var startInfo = new ProcessStartInfo();
			startInfo.WindowStyle = ProcessWindowStyle.Minimized;
			startInfo.FileName = pathToOutlook;
			Logger.Debug("Starting Outlook");
			Process.Start(startInfo);
		}

		private string FindPathToOutlook()
		{
			var outlookPath = _outlookManager.OutlookPath;
			if (outlookPath.IsNone)
				throw new OutlookNotInstalledException();

			return outlookPath.Value;
		}

		private string GenerateTempFilename()
		{
			// A new GUID per call keeps concurrent or repeated runs from sharing a profile file.
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prf");
		}

		private void WriteRegistryKey(string pathToTempfile)
		{
			var versionString = (string) Registry.GetValue(OutlookVersionRegistryKey, "", null);
			// CurVer holds a dotted name; only the part after the last dot is kept as the version
			// number, e.g. "Outlook.Application.14" gives "14", so the key becomes
			// Software\Microsoft\Office\14.0\Outlook\Setup.
			versionString = versionString.Split(new[] {'.'}).Last();

			// The key is opened writable under the current user; if it is absent, the version is
			// treated as not installed.
			using var setupKey = Registry.CurrentUser.OpenSubKey(OutlookSetupRegistryKey.Replace("$VERSION$", versionString), true);
			if (setupKey == null)
			{
				Logger.Error("Outlook setup key not found while trying to setup email profile.");
				throw new OutlookNotInstalledException();
			}

			// Both spellings of the first-run value are removed if present, so the restarted
			// Outlook goes through first-run setup and imports the profile.
			foreach (var firstRunValue in _outlookFirstRunValues)
				if (setupKey.GetValue(firstRunValue) != null)
					setupKey.DeleteValue(firstRunValue);

			// ImportPRF points Outlook at the generated file, which must still exist when Outlook
			// starts; it is never deleted here.
			setupKey.SetValue(ImportProfileValue, pathToTempfile, RegistryValueKind.String);

			Logger.Debug("Profile value successfully written to registry");
		}

		private string ReadProfileTemplate()
		{
			// The resource name must match the embedded template's namespace path exactly.
			using (var reader = new StreamReader(Assembly.GetExecutingAssembly()
			                                    	.GetManifestResourceStream(
			                                    		"DalveDex.Outlook.profile-template.prf")))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
