using System.Configuration;
using System.IO;
using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint.JobDefinitions
{
    /// <summary>
    /// Opens the web.config of one IIS zone of a web application.
    /// </summary>
    internal static class WebConfigModification
    {
        public static System.Configuration.Configuration GetWebConfiguration(SPWebApplication webApp, SPUrlZone zone)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = Path.Combine(webApp.IisSettings[zone].Path.FullName, "web.config");
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }
    }
}
