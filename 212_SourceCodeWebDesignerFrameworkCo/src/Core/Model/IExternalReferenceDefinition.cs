namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Model
{
    /// <summary>
    /// Contract of the object model's ExternalReferenceDefinition.
    /// </summary>
    public interface IExternalReferenceDefinition : IValidatedComponent, IComponent
    {
    }
}
