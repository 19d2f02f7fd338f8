using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace DalveDex.Properties
{
    /// <summary>
    /// Keeps the server's name of a calendar on its Outlook folder. Folder properties hold no
    /// values, so the name is kept in the name of a property, like the calendar id.
    /// </summary>
    public static class UserDefinedPropertiesExtension
    {
        private const string CalendarNamePrefix = "DalveDexCalendarName-";

        public static void AddCalendarName(this UserDefinedProperties properties, string calendarName)
        {
            properties.Add(CalendarNamePrefix + calendarName, OlUserPropertyType.olYesNo);
        }

        /// <summary>
        /// Called when the folder's name differs from serverName. Returns false when the stored
        /// name still is serverName, so the user renamed the folder locally. Otherwise the server
        /// renamed the calendar: serverName replaces the stored name and true is returned.
        /// </summary>
        public static bool UpdateCalendarNameChanged(UserDefinedProperties properties, string serverName)
        {
            if (properties.Find(CalendarNamePrefix + serverName) != null)
                return false;

            foreach (var property in properties.Cast<UserDefinedProperty>()
                         .Where(p => p.Name.StartsWith(CalendarNamePrefix)).ToList())
                property.Delete();
            properties.AddCalendarName(serverName);
            return true;
        }
    }
}
