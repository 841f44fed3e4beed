/*
 * Contract for judging one Activity, giving the verdict as the return value and any explanation
 * through the out string.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin
{
    public interface IPluginActivityValidator
    {
        bool IsActivityValid(Activity activity, out string message);
    }
}
