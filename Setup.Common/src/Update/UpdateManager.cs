using System;
using System.IO;
using System.Xml;

namespace Setup.Common.Update
{
    /// <summary>
    /// The update package description that the updater leaves beside the setup, in the current
    /// folder.
    /// </summary>
    public static class UpdateManager
    {
        private static bool _isUpdateFinished;

        public static string UpdatePackageFilePath_xml = Path.Combine(Environment.CurrentDirectory, "UpdatePackage.xml");

        /// <summary>
        /// Setting it also writes it as the attribute UpdateFinished of the package file's root
        /// element, when that file exists.
        /// </summary>
        public static bool IsUpdateFinished
        {
            get { return _isUpdateFinished; }
            set
            {
                _isUpdateFinished = value;
                try
                {
                    if (!File.Exists(UpdatePackageFilePath_xml)) return;
                    var document = new XmlDocument();
                    document.Load(UpdatePackageFilePath_xml);
                    document.DocumentElement.SetAttribute("UpdateFinished", value.ToString());
                    document.Save(UpdatePackageFilePath_xml);
                }
                catch (Exception ex)
                {
                    LogManager.LogError("IsUpdateFinished: " + ex.Message);
                }
            }
        }
    }
}
