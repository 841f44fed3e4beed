namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// Defines a public enum to be used in undoing an object.
/// </summary>
public enum UndoUnitActions
{
  /// <summary>
  /// Records that an item was added to a list or table. It is passed back to Undo and Redo so they
  /// can reverse or replay the addition.
  /// </summary>
  ListObjectWasAdded,
  /// <summary>
  /// Records that an item was removed from a list or table.
  /// </summary>
  ListObjectWasRemoved,
  /// <summary>
  /// Records a change to a single property rather than a change to a list.
  /// </summary>
  PropertyWasModified
}
