namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Model
{
    /// <summary>
    /// Contract of the object model's ValidatedComponent, a component that carries its validation errors.
    /// </summary>
    public interface IValidatedComponent
    {
    }
}
