/*
 * Holds the main window's bindable state: header and button texts, button widths, visibilities and
 * the two sub-view models, all written by MainWindow.SetLayout and the worker callbacks. Every
 * setter stores the value and raises OnPropertyChanged with the property's own name, even when the
 * value has not changed. A name string that differed from its property would leave bound controls
 * stale.
 */
namespace Setup.ViewModel
{
    using System.Windows;
    using Setup.ControlService.CoreViewModel;

    internal class ViewModelMainWindow : ViewModelBase
    {
        /// <summary>
        /// The placeholder texts show only until SetLayout replaces them with resource strings; a
        /// missing key gives an empty string instead.
        /// </summary>
        private string _headerText = "HeaderText";

        private string _buttonBackwardText = "Backward";

        private string _buttonForwardText = "Forward";

        private int _buttonBackwardWidth = 100;

        private int _buttonForwardWidth = 100;

        /// <summary>
        /// Visibility fields with no initializer start as Visible, the enum's default value, so
        /// both buttons and the separator show until SetLayout changes them.
        /// </summary>
        private Visibility _buttonBackwardVisibility;

        private Visibility _buttonForwardVisibility;

        /// <summary>
        /// Forward starts enabled; only the Progressbar layout disables it, and End enables it
        /// again.
        /// </summary>
        private bool _buttonForwardIsEnabled = true;

        private Visibility _separatorBottomVisibility;

        /// <summary>
        /// Both sub-view models are created up front, so MainWindow can set their properties
        /// without null checks; replacing one raises a change so that bindings move to the new
        /// instance.
        /// </summary>
        private ViewModelIntro _viewModelIntroDataObject = new ViewModelIntro();

        private ViewModelProgressbar _viewModelProgressbarDataObject = new ViewModelProgressbar();

        /// <summary>
        /// Collapsed while the uninstall runs and visible again in End.
        /// </summary>
        public Visibility SeparatorBottomVisibility
        {
            get { return this._separatorBottomVisibility; }
            set { this._separatorBottomVisibility = value; this.OnPropertyChanged("SeparatorBottomVisibility"); }
        }

        public string HeaderText
        {
            get
            {
                return this._headerText;
            }

            set
            {
                this._headerText = value;
                this.OnPropertyChanged("HeaderText");
            }
        }

        public string ButtonBackwardText
        {
            get
            {
                return this._buttonBackwardText;
            }

            set
            {
                this._buttonBackwardText = value;
                this.OnPropertyChanged("ButtonBackwardText");
            }
        }

        /// <summary>
        /// Set to 164 in Intro; otherwise it keeps the default of 100.
        /// </summary>
        public int ButtonBackwardWidth
        {
            get
            {
                return this._buttonBackwardWidth;
            }

            set
            {
                this._buttonBackwardWidth = value;
                this.OnPropertyChanged("ButtonBackwardWidth");
            }
        }

        public string ButtonForwardText
        {
            get
            {
                return this._buttonForwardText;
            }

            set
            {
                this._buttonForwardText = value;
                this.OnPropertyChanged("ButtonForwardText");
            }
        }

        /// <summary>
        /// 164 in Intro and 100 from Progressbar onward.
        /// </summary>
        public int ButtonForwardWidth
        {
            get
            {
                return this._buttonForwardWidth;
            }

            set
            {
                this._buttonForwardWidth = value;
                this.OnPropertyChanged("ButtonForwardWidth");
            }
        }

        public Visibility ButtonBackwardVisibility
        {
            get
            {
                return this._buttonBackwardVisibility;
            }

            set
            {
                this._buttonBackwardVisibility = value;
                this.OnPropertyChanged("ButtonBackwardVisibility");
            }
        }

        public Visibility ButtonForwardVisibility
        {
            get
            {
                return this._buttonForwardVisibility;
            }

            set
            {
                this._buttonForwardVisibility = value;
                this.OnPropertyChanged("ButtonForwardVisibility");
            }
        }

        public bool ButtonForwardIsEnabled
        {
            get
            {
                return this._buttonForwardIsEnabled;
            }

            set
            {
                this._buttonForwardIsEnabled = value;
                this.OnPropertyChanged("ButtonForwardIsEnabled");
            }
        }

        public ViewModelIntro ViewModelIntroDataObject
        {
            get
            {
                return this._viewModelIntroDataObject;
            }

            set
            {
                this._viewModelIntroDataObject = value;
                this.OnPropertyChanged("ViewModelIntroDataObject");
            }
        }

        public ViewModelProgressbar ViewModelProgressbarDataObject
        {
            get
            {
                return this._viewModelProgressbarDataObject;
            }

            set
            {
                this._viewModelProgressbarDataObject = value;
                this.OnPropertyChanged("ViewModelProgressbarDataObject");
            }
        }
    }
}
