namespace SourceCode.Management.Controls
{
  using SourceCode.Management.Controls.Framework;

  /// <summary>
  /// The first page of the create package wizard: the new package's name, description and folder, where the
  /// package is saved when the wizard finishes (the summary page, placed before the package content).
  /// </summary>
  public class ModelStartPage : ModelSummary
  {
    public ModelStartPage()
      : this(UIModelStartDisplayOptions.None)
    {
    }

    public ModelStartPage(UIModelStartDisplayOptions displayOptions)
      : base((ViewModel)null)
    {
      DisplayOptions = displayOptions;
    }

    public UIModelStartDisplayOptions DisplayOptions { get; private set; }
  }
}
