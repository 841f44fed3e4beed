/*
 * Declares an internal one-method contract that turns a string into another string, usable only
 * within its assembly.
 */
namespace SourceCode.Viewflow.HTML5Viewer.Web.Interfaces
{
    internal interface IConfigurationProvider
    {
        string ConfigurationAppSettingsValue(string value);
    }
}
