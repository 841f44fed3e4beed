using SourceCode.WebDesigner.Designer;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms
{
    public class MainScreenSettingsValidator : IPluginProcessValidator
    {
        public MainScreenSettingsValidator()
        {
        }

        public bool IsProcessValid(Designer.ObjectModel.Process process, string xmlData, out string message)
        {
            // Only checks that the settings parse as XML once wrapped in a root; a parse failure
            // throws instead of returning false.
            XDocument.Parse("<root>" + process.SettingsData + "</root>");

            message = "";
            
            // Any settings that parse are reported as valid with an empty message.
            return true;
        }
    }
}
