/*
 * Two hooks that mark the start and end of some work, so a view can show progress.
 */
namespace DalveDex
{
    public interface IProgressIndicator
    {
        void OnStart();
        void OnStop();
    }
}
