/*
 * Pairs a string value with a checked flag as plain read-write properties with no validation.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
  public class ValueAndChecked
  {
    #region Public Properties
    public string Value
    {
      get;
      set;
    }
    #endregion Public Properties

    #region Public Properties
    /// <summary>
    /// Starts false, just as Value starts null, until a caller sets it.
    /// </summary>
    public bool Checked
    {
      get;
      set;
    }
    #endregion Public Properties
  }
}
