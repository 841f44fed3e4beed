namespace SourceCode.WebDesigner.DesignerPlugin.SharepointInfoPath
{
    /// <summary>
    /// The plug-in's strings, as the pages of this namespace name them.
    /// </summary>
    internal class Resources : SourceCode.WebDesigner.DesignerPlugin.Resources
    {
    }
}
