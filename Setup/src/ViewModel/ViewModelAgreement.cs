/*
 * Holds bindable state for an agreement page: whether the user agrees, whether the page is
 * visible, and a command that opens the AppConstant.URL_DATENSCHUTZ address through
 * Utility.ShowUrl.
 */
using System.Windows;
using Setup.ControlService.CoreViewModel;
using Setup.Common;
using System.Windows.Input;

namespace Setup.ViewModel
{
    internal class ViewModelAgreement : WorkspaceViewModel
	{
		public bool AgreeState
		{
			get
			{
				return _agreeState;
			}
			set
			{
				_agreeState = value;
				OnPropertyChanged("AgreeState");
			}
		}

        private bool _agreeState;

        /// <summary>
        /// Starts collapsed, so the page stays hidden until a caller sets Show.
        /// </summary>
        private Visibility _show = Visibility.Collapsed;
        public Visibility Show {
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
        private RelayCommand _openLinkCommand;
        public ICommand OpenLinkCommand
        {
            get
            {
                // The command is built on the first read and reused afterwards; its parameter is
                // ignored.
                return _openLinkCommand ?? (_openLinkCommand = new RelayCommand(param => OpenLink()));
            }
        }
        public void OpenLink()
        {
            Common.Utility.ShowUrl(AppConstant.URL_DATENSCHUTZ);
        }
	}
}
