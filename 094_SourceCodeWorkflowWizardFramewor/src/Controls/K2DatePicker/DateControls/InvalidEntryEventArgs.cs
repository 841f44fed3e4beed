namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{
  /// <summary>
  ///   Defines the event for the following custom event <see cref="DateControls.InvalidEntryEventHandler" />.
  /// </summary>
  public delegate void InvalidEntryEventHandler(object sender, InvalidEntryEventArgs e);

  /// <summary>
  ///   Carries an entry the date picker could not read as a date.
  /// </summary>
  public class InvalidEntryEventArgs : System.EventArgs
  {
  }
}
