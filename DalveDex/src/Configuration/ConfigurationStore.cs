/*
 * Saves a Configuration as a small XML file named configuration.xml in a given directory and reads
 * it back. Store writes one child element per setting and adds the three optional values only when
 * they are Some. Load finds the elements by name, parses them, and returns None only when the file
 * doesn't exist. Timestamps use the round-trip "o" format on write and RoundtripKind on read, so a
 * DateTime's Kind comes back as it was.
 */
using System;
using System.IO;
using System.Globalization;
using System.Xml.Linq;
using NLog;
using ZenleRo.Functional;

namespace DalveDex.Configuration
{
    public class ConfigurationStore : IConfigurationStore
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This is a relative name. GetConfigurationFile joins it to the constructor's directory,
        /// so a directory named dir gives dir\configuration.xml.
        /// </summary>
        private const string ConfigurationFile = "configuration.xml";
        private const string SynchronizeCalendarXmlName = "SynchronizeCalendar";
        private const string SynchronizeContactsXmlName = "SynchronizeContacts";
        private const string ClientIdXmlName = "ClientId";
        private const string FirstStartXmlName = "FirstStart";
        private const string SyncIntervalXmlName = "SyncInterval";
        private const string LastCalendarSyncXmlName = "LastCalendarSync";
        private const string LastContactSyncXmlName = "LastContactSync";
        private const string CalendarSyncBlackoutWorkaroundApplied = "CalendarSyncBlackoutWorkaroundApplied";

        private readonly string _directory;

        private string GetConfigurationFile()
        {
            return Path.Combine(_directory, ConfigurationFile);
        }

        /// <summary>
        /// Only null is rejected here. The directory isn't checked for existence, so a missing
        /// folder first shows up as an exception from Save.
        /// </summary>
        public ConfigurationStore(string directory)
        {
            if(directory == null)
            {
                throw new ArgumentNullException("directory");
            }
            _directory = directory;
        }

        public void Store(Configuration configuration)
        {
            if(configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            var configurationXml = new XElement("Configuration");
            // XElement writes bools and ints in XmlConvert form, for example true and 15.
            // bool.Parse and int.Parse in Load read these back.
            configurationXml.Add(new XElement(SynchronizeCalendarXmlName, configuration.SynchronizeCalendar));
            configurationXml.Add(new XElement(SynchronizeContactsXmlName, configuration.SynchronizeContacts));
            configurationXml.Add(new XElement(ClientIdXmlName, configuration.ClientId));
            configurationXml.Add(new XElement(FirstStartXmlName, configuration.FirstStart));
            configurationXml.Add(new XElement(SyncIntervalXmlName, configuration.SyncInterval));
            // An optional value is written only when present. An absent element is how Load
            // recognises None.
            if(configuration.LastCalendarSync.IsSome)
            {
                // The "o" format keeps fractional seconds and the Kind marker (a trailing Z for
                // Utc, an offset for Local). DateTimeStyles.RoundtripKind in LoadLastSync uses
                // that marker to restore the Kind.
                configurationXml.Add(new XElement(LastCalendarSyncXmlName, configuration.LastCalendarSync.Value.ToString("o")));
            }
            if(configuration.LastContactSync.IsSome)
            {
                configurationXml.Add(new XElement(LastContactSyncXmlName, configuration.LastContactSync.Value.ToString("o")));
            }
            if(configuration.CalendarSyncBlackoutWorkaroundApplied.IsSome)
            {
                configurationXml.Add(new XElement(CalendarSyncBlackoutWorkaroundApplied, configuration.CalendarSyncBlackoutWorkaroundApplied.Value));
            }
            var configurationFile = GetConfigurationFile();
            Logger.Debug("Writing configuration to {0}", configurationFile);
            // Save rewrites the whole file each time, so the file always holds exactly the last
            // Configuration stored.
            configurationXml.Save(configurationFile);
        }

        public Optional<Configuration> Load()
        {
            var configurationFile = GetConfigurationFile();
            if(File.Exists(configurationFile))
            {
                Logger.Debug("Loading configuration from {0}", configurationFile);
                // Elements are looked up by name, so their order in the file doesn't matter. Store
                // writes calendar before contacts.
                var configurationXml = XElement.Load(configurationFile);
                // These five elements are required. If one is missing, Element returns null and
                // reading Value throws. A value that bool.Parse or int.Parse can't read throws
                // FormatException. Neither case is caught here.
                var synchronizeCalendar = bool.Parse(configurationXml.Element(SynchronizeCalendarXmlName).Value);
                var synchronizeContacts = bool.Parse(configurationXml.Element(SynchronizeContactsXmlName).Value);
                var firstStart = bool.Parse(configurationXml.Element(FirstStartXmlName).Value);
                var clientId = configurationXml.Element(ClientIdXmlName).Value;
                var syncInterval = int.Parse(configurationXml.Element(SyncIntervalXmlName).Value);
                var lastCalendarSync = LoadLastSync(configurationXml.Element(LastCalendarSyncXmlName));
                var lastContactSync = LoadLastSync(configurationXml.Element(LastContactSyncXmlName));
                var calendarSyncBlackoutWorkaroundApplied = LoadBool(configurationXml.Element(CalendarSyncBlackoutWorkaroundApplied));
                // The constructor takes contacts first, so synchronizeContacts goes before
                // synchronizeCalendar even though Store wrote calendar first.
                return Optional.Some(new Configuration(synchronizeContacts, synchronizeCalendar, firstStart, clientId, syncInterval, lastCalendarSync, lastContactSync, calendarSyncBlackoutWorkaroundApplied));
            }
            Logger.Debug("Configuration file {0} doesn't exist", configurationFile);
            return Optional.None<Configuration>();
        }

        /// <summary>
        /// A null element means the value was None when stored. A present element whose text is not
        /// a valid date throws FormatException from DateTime.Parse.
        /// </summary>
        private Optional<DateTime> LoadLastSync(XElement xmlElement)
        {
            if(xmlElement == null)
            {
                return Optional.None<DateTime>();
            }
            return Optional.Some(DateTime.Parse(xmlElement.Value, null, DateTimeStyles.RoundtripKind));
        }

        /// <summary>
        /// A null element becomes None. A present element must hold text that bool.Parse accepts,
        /// which it reads without regard to letter case.
        /// </summary>
        private Optional<bool> LoadBool(XElement xmlElement)
        {
            if (xmlElement == null)
            {
                return Optional.None<bool>();
            }
            return Optional.Some(bool.Parse(xmlElement.Value));
        }
    }
}
