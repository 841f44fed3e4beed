namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// IOutcomeContainer allows for navigating to Outcomes.
  /// </summary>
  public interface IOutcomeContainer
  {
    /// <summary>
    /// Gets the OutcomeCollection.
    /// </summary>
    OutcomeCollection Outcomes
    {
      // Get-only. Outcomes change through the returned collection, never by replacing it.
      get;
    }
  }
}
