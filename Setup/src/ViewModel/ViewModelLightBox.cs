/*
 * Holds the display state of a modal message dialog and turns its button clicks into a dialog
 * result. Each property setter stores its value and raises a change notification by name through
 * the inherited OnPropertyChanged, so a bound view sees every change. The four detail lines are
 * tied to their visibility flags: assigning text shows a line, and collapsing a line erases its
 * text, so the order in which a caller sets the two decides what is displayed. The four button
 * commands are created on first read and all report through
 * GlobalServices.ModalService.ReturnDialogResult, differing only in the first two flags they pass.
 */
namespace Setup.ViewModel
{
    using ControlService.CoreViewModel;
    using System.Windows;
    using System.Windows.Input;
    using ControlService.ModalDialog;

    /// <summary>
    /// Derives from WorkspaceViewModel, which supplies OnPropertyChanged; a caller sets the text,
    /// visibility and width properties, and one of the four commands hands a result to the modal
    /// service.
    /// </summary>
    public class ViewModelLightBox : WorkspaceViewModel
    {
        #region Private Variables

        /// <summary>
        /// Default header text, shown as is unless HeaderMessage is assigned.
        /// </summary>
        private string _headerMessage = "Header Text";

        /// <summary>
        /// Detail texts start empty rather than null; because the line visibility fields start at
        /// Visible, all four lines are shown from the outset, just with no text.
        /// </summary>
        private string _detailLine1 = string.Empty;
        private string _detailLine2 = string.Empty;
        private string _detailLine3 = string.Empty;
        private string _detailLine4 = string.Empty;

        /// <summary>
        /// Default captions, each replaceable through its matching Text property.
        /// </summary>
        private string _buttonCancelText = "Cancel";
        private string _buttonConfirmText = "Confirm";
        private string _buttonContinueText = "Continue";

        /// <summary>
        /// Every button starts at a width of 100, in whatever unit the bound view applies.
        /// </summary>
        private int _buttonCancelWidth = 100;
        private int _buttonConfirmWidth = 100;
        private int _buttonContinueWidth = 100;

        /// <summary>
        /// Starts at 0 and is passed through unchanged; this class places no range on it.
        /// </summary>
        private int _imageSpace;

        /// <summary>
        /// The image starts collapsed, so a caller must set ImageVisibility to show it.
        /// </summary>
        private Visibility _imageVisibility = Visibility.Collapsed;

        /// <summary>
        /// Without an initializer this takes the enum default, Visibility.Visible (value 0), while
        /// block 2 starts collapsed; a fresh instance therefore shows block 1 only.
        /// </summary>
        private Visibility _contentBlock1Visibility;
        private Visibility _contentBlock2Visibility = Visibility.Collapsed;

        /// <summary>
        /// These also default to Visible, so every detail line is shown until its visibility is set
        /// to Collapsed.
        /// </summary>
        private Visibility _line1Visibility;
        private Visibility _line2Visibility;
        private Visibility _line3Visibility;
        private Visibility _line4Visibility;

        /// <summary>
        /// Close is the only button visible by default; Cancel, Confirm and Continue start
        /// collapsed and must be switched on.
        /// </summary>
        private Visibility _buttonCloseVisibility;
        private Visibility _buttonCancelVisibility = Visibility.Collapsed;
        private Visibility _buttonConfirmVisibility = Visibility.Collapsed;
        private Visibility _buttonContinueVisibility = Visibility.Collapsed;

        /// <summary>
        /// Each stays null until its command property is first read; after that the same instance
        /// is returned on every read.
        /// </summary>
        private RelayCommand _buttonCloseCommand;
        private RelayCommand _buttonCancelCommand;
        private RelayCommand _buttonConfirmCommand;
        private RelayCommand _buttonContinueCommand;

        /// <summary>
        /// These start false; the command bodies never read these fields, because their third
        /// argument comes only from the parameter handed to Execute.
        /// </summary>
        private bool _buttonCloseParameter;
        private bool _buttonCancelParameter;
        private bool _buttonConfirmParameter;
        private bool _buttonContinueParameter;

        #endregion Private Variables

        #region Properties

        /// <summary>
        /// Null is stored and announced like any other value.
        /// </summary>
        public string HeaderMessage
        {
            get { return _headerMessage; }
            set
            {
                _headerMessage = value;
                OnPropertyChanged("HeaderMessage");
            }
        }

        public Visibility ImageVisibility
        {
            get
            { return _imageVisibility; }
            set { _imageVisibility = value; OnPropertyChanged("ImageVisibility"); }
        }

        public int ImageSpace
        {
            get { return _imageSpace; }
            set
            {
                _imageSpace = value;
                OnPropertyChanged("ImageSpace");
            }
        }

        public Visibility ContentBlock1Visibility
        {
            get
            {
                return _contentBlock1Visibility;
            }
            set { _contentBlock1Visibility = value; OnPropertyChanged("ContentBlock1Visibility"); }
        }

        public Visibility ContentBlock2Visibility
        {
            get
            {
                return _contentBlock2Visibility;
            }
            set { _contentBlock2Visibility = value; OnPropertyChanged("ContentBlock2Visibility"); }
        }

