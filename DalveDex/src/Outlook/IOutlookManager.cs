/*
 * Reports whether Outlook is installed and, as an Optional, its path.
 */
using ZenleRo.Functional;

namespace DalveDex.Outlook
{
    public interface IOutlookManager
    {
        bool OutlookInstalled { get; }
        Optional<string> OutlookPath { get; }
    }
}
