namespace Setup.ControlService.CoreViewModel
{
    /// <summary>
    /// Base of the view models of the setup's pages and dialogs.
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase
    {
    }
}
