namespace Sourcecode.WebDesigner.Designer.MVC
{
    /// <summary>
    /// Class is zero and so is the default for an unset value.
    /// </summary>
    public enum DesignerPluginTypes
    {
        Class = 0,
        Validator
    }
}
