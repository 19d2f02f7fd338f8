namespace DalveDex.Update
{
    /// <summary>
    /// DownloadNewVersion returns the path of the downloaded setup file.
    /// </summary>
    public interface IUpdater
    {
        bool CheckForNewVersion();

        string DownloadNewVersion();
    }
}
