using System;

namespace Setup.Common.DiskSpace
{
    /// <summary>
    /// One drive's size and free space, as display text and in whole KB, and its type ("SYS",
    /// "PC" or "USB"), as DiskSpaceManager fills it in.
    /// </summary>
    public class DiskSpaceInfo
    {
        public DiskSpaceInfo(Guid id, string totalSize, string freeSpace, long totalSizeKB, long freeSpaceKB, string driveType)
        {
            Id = id;
            TotalSize = totalSize;
            FreeSpace = freeSpace;
            TotalSizeKB = totalSizeKB;
            FreeSpaceKB = freeSpaceKB;
            DriveType = driveType;
        }

        public Guid Id { get; }
        public string TotalSize { get; }
        public string FreeSpace { get; }
        public long TotalSizeKB { get; }
        public long FreeSpaceKB { get; }
        public string DriveType { get; }
    }
}
