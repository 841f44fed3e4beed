/*
 * Contract for judging a Process together with XML data, giving the verdict and any failure text
 * through an out string.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin
{
    public interface IPluginProcessValidator
    {
        bool IsProcessValid(Process process, string xmlData, out string message);
    }
}
