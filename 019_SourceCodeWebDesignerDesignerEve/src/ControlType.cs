namespace SourceCode.WebDesigner.Designer.Events.Controls
{
  /// <summary>
  /// Kinds of input control
  /// </summary>
  public enum ControlType
  {
    /// <summary>
    /// Values are explicit, so reordering members leaves each kind's number unchanged.
    /// </summary>
    DropDown = 0,
    DateTime = 1,
    YesNo = 2,
  }
}
