namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  ///   Provides access to references for k2 objects
  /// </summary>
  public interface IRequireReferences
  {
    /// <summary>
    ///   Gets the references.
    /// </summary>
    string[] References
    {
      // IExtender and ISupportCredentials both inherit this, so every extender exposes References.
      get;
    }
  }
}
