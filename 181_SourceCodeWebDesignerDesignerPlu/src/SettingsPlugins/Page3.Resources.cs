namespace SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins
{
    public partial class Page3
    {
        /// <summary>
        /// The plug-in's strings. In Silverlight the view's Resources dictionary did not hide them;
        /// WPF's does, so the class is named here.
        /// </summary>
        internal class Resources : SourceCode.WebDesigner.DesignerPlugin.Forms.Resources
        {
        }
    }
}
