/*
 * Locates Outlook through the machine-wide App Paths registry entry for OUTLOOK.EXE and treats
 * Outlook as installed exactly when that entry's path is present.
 */
using Microsoft.Win32;
using ZenleRo.Functional;

namespace DalveDex.Outlook
{
	internal class OutlookManager : IOutlookManager
	{
		private const string RegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE";

		public bool OutlookInstalled { get { return OutlookPath.IsSome; }}

		public Optional<string> OutlookPath
		{
			get
			{
				// Reads the registry on every access; a missing key or default value gives null,
				// which becomes an empty Optional.
				return Optional.FromNullable<string>((string) Registry.GetValue(RegistryPath, "", null));
			}
		}
	}
}
