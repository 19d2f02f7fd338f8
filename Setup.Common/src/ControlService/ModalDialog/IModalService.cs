using System.Windows.Controls;

namespace Setup.ControlService.ModalDialog
{
    /// <summary>
    /// Runs when a dialog opened by IModalService.OpenViewDialog is closed.
    /// </summary>
    public delegate void BackNavigationEventHandler(bool dialogReturnValue, bool cancel, bool exitApplication);

    /// <summary>
    /// A window that shows a UserControl as a modal dialog over its own content.
    /// </summary>
    public interface IModalService
    {
        void OpenViewDialog(UserControl userControl, BackNavigationEventHandler backNavHandler);

        void ReturnDialogResult(bool dialogReturnValue, bool cancel, bool exitApplication);
    }
}
