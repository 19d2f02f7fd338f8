namespace DalveDex.Update
{
    /// <summary>
    /// DownloadNewVersion returns a string for the downloaded version.
    /// </summary>
    public interface IUpdater
    {
        bool CheckForNewVersion();

        string DownloadNewVersion();
    }
}
