namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Model
{
    /// <summary>
    /// Contract of the object model's ErrorInformation.
    /// </summary>
    public interface IErrorInformation : IComponent
    {
    }
}
