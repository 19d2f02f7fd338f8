/*
 * Checks DiskSpaceManager under Mono. There the USB query returns null, and the PC drive list
 * falls back to the system drive. Free space is reported in kilobytes in a dictionary keyed by
 * drive name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Setup.Common.DiskSpace;
using Xunit;

namespace DalveDex.Tests.Setup
{
    [Collection(SetupCollection.Name)]
    public class DiskSpaceManagerTests
    {
        private readonly DiskSpaceManager _manager = new DiskSpaceManager();

        [Fact]
        public void WithoutWmiTheInstallerIsOfferedOnlyTheSystemDrive()
        {
            // as Setup's InstallerData asks; Mono's WMI can't list the USB drives
            var usb = _manager.GetLogicalUsbDisks();
            // The null USB list is passed on unchanged, in the same way Setup does.
            var pc = _manager.GetLogicalPCDisks(usb);

            Assert.Null(usb);
            // The expected entry is SystemDrive followed by a backslash.
            Assert.Equal(new[] { Environment.GetEnvironmentVariable("SystemDrive") + "\\" }, pc);
        }

        [Fact]
        public void FixedDrivesAreListedWithTheirFreeSpace()
        {
            var drive = new DriveInfo(Path.GetPathRoot(Path.GetTempPath()));

            var pc = _manager.GetLogicalPCDisks(new List<string>());
            var info = _manager.CreateDictionaryDrivesPC(pc)[drive.Name];

            Assert.Contains(drive.Name, pc);
            Assert.Equal("PC", info.DriveType);
            // Free space can change between the two readings, so a margin of 102400 KB either way
            // is allowed.
            Assert.InRange(info.FreeSpaceKB, drive.TotalFreeSpace / 1024 - 102400, drive.TotalFreeSpace / 1024 + 102400);
        }
    }
}
