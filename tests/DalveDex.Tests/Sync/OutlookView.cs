using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace DalveDex.Tests.Sync
{
    /// <summary>
    /// Reads and changes the Outlook stand-in as a user would, through <c>dynamic</c> (the interop
    /// types are embedded types that tests can't name).
    /// </summary>
    internal static class OutlookView
    {
        /// <summary>
        /// The top-level folder of that name in any store, or null.
        /// </summary>
        public static dynamic Folder(string name)
        {
            dynamic outlook = new OutlookStandIn();
            foreach (dynamic store in outlook.Session.Stores)
                foreach (dynamic folder in store.GetRootFolder().Folders)
                    if (folder.Name == name)
                        return folder;
            return null;
        }

        /// <summary>
        /// The names of the folders in the calendar group of that name; null when there is no such group.
        /// </summary>
        public static List<string> GroupFolders(string group)
        {
            foreach (dynamic navigationGroup in OutlookStandIn.CalendarModule.NavigationGroups)
                if (navigationGroup.Name == group)
                    return ((IEnumerable<object>)Enumerable.Cast<object>(navigationGroup.NavigationFolders))
                        .Select(f => (string)((dynamic)f).Folder.Name).ToList();
            return null;
        }

        /// <summary>
        /// The items of the top-level folder of that name.
        /// </summary>
        public static List<dynamic> Items(string folder) => Enumerable.ToList(Enumerable.Cast<dynamic>(Folder(folder).Items));

        /// <summary>
        /// Makes a new item in the top-level folder of that name, as a user does in Outlook; the
        /// caller fills it in and saves it. The types are OlItemType's: 1 appointment, 2 contact.
        /// </summary>
        public static dynamic NewItem(string folder, int itemType)
        {
            dynamic outlook = new OutlookStandIn();
            dynamic type = Enum.ToObject(typeof(OutlookStandIn).Assembly.GetType("Microsoft.Office.Interop.Outlook.OlItemType"), itemType);
            return outlook.CreateItem(type).Move(Folder(folder));
        }
    }
}
