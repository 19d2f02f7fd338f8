/*
 * Persists a Configuration; Load returns Optional so absence needs no null.
 */
using ZenleRo.Functional;

namespace DalveDex.Configuration
{
    public interface IConfigurationStore
    {
        void Store(Configuration configuration);
        Optional<Configuration> Load();
    }
}
