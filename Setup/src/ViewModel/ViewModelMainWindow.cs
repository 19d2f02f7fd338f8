/*
 * Holds the state of the main installer window: the header text, the backward, center and forward
 * buttons with their text, width and visibility, the forward button's font weight, a restart hint
 * and a bottom separator. It also owns one view model for each page, and all of them are created
 * together with this object. Each setter stores the value and then calls OnPropertyChanged with
 * the property's name. It does not compare against the old value, so assigning the same value
 * still notifies.
 */
using System.Windows;
using Setup.Common;
using Setup.ControlService.CoreViewModel;
using Setup.Extension;
using Application = System.Windows.Application;

namespace Setup.ViewModel
{
    internal class ViewModelMainWindow : WorkspaceViewModel
    {
        #region PublicProperties

        /// <summary>
        /// Each notification passes the property's own name as a literal string, so renaming a
        /// property means changing its string as well.
        /// </summary>
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                OnPropertyChanged("HeaderText");
            }
        }

        public Visibility SeparatorBottomVisibility
        {
            get { return _separatorBottomVisibility; }
            set
            {
                _separatorBottomVisibility = value;
                OnPropertyChanged("SeparatorBottomVisibility");
            }
        }

        public string ButtonBackwardText
        {
            get { return _buttonBackwardText; }
            set
            {
                _buttonBackwardText = value;
                OnPropertyChanged("ButtonBackwardText");
            }
        }

        public Visibility ButtonBackwardVisibility
        {
            get { return _buttonBackwardVisibility; }
            set
            {
                _buttonBackwardVisibility = value;
                OnPropertyChanged("ButtonBackwardVisibility");
            }
        }

        public int ButtonBackwardWidth
        {
            get { return _buttonBackwardWidth; }
            set
            {
                _buttonBackwardWidth = value;
                OnPropertyChanged("ButtonBackwardWidth");
            }
        }

        public string ButtonCenterText
        {
            get { return _buttonCenterText; }
            set
            {
                _buttonCenterText = value;
                OnPropertyChanged("ButtonCenterText");
            }
        }

        public Visibility ButtonCenterVisibility
        {
            get { return _buttonCenterVisibility; }
            set
            {
                _buttonCenterVisibility = value;
                OnPropertyChanged("ButtonCenterVisibility");
            }
        }

        public int ButtonCenterWidth
        {
            get { return _buttonCenterWidth; }
            set
            {
                _buttonCenterWidth = value;
                OnPropertyChanged("ButtonCenterWidth");
            }
        }

        public Visibility RestartHintVisibility
        {
            get { return _restartHintVisibility; }
            set
            {
                _restartHintVisibility = value;
                OnPropertyChanged("RestartHintVisibility");
            }
        }

        public string ButtonForwardText
        {
            get { return _buttonForwardText; }
            set
            {
                _buttonForwardText = value;
                OnPropertyChanged("ButtonForwardText");
            }
        }

        public Visibility ButtonForwardVisibility
        {
            get { return _buttonForwardVisibility; }
            set
            {
                _buttonForwardVisibility = value;
                OnPropertyChanged("ButtonForwardVisibility");
            }
        }

        public int ButtonForwardWidth
        {
            get { return _buttonForwardWidth; }
            set
            {
                _buttonForwardWidth = value;
                OnPropertyChanged("ButtonForwardWidth");
            }
        }

        /// <summary>
        /// The backing field is named _buttonForwardFontWeights, but the notification carries the
        /// property name ButtonForwardFontWeight.
        /// </summary>
        public FontWeight ButtonForwardFontWeight
        {
            get { return _buttonForwardFontWeights; }
            set
            {
                _buttonForwardFontWeights = value;
                OnPropertyChanged("ButtonForwardFontWeight");
            }
        }

        /// <summary>
        /// A page view model can be replaced as a whole through its property, which notifies under
        /// the property name. Changes inside a page object go through that object's own
        /// OnPropertyChanged, as ViewModelNotInstall and ViewModelProgressbar show.
        /// </summary>
        public ViewModelUpdateLegacy ViewModelUpdateLegacyDataObject
        {
            get { return _viewModelUpdateLegacyDataObject; }
            set
            {
                _viewModelUpdateLegacyDataObject = value;
                OnPropertyChanged("ViewModelUpdateLegacyDataObject");
            }
        }
      
        public ViewModelCannotInstall ViewModelCannotInstallDataObject
        {
            get { return _viewModelCannotInstallDataObject; }
            set
            {
                _viewModelCannotInstallDataObject = value;
                OnPropertyChanged("ViewModelCannotInstallDataObject");
            }
        }

        public ViewModelDefault ViewModelDefaultDataObject
        {
            get { return _viewModelDefaultDataObject; }
            set
            {
                _viewModelDefaultDataObject = value;
                OnPropertyChanged("ViewModelDefaultDataObject");
            }
        }

        public ViewModelNotInstall ViewModelNotInstallDataObject
        {
            get { return _viewModelNotInstallDataObject; }
            set
            {
                _viewModelNotInstallDataObject = value;
                OnPropertyChanged("ViewModelNotInstallDataObject");
            }
        }

        public ViewModelIntro ViewModelIntroDataObject
        {
            get { return _viewModelIntroDataObject; }
            set
            {
                _viewModelIntroDataObject = value;
                OnPropertyChanged("ViewModelIntroDataObject"); 
            }
        }

        public ViewModelAgreement ViewModelAgreementDataObject
        {
            get { return _viewModelAgreementDataObject; }
            set
            {
                _viewModelAgreementDataObject = value;
                OnPropertyChanged("ViewModelAgreementDataObject"); 
            }
        }

        public ViewModelProgressbar ViewModelProgressbarDataObject
        {
            get { return _viewModelProgressbarDataObject; }
            set
            {
                _viewModelProgressbarDataObject = value;
                OnPropertyChanged("ViewModelProgressbarDataObject"); 
            }
        }

        public ViewModelLightBox ViewModelLightBoxDataObject
        {
            get { return _viewModelLightBoxDataObject; }
            set
            {
                _viewModelLightBoxDataObject = value;
                OnPropertyChanged("ViewModelLightBoxDataObject"); 
            }
        }
		
        #endregion PublicProperties

		#region PrivateProperties
		
		#region Fields
		
		/// <summary>
		/// The texts start as the placeholders Header, Backward, Center and Forward until a caller
		/// assigns real text.
		/// </summary>
		private string _headerText = "Header";
		private string _buttonBackwardText = "Backward";
		private string _buttonCenterText = "Center";
		private string _buttonForwardText = "Forward";
		
		/// <summary>
		/// All three buttons start 82 wide.
		/// </summary>
		private int _buttonBackwardWidth = 82;
		private int _buttonCenterWidth = 82;
		private int _buttonForwardWidth = 82;		

        /// <summary>
        /// The backward button, center button and restart hint start collapsed. The forward button
        /// and the bottom separator have no initializer, so they take default(Visibility), which is
        /// Visible, the enum's value 0. At start, therefore, forward is the only visible button,
        /// and the separator is visible too.
        /// </summary>
        private Visibility _buttonBackwardVisibility = Visibility.Collapsed;
        private Visibility _buttonCenterVisibility = Visibility.Collapsed;
        private Visibility _restartHintVisibility = Visibility.Collapsed;
        private Visibility _buttonForwardVisibility;
        private Visibility _separatorBottomVisibility;

        private FontWeight _buttonForwardFontWeights = FontWeights.Normal;               		


        /// <summary>
        /// Every page view model is created once here, so these properties are never null unless a
        /// caller assigns null.
        /// </summary>
        private ViewModelCannotInstall _viewModelCannotInstallDataObject = new ViewModelCannotInstall();
        private ViewModelDefault _viewModelDefaultDataObject = new ViewModelDefault();         
      
        private ViewModelNotInstall _viewModelNotInstallDataObject = new ViewModelNotInstall();

        private ViewModelIntro _viewModelIntroDataObject = new ViewModelIntro();
        private ViewModelAgreement _viewModelAgreementDataObject = new ViewModelAgreement();
        private ViewModelProgressbar _viewModelProgressbarDataObject = new ViewModelProgressbar();
        private ViewModelLightBox _viewModelLightBoxDataObject = new ViewModelLightBox();
        private ViewModelUpdateLegacy _viewModelUpdateLegacyDataObject = new ViewModelUpdateLegacy();

        #endregion Fields

		#endregion PrivateProperties
    }
}
