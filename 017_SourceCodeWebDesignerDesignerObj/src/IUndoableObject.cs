namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// An interface that defines the behaviours associated to an object
/// that is capable of performing Undo and Redo operations on itself.
/// </summary>
public interface IUndoableObject
{
  #region Methods

  #region Public

  #region Undo

  /// <summary>
  /// Restores a property within this object to its previous state.
  /// </summary>
  /// <param name="PropertyName"></param>
  /// <param name="oldValue"></param>
  void Undo(string PropertyName, object oldValue);

  /// <summary>
  /// Restores a value to the list of values or table of values
  /// to its previous state.
  /// </summary>
  /// <param name="propertyName"></param>
  /// <param name="listObjectKey"></param>
  /// <param name="listObjectValue"></param>
  /// <param name="listObjectValueIndex"></param>
  /// <param name="originalAction"></param>
  void Undo(string propertyName, object listObjectKey, object listObjectValue, int listObjectValueIndex, UndoUnitActions originalAction);

  #endregion

  #region Redo

  /// <summary>
  /// Restores a property within this object to its original state.
  /// </summary>
  /// <param name="propertyName"></param>
  /// <param name="newValue"></param>
  void Redo(string propertyName, object newValue);

  /// <summary>
  /// Restores the value to the list of value or table of values to its
  /// original state.
  /// </summary>
  /// <param name="propertyName"></param>
  /// <param name="listObjectKey"></param>
  /// <param name="listObjectValue"></param>
  /// <param name="originalAction"></param>
  void Redo(string propertyName, object listObjectKey, object listObjectValue, UndoUnitActions originalAction);

  #endregion

  #endregion

  #endregion
}
