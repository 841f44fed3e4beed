namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Properties
{
    /// <summary>
    /// The item reference settings name the plug-in's strings as Properties.Resources.
    /// </summary>
    internal class Resources : SourceCode.WebDesigner.DesignerPlugin.Forms.Resources
    {
    }
}
