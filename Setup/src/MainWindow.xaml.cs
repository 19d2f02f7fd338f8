/*
 * Runs a WPF setup wizard that moves through fixed views: intro, license agreement, a progress
 * view, then a success or failure screen. From the registry state and command-line switches it can
 * also run an update or an uninstall. The static _currentSetupView and _currentInstallOption,
 * together with _currentTask, hold the wizard state; button handlers change them and call
 * SetLayout, which picks a StateView method that rewrites bindable properties on the view model
 * taken from the window resources. The real work runs on a BackgroundWorker whose DoWork calls the
 * full install, update or uninstall sequence, reports progress in small steps and waits while
 * _holdInstall is set; its completion handler then chooses the success view, the failure view or
 * an exit. Dialogs are shown as lightboxes inside this window through IModalService, which
 * disables the main content and keeps a stack of callbacks that run when a dialog returns.
 */
namespace Setup
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using Setup.Common;
    using Setup.Common.SystemEnvironment;
    using Setup.Common.SystemRegistry;
    using Setup.Common.SystemSecurity;
    using Setup.Common.Update;
    using Setup.Common.Windows;
    using Setup.ControlService.ModalDialog;
    using Setup.Extension.PimPlugin;
    using Setup.Lib;
    using Setup.UI.Controls;
    using Setup.ViewModel;
    using Task = Common.Task;
    using Setup.Properties;
    using System.Collections;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Diagnostics;
    using System.Security.Permissions;
    using System.Xml.Serialization;
    using Microsoft.Win32;

    public partial class MainWindow : Window, IModalService
    {
        internal static bool online = true;
        /// <summary>
        /// Filled by CanInstall from the registry version via Utility.VersionStatus; the /D switch
        /// checks it for Unknown to decide whether there is anything to uninstall.
        /// </summary>
        internal static SoftwareVersion currentInstalledVersionStatus = SoftwareVersion.Unknown;
        /// <summary>
        /// Raw version text read from HKLM in CanInstall and converted there into
        /// currentInstalledVersionStatus.
        /// </summary>
        static string _currentInstalledVersion = string.Empty;
        /// <summary>
        /// Copy of Utility.UserDataFolder set in CanInstall, public and static so it can be read
        /// without a window reference.
        /// </summary>
        public static string userDataLocation = string.Empty;
        /// <summary>
        /// Starts at the default location and is replaced by the uninstall folder read from the
        /// registry in CanInstall; the update, the partial uninstall and DeleteUninstallFile all
        /// build uninstaller paths from it.
        /// </summary>
        internal static string uninstallLocation = AppConstant.DefaultUninstallLocation;
        /// <summary>
        /// File name under which ExtractAndRunFrameworkExe writes the embedded framework installer
        /// into the current directory before running and deleting it.
        /// </summary>
        static string _netInstallerResource = "ndp48-x86-x64-allos-enu.exe";

        /// <summary>
        /// Set by SetLayout for each view; the Closing handler drops close requests while it is
        /// false, which is the case in the progress view.
        /// </summary>
        private bool _closable;
        /// <summary>
        /// Set to true at the start of TryCloseApplication and to false by the forward button in
        /// the success view; TryCloseApplication reads it in its success case.
        /// </summary>
        private bool _bExit;
        /// <summary>
        /// Pause flag for the worker: the install and update sequences sleep in 50 ms steps at each
        /// checkpoint while it is true. TryCloseApplication sets it before showing the cancel
        /// dialog during an install, so the worker stops advancing at its next checkpoint.
        /// </summary>
        private bool _holdInstall;
        private bool _isAdmin;
        /// <summary>
        /// Records that the backward button in the intro view moved to the install path view;
        /// pressing forward in Intro clears it again.
        /// </summary>
        private bool _bSettings;
        /// <summary>
        /// Job for the worker. WorkerDoWork and WorkerRunWorkerCompleted test it together with
        /// _currentInstallOption, so the install branch runs only after StartInstallSoftware set
        /// InstallSoftware, and the update branch only after DoUpdate set UpdateSoftware.
        /// </summary>
        private Task _currentTask = Task.Unknown;
        /// <summary>
        /// Callbacks for open lightboxes, pushed by OpenViewDialog and popped by ReturnDialogResult
        /// in last-in, first-out order; entries may be null.
        /// </summary>
        private readonly Stack<BackNavigationEventHandler> _backFunctions = new Stack<BackNavigationEventHandler>();
        /// <summary>
        /// Created in the Loaded handler before InitializeUI, because DoUpdate and DoUninstallation
        /// start it as soon as the UI is initialized.
        /// </summary>
        private BackgroundWorker _bgWorker;
        /// <summary>
        /// Drive list and free-space data. It is null until the Loaded handler runs, and
        /// ValidateInstallPath skips its drive and space checks while it is null.
        /// </summary>
        private InstallerData _myInstallerData;
        /// <summary>
        /// Static like the current view, so the static SpecifyInstallActionByArgument can set it
        /// from the command line before CanInstall dispatches on it.
        /// </summary>
        static InstallOption _currentInstallOption = InstallOption.Install;
        static SetupView _currentSetupView = SetupView.Intro;
        /// <summary>
        /// View model from the window resources; the `as` cast yields null if the resource is
        /// missing, and each StateView method returns early in that case.
        /// </summary>
        private readonly ViewModelMainWindow _parentVM;

        /// <summary>
        /// InitializeComponent must run first so that the resource lookup for the view model finds
        /// it. The handlers are only attached here; the start-up work waits for the Loaded event.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            InitializeSetupEnvironment();
            _parentVM = this.Resources["ViewModelMainWindowsDataSource"] as ViewModelMainWindow;
            DoEventSourceInitialized();
            DoEventMouseLeftButtonDown();
            DoEventClosing();
            DoEventLoaded();
        }

        // --------------------------------------------------------------------------

        private void InitializeSetupEnvironment()
        {
            // The admin result is used only for the log line further down in this method.
            if (CRestartElevated.IsAdmin())
            {
                _isAdmin = true;
            }

            // Allow only one single instance of this application  & check for running application
            App.IgnoreMultipleInstance();

            // App._exit is read after IgnoreMultipleInstance. When it is set, all logging is
            // skipped, including setting the log path.
            if (!App._exit)
            {
                // Setup LogManager
                LogManager.PathLog = Path.Combine(Path.GetTempPath(), AppConstant.LogInstaller);
                // The log path lies in the user's temp folder, so logging does not depend on the
                // chosen install folder.
                LogManager.LogInfo("Installer");
                LogManager.LogInfo("OS: " + SystemManager.CurrentOperatingSystem.ToString());
                LogManager.LogInfo("Environment.UserName: " + Environment.UserName);

                if (_isAdmin)
                {
                    LogManager.LogInfo("Run as administrator");
                }

                LogManager.LogInfo("TEST Environment.CurrentDirectory: " + Environment.CurrentDirectory);
            }
        }

        // --------------------------------------------------------------------------

        private void DoEventSourceInitialized()
        {
            // SourceInitialized is the first event raised after the native window handle exists,
            // and that is when the helper gets the window.
            SourceInitialized += (s, args) =>
            {
                SystemMenuHelper.HideMinimizeAndMaximizeButtons(this);
            };
        }

        private void DoEventMouseLeftButtonDown()
        {
            this.MouseLeftButtonDown += (s, args) =>
            {
                // Buttons mark the left-button event as handled, so clicks on them do not start a
                // drag; a press anywhere else on the window drags it.
                this.DragMove();
            };
        }

        private void DoEventLoaded()
        {
            this.Loaded += (s, args) =>
            {
                // InstallerData, the worker and the UI are set up in this order. InitializeUI may
                // start the worker at once, and ValidateInstallPath later needs the drive data.
                _myInstallerData = new InstallerData();
                InitializeWorker();
                InitializeUI();

                // no longer keep above other windows
                Topmost = false;
            };
        }

        private void DoEventClosing()
        {
            Closing += (s, args) =>
            {
                // Every close request is cancelled here. The window only ends through the Shutdown
                // or Environment.Exit calls made by TryCloseApplication and other handlers. While
                // _closable is false, as in the progress view, the request is dropped without a
                // dialog.
                args.Cancel = true;
                if (_closable)
                {
                    TryCloseApplication();
                }
            };
        }

        // --------------------------------------------------------------------------

        private void ButtonBackwardClick(object sender, RoutedEventArgs e)
        {

            // Moves back according to the current view and then redraws through SetLayout.
            switch (_currentSetupView)
            {
                case SetupView.Intro:
                    _bSettings = true;
                    _currentSetupView = SetupView.InstallPath;
                    break;
                case SetupView.InstallPath:
                    _currentSetupView = SetupView.Intro;
                    break;
                case SetupView.Agreement:
                    if (_bSettings)
                    {
                        _currentSetupView = SetupView.InstallPath;
                    }
                    _currentSetupView = SetupView.Intro;
                    break;
                // Buttons UpdateLegacyWarning
                case SetupView.UpdateLegacyWarning:
                    // In the legacy warning view the backward button is the cancel button, so it
                    // ends the application instead of going back.
                    System.Windows.Application.Current.Shutdown();
                    break;
            }

            SetLayout(_currentSetupView);
        }

        private void ButtonCenterClick(object sender, RoutedEventArgs e)
        {
            // The center button is made visible only by StateViewCannotInstall, where it is the
            // cancel button that ends the setup.
            if (_currentSetupView == SetupView.CannotInstall)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Advances the wizard. The forward button means something different in each view: in Intro
        /// it validates the path, and after success it hands over to the starter.
        /// </summary>
        private void ButtonForwardClick(object sender, RoutedEventArgs e)
        {

            switch (_currentSetupView)
            {
                // Buttons UpdateLegacyWarning
                case SetupView.UpdateLegacyWarning:
                    // The warning stays on screen while the registry still reports a legacy
                    // version, so the user must remove it before going on to the agreement.
                    if (CheckOldVersionInstalled())
                    {
                        break;
                    }
                    // Next
                    _currentSetupView = SetupView.Agreement;
                    SetLayout(_currentSetupView);
                    break;
                // Buttons InstallFailed and NotInstall
                case SetupView.InstallFailed:
                case SetupView.NotInstall:
                    System.Windows.Application.Current.Shutdown();
                    break;

                // Buttons Intro
                case SetupView.Intro:
                    _bSettings = false;
                    // An invalid path or too little disk space keeps the wizard on Intro;
                    // ValidateInstallPath has already opened the matching lightbox.
                    if (!ValidateInstallPath())
                    {
                        break;
                    }

                    // A legacy version found in the registry leads to the warning view first;
                    // otherwise the agreement follows directly.
                    if (CheckOldVersionInstalled())
                    {
                        _currentSetupView = SetupView.UpdateLegacyWarning;
                        SetLayout(_currentSetupView);
                    }
                    else
                    {
                        _currentSetupView = SetupView.Agreement;
                        SetLayout(_currentSetupView);
                    }
                    break;

                // Buttons Agreement
                case SetupView.Agreement:
                    // Without the accepted check box the install does not start, and a lightbox
                    // asks for acceptance instead.
                    if (!_parentVM.ViewModelAgreementDataObject.AgreeState)
                    {
                        LightBoxAgreement();
                        break;
                    }
                    StartInstallSoftware();
                    break;

                // Button Progressbar
                case SetupView.Progressbar:
                    // For an install this moves to the success view. For an update it marks the
                    // update finished and hands over to the starter, which ends the process.
                    switch (_currentInstallOption)
                    {
                        case InstallOption.Install:
                            _currentSetupView = SetupView.InstallSuccess;
                            SetLayout(_currentSetupView);
                            break;
                        case InstallOption.Update:
                            Thread.Sleep(100);
                            UpdateManager.IsUpdateFinished = true;
                            WriteToLoaderExit1(AppConstant.PARAM_START_INSTALLED);
                            break;
                    }
                    break;

                // Buttons InstallSuccess
                case SetupView.InstallSuccess:
                    // _bExit is cleared before the hand-over; WriteToLoaderExit1 ends the process
                    // with Environment.Exit, so nothing after this call runs.
                    _bExit = false;
                    WriteToLoaderExit1(AppConstant.PARAM_START_INSTALLED);
                    break;
            }
        }

        private void InitializeWorker()
        {
            // Progress reporting feeds the progress bar, and cancellation support lets
            // UpdateProgressbar stop its loops once CancelAsync has been called.
            _bgWorker = new BackgroundWorker
                        {
                            WorkerReportsProgress = true,
                            WorkerSupportsCancellation = true
                        };

            _bgWorker.DoWork += WorkerDoWork;
            _bgWorker.ProgressChanged += WorkerProgressChanged;
            _bgWorker.RunWorkerCompleted += WorkerRunWorkerCompleted;
        }

        private void InitializeUI()
        {
            // Runs once from the Loaded handler. Without a detected PIM application the wizard
            // goes straight to the cannot-install view, and none of the install logic starts.
            if (IsPimApplicationAvailable())
            {
                CanInstall();
            }
            else
            {
                CannotInstall();
            }
        }

        // --------------------------------------------------------------------------

        private void SetLayout(SetupView setupView)
        {
            try
            {
                // Each case sets _closable before its StateView method draws the view, and only
                // the progress view blocks closing. CannotInstall leaves the flag to
                // StateViewCannotInstall, which sets it itself. A view with no case here, such as
                // InstallPath, only becomes closable.
                switch (setupView)
                {
                    case SetupView.UpdateLegacyWarning:
                        _closable = true;
                        StateViewLegacyUpdate();
                        break;
                    case SetupView.CannotInstall:
                        StateViewCannotInstall();
                        break;
                    case SetupView.NotInstall:
                        _closable = true;
                        StateViewNotInstall();
                        break;
                    case SetupView.Intro:
                        _closable = true;
                        StateViewIntro();
                        break;
                    case SetupView.Agreement:
                        _closable = true;
                        StateViewAgreement();
                        break;
                    case SetupView.Progressbar:
                        _closable = false;
                        StateViewProgressbar();
                        break;
                    case SetupView.InstallSuccess:
                        _closable = true;
                        StateViewInstallSuccess();
                        break;
                    case SetupView.InstallFailed:
                        _closable = true;
                        StateViewInstallFailed();
                        break;
                    default:
                        _closable = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors while drawing are logged and swallowed, so a missing control or resource
                // may leave the previous layout partly in place while the setup keeps running.
                LogManager.LogError("SetLayout: " + ex.Message);
            }
        }

        private void CollapsedAllViews()
        {
            // Hides every page and the backward and forward buttons, so each StateView method
            // starts from a blank frame and turns on only what it needs. The center button and the
            // default page are not touched here.
            if (_parentVM == null)
            {
                return;
            }

            try
            {
                _parentVM.ViewModelUpdateLegacyDataObject.Show = Visibility.Collapsed;
                _parentVM.ViewModelCannotInstallDataObject.Show = Visibility.Collapsed;
                _parentVM.ViewModelNotInstallDataObject.Show = Visibility.Collapsed;
                _parentVM.ViewModelIntroDataObject.Show = Visibility.Collapsed;
                _parentVM.ViewModelAgreementDataObject.Show = Visibility.Collapsed;
                _parentVM.ViewModelProgressbarDataObject.Show = Visibility.Collapsed;
                _parentVM.ButtonBackwardVisibility = Visibility.Collapsed;
                _parentVM.ButtonForwardVisibility = Visibility.Collapsed;
                _parentVM.RestartHintVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                LogManager.LogError("CollapsedAllViews: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the legacy warning with two buttons of width 160: backward acts as cancel and
        /// forward continues. The forward button is explicitly enabled, and the center button is
        /// hidden.
        /// </summary>
        private void StateViewLegacyUpdate()
        {
            if (_parentVM == null)
            {
                return;
            }

            CollapsedAllViews();

            try
            {
                _closable = true;
                _parentVM.HeaderText = TryFindResource("String_LegacyUpdate_Header", string.Empty);
                _parentVM.ButtonBackwardVisibility = Visibility.Visible;
                _parentVM.ButtonBackwardWidth = 160;
                _parentVM.ButtonBackwardText = TryFindResource("String_Button_LegacyUpdate_Cancel", string.Empty);
                _parentVM.ButtonForwardVisibility = Visibility.Visible;
                _parentVM.ButtonForwardText = TryFindResource(
                    "String_Button_LegacyUpdate_Continue",
                    string.Empty);
                _parentVM.ButtonCenterWidth = 160;
                _parentVM.ButtonCenterVisibility = Visibility.Collapsed;
                ButtonForward.IsEnabled = true;
                _parentVM.ViewModelUpdateLegacyDataObject.Show = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogManager.LogError("StateViewLegacyUpdate: " + ex.Message);
            }
        }

        /// <summary>
        /// Only the center button is shown, and ButtonCenterClick turns it into a shutdown;
        /// backward and forward stay hidden.
        /// </summary>
        private void StateViewCannotInstall()
        {
            if (_parentVM == null)
            {
                return;
            }

            CollapsedAllViews();

            try
            {
                _closable = true;
                _parentVM.HeaderText = TryFindResource("String_NoPimPlugin_Header", string.Empty);
                _parentVM.ButtonBackwardVisibility = Visibility.Collapsed;
                _parentVM.ButtonForwardVisibility = Visibility.Collapsed;
                _parentVM.ButtonCenterWidth = 160;
                _parentVM.ButtonCenterText = TryFindResource("String_Button_Cancel", string.Empty);
                _parentVM.ButtonCenterVisibility = Visibility.Visible;
                _parentVM.ViewModelCannotInstallDataObject.Show = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogManager.LogError("StateViewCannotInstall: " + ex.Message);
            }
        }

        /// <summary>
        /// AgreeState is set to true in this view. The single visible forward button then shuts the
        /// application down through ButtonForwardClick.
        /// </summary>
        private void StateViewNotInstall()
        {
            if (_parentVM == null)
            {
                return;
            }

            CollapsedAllViews();

            try
            {
                _parentVM.HeaderText = TryFindResource("String_NoInstall_Header", string.Empty);
                _parentVM.ViewModelNotInstallDataObject.Show = Visibility.Visible;
                _parentVM.ButtonForwardText = TryFindResource("String_Button_Close", string.Empty);
                _parentVM.ButtonBackwardVisibility = Visibility.Collapsed;
                _parentVM.ButtonForwardVisibility = Visibility.Visible;
                _parentVM.ViewModelAgreementDataObject.AgreeState = true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("StateViewNotInstall: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the intro with the install folder filled in from Utility.InstallFolder. That value
        /// comes from the registry via CanInstall, or from the last successful ValidateInstallPath.
        /// </summary>
        private void StateViewIntro()
        {
            if (_parentVM == null)
            {
                return;
            }

            CollapsedAllViews();

            try
            {
                _parentVM.HeaderText = TryFindResource("String_InstallWelcome_Header", string.Empty);
                _parentVM.ViewModelIntroDataObject.Show = Visibility.Visible;
                _parentVM.ButtonForwardWidth = 82;
                _parentVM.ButtonForwardText = TryFindResource("String_Button_Next", string.Empty);
                _parentVM.ButtonForwardFontWeight = FontWeights.Normal;
                _parentVM.ButtonForwardVisibility = Visibility.Visible;
                _parentVM.ButtonBackwardVisibility = Visibility.Collapsed;
                _parentVM.ViewModelIntroDataObject.InstallLocationText = Utility.InstallFolder;
                // The restart hint appears only when the framework check fails, because the
                // install then also runs the framework installer.
                _parentVM.RestartHintVisibility = IsNetFramework48Installed() ? Visibility.Collapsed : Visibility.Visible;
                _parentVM.ViewModelAgreementDataObject.AgreeState = true;
                ButtonForward.Focus();
            }
            catch (Exception ex)
            {
                LogManager.LogError("StateViewIntro: " + ex.Message);
            }
        }

        /// <summary>
        /// Resets AgreeState to false on every entry, so each visit to this view needs the check
        /// box again, and moves the focus to that check box.
        /// </summary>
        private void StateViewAgreement()
        {
            if (_parentVM == null)
            {
                return;
            }

            CollapsedAllViews();

            try
            {
                // The install folder stays as ValidateInstallPath stored it, with the product folder.
                _parentVM.HeaderText = TryFindResource("String_License_Header", string.Empty);
                _parentVM.ViewModelAgreementDataObject.Show = Visibility.Visible;
                _parentVM.ButtonForwardWidth = 160;
                _parentVM.ButtonForwardText = TryFindResource("String_Button_StartInstall", string.Empty);
                _parentVM.ButtonForwardFontWeight = FontWeights.Bold;
                _parentVM.ButtonForwardVisibility = Visibility.Visible;
                _parentVM.ButtonBackwardWidth = 160;
                _parentVM.ButtonBackwardText = TryFindResource("String_Button_Back", string.Empty);
                _parentVM.ButtonBackwardVisibility = Visibility.Visible;
                _parentVM.ViewModelAgreementDataObject.AgreeState = false;
                ControlViewAgreement.Check_AcceptLicense.Focus();
            }
            catch (Exception ex)
            {
                LogManager.LogError("StateViewAgreement: " + ex.Message);
            }
        }

        /// <summary>
        /// The progress view hides all buttons and the bottom separator. Only the header text
        /// depends on the install option; the same progress page is shown for all three options.
        /// </summary>
        private void StateViewProgressbar()
        {
            if (_parentVM == null)
            {
                return;
            }

            CollapsedAllViews();

            try
            {
                _parentVM.ButtonBackwardVisibility = Visibility.Collapsed;
                _parentVM.ButtonCenterVisibility = Visibility.Collapsed;
                _parentVM.ButtonForwardVisibility = Visibility.Collapsed;
                _parentVM.ButtonForwardFontWeight = FontWeights.Normal;
                _parentVM.SeparatorBottomVisibility = Visibility.Collapsed;
                switch (_currentInstallOption)
                {
                    case InstallOption.Install:
                        // Headlines 
                        _parentVM.HeaderText = TryFindResource("String_InstallRun_Header", string.Empty);
                        // Views
                        _parentVM.ViewModelProgressbarDataObject.Show = Visibility.Visible;
                        break;
                    case InstallOption.Update:
                        // Headlines 
                        _parentVM.HeaderText = TryFindResource("String_UpdateRun_Header", string.Empty);
                        // Views
                        _parentVM.ViewModelProgressbarDataObject.Show = Visibility.Visible;
                        break;
                    case InstallOption.Uninstall:
                        // Headlines 
                        _parentVM.HeaderText = TryFindResource("String_UninstallRun_Header", string.Empty);
                        // Views
                        _parentVM.ViewModelProgressbarDataObject.Show = Visibility.Visible;
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("StateViewProgressbar: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other views, this one does not collapse everything first. The progress page
        /// stays visible and swaps its bar for the checker image, and the forward button becomes
        /// the start button. An update has no success page: it hands over to the starter, and the
        /// process ends.
        /// </summary>
        private void StateViewInstallSuccess()
        {
            if (_parentVM == null)
            {
                return;
            }

            try
            {
                _parentVM.SeparatorBottomVisibility = Visibility.Visible;
                switch (_currentInstallOption)
                {
                    case InstallOption.Install:
                        _parentVM.HeaderText = TryFindResource("String_InstallSuccess_Header", string.Empty);
                        _parentVM.ButtonForwardText = TryFindResource("String_InstallSuccess_Button", string.Empty);
                        _parentVM.ButtonForwardWidth = 150;
                        _parentVM.ButtonForwardVisibility = Visibility.Visible;
                        _parentVM.ViewModelProgressbarDataObject.CheckerVisibility = Visibility.Visible;
                        _parentVM.ViewModelProgressbarDataObject.ProgressbarVisibility = Visibility.Collapsed;
                        break;
                    case InstallOption.Update:
                        WriteToLoaderExit1(AppConstant.PARAM_START_INSTALLED);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("StateViewInstallSuccess: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the default page with a failure message and a single End button; that forward
        /// button then shuts the application down.
        /// </summary>
        private void StateViewInstallFailed()
        {
            if (_parentVM == null)
            {
                return;
            }

            CollapsedAllViews();

            try
            {
                _parentVM.HeaderText = TryFindResource("String_InstallFailed_Header", string.Empty);
                _parentVM.ViewModelDefaultDataObject.Show = Visibility.Visible;
                _parentVM.ViewModelDefaultDataObject.Message = TryFindResource("String_InstallFailed_Detail", string.Empty);
                _parentVM.ButtonForwardWidth = 160;
                _parentVM.ButtonForwardText = TryFindResource("String_Button_End", string.Empty);
                _parentVM.ButtonForwardVisibility = Visibility.Visible;
                _parentVM.ButtonBackwardVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                LogManager.LogError("StateViewInstallFailed: " + ex.Message);
            }
        }

        // --------------------------------------------------------------------------

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Every exception is logged here and passed on, so RunWorkerCompleted sees it in
            // e.Error and shows the failure instead of the success view.
            try
            {
                // The branch follows the install option, and the install and update branches also
                // need the matching task. Starting the worker with, for example, Install and
                // Task.Unknown does nothing and completes without an error.
                switch (_currentInstallOption)
                {
                    case InstallOption.Install:
                        if (_currentTask == Task.InstallSoftware)
                        {
                            InstallSoftwareFull();
                        }
                        break;
                    case InstallOption.Update:
                        if (_currentTask == Task.UpdateSoftware)
                        {
                            InstallSoftwarePartial();
                        }
                        break;
                    // Uninstall needs no task check; DoUninstallation starts it after the /D
                    // switch.
                    case InstallOption.Uninstall:
                        UninstallSoftwareWithWorker();
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("MainWindow, WorkerDoWork: " + ex.Message);
                throw;
            }
        }

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that started it, here the UI thread. The
            // bar is set one above the reported value, so ReportProgress(0) shows 1 and the final
            // ReportProgress(100) shows 101.
            _parentVM.ViewModelProgressbarDataObject.FinishedValue = e.ProgressPercentage + 1;
        }

        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                _bgWorker.CancelAsync();
                // An exception rethrown by DoWork arrives in e.Error and leads to the failure view
                // before any option-specific branch is checked.
                if (e.Error != null)
                {
                    _currentSetupView = SetupView.InstallFailed;
                    SetLayout(_currentSetupView);
                    return;
                }

                // A completed install shows the success view, while update and uninstall end the
                // process instead.
                if (_currentInstallOption == InstallOption.Install && _currentTask == Task.InstallSoftware)
                {
                    LogManager.LogInfo("Install completed");
                    _currentSetupView = SetupView.InstallSuccess;
                    SetLayout(_currentSetupView);
                    return;
                }

                if (_currentInstallOption == InstallOption.Update && _currentTask == Task.UpdateSoftware)
                {
                    LogManager.LogInfo("Update completed");
                    // WriteToLoaderExit1 exits the process, so after an update the uninstall check
                    // below is not reached.
                    WriteToLoaderExit1(AppConstant.PARAM_START_INSTALLED);
                }

                if (_currentInstallOption == InstallOption.Uninstall)
                {
                    LogManager.LogInfo("Application Shutdown");
                    // The uninstall methods catch their own exceptions, so this shutdown is
                    // reached after an uninstall whether it succeeded or not.
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("WorkerRunWorkerCompleted: " + ex.Message);
            }
        }

        private void UpdateProgressbar(int begin, int end)
        {
            // Reports each value from begin up to end minus one, with a 50 ms pause after each;
            // UpdateProgressbar(0, 5) reports 0 to 4 and takes about 250 ms. It stops early once
            // cancellation is pending, and because it runs on the worker thread the pauses do not
            // block the UI.
            for (int i = begin; i < end; i++)
            {
                if (_bgWorker.CancellationPending)
                {
                    break;
                }

                _bgWorker.ReportProgress(i);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The task is set before the worker starts because WorkerDoWork reads it to choose the
        /// full install. The progress view is drawn first, so the close handler already treats the
        /// window as not closable while the work runs.
        /// </summary>
        private void StartInstallSoftware()
        {
            try
            {
                // StartInstallSoftware
                _currentTask = Task.InstallSoftware;
                _currentSetupView = SetupView.Progressbar;
                SetLayout(_currentSetupView);
                _bgWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                LogManager.LogError("StartInstallSoftware: " + ex.Message);
            }
        }

        private bool ValidateInstallPath()
        {
            try
            {
                // Reads the folder typed in the intro view; empty or blank text fails quietly,
                // without a lightbox.
                string chosenInstallPath = _parentVM.ViewModelIntroDataObject.InstallLocationText.Trim();

                if (string.IsNullOrEmpty(chosenInstallPath))
                {
                    return false;
                }

                string driveLetter;

                try
                {
                    // GetPathRoot throws for malformed paths. That case is treated as having no
                    // root and ends in the invalid-path lightbox.
                    driveLetter = Path.GetPathRoot(chosenInstallPath);
                }
                catch
                {
                    driveLetter = string.Empty;
                }

                // The root must exist as a directory, which rejects unknown drive letters and
                // relative paths whose root is empty.
                if (string.IsNullOrEmpty(driveLetter) || Directory.Exists(driveLetter) == false)
                {
                    LightBoxInvalidInstallPath();
                    return false;
                }

                // driveletter is sure to exist here

                // valid Pfäd gefunden, aber Pfad ist nur Laufwerk, keine Ordnerebenen
                if (driveLetter.Length == 2 && chosenInstallPath.Length == 2)
                {
                    // Example: the input D: has the root D:, and both the root and the path become
                    // D:\.
                    driveLetter += "\\";
                    chosenInstallPath += "\\";
                }

                // Laufwerkbuchstabe und Doppelpunkt ergibt auch Laufwerkbuchstabe, fehlt nur noch ein Backslash
                if (driveLetter.Length == 2 && chosenInstallPath.Length > 2)
                {
                    driveLetter += "\\";
                    // Example: D:Tools has the root D:, which becomes D:\, and the path becomes
                    // D:\Tools. Replace inserts a backslash after every colon in the path, not
                    // only the first.
                    chosenInstallPath = chosenInstallPath.Replace(@":", @":\");
                }

                // The drive checks need the drive data created in the Loaded handler; without it,
                // the path is accepted after the root check alone.
                if (_myInstallerData != null)
                {
                    // current drive letters, sorrounded by backslash
                    driveLetter = driveLetter.ToUpper();
                    // The root is compared in upper case, so d:\ matches D:\ in ListDrivesPC; any
                    // root missing from that list is rejected.
                    if (!_myInstallerData.ListDrivesPC.Contains(driveLetter))
                    {
                        LightBoxInvalidInstallPath();
                        return false;
                    }

                    // The system drive, SystemDrive plus a backslash, must have
                    // REQUIRED_SPACE_KB_SYS_1 free, and any other listed drive must have
                    // REQUIRED_SPACE_KB_PC; both are compared against FreeSpaceKB from the drive
                    // data.
                    if (driveLetter == (Environment.GetEnvironmentVariable("SystemDrive") + "\\"))
                    {
                        if (_myInstallerData.DictDrivesPC[driveLetter].FreeSpaceKB < AppConstant.REQUIRED_SPACE_KB_SYS_1)
                        {
                            LogManager.LogInfo("freeSpaceKB: " + _myInstallerData.DictDrivesPC[driveLetter].FreeSpaceKB.ToString(CultureInfo.InvariantCulture));
                            LogManager.LogInfo("REQUIRED_SPACE_KB_SYS_1: " + AppConstant.REQUIRED_SPACE_KB_SYS_1.ToString(CultureInfo.InvariantCulture));
                            LightBoxNotEnoughFreeSpace();
                            return false;
                        }
                    }
                    else
                    {
                        if (_myInstallerData.ListDrivesPC.Contains(driveLetter) &&
                            _myInstallerData.DictDrivesPC[driveLetter].FreeSpaceKB < AppConstant.REQUIRED_SPACE_KB_PC)
                        {
                            LogManager.LogInfo("freeSpaceKB: " + _myInstallerData.DictDrivesPC[driveLetter].FreeSpaceKB.ToString(CultureInfo.InvariantCulture));
                            LogManager.LogInfo("AppManager.REQUIRED_SPACE_KB_PC: " + AppConstant.REQUIRED_SPACE_KB_PC.ToString(CultureInfo.InvariantCulture));
                            LightBoxNotEnoughFreeSpace();
                            return false;
                        }
                    }
                }

                // Only a path that passed every check reaches Utility.InstallFolder, with the
                // product folder appended by PathAddFoldername. The later install steps read the
                // folder from there.
                Utility.InstallFolder = PathAddFoldername(chosenInstallPath);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("ReadyToInstall: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// An existing folder is tested by creating and deleting ua.txt. Access denial and other
        /// failures each raise their own lightbox on the UI thread, and are thrown back, so the
        /// installation stops.
        /// </summary>
        private void CreateInstallDirectory()
        {
            string path = Utility.InstallFolder;

            // A missing folder is created; the write probe runs only for a folder that already
            // exists.
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (UnauthorizedAccessException)
                {
                    // This method runs inside the worker's DoWork, so the lightbox is raised
                    // through Dispatcher.Invoke. The rethrow then ends the sequence, and the
                    // completion handler shows the failure view.
                    Dispatcher.Invoke(() => LightBoxAccessDenied());
                    throw;
                }
                catch (Exception)
                {
                    Dispatcher.Invoke(() => LightBoxInvalidInstallPath());
                    throw;
                }
            }
            else
            {
                try
                {
                    // test write access - step 1
                    using (File.Create(Path.Combine(path, "ua.txt")))
                    {
                    }
                    // test write access - step 2
                    File.Delete(Path.Combine(path, "ua.txt"));
                }
                catch (UnauthorizedAccessException)
                {
                    Dispatcher.Invoke(() => LightBoxAccessDenied());
                    throw;
                }
                catch (Exception)
                {
                    Dispatcher.Invoke(() => LightBoxInvalidInstallPath());
                    throw;
                }
            }
        }

        // --------------------------------------------------------------------------
        // path helpers

        private string PathAddFoldername(string path)
        {
            try
            {
                path = path.Trim();

                // With FolderInstall named F: D:\Tools has no \F and becomes D:\Tools\F. D:\F\
                // loses its trailing backslash and stays D:\F. D:\F\Sub contains \F but does not
                // end with it, so it becomes D:\F\Sub\F. The Contains test is case-sensitive.
                if (!path.Contains(@"\" + AppConstant.FolderInstall))
                {
                    path = Path.Combine(path, AppConstant.FolderInstall);
                    return path;
                }

                if (path.LastIndexOf(@"\", StringComparison.Ordinal) == path.Length - 1)
                {
                    path = path.Substring(0, path.Length - 1);
                }

                if (!path.EndsWith(@"\" + AppConstant.FolderInstall))
                {
                    path = Path.Combine(path, AppConstant.FolderInstall);
                    return path;
                }

                return path;
            }
            catch (Exception ex)
            {
                LogManager.LogError("PathAddFoldername: " + ex.Message);
                // On any error the result is an empty string, and ValidateInstallPath stores that
                // empty value in Utility.InstallFolder.
                return string.Empty;
            }
        }

        /// <summary>
        /// Unpacks the uninstall resource into the uninstall folder and the program resource into
        /// the install folder; UnpackResourcePartial runs the same two steps for the update path.
        /// </summary>
        private void UnpackResourceFull()
        {
            var zipman = new ZipResourceManager();
            zipman.InstallZipResource(AppConstant.SOURCE_PROGRAM_FILES_UNINSTALL, Utility.UninstallFolder);
            zipman.InstallZipResource(AppConstant.SOURCE_PROGRAM_FILES, Utility.InstallFolder);
        }

        private void UnpackResourcePartial()
        {
            var zipman = new ZipResourceManager();
            zipman.InstallZipResource(AppConstant.SOURCE_PROGRAM_FILES_UNINSTALL, Utility.UninstallFolder);
            zipman.InstallZipResource(AppConstant.SOURCE_PROGRAM_FILES, Utility.InstallFolder);
        }

        // --------------------------------------------------------------------------
        // software install steps

        private void InstallSoftwareFull()
        {
            // Runs on the worker thread as a fixed order of steps, each preceded by a progress
            // range. A previous installation is removed before the folder is probed, registry
            // entries are deleted before they are written again, and the framework installer runs
            // after the shortcuts. Any exception is logged and rethrown, so RunWorkerCompleted
            // shows the failure view.
            try
            {
                LogManager.LogInfo("InstallSoftware BEGIN");
                //==============================
                // 0% - 5%
                //==============================
                UpdateProgressbar(0, 5);

                _parentVM.ViewModelProgressbarDataObject.ProgressbarText =
                    TryFindResource("String_ProgressLabel_State1", string.Empty);


                UpdateProgressbar(5, 10);
                //==============================
                // 5% - 10%
                //==============================
                // Find and uninstall a previous installation
                UninstallSoftwarePartial();

                // Try to create install directory
                CreateInstallDirectory();

                UpdateProgressbar(10, 15);
                //==============================
                // 10% - 15%
                //==============================
                DeleteUninstallFile();

                // Checkpoint: while the hold flag is set, the worker waits here instead of
                // starting the next step.
                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UpdateProgressbar(15, 20);

                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UpdateProgressbar(20, 25);
                //==============================
                // 20% - 25%
                //==============================
                // Unpack resource Program Files and Program Files Uninstall
                UnpackResourceFull();

                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UpdateProgressbar(25, 30);

                //==============================
                // 25% - 30%
                //==============================
                if (!Directory.Exists(Utility.InstallFolder))
                {
                    // Checks the install folder again after unpacking and creates it through the
                    // log manager if it is still absent.
                    LogManager.CreateDirectory(Utility.InstallFolder);
                }

                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }


                UpdateProgressbar(30, 35);
                //==============================
                // 30% - 35%
                //==============================
                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UpdateProgressbar(35, 40);
                #region Other - Register Software and settings windows-registry
                //==============================
                // 35% - 40%
                //==============================
                // Delete previous registry keys
                RegistryActual.DeleteFromRegistry();
                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UpdateProgressbar(40, 45);
                //==============================
                // 40% - 45%
                //==============================
                // Install uninstaller and write registry keys
                RegistryActual.RegisterSoftware(Utility.InstallFolder, Utility.UninstallFolder);
                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UpdateProgressbar(45, 50);
                #endregion
                //==============================
                // 45% - 50%
                //==============================
                // Firewall settings
                FirewallSettings();

                UpdateProgressbar(50, 55);
                //==============================
                // 50% - 60%
                //==============================

                UpdateProgressbar(55, 60);
                UpdateProgressbar(60, 65);

                //==============================
                // 60% - 80%
                //==============================

                UpdateProgressbar(80, 85);

                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UpdateProgressbar(85, 90);
                //==============================
                // 85% - 90%
                //==============================
                if (IsNetFramework48Installed())
                {
                    // The label tells the user whether a restart will follow. It uses the same
                    // registry check that decides below whether the framework installer runs.
                    _parentVM.ViewModelProgressbarDataObject.ProgressbarText = TryFindResource("String_ProgressLabel_State4", string.Empty);
                }
                else
                {
                    _parentVM.ViewModelProgressbarDataObject.ProgressbarText = TryFindResource("String_ProgressLabel_State4Restart", string.Empty);
                }

                Thread.Sleep(2000);

                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UpdateProgressbar(90, 95);
                //==============================
                // 90% - 99%
                //==============================
                // Shortcuts
                CreateShortcuts();

                // The framework installer is extracted and run synchronously. Its failures are
                // only logged, so the install still reaches 100.
                if (!IsNetFramework48Installed())
                {
                    ExtractAndRunFrameworkExe(_netInstallerResource);
                }

                UpdateProgressbar(95, 100);
                //==============================
                // 100% - 100%
                //==============================
                // 100%
                _bgWorker.ReportProgress(100);
                // 100 is reported on its own because UpdateProgressbar stops one below its end
                // value.
                Thread.Sleep(50);

                LogManager.LogInfo("InstallSoftware 100% END");
            }
            catch (Exception ex)
            {
                LogManager.LogError("InstallSoftwareFull: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates six shortcuts: one on the desktop, three in the start menu (program, online
        /// help, uninstaller), an uninstaller link in the install folder, and an autostart entry in
        /// the startup location. All are built from the current install and uninstall folders, so
        /// those must be final before this runs.
        /// </summary>
        private void CreateShortcuts()
        {
            string programFileName = Path.Combine(Utility.InstallFolder, AppConstant.FilenameExeStarter);
            string uninstallFileName = Path.Combine(Utility.UninstallFolder, AppConstant.FilenameExeUninstaller);
            string startMenuFolder = LinkManager.StartMenuSync;

            // SHORTCUT: Desktop
            LinkManager.CreateShortcut(
                LinkManager.PublicDesktop,
                AppConstant.LNK_DESKTOP,
                AppConstant.LNK_DESCRIPTION_DESKTOP,
                programFileName,
                programFileName,
                AppConstant.LNK_PARAM_DESKTOP,
                0);

            // SHORTCUT: Start menu - DalveDex
            LinkManager.CreateShortcut(
                startMenuFolder,
                AppConstant.LNK_STARTMENU_SYNC,
                AppConstant.LNK_DESCRIPTION_STARTMENU_SYNC,
                programFileName,
                programFileName,
                AppConstant.LNK_PARAM_STARTMENU,
                0);

            // SHORTCUT: Start menu - DalveDex Hilfe
            LinkManager.CreateShortcut(
                startMenuFolder,
                AppConstant.LNK_STARTMENU_HELP,
                AppConstant.LNK_DESCRIPTION_STARTMENU_HELP,
                programFileName,
                AppConstant.URL_ONLINEHELP,
                string.Empty,
                2);

            // SHORTCUT: Start menu - DalveDex entfernen
            LinkManager.CreateShortcut(
                startMenuFolder,
                AppConstant.LNK_STARTMENU_UNINSTALL_STARTMENU,
                AppConstant.LNK_DESCRIPTION_STARTMENU_UNINSTALL,
                programFileName,
                uninstallFileName,
                string.Empty,
                1);

            // SHORTCUT: Program folder - DalveDex entfernen
            LinkManager.CreateShortcut(
                Utility.InstallFolder,
                AppConstant.LNK_STARTMENU_UNINSTALL_PROGRAMFOLDER,
                AppConstant.LNK_DESCRIPTION_STARTMENU_UNINSTALL,
                programFileName,
                uninstallFileName,
                string.Empty,
                1);

            // SHORTCUT: Autostart
            LinkManager.CreateShortcut(
                LinkManager.GetStartupLocation(),
                AppConstant.LNK_AUTOSTART,
                AppConstant.LNK_DESCRIPTION_AUTOSTART,
                programFileName,
                programFileName,
                AppConstant.LNK_PARAM_AUTOSTART,
                0);
        }

        /// <summary>
        /// Update sequence for an existing installation. Unlike the full install it probes the
        /// folder first, removes the old files and registry entries, and registers before
        /// unpacking. It marks the update finished only when the update package XML exists, and
        /// rethrows exceptions so the failure view is shown.
        /// </summary>
        private void InstallSoftwarePartial()
        {
            try
            {
                //==============================
                // 0% - 5%
                //==============================
                UpdateProgressbar(0, 5);
                // During an update, the folder is probed or created first. Access problems raise a
                // dialog and stop the update.
                CreateInstallDirectory();
                LogManager.LogInfo("Start Update");

                _parentVM.ViewModelProgressbarDataObject.ProgressbarText =
                    TryFindResource("String_ProgressLabel_State2", string.Empty);


                UpdateProgressbar(5, 10);
                //==============================
                // 5% - 10%
                //==============================
                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                // The old program files and registry entries are removed before new ones are
                // registered and unpacked.
                UninstallSoftwarePartial();
                RegistryActual.DeleteFromRegistry();

                UpdateProgressbar(10, 20);
                //==============================
                // 10% - 20%
                //==============================
                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                // Removes the old uninstaller from the uninstall location read from the registry
                // before the new one is unpacked.
                string filePath = Path.Combine(uninstallLocation, AppConstant.FilenameExeUninstaller);

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                UpdateProgressbar(20, 25);
                //==============================
                // 20% - 25%
                //==============================
                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                // Registration comes before unpacking here, the reverse of the order in the full
                // install.
                RegistryActual.RegisterSoftware(Utility.InstallFolder, Utility.UninstallFolder);

                //==============================
                // 25% - 30%
                //==============================
                UpdateProgressbar(25, 30);

                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UnpackResourcePartial();

                UpdateProgressbar(30, 40);
                //==============================
                // 30% - 40%
                //==============================
                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                FirewallSettings();

                UpdateProgressbar(40, 50);
                //==============================
                // 40% - 50%
                //==============================
                UpdateProgressbar(70, 80);

                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                UpdateProgressbar(80, 90);
                //==============================
                // 80% - 90%
                //==============================
                while (_holdInstall)
                {
                    Thread.Sleep(50);
                }

                CreateShortcuts();

                if (!IsNetFramework48Installed())
                {
                    ExtractAndRunFrameworkExe(_netInstallerResource);
                }

                UpdateProgressbar(90, 100);

                //==============================
                // 90% - 100%
                //==============================
                // 100%
                _bgWorker.ReportProgress(100);

                // ========================================
                // Update the XML
                // ========================================
                if (File.Exists(UpdateManager.UpdatePackageFilePath_xml))
                {
                    // IsUpdateFinished is set here only when the package XML file exists; the
                    // forward button in the progress view sets it without that check.
                    LogManager.LogInfo("Write XML Attribute: Update is finished.");
                    // Now, Update is finished
                    UpdateManager.IsUpdateFinished = true;
                }

                LogManager.LogInfo("End Update");
            }
            catch (Exception ex)
            {
                LogManager.LogError("InstallSoftwarePartial: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Wraps the uninstall in progress reporting. Exceptions are logged and not rethrown, so
        /// the worker completes without an error and the completion handler shuts the application
        /// down.
        /// </summary>
        private void UninstallSoftwareWithWorker()
        {
            try
            {
                UpdateProgressbar(0, 10);

                UninstallSoftwareWithoutWorker();

                UpdateProgressbar(10, 100);
                _bgWorker.ReportProgress(100);
            }
            catch (Exception ex)
            {
                LogManager.LogError("UninstallSoftwareWithWorker: " + ex.Message);
            }
        }

        private void UninstallSoftwareWithoutWorker()
        {
            try
            {
                // Running processes are stopped first so their files can be deleted. The install
                // folder is deleted twice, before and after the uninstaller file, and the desktop
                // is refreshed so removed shortcuts disappear.
                StopApplication();
                DeleteShortcuts();
                RegistryActual.DeleteFromRegistry();
                DeleteFilesAndFolder(Utility.InstallFolder);
                ShellManager.RefreshDesktop();
                Utility.DeleteFile(Path.Combine(uninstallLocation, AppConstant.FilenameExeUninstaller));
                DeleteFilesAndFolder(Utility.InstallFolder);
            }
            catch (Exception ex)
            {
                LogManager.LogError("UninstallSoftwareWithoutWorker(): " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the previous install without touching shortcuts: it stops processes, removes
        /// registry entries, deletes files in the install folder and its x64 and x86 subfolders,
        /// and deletes the old uninstaller.
        /// </summary>
        private void UninstallSoftwarePartial()
        {
            StopApplication();
            RegistryActual.DeleteFromRegistry();
            Utility.DeleteFiles(Utility.InstallFolder);
            Utility.DeleteFiles(Path.Combine(Utility.InstallFolder, "x64"));
            Utility.DeleteFiles(Path.Combine(Utility.InstallFolder, "x86"));
            Utility.DeleteFile(Path.Combine(uninstallLocation, AppConstant.FilenameExeUninstaller));
        }

        /// <summary>
        /// Stops processes named after entries 0 and 6 of ProductNames and after the starter, main
        /// and tool executables, so ProductNames must hold at least seven entries.
        /// </summary>
        private static void StopApplication()
        {
            Utility.StopProcess(AppConstant.ProductNames[0]);
            Utility.StopProcess(Path.GetFileNameWithoutExtension(AppConstant.FilenameExeStarter));
            Utility.StopProcess(Path.GetFileNameWithoutExtension(AppConstant.FilenameExe));
            Utility.StopProcess(AppConstant.ProductNames[6]);
            Utility.StopProcess(Path.GetFileNameWithoutExtension(AppConstant.FilenameExeTool));
        }

        private static void FirewallSettings()
        {
            try
            {
                // Builds a netsh call that adds an inbound allow rule named FirewallRule for
                // FilenameOldExe in the install folder; the program path is quoted so spaces in it
                // are kept.
                string arguments = "advfirewall firewall add rule name=\"" + AppConstant.FirewallRule + "\" dir=in program=\"" + Path.Combine(Utility.InstallFolder, AppConstant.FilenameOldExe) + "\" action=allow";
                LogManager.LogInfo("FirewallSettings INPUT || " + arguments);
                using Process process = new Process();
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = "netsh.exe";
                process.StartInfo.Arguments = arguments;
                process.StartInfo.UseShellExecute = false;
                process.Start();
                // Waits for netsh to finish. Errors while starting it are only logged, so the
                // install continues without the rule.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                LogManager.LogError("FirewallSettings: " + ex.Message);
            }
        }

        /// <summary>
        /// Null or empty paths are ignored. Files are deleted first, then the folder is prepared
        /// and removed with its subfolders, and finally its parent is passed to CleanPath.
        /// </summary>
        private static void DeleteFilesAndFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            Utility.DeleteFiles(path);
            try
            {
                SecurityManager.PrepareFolder(path);
                Utility.DeleteDirectory(path, true);
                LogManager.CleanPath(Path.GetDirectoryName(path));
            }
            catch (Exception ex)
            {
                LogManager.LogError("DeleteFilesAndFolder: " + path + "   " + ex.Message);
            }
        }

        private static void DeleteShortcuts()
        {
            LinkManager.DeleteShortcutsSetupTypeFull();
        }

        // http://msdn.microsoft.com/en-us/library/w814z53b%28v=vs.80%29.aspx
        private void WriteToLoaderExit1(string param)
        {
            // Hands over to the starter: writes a command line into the loader file in the current
            // directory and ends the process with exit code 1. If writing fails, the process ends
            // with exit code 0 instead, so no caller continues after this call.
            try
            {
                string loaderFilePath = Path.Combine(Environment.CurrentDirectory, AppConstant.FILENAME_LOADER_README);
                string starterPath = Path.Combine(Utility.InstallFolder, AppConstant.FilenameExeStarter);
                // Example: install folder C:\App, starter S.exe and parameter /p give the text
                // "C:\App\S.exe" /p, with the path in quotes so spaces survive.
                string commandLine = "\"" + starterPath + "\" " + param;

                // FileMode.Create replaces an older loader file, and Encoding.Default writes the
                // text in the system's default encoding.
                using (var fileStream = new StreamWriter(File.Open(loaderFilePath, FileMode.Create), Encoding.Default))
                {
                    fileStream.Write(commandLine);
                }
                LogManager.LogInfo("WriteToLoaderExit1: " + commandLine);
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                LogManager.LogError("WriteToLoaderExit1: " + ex.Message);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Accepts a path whose root exists as a directory: C:\Data passes when drive C exists,
        /// while null, a relative path with an empty root, or a malformed path fails.
        /// </summary>
        private static bool IsValidDir(string path)
        {
            try
            {
                string driveLetter = string.Empty;
                try
                {
                    if (path != null)
                    {
                        driveLetter = Path.GetPathRoot(path);
                    }
                }
                catch
                {
                    driveLetter = string.Empty;
                }

                return !String.IsNullOrEmpty(driveLetter) && Directory.Exists(driveLetter);
            }
            catch (Exception ex)
            {
                LogManager.LogError("ValidDir: " + ex.Message);
            }
            return false;
        }

        private static string TryFindResource(string resourceKey, string strDefault)
        {
            // Recherche im aktuellen Thema
            try
            {
                // A missing key makes FindResource throw, and the method then returns strDefault;
                // a resource that exists but is not a string yields null instead.
                return Application.Current.FindResource(resourceKey) as string;
            }
            catch
            {
            }
            return strDefault;
        }

        private static bool IsPimApplicationAvailable()
        {
            // Check PIM Applications at least one version of the applications must be installed
            PluginHelper.CheckVersionOutlook();
            // The plugin helper's version check must run first because the result is read from a
            // property that the check fills; any known version counts as available.
            return PluginHelper.CurrentVersionOutlook != OutlookVersion.Unknown;
        }

        private static void SpecifyInstallActionByArgument(out bool exitSetup)
        {
            exitSetup = false;
            // args[0] is the executable path, so the switch is args[1], compared without regard to
            // case, and an optional folder follows in args[2]. Unknown switches change nothing.
            string[] args = Environment.GetCommandLineArgs();

            // If user start setup directly not by UpdateManager
            if (args.Length <= 1)
            {
                return;
            }

            switch (args[1].ToUpperInvariant())
            {
                case "/F":
                case "/T":
                case "/U":
                case "/I":
                    // /F, /T, /U and /I all select an install with the progress view; CanInstall
                    // then runs DoInstallation, which sets the view to Intro.
                    _currentSetupView = SetupView.Progressbar;
                    _currentInstallOption = InstallOption.Install;
                    if (args.Length > 2)
                    {
                        // A folder whose root does not exist is ignored, and the folder from the
                        // registry is kept. An accepted folder is created at once if it is missing
                        // and is used as given, without PathAddFoldername.
                        Utility.InstallFolder = IsValidDir(args[2]) ? args[2] : Utility.InstallFolder;
                        if (!Directory.Exists(Utility.InstallFolder))
                        {
                            Directory.CreateDirectory(Utility.InstallFolder);
                        }
                    }
                    break;
                case "/D":
                    _currentSetupView = SetupView.Progressbar;
                    _currentInstallOption = InstallOption.Uninstall;
                    // Uninstall with no known installed version sets exitSetup, and CanInstall
                    // then shuts down without showing any view.
                    if (currentInstalledVersionStatus == SoftwareVersion.Unknown)
                    {
                        exitSetup = true;
                    }
                    break;
            }
        }

        private void CannotInstall()
        {
            _currentSetupView = SetupView.CannotInstall;
            SetLayout(_currentSetupView);
        }

        /// <summary>
        /// Decides the setup mode after the PIM check has passed. Registry values fill the version,
        /// the install folder and uninstallLocation, command-line switches may change the option,
        /// and the switch on _currentInstallOption then starts the wizard, the update or the
        /// uninstall.
        /// </summary>
        private void CanInstall()
        {
            Utility.UserDataFolder = LinkManager.GetLocationUserData();
            userDataLocation = Utility.UserDataFolder;
            LogManager.LogInfo("CanInstall()  userDataLocation: " + userDataLocation);

            string currentInstallFolder;

            // Specify target uninstall folder
            RegistryActual.ReadSoftwareVersionHklm(out _currentInstalledVersion, out currentInstallFolder, out uninstallLocation);
            // The folder of an existing installation becomes the default shown in the intro view.
            Utility.InstallFolder = currentInstallFolder;

            // Specify current installed version
            currentInstalledVersionStatus = Utility.VersionStatus(_currentInstalledVersion);

            // Specify install option by argument from UpdateManager
            if (Environment.GetCommandLineArgs().Length > 1)
            {
                bool exit;
                SpecifyInstallActionByArgument(out exit);
                if (exit)
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
            }

            // Specify install option
            switch (_currentInstallOption)
            {
                // Install only shows the intro; the work starts later from the agreement view
                // through StartInstallSoftware.
                case InstallOption.Install:
                    DoInstallation();
                    break;
                case InstallOption.Update:
                    DoUpdate();
                    break;
                case InstallOption.Uninstall:
                    DoUninstallation();
                    break;
            }
        }

        private void DoInstallation()
        {
            _currentInstallOption = InstallOption.Install;
            _currentSetupView = SetupView.Intro;
            SetLayout(_currentSetupView);
        }

        /// <summary>
        /// Draws the view the /D switch chose, the progress view, and starts the worker, whose
        /// DoWork runs the uninstall without a task check.
        /// </summary>
        private void DoUninstallation()
        {
            SetLayout(_currentSetupView);
            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Legacy versions get the warning view, Old and Actual start the update worker at once
        /// with Task.UpdateSoftware, and any other status ends the setup.
        /// </summary>
        private void DoUpdate()
        {
            switch (currentInstalledVersionStatus)
            {
                case SoftwareVersion.Legacy:
                    _currentInstallOption = InstallOption.Update;
                    _currentSetupView = SetupView.UpdateLegacyWarning;
                    SetLayout(_currentSetupView);
                    break;
                case SoftwareVersion.Old:
                case SoftwareVersion.Actual:
                    _currentInstallOption = InstallOption.Update;
                    _currentSetupView = SetupView.Progressbar;
                    _currentTask = Task.UpdateSoftware;
                    SetLayout(_currentSetupView);
                    _bgWorker.RunWorkerAsync();

                    break;
                default:
                    System.Windows.Application.Current.Shutdown();
                    break;
            }
        }

        /// <summary>
        /// Writes the embedded framework installer into the current directory under szName, runs it
        /// with a hidden window and fixed arguments, waits for it and deletes the file. Errors are
        /// only logged, so a failed framework install does not stop the caller.
        /// </summary>
        public void ExtractAndRunFrameworkExe(string szName)
        {
            try
            {
                string path = Path.Combine(Directory.GetCurrentDirectory(), szName);

                // File.Delete removes a leftover copy and does nothing when the file is absent, so
                // the CreateNew mode below does not fail on an existing file.
                File.Delete(path);

                using (var fs = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                {
                    byte[] byteResource = Setup.Properties.Resources.GetFrameworkExe();
                    fs.Write(byteResource, 0, byteResource.Length);
                }

                var pInfo = new ProcessStartInfo();
                pInfo.Arguments = "/a /q";
                pInfo.CreateNoWindow = true;
                pInfo.WindowStyle = ProcessWindowStyle.Hidden;
                pInfo.FileName = path;
                using (var ip = Process.Start(pInfo))
                {
                    // The installer file is deleted only after the process has exited, because a
                    // running executable cannot be deleted.
                    ip.WaitForExit();
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("Extracting and installing .NET Framework 4.8 failed : " + ex.Message);
            }
        }

        /// <summary>
        /// Decides what a close request does. In install mode, the intro, agreement and
        /// install-progress views ask for confirmation in a lightbox, the success view hands over
        /// or exits, and other views quit. Update quits. For uninstall, bQuit is set but the method
        /// returns before acting on it, so closing during an uninstall has no effect.
        /// </summary>
        private void TryCloseApplication()
        {
            _bExit = true;

            bool bQuit = false;
            try
            {
                if (_currentInstallOption == InstallOption.Install)
                {
                    switch (_currentSetupView)
                    {
                        // Without a PIM application the setup quits without asking.
                        case SetupView.Intro:
                            if (IsPimApplicationAvailable())
                            {
                                LightBoxCancel();
                            }
                            else
                            {
                                bQuit = true;
                            }
                            break;
                        case SetupView.Agreement:
                            LightBoxCancel();
                            break;
                        case SetupView.InstallSuccess:
                            if (_currentTask == Task.InstallSoftware && !_bExit)
                            {
                                WriteToLoaderExit1(AppConstant.PARAM_START_INSTALLED);
                            }
                            else
                            {
                                LogManager.LogInfo("Exit(0)");
                                Environment.Exit(0);
                            }
                            break;
                        case SetupView.Progressbar:
                            if (_currentTask == Task.InstallSoftware)
                            {
                                // The flag pauses the worker at its next checkpoint before the
                                // confirmation appears; choosing to end exits the process from the
                                // lightbox callback.
                                _holdInstall = true;
                                LightBoxCancel();
                            }
                            break;
                        default:
                            bQuit = true;
                            break;
                    }
                }
                else
                {
                    bQuit = true;
                }

                if (_currentInstallOption == InstallOption.Uninstall)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("ButtonBackward_Click : " + ex.Message);
                // Any error while deciding falls back to shutting the application down.
                bQuit = true;
            }

            if (bQuit)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        // ------------------------------------------------------------------
        #region IModalService Members - Funktionen die in LightBoxes verwendet werden

        // -------------------------------------------------------------------

        void IModalService.OpenViewDialog(UserControl userControl, BackNavigationEventHandler backNavHandler)
        {
            // Disables every element of the main content so only the lightbox takes input, then
            // replaces the lightbox content with the given control. The handler is pushed even
            // when null, so ReturnDialogResult pops one entry per dialog.
            foreach (var ch in GridRootContent.Children)
            {
                var control = ch as UIElement;
                control.IsEnabled = false;
            }

            GridLightBox.Visibility = Visibility.Visible;
            StackPanelLightBox.Children.Clear();
            StackPanelLightBox.Children.Add(userControl);
            _backFunctions.Push(backNavHandler);
        }


        void IModalService.ReturnDialogResult(bool dialogReturnValue, bool cancel, bool exitApplication)
        {
            // Reverses OpenViewDialog: it clears and hides the lightbox and re-enables the main
            // elements before the callback runs, so the callback can open a new lightbox.
            StackPanelLightBox.Children.Clear();
            GridLightBox.Visibility = Visibility.Collapsed;

            foreach (var ch in GridRootContent.Children)
            {
                var control = ch as UIElement;
                control.IsEnabled = true;
            }

            // An empty stack, as when no dialog was opened through this service, only restores the
            // UI.
            if (_backFunctions.Count <= 0)
            {
                return;
            }

            var back = _backFunctions.Pop();

            // A null handler, as passed by the OK-only lightboxes, means the dialog result is
            // ignored.
            if (back != null)
            {
                back(dialogReturnValue, cancel, exitApplication);
            }
        }

        // -------------------------------------------------------------------

        private static void DisplayViewLightBox(BackNavigationEventHandler handler)
        {
            try
            {
                // Goes through the globally registered modal service with a new ViewLightBox; the
                // texts it shows come from the shared ViewModelLightBoxDataObject set just before.
                GlobalServices.ModalService.OpenViewDialog(new ViewLightBox(), handler);
            }
            catch (Exception ex)
            {
                LogManager.LogError("DisplayViewLightBox: " + ex.Message);
            }
        }

        /// <summary>
        /// Hides all lightbox buttons, so each LightBox method starts with none visible and turns
        /// on only its own.
        /// </summary>
        private void CollapseButtons()
        {
            _parentVM.ViewModelLightBoxDataObject.ButtonCancelVisibility = Visibility.Collapsed;
            _parentVM.ViewModelLightBoxDataObject.ButtonCancelVisibility = Visibility.Collapsed;
            _parentVM.ViewModelLightBoxDataObject.ButtonConfirmVisibility = Visibility.Collapsed;
            _parentVM.ViewModelLightBoxDataObject.ButtonContinueVisibility = Visibility.Collapsed;
            _parentVM.ViewModelLightBoxDataObject.ButtonContinueVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Asks whether to abort, with a No button and an End button whose parameter is true. Only
        /// a result with exitApplication set has an effect: the worker is asked to cancel if it is
        /// busy, and the process exits at once.
        /// </summary>
        private void LightBoxCancel()
        {
            if (_parentVM.ViewModelLightBoxDataObject != null)
            {
                CollapseButtons();
                _parentVM.ViewModelLightBoxDataObject.ImageSpace = 0;
                _parentVM.ViewModelLightBoxDataObject.ImageVisibility = Visibility.Collapsed;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelWidth = 160;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelText = TryFindResource("String_Button_No", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueWidth = 160;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueText = TryFindResource("String_Button_End", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonCloseParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueParameter = true;
                _parentVM.ViewModelLightBoxDataObject.HeaderMessage = TryFindResource("String_DialogInstallCancel_Header", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine1 = TryFindResource("String_DialogInstallCancel_Line1", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.Line2Visibility = Visibility.Collapsed;
                _parentVM.ViewModelLightBoxDataObject.Line3Visibility = Visibility.Collapsed;
                _parentVM.ViewModelLightBoxDataObject.Line4Visibility = Visibility.Collapsed;
            }
            DisplayViewLightBox((dialogReturn, cancel, exitApplication) =>
            {
                if (exitApplication)
                {
                    if (_bgWorker.IsBusy)
                    {
                        _bgWorker.CancelAsync();
                    }
                    Environment.Exit(0);
                }
            });
        }

        /// <summary>
        /// Reports an unusable install path. A true dialog result runs the folder picker command of
        /// the intro view; cancel resets the intro text to the last stored Utility.InstallFolder.
        /// </summary>
        private void LightBoxInvalidInstallPath()
        {
            if (_parentVM.ViewModelLightBoxDataObject != null)
            {
                CollapseButtons();
                _parentVM.ViewModelLightBoxDataObject.ImageSpace = 60;
                _parentVM.ViewModelLightBoxDataObject.ImageVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelText = TryFindResource("String_Button_WrongPath_Cancel", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueText = TryFindResource("String_Button_WrongPath_Continue", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonCloseParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueParameter = false;
                _parentVM.ViewModelLightBoxDataObject.HeaderMessage = TryFindResource("String_DialogWrongPath_Header", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine1 = TryFindResource("String_DialogWrongPath_Line1", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine2 = TryFindResource("String_DialogWrongPath_Line2", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.Line3Visibility = Visibility.Collapsed;
                _parentVM.ViewModelLightBoxDataObject.Line4Visibility = Visibility.Collapsed;
            }

            DisplayViewLightBox(
                (dialogResult, cancel, exitApplication) =>
                {
                    if (dialogResult)
                    {
                        _parentVM.ViewModelIntroDataObject.OpenDialogCommand.Execute(null);
                    }

                    if (cancel)
                    {
                        _parentVM.ViewModelIntroDataObject.InstallLocationText = Utility.InstallFolder;
                    }
                });
        }

        /// <summary>
        /// Shown from CreateInstallDirectory, on the UI thread, when access is denied to the
        /// install folder. It has only an OK button and no callback.
        /// </summary>
        private void LightBoxAccessDenied()
        {
            if (_parentVM.ViewModelLightBoxDataObject != null)
            {
                CollapseButtons();
                _parentVM.ViewModelLightBoxDataObject.ImageSpace = 60;
                _parentVM.ViewModelLightBoxDataObject.ImageVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmText = TryFindResource("String_Button_OK", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonCloseParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueParameter = false;
                _parentVM.ViewModelLightBoxDataObject.HeaderMessage = TryFindResource("String_DialogAccessDenied_Header", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine1 = TryFindResource("String_DialogAccessDenied_Line1", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine2 = TryFindResource("String_DialogAccessDenied_Line2", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.Line3Visibility = Visibility.Collapsed;
                _parentVM.ViewModelLightBoxDataObject.Line4Visibility = Visibility.Collapsed;
            }
            DisplayViewLightBox(null);
        }

        /// <summary>
        /// Shown by ValidateInstallPath when the chosen drive lacks the required space. It has OK
        /// only and no callback, so the wizard stays on Intro.
        /// </summary>
        private void LightBoxNotEnoughFreeSpace()
        {
            if (_parentVM.ViewModelLightBoxDataObject != null)
            {
                CollapseButtons();
                _parentVM.ViewModelLightBoxDataObject.ImageSpace = 60;
                _parentVM.ViewModelLightBoxDataObject.ImageVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmText = TryFindResource("String_Button_OK", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonCloseParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueParameter = false;
                _parentVM.ViewModelLightBoxDataObject.HeaderMessage = TryFindResource("String_DialogNotEnoughFreeSpace_Header", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine1 = TryFindResource("String_DialogNotEnoughFreeSpace_Line1", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine2 = TryFindResource("String_DialogNotEnoughFreeSpace_Line2", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine3 = TryFindResource("String_DialogNotEnoughFreeSpace_Line3", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.Line4Visibility = Visibility.Collapsed;
            }
            DisplayViewLightBox(null);
        }

        /// <summary>
        /// Shown when forward is pressed without accepting the license; OK only, with no callback.
        /// </summary>
        private void LightBoxAgreement()
        {
            if (_parentVM.ViewModelLightBoxDataObject != null)
            {
                CollapseButtons();
                _parentVM.ViewModelLightBoxDataObject.ImageSpace = 0;
                _parentVM.ViewModelLightBoxDataObject.ImageVisibility = Visibility.Collapsed;
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmText = TryFindResource("String_Button_OK", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonCloseParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueParameter = false;
                _parentVM.ViewModelLightBoxDataObject.HeaderMessage = TryFindResource("String_DialogAgreement_Header", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine1 = TryFindResource("String_DialogAgreement_Line1", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine2 = TryFindResource("String_DialogAgreement_Line2", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.Line3Visibility = Visibility.Collapsed;
                _parentVM.ViewModelLightBoxDataObject.Line4Visibility = Visibility.Collapsed;
            }
            DisplayViewLightBox(null);
        }

        /// <summary>
        /// Asks the user to remove an older version, with cancel and continue buttons of width 210.
        /// Its callback exits on exitApplication; otherwise it reads the registry again and starts
        /// the install only when no legacy version remains.
        /// </summary>
        private void LightBoxOldVersionFound()
        {
            if (_parentVM.ViewModelLightBoxDataObject != null)
            {
                CollapseButtons();
                _parentVM.ViewModelLightBoxDataObject.ImageSpace = 60;
                _parentVM.ViewModelLightBoxDataObject.ImageVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelWidth = 210;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelText = TryFindResource("String_Button_Remove_Old_Cancel", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueWidth = 210;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueText = TryFindResource("String_Button_Remove_Old_Continue", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueVisibility = Visibility.Visible;
                _parentVM.ViewModelLightBoxDataObject.ButtonCloseParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonCancelParameter = true;
                _parentVM.ViewModelLightBoxDataObject.ButtonConfirmParameter = false;
                _parentVM.ViewModelLightBoxDataObject.ButtonContinueParameter = false;
                _parentVM.ViewModelLightBoxDataObject.HeaderMessage = TryFindResource("String_Dialog_Remove_Old_Header", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine1 = TryFindResource("String_Remove_Old_Line1", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine2 = TryFindResource("String_Remove_Old_Line2", string.Empty);
                _parentVM.ViewModelLightBoxDataObject.DetailLine3 = string.Empty;
                _parentVM.ViewModelLightBoxDataObject.DetailLine4 = TryFindResource("String_Remove_Old_Line4", string.Empty);
            }
            DisplayViewLightBox(
                (dialogResult, cancel, exitApplication) =>
                {
                    if (exitApplication)
                    {
                        Environment.Exit(0);
                    }

                    if (!CheckOldVersionInstalled())
                    {
                        StartInstallSoftware();
                    }
                });
        }

        private bool IsNetFramework48Installed()
        {
            // Opens the 32-bit registry view of HKLM; a missing key or a missing Release value
            // counts as not installed.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    // Release is cast to int, the type a DWORD value comes back as, and any value
                    // of 528040 or above counts as installed.
                    if ((int)ndpKey.GetValue("Release") >= 528040)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
        }

        private bool CheckOldVersionInstalled()
        {
            string version;
            string installFolder;
            string uninstallFolder;

            // The registry is read again on each call, so a legacy version removed while the
            // wizard is open is noticed at the next check; only the version output is used.
            RegistryActual.ReadSoftwareVersionHklm(out version, out installFolder, out uninstallFolder);
            return Utility.VersionStatus(version) == SoftwareVersion.Legacy;
        }

        private static void DeleteUninstallFile()
        {

            string[] uninstallSuffixes = {"_Uninstall", "Uninstall"};
            try
            {
                foreach (string uninstallSuffix in uninstallSuffixes)
                {
                    foreach (string productName in AppConstant.ProductNames)
                    {
                        // Builds uninstaller names from every product name and both suffixes; a
                        // name P gives P_Uninstall.exe and PUninstall.exe in uninstallLocation. A
                        // single failing delete stops the remaining names, and the error is only
                        // logged.
                        string filePath = Path.Combine(uninstallLocation, (productName + uninstallSuffix + ".exe"));

                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("DeleteUninstallFile: " + ex.Message);
            }
        }

        #endregion
    }
}
