namespace SourceCode.Workflow.Authoring.Revision
{
  /// <summary>
  /// Defines the status of a revision
  /// </summary>
  public enum RevisionStatus
  {
    /// <summary>
    /// Nothing has happened to the node.
    /// </summary>
    None = 0,

    /// <summary>
    /// The node has been added.
    /// </summary>
    Added = 1,

    /// <summary>
    /// The node has been removed.
    /// </summary>
    Removed = 2,

    /// <summary>
    /// The node has been changed.
    /// </summary>
    Changed = 3,

    /// <summary>
    /// The node has been changed, in this case identical nodes are still merged for comparison purposes.
    /// </summary>
    Identical = 4
  }
}
