/*
 * Runs the uninstall wizard, which moves through three views tracked in the static setupView
 * field: Intro, Progressbar and End. Forward in Intro switches to the progress view and starts a
 * BackgroundWorker whose DoWork runs UninstallSoftware. The worker reports fixed percentages that
 * WorkerProgressChanged copies into the progress view model, and WorkerRunWorkerCompleted moves to
 * End, showing failure when the work threw. SetLayout turns each view into texts, widths and
 * visibilities on the ViewModelMainWindow found in the window's resources. The _closeable flag
 * blocks closing while the uninstall runs, and the IModalService members show dialogs in an
 * overlay, keeping a stack of callbacks for their results.
 */
namespace Setup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using Setup.Common;
    using Setup.Common.SystemEnvironment;
    using Setup.Common.Windows;
    using Setup.ControlService.ModalDialog;
    using Setup.Lib;
    using Setup.ViewModel;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IModalService
    {
        public static string UninstallLocation = string.Empty;

        /// <summary>
        /// Static, so the current view outlives any one window instance; it starts at Intro and is
        /// changed only by GoForward and WorkerRunWorkerCompleted.
        /// </summary>
        private static SetupView setupView = SetupView.Intro;

        /// <summary>
        /// Set true when the End layout is applied and again by the exit thread; it is read and
        /// written through RemoveInstallFile.
        /// </summary>
        private static bool removeInstallFile = false;

        private BackgroundWorker worker;
        /// <summary>
        /// Holds one handler per open dialog: OpenViewDialog pushes and ReturnDialogResult pops, so
        /// the two calls must pair, because a return with no open dialog pops an empty stack and
        /// throws InvalidOperationException. A null handler may be pushed; it is skipped when
        /// popped.
        /// </summary>
        private readonly Stack<BackNavigationEventHandler> backFunctions = new Stack<BackNavigationEventHandler>();

        private readonly ViewModelMainWindow parentVM;

        /// <summary>
        /// False only from the step into Progressbar until End, a dialog return or Loaded sets it
        /// back; while it is false, OnClosing cancels every close.
        /// </summary>
        private bool _closeable = true;

        public MainWindow()
        {
            // The log path is set before anything logs. parentVM is read before
            // InitializeUninstaller, because that method calls SetLayout, which writes to the view
            // model. The Resources lookup needs InitializeComponent to have loaded the XAML
            // resources.
            this.InitializeComponent();
            this.InitializeUninstallerFirst();
            // A missing resource, or one of another type, gives null through as; SetLayout then
            // fails on it, and its catch logs the error.
            this.parentVM = this.Resources["ViewModelMainWindowsDataSource"] as ViewModelMainWindow;
            this.DoEventSourceInitialized();
            this.DoEventMouseLeftButtonDown();
            this.InitializeUninstaller();
            this.DoEventLoaded();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (! this._closeable)
            {
                e.Cancel = true;
            }

            // Only a close in the End view starts MarkInstallFileForRemovalAndLogExit, which runs
            // on a new thread while closing goes on.
            if (MainWindow.setupView == SetupView.End)
            {
                new Thread(MarkInstallFileForRemovalAndLogExit).Start();
            }
        }

        private void DoEventSourceInitialized()
        {
            // SourceInitialized is raised once the window handle exists, and the system menu
            // helper works on that handle.
            this.SourceInitialized += (sender, args) =>
            {
                // To hide Minimize, Maximize buttons
                SystemMenuHelper.HideMinimizeAndMaximizeButtons(this);
            };
        }

        private void DoEventMouseLeftButtonDown()
        {
            this.MouseLeftButtonDown += (sender, args) => DragMove();
        }

        private void DoEventLoaded()
        {
            this.Loaded += (sender, args) =>
            {
                // Once loaded, the window may be closed and no longer stays above other windows.
                this._closeable = true;
                this.Topmost = false;
            };
        }

        /// <summary>
        /// Shows a user control as a modal dialog inside the window.
        /// </summary>
        /// <param name="userControl">
        /// User interface UserControl
        /// </param>
        /// <param name="backNavHandler">
        /// backNavHandler parameter
        /// </param>
        void IModalService.OpenViewDialog(UserControl userControl, BackNavigationEventHandler backNavHandler)
        {
            // Hide the owner window (make it appear dim)
            foreach (UIElement childItem in this.GridRootContent.Children)
            {
                // Disables every root child, including the Forward and Backward buttons, until
                // ReturnDialogResult enables them again.
                childItem.IsEnabled = false;
            }

            // Show the dialog (LightBoxControl) inside current window
            this.GridLightBox.Visibility = Visibility.Visible;
            this.StackPanelLightBox.Children.Add(userControl);
            this.backFunctions.Push(backNavHandler);
        }

        void IModalService.ReturnDialogResult(
            bool dialogReturnValue, bool cancel, bool exitApplication)
        {
            // Removes the panel's first child; when one dialog is open, that is the control
            // OpenViewDialog added.
            this.StackPanelLightBox.Children.RemoveAt(0);
            this.GridLightBox.Visibility = Visibility.Collapsed;

            // active for all elements in window after dialog close, include ButtonForward, ButtonBackward
            foreach (UIElement childItem in this.GridRootContent.Children)
            {
                childItem.IsEnabled = true;
            }

            // Closing is allowed again after any dialog returns, whatever view is showing.
            this._closeable = true;

            // The handler is popped before it runs, so a handler that opens another dialog pushes
            // onto a stack that is already up to date.
            BackNavigationEventHandler backFunc = this.backFunctions.Pop();

            if (backFunc != null)
            {
                backFunc(dialogReturnValue, cancel, exitApplication);
            }
        }

        private void ButtonBackwardClick(object sender, RoutedEventArgs e)
        {
            // Backward acts only in Intro, where it is labelled Cancel; the other layouts hide it.
            if (setupView == SetupView.Intro)
            {
                this.Close();
            }
        }

        private void ButtonForwardClick(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (setupView)
                {
                    case SetupView.Intro:
                        // The layout switches to Progressbar before the worker starts. Progressbar
                        // has no case here, because that layout hides and disables Forward.
                        this.GoForward(MainWindow.setupView);
                        this.worker.RunWorkerAsync();
                        break;
                    case SetupView.End:
                        this.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("ButtonForwardClick: " + ex.Message);
            }
        }

        private void InitializeUninstallerFirst()
        {
            LogManager.PathLog = Path.Combine(Path.GetTempPath(), Setup.Common.AppConstant.LogUninstall);
            LogManager.LogInfo("Uninstall");
            if (Common.SystemSecurity.CRestartElevated.IsAdmin())
            {
                LogManager.LogInfo("Run as administarator");
            }

            LogManager.LogInfo("OS: " + SystemManager.CurrentOperatingSystem);
        }

        private void InitializeUninstaller()
        {
            //// path install software
            Utility.InstallFolder = Common.SystemRegistry.RegistryActual.ReadInstallLocationHklm();
            LogManager.LogInfo("*** InstallLocation: " + Utility.InstallFolder);

            this.SetLayout(MainWindow.setupView);
            // BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the thread that
            // called RunWorkerAsync, here the UI thread, so those handlers may touch the view
            // model and the controls.
            this.worker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true
            };

            this.worker.DoWork += this.WorkerDoWork;
            this.worker.ProgressChanged += this.WorkerProgressChanged;
            this.worker.RunWorkerCompleted += this.WorkerRunWorkerCompleted;
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // BackgroundWorker catches any exception that escapes here and hands it to
            // WorkerRunWorkerCompleted as e.Error.
            this.UninstallSoftware();
        }

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.parentVM.ViewModelProgressbarDataObject.FinishedValue = e.ProgressPercentage;
        }

        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                LogManager.LogInfo("Uninstall completed");
                this.worker.CancelAsync();
                // End is shown after both success and failure; on failure, the header and checker
                // that SetLayout has just set are overridden below.
                MainWindow.setupView = SetupView.End;
                this.SetLayout(MainWindow.setupView);
                if (e.Error != null)
                {
                    this.parentVM.HeaderText = TryFindResource("String_UninstallFailed_Header", string.Empty);
                    this.parentVM.ViewModelProgressbarDataObject.CheckerVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("WorkerRunWorkerCompleted: " + ex.Message);
            }
        }

        private void WorkerDoNothing(int begin, int end)
        {
            // Reports each value from begin up to end minus one, 50 ms apart, so (0, 10) reports 0
            // to 9 over about half a second. A pending cancellation returns early without an
            // error, and the caller then goes on to its next step.
            for (int i = begin; i < end; i++)
            {
                if (this.worker.CancellationPending)
                {
                    return;
                }

                this.worker.ReportProgress(i);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Runs on its own thread, started from OnClosing in the End view.
        /// </summary>
        private static void MarkInstallFileForRemovalAndLogExit()
        {
            // for ask permission to remove install file
            MainWindow.RemoveInstallFile = true;
            LogManager.LogInfo("EXIT");
        }

        private void GoForward(SetupView setupView)
        {
            // The parameter hides the static field. End has no case, so calling this in End only
            // redraws the End layout.
            switch (setupView)
            {
                case SetupView.Intro:
                    MainWindow.setupView = SetupView.Progressbar;
                    // Closing stays blocked until the End layout sets the flag back.
                    this._closeable = false;
                    break;
                case SetupView.Progressbar:
                    MainWindow.setupView = SetupView.End;
                    break;
            }

            this.SetLayout(MainWindow.setupView);
        }

        /// <summary>
        /// Intro and Progressbar call this first so that only their own panel shows. End does not
        /// call it, so the progress panel stays visible, with its bar hidden and the checker shown.
        /// </summary>
        private void CollapsedUnusedElement()
        {
            this.parentVM.ViewModelIntroDataObject.Show = Visibility.Collapsed;
            this.parentVM.ViewModelProgressbarDataObject.Show = Visibility.Collapsed;
        }

        private void SetLayout(Common.SetupView setupView)
        {
            try
            {
                switch (setupView)
                {
                    case Common.SetupView.Intro:
                        this.CollapsedUnusedElement();
                        //// header text

                        this.parentVM.HeaderText = TryFindResource("String_UninstallWelcome_Header", string.Empty);

                        //// IntroDataObject
                        this.parentVM.ViewModelIntroDataObject.Show = Visibility.Visible;

                        //// bottom
                        this.parentVM.ButtonBackwardText = TryFindResource("String_Button_Cancel", string.Empty);
                        this.parentVM.ButtonBackwardWidth = 164;
                        this.parentVM.ButtonBackwardVisibility = Visibility.Visible;

                        this.parentVM.ButtonForwardText = TryFindResource("String_Button_StartUninstall", string.Empty);
                        this.parentVM.ButtonForwardWidth = 164;

                        this.ButtonBackward.Focus();
                        break;
                    case Common.SetupView.Progressbar:
                        this.CollapsedUnusedElement();
                        this.parentVM.HeaderText = TryFindResource("String_UninstallRun_Header", string.Empty);

                        //// bottom
                        this.parentVM.ButtonForwardText = TryFindResource("String_Button_Finish", string.Empty);
                        this.parentVM.ButtonForwardWidth = 100;
                        // Forward stays hidden and disabled during the uninstall, so
                        // ButtonForwardClick cannot run in this view.
                        this.parentVM.ButtonForwardVisibility = Visibility.Collapsed;
                        this.parentVM.ButtonForwardIsEnabled = false;

                        this.parentVM.ButtonBackwardVisibility = Visibility.Collapsed;

                        this.parentVM.ViewModelProgressbarDataObject.Show = Visibility.Visible;

                        this.parentVM.SeparatorBottomVisibility = Visibility.Collapsed;

                        break;
                    case SetupView.End:
                        //// header
                        this.parentVM.HeaderText = TryFindResource("String_UninstallEnd_Header", string.Empty);

                        //// bottom
                        this.parentVM.ButtonForwardText = TryFindResource("String_Button_Finish", string.Empty);
                        this.parentVM.ButtonForwardVisibility = Visibility.Visible;
                        this.parentVM.ButtonForwardIsEnabled = true;

                        //// progressbar finish
                        this.parentVM.ViewModelProgressbarDataObject.CheckerVisibility = Visibility.Visible;
                        this.parentVM.ViewModelProgressbarDataObject.ProgressbarVisibility = Visibility.Collapsed;
                        this.parentVM.SeparatorBottomVisibility = Visibility.Visible;

                        // Closing is allowed again so that Finish, or the window's close button,
                        // can end the app.
                        this._closeable = true;

                        MainWindow.removeInstallFile = true;

                        break;
                }
            }
            catch (Exception e)
            {
                LogManager.LogError("SetLayout: " + e.Message);
            }
        }

        /// <summary>
        /// Steps run in a fixed order: stop the app before deleting its files, and delete the
        /// uninstaller file last. Any exception ends all later steps, is logged and passed on to
        /// RunWorkerCompleted, which then shows the end view as failed. Progress
        /// values between steps are fixed percentages, not measured work.
        /// </summary>
        private void UninstallSoftware()
        {
            try
            {
                this.WorkerDoNothing(0, 10);
                this.WorkerDoNothing(10, 20);
                UninstallManager.StopApplication();
                this.WorkerDoNothing(20, 30);
                UninstallManager.DeleteShortcuts();
                this.WorkerDoNothing(30, 40);
                Common.SystemRegistry.RegistryActual.DeleteFromRegistry();
                this.WorkerDoNothing(40, 55);
                this.WorkerDoNothing(55, 65);
                UninstallManager.DeleteApplicationFolder();
                this.WorkerDoNothing(65, 70);
                this.WorkerDoNothing(70, 80);
                UninstallManager.CleanTemp();
                this.WorkerDoNothing(80, 90);
                UninstallManager.DeleteUsersData();
                this.WorkerDoNothing(90, 100);
                ShellManager.RefreshDesktop();
                // Runs only when an install location was read; its parent directory goes to
                // LogManager.CleanPath, so "C:\Apps\Tool" gives "C:\Apps".
                if (! string.IsNullOrEmpty(Utility.InstallFolder))
                {
                    var parentDir = Path.GetDirectoryName(Utility.InstallFolder);
                    LogManager.CleanPath(parentDir);
                }

                UninstallManager.DeleteUninstallerFile();
                // WorkerDoNothing(90, 100) stops at 99, so 100 is reported here once every step
                // has finished.
                this.worker.ReportProgress(100);
            }
            catch (Exception ex)
            {
                LogManager.LogError("UninstallSoftware: " + ex.Message);
                // Rethrowing keeps the exception as e.Error for WorkerRunWorkerCompleted, which
                // then shows the failed header.
                throw;
            }
        }

        private static string TryFindResource(string resourceKey, string strDefault)
        {
            try
            {
                // FindResource throws when the key is missing, which returns the default. A
                // resource that is found but is not a string becomes null through as, not the
                // default.
                return Application.Current.FindResource(resourceKey) as string;
            }
            catch
            {
                // page has been closed, cannot get resource from Application.Current
                return strDefault;
            }
        }

        /// <summary>
        /// Static flag shared with code outside this window; this class writes it but never reads
        /// it.
        /// </summary>
        public static bool RemoveInstallFile
        {
            get { return MainWindow.removeInstallFile; }
            set { MainWindow.removeInstallFile = value; }
        }
    }
}
