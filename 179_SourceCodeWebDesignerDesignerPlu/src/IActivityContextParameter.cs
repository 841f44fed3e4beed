/*
 * Declares a single read-only string property, ContextBrowserParameter, for implementing types to
 * supply.
 */
namespace SourceCode.WebDesigner.DesignerPlugin
{
    public interface IActivityContextParameter
    {
        string ContextBrowserParameter { get; }
    }
}
