/*
 * Validates processes for the blank main screen settings by accepting every one: IsProcessValid
 * always returns true with an empty message, whatever the process or XML data.
 */
using SourceCode.WebDesigner.DesignerPlugin;
using SourceCode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.MainScreenSettings
{
    public class BlankMainScreenSettingsValidator : IPluginProcessValidator 
    {
        #region IPluginValidator Members
        public BlankMainScreenSettingsValidator()
        {
        }
        public bool IsProcessValid(Process process, string xmlData, out string message)
        {
            message = "";
            return true;
        }

        #endregion
    }
}
