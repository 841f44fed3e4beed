/*
 * Enumerates three rule contexts; the default value zero is Process.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls
{
    public enum RuleContext
    {
        Process,
        Client,
        ActionSettings,
    }
}