        /// <summary>
        /// Any non-null text, including an empty string, also sets Line1Visibility to Visible;
        /// assigning null leaves the visibility unchanged, so null alone does not hide the line.
        /// </summary>
        public string DetailLine1
        {
            get
            { return _detailLine1; }
            set
            {
                _detailLine1 = value;
                // This check keeps a collapse effective: Line1Visibility clears the text by
                // assigning null, and without the guard that assignment would set the visibility
                // straight back to Visible.
                if (_detailLine1 != null)
                {
                    Line1Visibility = Visibility.Visible;
                }

                // The notification is raised after the visibility change, so a listener for
                // DetailLine1 already sees the updated Line1Visibility.
                OnPropertyChanged("DetailLine1");
            }
        }

        public string DetailLine2
        {
            get
            { return _detailLine2; }
            set
            {
                _detailLine2 = value;
                if (_detailLine2 != null)
                {
                    Line2Visibility = Visibility.Visible;
                }

                OnPropertyChanged("DetailLine2");
            }
        }

        public string DetailLine3
        {
            get
            { return _detailLine3; }
            set
            {
                _detailLine3 = value;
                if (_detailLine3 != null)
                {
                    Line3Visibility = Visibility.Visible;
                }
                OnPropertyChanged("DetailLine3");
            }
        }

        public string DetailLine4
        {
            get
            { return _detailLine4; }
            set
            {
                _detailLine4 = value;
                if (_detailLine4 != null)
                {
                    Line4Visibility = Visibility.Visible;
                }
                OnPropertyChanged("DetailLine4");
            }
        }

        /// <summary>
        /// Collapsed erases the text as well as hiding the line; Hidden and Visible leave the text
        /// alone. Trace: setting Collapsed stores it, assigns DetailLine1 = null, which raises
        /// DetailLine1 but skips its visibility step because the value is null, then raises
        /// Line1Visibility. Setting text and then collapsing leaves no text, while collapsing and
        /// then setting text shows the line again. Switching back to Visible does not restore
        /// earlier text.
        /// </summary>
        public Visibility Line1Visibility
        {
            get
            {
                return _line1Visibility;
            }
            set
            {
                _line1Visibility = value;

                if (_line1Visibility == Visibility.Collapsed)
                {
                    DetailLine1 = null;
                }

                OnPropertyChanged("Line1Visibility");
            }
        }

        /// <summary>
        /// Same behavior as Line1Visibility, clearing DetailLine2 on Collapsed.
        /// </summary>
        public Visibility Line2Visibility
        {
            get { return _line2Visibility; }
            set
            {
                _line2Visibility = value;

                if (_line2Visibility == Visibility.Collapsed)
                {
                    DetailLine2 = null;
                }

                OnPropertyChanged("Line2Visibility");
            }
        }

        public Visibility Line3Visibility
        {
            get { return _line3Visibility; }
            set
            {
                _line3Visibility = value;

                if (_line3Visibility == Visibility.Collapsed)
                {
                    DetailLine3 = null;
                }

                OnPropertyChanged("Line3Visibility");
            }
        }

        public Visibility Line4Visibility
        {
            get { return _line4Visibility; }
            set
            {
                _line4Visibility = value;

                if (_line4Visibility == Visibility.Collapsed)
                {
                    DetailLine4 = null;
                }

                OnPropertyChanged("Line4Visibility");
            }
        }

        /// <summary>
        /// Stored as given; no minimum or maximum is applied, and zero or negative values reach the
        /// view unchanged.
        /// </summary>
        public int ButtonCancelWidth
        {
            get { return _buttonCancelWidth; }
            set
            {
                _buttonCancelWidth = value;
                OnPropertyChanged("ButtonCancelWidth");
            }
        }

        public int ButtonConfirmWidth
        {
            get { return _buttonConfirmWidth; }
            set
            {
                _buttonConfirmWidth = value;
                OnPropertyChanged("ButtonConfirmWidth");
            }
        }

        public int ButtonContinueWidth
        {
            get { return _buttonContinueWidth; }
            set
            {
                _buttonContinueWidth = value;
                OnPropertyChanged("ButtonContinueWidth");
            }
        }

        /// <summary>
        /// Null is accepted and passed to the view unchanged.
        /// </summary>
        public string ButtonCancelText
        {
            get { return _buttonCancelText; }
            set
            {
                _buttonCancelText = value;
                OnPropertyChanged("ButtonCancelText");
            }
        }

        public string ButtonConfirmText
        {
            get { return _buttonConfirmText; }
            set
            {
                _buttonConfirmText = value;
                OnPropertyChanged("ButtonConfirmText");
            }
        }

        public string ButtonContinueText
        {
            get { return _buttonContinueText; }
            set
            {
                _buttonContinueText = value; OnPropertyChanged("ButtonContinueText");
            }
        }

