using SourceCode.WebDesigner.Designer;
using System.Xml;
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
            // returns false with the parser's message.
            try
            {
                XDocument.Parse("<root>" + process.SettingsData + "</root>");
            }
            catch (XmlException ex)
            {
                message = "The settings data is not valid XML: " + ex.Message;
                return false;
            }

            message = "";
            
            // Any settings that parse are reported as valid with an empty message.
            return true;
        }
    }
}
