/*
 * Collects drive information for the installer and holds the chosen install folder and its drive
 * root. The constructor first fills the drive collections through DiskSpaceManager and then takes
 * the default folder from Utility.InstallFolder. These two steps share no data, so either can be
 * run again on its own. CreateDataTableDrives builds only the column layout of a drives table and
 * adds no rows. Every method catches and logs its own exceptions, so a failure leaves fields at
 * their previous or initial values and does not stop construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using Setup.Common;
using Setup.Common.DiskSpace;

namespace Setup.Lib
{
    public class InstallerData
    {
        #region CtorAndDtor

        public InstallerData()
        {
            CreateDriveData();
            DefaultSettings();
        }
        #endregion CtorAndDtor

        #region PublicMethods

        /// <summary>
        /// Sets Dir from Utility.InstallFolder and DriveName from that folder's root; for example,
        /// C:\Program Files\App gives the root C:\. When the folder is null or empty, the method
        /// returns early and DriveName keeps its old value, which is null right after construction.
        /// </summary>
        public void DefaultSettings()
        {
            Dir = Utility.InstallFolder;
            if (string.IsNullOrEmpty(Dir)) return;
            DriveName = Path.GetPathRoot(Dir);
        }

        public void CreateDriveData()
        {
            try
            {
                DiskSpaceManager diskSpaceManager = new DiskSpaceManager();

                // The order matters: the PC drive list is computed with the USB list as input, and
                // the dictionary is built from the PC list, so each step needs the one before it.
                // If a step throws, the fields not yet assigned keep their earlier contents, which
                // start as empty collections.
                ListDrivesUSB = diskSpaceManager.GetLogicalUsbDisks();
                ListDrivesPC = diskSpaceManager.GetLogicalPCDisks(ListDrivesUSB);
                DictDrivesPC = diskSpaceManager.CreateDictionaryDrivesPC(ListDrivesPC);
            }
            catch (Exception ex)
            {
                LogManager.LogError("CreateDriveData: " + ex.Message);
            }
        }

        public DataTable CreateDataTableDrives()
        {
            // Creates nine columns: four display columns named from application resources, the
            // fixed string column DriveType, a Boolean EnoughSpace and three Double KB values. The
            // resource lookup needs Application.Current; if that is missing or FindResource fails,
            // the error is logged and the table comes back with only the columns added before the
            // failure.
            DataTable dataTable = new DataTable("DriveInfoTab");
            try
            {
                DataColumn column = new DataColumn
                {
                    DataType = Type.GetType("System.String"),
                    ColumnName = Application.Current.FindResource("ColumnHeader_Drive") as string
                };

                dataTable.Columns.Add(column);

                column = new DataColumn
                {
                    DataType = Type.GetType("System.String"),
                    ColumnName = "DriveType"
                };

                dataTable.Columns.Add(column);

                column = new DataColumn
                {
                    DataType = Type.GetType("System.String"),
                    ColumnName = Application.Current.FindResource("ColumnHeader_Size") as string
                };

                dataTable.Columns.Add(column);

                column = new DataColumn
                {
                    DataType = Type.GetType("System.String"),
                    ColumnName = Application.Current.FindResource("ColumnHeader_Available") as string
                };

                dataTable.Columns.Add(column);

                column = new DataColumn
                {
                    DataType = Type.GetType("System.String"),
                    ColumnName = Application.Current.FindResource("ColumnHeader_Required") as string
                };

                dataTable.Columns.Add(column);

                // EnoughSpace and the three KB columns hold typed values beside the text columns,
                // so code that reads them must use bool and double, not string.
                column = new DataColumn
                {
                    DataType = Type.GetType("System.Boolean"),
                    ColumnName = "EnoughSpace"
                };

                dataTable.Columns.Add(column);

                column = new DataColumn
                {
                    DataType = Type.GetType("System.Double"),
                    ColumnName = "TotalSizeKB"
                };

                dataTable.Columns.Add(column);

                column = new DataColumn
                {
                    DataType = Type.GetType("System.Double"),
                    ColumnName = "FreeSpaceKB"
                };

                dataTable.Columns.Add(column);

                column = new DataColumn
                {
                    DataType = Type.GetType("System.Double"),
                    ColumnName = "RequiredSpaceKB"
                };

                dataTable.Columns.Add(column);
            }
            catch (Exception ex)
            {
                LogManager.LogError("CreateDataTableDrives: " + ex.Message);
            }

            return dataTable;
        }
        #endregion PublicMethods

        #region PublicProperties

        public string Dir          { get; set; }
        public string DriveName    { get; set; }
        #endregion PublicProperties

        #region PrivateProperties

        #region Fields

        /// <summary>
        /// DriveInfoTab has no initializer, so it stays null until some caller assigns it.
        /// </summary>
        public DataTable DriveInfoTab;
        /// <summary>
        /// These collections start empty; CreateDriveData replaces them with new instances and does
        /// not append to them.
        /// </summary>
        public List<string> ListDrivesUSB = new List<string>();
        public List<string> ListDrivesPC = new List<string>();
        public Dictionary<string, DiskSpaceInfo> DictDrivesPC = new Dictionary<string, DiskSpaceInfo>();

        #endregion Fields
        #endregion PrivateProperties
    }
}
