namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields
{
    /// <summary>
    /// Contract of the object model's Expression, a list of smart fields.
    /// </summary>
    public interface IExpression : Model.IValidatedComponent, Model.IComponent
    {
    }
}
