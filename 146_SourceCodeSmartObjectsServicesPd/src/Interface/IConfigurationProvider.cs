namespace SourceCode.SmartObjects.Services.PdfConverter.Interface
{
    /// <summary>
    /// Reads the converter's settings by key; null when a setting is not there.
    /// </summary>
    internal interface IConfigurationProvider
    {
        string GetConfigurationValue(string key);
    }
}
