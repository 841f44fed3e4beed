namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// A workflow authoring object that is named uniquely among its siblings.
    /// </summary>
    public interface IK2Object
    {
        string Name { get; }
    }
}
