namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// Provides storage/retreival of PlaceHolders
  /// </summary>
  public interface IPlaceHolderContainer
  {
    /// <summary>
    /// Gets the place holders.
    /// </summary>
    /// <returns>A PlaceHolderCollection.</returns>
    PlaceHolderCollection GetPlaceHolders();

    /// <summary>
    /// Sets the place holders.
    /// </summary>
    /// <param name="items">The items.</param>
    void SetPlaceHolders(PlaceHolderCollection items);
  }
}
