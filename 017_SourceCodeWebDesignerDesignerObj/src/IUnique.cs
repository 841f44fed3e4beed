namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// Defines the behaviours necessary for an object to be identified
/// uniquely based on certain attributes.
/// </summary>
public interface IUnique
{
  #region Properties
  /// <summary>
  /// Returns the key that is identify the object.
  /// </summary>
  string Key { get; }
  #endregion

}