        /// <summary>
        /// The one button shown by default; its command reports the same values as Cancel.
        /// </summary>
        public Visibility ButtonCloseVisibility
        {
            get { return _buttonCloseVisibility; }
            set
            {
                _buttonCloseVisibility = value;
                OnPropertyChanged("ButtonCloseVisibility");
            }
        }

        public Visibility ButtonCancelVisibility
        {
            get { return _buttonCancelVisibility; }
            set
            {
                _buttonCancelVisibility = value;
                OnPropertyChanged("ButtonCancelVisibility");
            }
        }

        public Visibility ButtonConfirmVisibility
        {
            get { return _buttonConfirmVisibility; }
            set
            {
                _buttonConfirmVisibility = value;
                OnPropertyChanged("ButtonConfirmVisibility");
            }
        }

        public Visibility ButtonContinueVisibility
        {
            get { return _buttonContinueVisibility; }
            set
            {
                _buttonContinueVisibility = value;
                OnPropertyChanged("ButtonContinueVisibility");
            }
        }

        /// <summary>
        /// Creates a single RelayCommand on first read and caches it in _buttonCloseCommand.
        /// </summary>
        public ICommand ButtonCloseCommand
        {
            get
            {
                return _buttonCloseCommand ?? (_buttonCloseCommand = new RelayCommand(param =>
                                                                                                       {
                                                                                                           // Passes false, true and the command parameter.
                                                                                                           // Cancel sends the same pair, so the modal service
                                                                                                           // cannot tell these two buttons apart by arguments.
                                                                                                           // The parameter is unboxed with (bool)param, so a
                                                                                                           // null or non-bool parameter throws instead of
                                                                                                           // reaching the service.
                                                                                                           GlobalServices
                                                                                                               .
                                                                                                               ModalService
                                                                                                               .
                                                                                                               ReturnDialogResult
                                                                                                               (false,
                                                                                                               true, ((bool
                                                                                                               )param
                                                                                                               ));
                                                                                                       }));
            }
        }

        /// <summary>
        /// Same arguments as Close: false, true, then the unboxed bool parameter, with the same
        /// requirement that the parameter be a boolean.
        /// </summary>
        public ICommand ButtonCancelCommand
        {
            get
            {
                return _buttonCancelCommand ?? (_buttonCancelCommand = new RelayCommand(param =>
                                                                                        {
                                                                                          GlobalServices.
                                                                                              ModalService.
                                                                                              ReturnDialogResult(
                                                                                              false, true,
                                                                                              ((bool) param));
                                                                                        }));
            }
        }

        /// <summary>
        /// Confirm and Continue both pass true then false, the reverse of the pair sent by Close
        /// and Cancel, followed by the bool parameter.
        /// </summary>
        public ICommand ButtonConfirmCommand
        {
            get
            {
                return _buttonConfirmCommand ?? (_buttonConfirmCommand = new RelayCommand(
                                                                                                        param =>
                                                                                                        {
                                                                                                            // The (bool) cast requires a boxed boolean
                                                                                                            // parameter; any other value throws before
                                                                                                            // ReturnDialogResult is called.
                                                                                                            GlobalServices.
                                                                                                                ModalService.
                                                                                                                ReturnDialogResult(
                                                                                                                true,
                                                                                                                false,
                                                                                                                ((bool) param));
                                                                                                        }));
            }
        }

        /// <summary>
        /// Makes the same call as Confirm; the two buttons differ only in caption, width and
        /// visibility.
        /// </summary>
        public ICommand ButtonContinueCommand
        {
            get
            {
                return _buttonContinueCommand ?? (_buttonContinueCommand = new RelayCommand(
                                                                                                         param =>
                                                                                                         {
                                                                                                             GlobalServices
                                                                                                                 .
                                                                                                                 ModalService
                                                                                                                 .
                                                                                                                 ReturnDialogResult
                                                                                                                 (true,
                                                                                                                 false,
                                                                                                                 ((bool) param));
                                                                                                         }));
            }
        }

        /// <summary>
        /// The name passed to OnPropertyChanged is a literal, so it must match the property name
        /// exactly or bound views will not refresh.
        /// </summary>
        public bool ButtonCloseParameter
        {
            get { return _buttonCloseParameter; }
            set
            {
                _buttonCloseParameter = value;
                OnPropertyChanged("ButtonCloseParameter");
            }
        }

        public bool ButtonCancelParameter
        {
            get { return _buttonCancelParameter; }
            set
            {
                _buttonCancelParameter = value;
                OnPropertyChanged("ButtonCancelParameter");
            }
        }

        public bool ButtonConfirmParameter
        {
            get { return _buttonConfirmParameter; }
            set
            {
                _buttonConfirmParameter = value;
                OnPropertyChanged("ButtonConfirmParameter");
            }
        }

        /// <summary>
        /// Like the other parameter properties, this only stores and announces the value; nothing
        /// in this class passes it to ButtonContinueCommand.
        /// </summary>
        public bool ButtonContinueParameter
        {
            get { return _buttonContinueParameter; }
            set
            {
                _buttonContinueParameter = value;
                OnPropertyChanged("ButtonContinueParameter");
            }
        }
        #endregion Properties
    }
}
