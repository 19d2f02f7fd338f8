/*
 * Stores, loads and deletes one set of Credentials; Load returns Optional, so callers must handle
 * an empty store.
 */
using ZenleRo.Functional;

namespace DalveDex.Credential
{
    public interface ICredentialsStore
    {
        void Store(Credentials credentials);
        Optional<Credentials> Load();
        void Delete();
    }
}
