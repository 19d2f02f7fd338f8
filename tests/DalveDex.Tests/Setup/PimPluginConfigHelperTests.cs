/*
 * Checks that CreatePimPluginConfig writes PimPluginConfig.xml into Utility.InstallFolder, filled
 * with the product name, the Setup assembly's version and the Brirenix folder name.
 */
using System.IO;
using Setup.Common;
using Setup.Extension.PimPlugin;
using Xunit;

namespace DalveDex.Tests.Setup
{
    [Collection(SetupCollection.Name)]
    public class PimPluginConfigHelperTests : SetupTestFolder
    {
        [Fact]
        public void FilledTemplateIsWrittenIntoTheInstallFolder()
        {
            Utility.InstallFolder = Folder;

            PimPluginConfigHelper.CreatePimPluginConfig();

            string config = File.ReadAllText(Path.Combine(Folder, "PimPluginConfig.xml"));
            Assert.Contains("<ProductName>DalveDex</ProductName>", config);
            // The expected version is read from the assembly that holds PimPluginConfigHelper.
            Assert.Contains("<ProductVersion>" + typeof(PimPluginConfigHelper).Assembly.GetName().Version + "</ProductVersion>", config);
            Assert.Contains("<BrirenixFolder>Brirenix</BrirenixFolder>", config);
        }
    }
}
