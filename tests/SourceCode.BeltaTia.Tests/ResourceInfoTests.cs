using System;
using System.IO;
using Newtonsoft.Json.Linq;
using SourceCode.BeltaTia.Controllers;
using Xunit;

namespace SourceCode.BeltaTia.Tests
{
    /// <summary>
    /// The designer site's choice of strings and commands files from the browser's language list, as its core and
    /// viewflow controllers ask for it.
    /// </summary>
    public class ResourceInfoTests
    {
        [Fact]
        public void AWeightedLanguageListFallsBackToALaterLanguageThatHasFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), "localization-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(folder + "strings.en.json", "{}");
                File.WriteAllText(folder + "commands.en.json", "{}");

                var info = JObject.Parse(ConfigurationContextManagement.GetResourceInfo("fr-FR,fr;q=0.9,en;q=0.8", folder));

                Assert.Equal("en", (string)info["locale"]);
                Assert.Equal("en", (string)info["commands"]);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
