namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// Specifies the behaviour that this classed object contains a parent reference.
/// </summary>
public interface IParentedObject
{
  #region Properties
  /// <summary>
  /// Returns the parent behind this object.
  /// </summary>
  MVCBaseObject Parent { get; set; }
  #endregion
}
