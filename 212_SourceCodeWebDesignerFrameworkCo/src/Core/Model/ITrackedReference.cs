namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Model
{
    /// <summary>
    /// Contract of the object model's TrackedReference.
    /// </summary>
    public interface ITrackedReference : IValidatedComponent, IComponent
    {
    }
}
