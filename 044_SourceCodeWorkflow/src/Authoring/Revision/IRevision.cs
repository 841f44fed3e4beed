namespace SourceCode.Workflow.Authoring.Revision
{
  /// <summary>
  /// Defines the standard revision interface.
  /// </summary>
  public interface IRevision
  {
    /// <summary>
    /// Gets the name of the current revision node.
    /// </summary>
    string Name
    {
      get;
    }

    /// <summary>
    /// Gets the parent.
    /// </summary>
    IRevision Parent
    {
      // Parent is itself an IRevision, so revision nodes link upward into a hierarchy.
      get;
    }
  }
}
