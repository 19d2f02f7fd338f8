/*
 * Holds whether the not-install page is shown. Show starts Collapsed, and each assignment stores
 * the value and calls OnPropertyChanged with the name Show, even when the value is unchanged.
 */
using System.Windows;
using Setup.ControlService.CoreViewModel;

namespace Setup.ViewModel
{
    internal class ViewModelNotInstall : WorkspaceViewModel
    {
        #region PublicProperties

        public Visibility Show
        {
            get { return _show; }
            set
            {
                _show = value;
                OnPropertyChanged("Show");
            }
        }

        #endregion PublicProperties

        #region PrivateProperties

        #region Fields

        private Visibility _show = Visibility.Collapsed;

        #endregion Fields

        #endregion PrivateProperties
    }
}
