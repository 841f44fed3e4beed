namespace SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields
{
    /// <summary>
    /// Contract of the object model's ConfiguredSmartField, the base of the smart fields.
    /// </summary>
    public interface IConfiguredSmartField : Model.IValidatedComponent, Model.IComponent
    {
    }
}
