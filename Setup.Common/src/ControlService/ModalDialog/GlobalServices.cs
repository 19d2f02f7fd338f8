using System.Windows;

namespace Setup.ControlService.ModalDialog
{
    public static class GlobalServices
    {
        /// <summary>
        /// The application's main window, which hosts the dialogs.
        /// </summary>
        public static IModalService ModalService
        {
            get { return (IModalService)Application.Current.MainWindow; }
        }
    }
}
