namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{
  /// <summary>
  ///   Defines the event for the following custom event <see cref="DateControls.DateSelectionChangedEventHandler" />.
  /// </summary>
  public delegate void DateSelectionChangedEventHandler(object sender, DateSelectionChangedEventArgs e);

  /// <summary>
  ///   Carries a date selection change of the date picker.
  /// </summary>
  public class DateSelectionChangedEventArgs : System.EventArgs
  {
  }
}
