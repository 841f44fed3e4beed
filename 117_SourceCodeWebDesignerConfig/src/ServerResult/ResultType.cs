namespace SourceCode.WebDesigner.Config.ServerResult
{
  /// <summary>
  /// Server result types
  /// </summary>
  public enum ResultType {
    /// <summary>
    /// Values start at 1, so a default 0 matches neither member.
    /// </summary>
    Success = 1,
    Error = 2
  }
}
