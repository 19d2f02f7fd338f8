/*
 * Lets the user choose an install folder. The command opens a folder browser seeded with the
 * nearest existing directory of the current text, appends the install folder name, and writes the
 * result to InstallLocationText and to a new Lib.InstallerData. It also updates that object's
 * drive name when the chosen root differs. Helpers return empty strings on failure, and
 * OpenDialogFolder logs exceptions instead of rethrowing.
 */
using System;
using Setup.ControlService.CoreViewModel;
using Setup.Common;
using System.Windows;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;

namespace Setup.ViewModel
{
    internal class ViewModelIntro : WorkspaceViewModel
	{
		private string _installLocationText;
		private Visibility _show;

		public string InstallLocationText
		{
			get { return _installLocationText; }
			set
			{
				// Notifies only on a real change, so assigning the same text raises nothing.
				if (_installLocationText != value)
				{
					_installLocationText = value;
					OnPropertyChanged("InstallLocationText");
				}
			}
		}
		public Visibility Show
		{
			get { return _show; }
			set
			{
				_show = value;
				OnPropertyChanged("Show");
			}
		}
		
		private RelayCommand _openDialogCommand;
		public ICommand OpenDialogCommand
		{
			get
			{
				return _openDialogCommand ?? (_openDialogCommand = new RelayCommand(param => OpenDialogFolder()));
			}
		}

		#region Private
		private void OpenDialogFolder()
		{
			try
			{
				var installerData = new Lib.InstallerData();
				// InstallLocationText must be non-null here; otherwise Trim throws and the catch
				// below logs it.
				var folderPath = CallFolderBrowserDialog(FindExistingPath(InstallLocationText.Trim()));
				// An empty result means the dialog was cancelled or failed, so nothing is changed.
				if (!string.IsNullOrEmpty(folderPath))
				{
					var oldDriveName = installerData.DriveName;
					var newRootPath = Path.GetPathRoot(folderPath);

					folderPath = PathAddFoldername(folderPath);
					InstallLocationText = folderPath;
					installerData.Dir = folderPath;

					// The comparison ignores case, so "c:\" against "C:\" keeps the old DriveName.
					if (newRootPath != null && oldDriveName.ToLower() != newRootPath.ToLower())
					{
						installerData.DriveName = newRootPath;
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.LogError("OpenDialogFolder: " + ex.Message);
			}
		}
		/// <summary>
		/// Climbs parent directories recursively until one exists, e.g. "D:\Apps\New\Sub" with only
		/// "D:\Apps" present gives "D:\Apps"; empty input or an exception gives empty.
		/// </summary>
		private static string FindExistingPath(string path)
		{
			try
			{
				if (string.IsNullOrEmpty(path)) return string.Empty;
				if (Directory.Exists(path)) return path;
				path = Path.GetDirectoryName(path);
				path = FindExistingPath(path);
				return path;
			}
			catch
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// If the folder name is missing, it is appended ("C:\Tools" becomes "C:\Tools\X" for name
		/// X). If present, a trailing backslash is dropped ("C:\X\" becomes "C:\X"), and the name
		/// is appended again unless it is the last segment.
		/// </summary>
		private static string PathAddFoldername(string path)
		{
			try
			{
				path = path.Trim();
				if (!path.Contains("\\" + AppConstant.FolderInstall))
				{
					path = Path.Combine(path, AppConstant.FolderInstall);
					return path;
				}
				if (path.LastIndexOf("\\", StringComparison.Ordinal) == path.Length - 1)
				{
					path = path.Substring(0, path.Length - 1);
				}
				if (!path.EndsWith("\\" + AppConstant.FolderInstall))
				{
					path = Path.Combine(path, AppConstant.FolderInstall);
					return path;
				}
				return path;
			}
			catch
			{
				return string.Empty;
			}
		}

		private static string CallFolderBrowserDialog(string path)
		{
			try
			{
				var dialog = new FolderBrowserDialog
				{
					Description = System.Windows.Application.Current.FindResource("String_FolderBrowserDialog_Header") as string,
					ShowNewFolderButton = true,
					SelectedPath = path
				};
				// Any result other than OK yields empty, which the caller treats as no choice.
				return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : string.Empty;
			}
			catch
			{
				return string.Empty;
			}
		}
		#endregion
	}
}
