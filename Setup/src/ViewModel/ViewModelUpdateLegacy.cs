/*
 * Backs a page with bindable visibility and text content, plus a command that opens the
 * AppConstant.PLUGIN_LIST address through Utility.ShowUrl on a separate thread.
 */
using System.Threading;
using System.Windows;
using Setup.ControlService.CoreViewModel;
using System.Windows.Input;
using Setup.Common;

namespace Setup.ViewModel
{
    internal class ViewModelUpdateLegacy : WorkspaceViewModel
    {
        /// <summary>
        /// Starts collapsed, so the page is hidden until a caller sets Show.
        /// </summary>
        private Visibility _show = Visibility.Collapsed;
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
        private string _pageContent;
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
        private RelayCommand _openLinkCommand;
        public ICommand OpenLinkCommand
        {
            get 
            {
                // Created lazily on first access and cached, so bindings share one command; the
                // command parameter is ignored.
                return _openLinkCommand ?? (_openLinkCommand = new RelayCommand(param => OpenLink()));
            }

        }

        public void OpenLink()
        {
            // A new thread runs ShowUrl, so OpenLink returns immediately without waiting for it.
            var thread = new Thread(() => Utility.ShowUrl(AppConstant.PLUGIN_LIST));
            thread.Start();
        }
    }
}
