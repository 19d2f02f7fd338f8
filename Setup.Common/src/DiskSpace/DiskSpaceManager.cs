/*
 * Works out which logical drives on the machine are USB drives and which are local PC drives, then
 * builds per-drive size and free-space records tagged "USB", "PC" or "SYS". GetLogicalUsbDisks
 * queries WMI for USB disk drives and their logical disks. The GetLogicalPCDisks overloads take
 * every ready fixed or removable drive from DriveInfo that is not in that USB list, then append
 * the system drive. The two CreateDictionary methods turn such a PC list into DiskSpaceInfo
 * entries keyed by drive name, using ByteFormat for the readable sizes. Errors are logged through
 * LogManager rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management; 

namespace Setup.Common.DiskSpace 
{
    public class DiskSpaceManager
    {
        /// <summary>
        /// Get list of logical USB-drives 
        /// </summary>
        /// <returns></returns>
        public List<string> GetLogicalUsbDisks()
        {
            LogManager.LogInfo("getLogicalUsbDisks()");
            List<string> listUsbDrives = new List<string>();
            try
            {
                // Recieve all USB-drives
                using ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("SELECT Caption, DeviceID FROM Win32_DiskDrive WHERE InterfaceType='USB'");
                using ManagementObjectCollection objDrives = objSearcher.Get();
                // Each USB disk drive is followed through two WMI association queries, disk drive
                // to partition and partition to logical disk, because the disk drive itself
                // carries no drive letter.
                foreach (ManagementObject objDrive in objDrives)
                {
                    // Find mapping to partitions
                    using ManagementObjectSearcher objPartitionSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + objDrive["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                    using ManagementObjectCollection objPartitions = objPartitionSearcher.Get();
                    foreach (ManagementObject objPartition in objPartitions)
                    {
                        // Find mapping to LogicalDisk
                        using ManagementObjectSearcher objLogicDriveSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + objPartition["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");
                        using ManagementObjectCollection objLogicDrives = objLogicDriveSearcher.Get();
                        foreach (ManagementObject objLogicDrive in objLogicDrives)
                        {
                            // Adding a backslash turns a caption such as "E:" into "E:\", which is
                            // the same form as DriveInfo.Name, so the PC-drive methods can match
                            // names with Contains.
                            listUsbDrives.Add(objLogicDrive["CAPTION"] + "\\");
                        }
                    }
                }
                // The list is logged only once every lookup has succeeded, so nothing is logged
                // for drives found before a failure.
                foreach (string logicUsbDrive in listUsbDrives)
                {
                    LogManager.LogInfo("USB-drive: " + logicUsbDrive);
                }
                return listUsbDrives;
            }
            catch(Exception ex)
            {
                LogManager.LogError("getLogicalUsbDisks: " + ex.Message);
                // Any WMI failure discards the partly built list and returns null, not an empty
                // list; callers that pass this result on to the PC-drive methods then hold null.
                return null;
            }
        }

        /// <summary>
        /// Get list of logical PC-drives 
        /// </summary>
        /// <returns></returns>
        public List<string> GetLogicalPCDisks(List<string> listUSB)
        {
            LogManager.LogInfo("getLogicalPCDisks(listUSB)");
            List<string> listDrivesPC = new List<string>();
            try
            {
                // DriveInfo.Name has the form "C:\", matching the entries that GetLogicalUsbDisks
                // builds.
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in allDrives)
                {
                    // The try is per drive, so one drive that throws, for example while reading
                    // IsReady or DriveType, is logged and skipped while the rest are still
                    // checked.
                    try
                    {
                        if(drive.IsReady)
                        {
                            // Check drive types, take only fixed (Hard discs) and removable (Floppy)
                            if(drive.DriveType==DriveType.Fixed || drive.DriveType==DriveType.Removable)
                            {
                                // If listUSB is null, this call throws inside the per-drive try,
                                // so every ready fixed or removable drive is logged as an error
                                // and left out. The system drive is still added below.
                                if (!listUSB.Contains(drive.Name))
                                {
                                    LogManager.LogInfo("PC-drive: " + drive.Name);
                                    listDrivesPC.Add(drive.Name);
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        LogManager.LogError("GetLogicalPCDisks" + ex.Message);
                    }
                }
                // Add system drive
                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive") + "\\";
                // The system drive is added even if the loop skipped it for being not ready, of
                // another type or listed as USB. With SystemDrive set to "C:", the entry is "C:\".
                if (!listDrivesPC.Contains(systemDrive))
                {
                    LogManager.LogInfo("Add system drive to the list: " + systemDrive);
                    listDrivesPC.Add(systemDrive);
                }
            }
            catch(Exception ex)
            {
                LogManager.LogError("getLogicalPCDisks: " + ex.Message);
                // This overload returns null on an outer failure, while the parameterless overload
                // returns whatever it has collected so far.
                return null;
            }
            return listDrivesPC;
        }

        /// <summary>
        /// Get list of logical PC-drives 
        /// </summary>
        /// <returns></returns>
        public List<string> GetLogicalPCDisks()
        {
            List<string> listDrivesPC = new List<string>();
            try
            {
                //Get USB-drives
                List<string> listUsb = GetLogicalUsbDisks();
                // Uses the same filtering as the overload that takes a list, but fetches the USB
                // list itself first.
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in allDrives)
                {
                    try
                    {
                        if(drive.IsReady)
                        {
                            // Check drive types, take only fixed (Hard discs) and removable (Floppy)
                            if(drive.DriveType==DriveType.Fixed || drive.DriveType==DriveType.Removable)
                            {
                                // A null USB list from a failed WMI lookup makes this throw for
                                // each candidate drive, and each one is only logged.
                                if (!listUsb.Contains(drive.Name))
                                {
                                    LogManager.LogInfo("PC-drive: " + drive.Name);
                                    listDrivesPC.Add(drive.Name);
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        LogManager.LogError("Add to the list of PC-drives: " + drive.Name + "  " + ex.Message);
                    }
                }
                // Add system drive
                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive") + "\\";
                if (!listDrivesPC.Contains(systemDrive))
                {
                    LogManager.LogInfo("Add system drive to the list: " + systemDrive);
                    listDrivesPC.Add(systemDrive);
                }
            }
            catch(Exception ex)
            {
                LogManager.LogError("Hardware.getLogicalPCDisks: " + ex.Message);
            }
            // Returns a list in every case, possibly partial or empty, because the outer catch
            // only logs.
            return listDrivesPC;
        }

        /// <summary>
        /// Create dictionary for logical PC-drives (PC)
        /// </summary>
        /// <param name="listDrivesPC"></param>
        /// <returns></returns>
        public Dictionary<string, DiskSpaceInfo> CreateDictionaryDrivesPC(List<string> listDrivesPC)
        {
            // Keys are drive names from DriveInfo, such as "C:\", so listDrivesPC entries must be
            // in that form to be matched.
            Dictionary<string, DiskSpaceInfo> dictDrivesPC = new Dictionary<string, DiskSpaceInfo>();
            try
            {
                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive") + "\\";
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in allDrives)
                {
                    try
                    {
                        // IsReady is not checked here, so a listed drive that is not ready throws
                        // when its sizes are read. That drive is logged and left out of the
                        // dictionary.
                        if (listDrivesPC.Contains(drive.Name))
                        {
                            string type = "PC";
                            // The system drive gets "SYS" and every other listed drive gets "PC".
                            if (drive.Name == systemDrive)
                                type = "SYS";
                            // Each entry gets a fresh Guid, the formatted total and free sizes,
                            // and the raw sizes in whole kilobytes by integer division (for
                            // example 1,500 bytes gives 1). Dictionary.Add throws on a repeated
                            // name, and that drive is only logged.
                            dictDrivesPC.Add(drive.Name, new DiskSpaceInfo(Guid.NewGuid(), ByteFormat(drive.TotalSize), ByteFormat(drive.TotalFreeSpace), drive.TotalSize / 1024, drive.TotalFreeSpace / 1024, type));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError("CreateDictionaryDrivesPC: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("CreateDictionaryDrivesPC: " + ex.Message);
            }
            return dictDrivesPC;
        }

        /// <summary>
        /// Create dictionary for logical PC-drives (PC, USB)
        /// </summary>
        /// <param name="listDrivesPC"></param>
        /// <returns></returns>
        public Dictionary<string, DiskSpaceInfo> CreateDictionaryDrivesAll(List<string> listDrivesPC)
        {
            Dictionary<string, DiskSpaceInfo> dictDrivesPC = new Dictionary<string, DiskSpaceInfo>();
            try
            {
                string systemDrive = Environment.GetEnvironmentVariable("SystemDrive") + "\\";
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in allDrives)
                {
                    try
                    {
                        if (drive.IsReady)
                        {
                            if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable)
                            {
                                string driveType;
                                // Any ready fixed or removable drive missing from listDrivesPC is
                                // labelled "USB", whether or not WMI reported it as USB.
                                // Membership in the list is checked before the system-drive test,
                                // so a system drive missing from the list is also labelled "USB".
                                if (!listDrivesPC.Contains(drive.Name))
                                {
                                    driveType = "USB";
                                }
                                else if(drive.Name==systemDrive)
                                {
                                    driveType = "SYS";
                                }
                                else
                                {
                                    driveType = "PC";
                                }
                                dictDrivesPC.Add(drive.Name, new DiskSpaceInfo(Guid.NewGuid(), ByteFormat(drive.TotalSize), ByteFormat(drive.TotalFreeSpace), drive.TotalSize / 1024, drive.TotalFreeSpace / 1024,driveType));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError("CreateDictionaryDrivesAll: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("CreateDictionaryDrivesAll: " + ex.Message);
            }
            return dictDrivesPC;
        }

        /// <summary>
        /// Helper method for formatting
        /// </summary>
        /// <param name="sizeInBytes"></param>
        /// <returns></returns>
        public static String ByteFormat(Int64 sizeInBytes)
        {
            try
            {
                // Anything under 1,000 bytes, including zero and negative values, is shown as "0
                // KB".
                if (sizeInBytes < 1000)
                {
                    return "0 KB";
                }
                // The division is integer division done before the conversion to Decimal, so 1,500
                // bytes gives 1 KB and 1,000 to 1,023 bytes gives "0 KB".
                Decimal size = sizeInBytes / 1024;
                if (size < 1000)
                {
                    return size.ToString() + " KB";
                }

                // Each unit step starts once the value reaches 1,000 rather than 1,024. For
                // example, 5,000,000 bytes becomes 4,882 KB, then 4.767578125, shown as "4.77 MB".
                size = size / 1024;
                if (size < 1000)
                {
                    // The "F" format uses two decimals by default, and the current culture decides
                    // the decimal separator.
                    return String.Format("{0:F} MB", size);
                }

                size = size / 1024;
                // Everything at or above 1,000 MB is shown in GB. For example, 2,000,000,000 bytes
                // becomes 1,953,125 KB, then 1,907.35 MB, then about 1.8626, shown as "1.86 GB".
                return String.Format("{0:F} GB", size);
            }
            catch (Exception ex)
            {
                LogManager.LogError("ByteFormat: " + ex.Message);
                // A formatting failure returns null, which is then stored as the readable size in
                // DiskSpaceInfo.
                return null;
            }
        }
    }
}
