namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules
{
    /// <summary>
    /// Contract of the object model's ConfiguredExpression.
    /// </summary>
    public interface IConfiguredExpression : Model.IValidatedComponent, Model.IComponent
    {
    }
}
