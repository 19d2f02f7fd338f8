/*
 * Backs a page with bindable visibility and text content, plus a command that opens the
 * AppConstant.PLUGIN_LIST address on a new thread.
 */
using Setup.Common;
using Setup.ControlService.CoreViewModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Setup.ViewModel
{
    internal class ViewModelCannotInstall : WorkspaceViewModel
	{
		public Visibility Show
		{
			get
			{
				return _show;
			}
			set
			{
				_show = value;
				OnPropertyChanged("Show");
			}
		}
		public string PageContent
		{
			get
			{
				return _pageContent;
			}
			set
			{
				_pageContent = value;
				OnPropertyChanged("PageContent");
			}
		}
		/// <summary>
		/// Collapsed by default; PageContent stays null until a caller sets it.
		/// </summary>
		private Visibility _show = Visibility.Collapsed;
		private string _pageContent;
		private RelayCommand _openLinkCommand;
		public ICommand OpenLinkCommand
		{
			get
			{
				return _openLinkCommand ?? (_openLinkCommand = new RelayCommand(param => OpenLink()));
			}
		}
		public void OpenLink()
		{
			// ShowUrl runs on its own thread, so the command returns at once and the UI thread
			// does not wait on it.
			var thread = new Thread(() => Utility.ShowUrl(AppConstant.PLUGIN_LIST));
			thread.Start();
		}
	}
}
