namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Draw
{
    /// <summary>
    /// Contract of the object model's Size.
    /// </summary>
    public interface ISize
    {
    }
}
