using System;

namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// Holds the set of objects currently selected in the designer and raises SelectionChanged when
/// that set changes.
/// </summary>
public interface ISelectionService
{
  #region Events
  /// <summary>
  /// Occurs when the selection has been changed in some format.
  /// </summary>
  event EventHandler SelectionChanged;
  #endregion
  #region Methods
  /// <summary>
  /// Adds the selection given.
  /// </summary>
  /// <param name="o"></param>
  /// <exception cref="ArgumentNullException">No selection has been provided</exception>
  void Add(object o);
  /// <summary>
  /// Clears the current selection
  /// </summary>
  void Clear();
  /// <summary>
  /// Removes the selection given.
  /// </summary>
  /// <param name="o"></param>
  void Remove(object o);
  #endregion
  #region Properties
  /// <summary>
  /// Returns the current selection.
  /// </summary>
  object[] Selection { get; }
  #endregion
}
