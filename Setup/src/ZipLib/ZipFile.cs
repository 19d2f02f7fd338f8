using System;
using System.IO;
using Ionic.Zip;

namespace Setup.ZipLib
{
    /// <summary>
    /// A zip archive read from a stream, handing on to DotNetZip. ExtractAll overwrites files that
    /// are already there.
    /// </summary>
    public class ZipFile : IDisposable
    {
        private readonly Ionic.Zip.ZipFile _zipFile;

        private ZipFile(Ionic.Zip.ZipFile zipFile)
        {
            _zipFile = zipFile;
        }

        public static ZipFile ReadZipStream(Stream stream, string password)
        {
            var zipFile = Ionic.Zip.ZipFile.Read(stream);
            zipFile.Password = password;
            return new ZipFile(zipFile);
        }

        public void ExtractAll(string path)
        {
            _zipFile.ExtractAll(path, ExtractExistingFileAction.OverwriteSilently);
        }

        public void Dispose()
        {
            _zipFile.Dispose();
        }
    }
}
