namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  ///   Provides array of ExecutableItem instances
  /// </summary>
  public interface IExecutableItemContainer
  {
    /// <summary>
    ///   Gets execution-items
    /// </summary>
    ExecutableItem[] ExecutableItems
    {
      // Get-only and exposed as a plain array rather than a collection type.
      get;
    }
  }
}
