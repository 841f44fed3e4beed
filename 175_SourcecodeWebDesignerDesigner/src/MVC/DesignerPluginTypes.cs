namespace Sourcecode.WebDesigner.Designer.MVC
{
    /// <summary>
    /// Class is zero and so is the default for an unset value.
    /// </summary>
    public enum DesignerPluginTypes
    {
        Class = 0,
        Validator,
        /// <summary>
        /// The name CreatePlugin tests for the plug-in's own screens: the same as Class.
        /// </summary>
        Popup = Class
    }
}
