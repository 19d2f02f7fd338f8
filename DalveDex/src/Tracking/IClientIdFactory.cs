/*
 * Create returns a client id as a string.
 */
namespace DalveDex.Tracking
{
    public interface IClientIdFactory
    {
        string Create();
    }
}
