namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Draw
{
    /// <summary>
    /// Contract of the object model's Point.
    /// </summary>
    public interface IPoint
    {
    }
}
