/*
 * Shape shared by all sync items: a last-modified time and a settable href.
 */
using System;

namespace DalveDex.Sync.Datatypes
{
    public interface ISyncItem
    {
        DateTime LastModified { get; }
        string Href { get; set; }
    }
}
