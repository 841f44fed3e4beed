namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules
{
    /// <summary>
    /// Contract of the object model's ConfiguredFilter.
    /// </summary>
    public interface IConfiguredFilter : Model.IValidatedComponent, Model.IComponent
    {
    }
}
