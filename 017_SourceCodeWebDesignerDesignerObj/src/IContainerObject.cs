namespace SourceCode.WebDesigner.Designer.ObjectModel;

/// <summary>
/// Defines an MVC object that is to house or contain another object of some form or another.
/// </summary>
public interface IContainerObject
{
  #region Properties
  /// <summary>
  /// Gets or sets the param within the parent this container is housing.
  /// </summary>
  string PropertyName { get; set; }
  #endregion
}
