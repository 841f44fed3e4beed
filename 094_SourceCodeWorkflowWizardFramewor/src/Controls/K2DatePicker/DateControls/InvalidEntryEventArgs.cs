namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{
  /// <summary>
  ///   Defines the event for the following custom event <see cref="DateControls.InvalidEntryEventHandler" />.
  /// </summary>
  public delegate void InvalidEntryEventHandler(object sender, InvalidEntryEventArgs e);
}
