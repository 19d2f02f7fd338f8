/*
 * Extension that appends an item to a list only when the item is not null.
 */
using System.Collections.Generic;

namespace DalveDex.Sync.Utils
{
    public static class ListUtils
    {
        public static void AddIfNotNull<T>(this List<T> list, T item) where T : class
        {
            if (item != null)
                list.Add(item);
        }
    }
}
