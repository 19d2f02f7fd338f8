/*
 * Fills an XML plugin configuration template and writes it into the install folder.
 * GetXmlConfiguration reads the template from the executing assembly's manifest resources and
 * fills its placeholders. CreatePimPluginConfig writes that text to disk, overwriting any existing
 * file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Setup.Common;

namespace Setup.Extension.PimPlugin
{
    public class PimPluginConfigHelper
    {
        #region Public Methods

        public static void CreatePimPluginConfig()
        {
            string filePath = Path.Combine(Utility.InstallFolder, AppConstant.FILENAME_XML_PLUGINCONFIG);
            try
            {
                var xmlConfig = GetXmlConfiguration();
                // When the resource is missing or empty, the method returns here, so an existing
                // file on disk stays untouched.
                if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(xmlConfig))
                    return;

                // WriteAllText creates the file or overwrites it whole, so nothing from a previous
                // run survives.
                File.WriteAllText(filePath, xmlConfig);
            }
            catch (IOException ex)
            {
                // Only IOException is caught and logged here; any other exception type reaches the
                // caller.
                LogManager.LogError("Error occured by trying to modify configuration file: " + filePath + ", Exception Message: " + ex.Message);
            }
        }

        public static string GetXmlConfiguration()
        {
            string result = string.Empty;

            string resourceName = string.Format("Setup.Extension.PimPlugin." + AppConstant.FILENAME_XML_PLUGINCONFIG);
            if (string.IsNullOrEmpty(resourceName)) return result;

            Assembly assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream yields null when no resource has this name, in which case
            // the method returns the empty string.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    StreamReader reader = new StreamReader(stream);
                    result = reader.ReadToEnd();
                    if (!string.IsNullOrEmpty(result))
                    {
                        // A brace not followed by digits is literal in a .NET regex, so each
                        // pattern matches its placeholder text exactly, and every occurrence is
                        // replaced.
                        result = Regex.Replace(result, "{ProductName}", AppConstant.ProductNames[0]);
                        // Version.ToString gives the four-part form, for example 1.2.3.4.
                        result = Regex.Replace(result, "{ProductVersion}", assembly.GetName().Version.ToString());
                        result = Regex.Replace(result, "{BrirenixFolder}", AppConstant.BRIRENIX_FOLDER);
                    }
                    reader.Close();
                }
            }
            return result;
        }
        #endregion Public Methods
    }
}
