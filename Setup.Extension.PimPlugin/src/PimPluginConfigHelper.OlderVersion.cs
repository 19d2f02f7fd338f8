/*
 * Writes the plugin configuration XML into the install folder, taking it from a resource embedded
 * in this assembly. CreatePimPluginConfig gets the text from GetXmlConfiguration, which fills in
 * the product name, the executing assembly's version and the folder placeholders before returning
 * it. An empty result means nothing is written.
 */
using Setup.Common;
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Setup.Extension.PimPlugin
{
    public class PimPluginConfigHelper
    {
        public static void CreatePimPluginConfig()
        {
            var filePath = Path.Combine(Utility.InstallFolder, AppConstant.FILENAME_XML_PLUGINCONFIG);

            try
            {
                string content = GetXmlConfiguration();
                // An empty string here means the resource was not found or was empty, so an
                // existing file on disk is left untouched rather than truncated.
                if ((String.IsNullOrEmpty(filePath)) ||
                    (String.IsNullOrEmpty(content)))
                {
                    return;
                }

                // override file, if existing config not exists -> new create
                File.WriteAllText(filePath, content);
            }
            catch (IOException ex)
            {
                // Only IOException and its subclasses are caught and logged; other exceptions from
                // the write reach the caller.
                LogManager.LogError("Error occured by trying to modify configuration file: " +
                    filePath + ", Exception Message: " + ex.Message);
            }
        }

        public static string GetXmlConfiguration()
        {
            string content = String.Empty;
            string location = String.Format(
                "Setup.Extension.PimPlugin." + AppConstant.FILENAME_XML_PLUGINCONFIG);
            if (String.IsNullOrEmpty(location))
            {
                return content;
            }

            // load config from resource
            System.Reflection.Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no resource has this exact name, in
            // which case the method returns String.Empty.
            using (Stream file = thisExe.GetManifestResourceStream(location))
            {
                if (file != null)
                {
                    var reader = new StreamReader(file);
                    content = reader.ReadToEnd();

                    if (!String.IsNullOrEmpty(content))
                    {
                        content = Regex.Replace(content,
                            "{ProductName}", AppConstant.ProductNames[0]);
                        content = Regex.Replace(content,
                            "{ProductVersion}", thisExe.GetName().Version.ToString());
                        content = Regex.Replace(content,
                            "{BrirenixFolder}", AppConstant.BRIRENIX_FOLDER);
                    }

                    reader.Close();
                }
            }

            return content;
        }
    }
}
