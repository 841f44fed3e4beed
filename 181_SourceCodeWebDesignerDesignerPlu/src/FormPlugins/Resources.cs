namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins
{
    /// <summary>
    /// The form plug-in pages name the plug-in's strings under this namespace.
    /// </summary>
    internal class Resources : SourceCode.WebDesigner.DesignerPlugin.Forms.Resources
    {
    }
}
