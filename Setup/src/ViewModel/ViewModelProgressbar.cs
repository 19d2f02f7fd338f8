/*
 * Holds the state of the progress page: whether the page is shown, a checker visibility, the
 * progress bar's own visibility, its text and a finished value. Each setter stores the value and
 * calls OnPropertyChanged with the property's name, even when the value is unchanged.
 */
using System.Windows;
using Setup.ControlService.CoreViewModel;

namespace Setup.ViewModel
{
    internal class ViewModelProgressbar : WorkspaceViewModel
    {
        #region PublicProperties

        /// <summary>
        /// The value is stored as given, with no range check, and starts at 0.
        /// </summary>
        public int FinishedValue
        {
            get { return _finishedValue; }
            set
            {
                _finishedValue = value;
                OnPropertyChanged("FinishedValue");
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

        public Visibility CheckerVisibility
        {
            get { return _checkerVisibility; }
            set
            {
                _checkerVisibility = value;
                OnPropertyChanged("CheckerVisibility");
            }
        }

        /// <summary>
        /// The backing field _progressVisibility has a different name from the property, but the
        /// notification uses the name ProgressbarVisibility.
        /// </summary>
        public Visibility ProgressbarVisibility
        {
            get { return _progressVisibility; }
            set
            {
                _progressVisibility = value;
                OnPropertyChanged("ProgressbarVisibility");
            }
        }

        public string ProgressbarText
        {
            get { return _progressbarText; }
            set
            {
                _progressbarText = value;
                OnPropertyChanged("ProgressbarText");
            }
        }
        #endregion PublicProperties

        #region PrivateProperties

        #region Fields

        /// <summary>
        /// Show and CheckerVisibility start Collapsed. _progressVisibility has no initializer, so
        /// it starts as Visible, value 0 of Visibility. ProgressbarText starts null.
        /// </summary>
        private int _finishedValue;
        private Visibility _show = Visibility.Collapsed;
        private Visibility _checkerVisibility = Visibility.Collapsed;
        private string _progressbarText;
        private Visibility _progressVisibility;

        #endregion Fields

        #endregion PrivateProperties
    }
}
