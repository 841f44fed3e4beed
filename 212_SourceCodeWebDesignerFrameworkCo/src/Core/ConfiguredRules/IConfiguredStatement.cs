namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules
{
    /// <summary>
    /// Contract of the object model's ConfiguredStatement.
    /// </summary>
    public interface IConfiguredStatement : Model.IValidatedComponent, Model.IComponent
    {
    }
}
