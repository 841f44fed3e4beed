using System.Configuration;
using SourceCode.SmartObjects.Services.PdfConverter.Interface;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    /// <summary>
    /// Reads the converter's settings from the host's application settings.
    /// </summary>
    internal class ConfigurationProvider : IConfigurationProvider
    {
        public string GetConfigurationValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
