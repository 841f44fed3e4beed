namespace SourceCode.Workflow.Design
{
  /// <summary>
  /// Defines the output type for an extender.
  /// </summary>
  public enum ExtenderOutputType
  {
    /// <summary>
    /// Output for windows workflow 3.0
    /// </summary>
    WindowsWorkflow = 0,

    /// <summary>
    /// Sourcecode.
    /// </summary>
    Code = 1,

    /// <summary>
    ///   Output for windows workflow 4.0
    /// </summary>
    WindowsWorkflow4 = 2
  }
}
