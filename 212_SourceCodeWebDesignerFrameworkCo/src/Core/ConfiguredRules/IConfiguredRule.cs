namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules
{
    /// <summary>
    /// Contract of the object model's ConfiguredRule.
    /// </summary>
    public interface IConfiguredRule : Model.IValidatedComponent, Model.IComponent
    {
    }
}
