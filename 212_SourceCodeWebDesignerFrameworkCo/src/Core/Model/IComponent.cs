namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Model
{
    /// <summary>
    /// Contract of the object model's Component: every component carries its internal id and its component id.
    /// </summary>
    public interface IComponent
    {
        int internalId { get; set; }

        int componentId { get; set; }
    }
}
