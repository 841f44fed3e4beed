using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.SimpleRules.DestinationRule;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
  /// <summary>
  /// This Page let the user select the destinationSet.
  /// </summary>
  public partial class AddDestSetPage : WizardPage
  {
    private DestSetsControl _destSetsControl;

    /// <summary>
    /// Constructor
    /// </summary>
    public AddDestSetPage()
      : this(null)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public AddDestSetPage(Activity activity)
      : base(activity)
    {
      // The grid must exist before the control is added to it, so the generated fields are set up
      // first.
      this.InitializeComponent();

      // The control receives the same activity passed to the base constructor; it may be null when
      // the parameterless constructor is used.
      this._destSetsControl = new DestSetsControl(this.DataObject as Activity);
      grdMain.Children.Add(this._destSetsControl);
      InitializeResources();
      UpdateUI();
    }

    protected override bool OnActivate()
    {
      if (_destSetsControl != null
        && Wizard != null)
      {
        // The host is only known once the page is inside a wizard, so it is handed over on every
        // activation rather than in the constructor.
        this._destSetsControl.WizardHostService = Wizard.Host;
      }
      return base.OnActivate();
    }

    /// <summary>
    /// Returns the simple destination rule of the Activity held in the DataObject.
    /// </summary>
    private Design.SimpleRules.SimpleDestinationRule SimpleDestinationRule
    {
      get
      {
        // Null when there is no activity, no rule, or a rule of another type; every method below
        // returns early in that case.
        return DataObject == null
          || (this.DataObject as Activity).DestinationRule == null
          ? null
          : (this.DataObject as Activity).DestinationRule as Design.SimpleRules.SimpleDestinationRule;
      }
    }

    /// <summary>
    /// Initializes the Page resources
    /// </summary>
    private void InitializeResources()
    {
      this.PageHelpIndex = DestinationRule.Resources.AddDestSetPage_HelpIndex;

      using (var resManager = new ResManager("SourceCode.Workflow.Wizards.SimpleRules.DestinationRule.Resources"))
      {
        resManager.InitializeResources(this);
      }
    }

    /// <summary>
    /// Validates the Wizard Page
    /// </summary>
    /// <returns>Returns false if there are validation errors</returns>
    private bool Validate()
    {
      bool isError = false;

      return !isError;
    }

    /// <summary>
    /// Updates the UI from the data so it reflects it.
    /// </summary>
    private void UpdateUI()
    {
      if (SimpleDestinationRule == null)
      {
        return;
      }

    }

    /// <summary>
    /// Save the UI to the data.
    /// </summary>
    private void UpdateModel()
    {
      if (SimpleDestinationRule == null)
      {
        return;
      }

    }

    private void ToggleUI()
    {
      if (SimpleDestinationRule == null)
      {
        return;
      }
    }

    protected override bool OnValidate()
    {
      // With no simple destination rule there is nothing to check or save, so the page lets the
      // wizard move on.
      if (SimpleDestinationRule == null)
      {
        return true;
      }
      // The model is written only after validation passes, so a failed page leaves the rule
      // untouched.
      bool valid = Validate();
      if (valid)
      {
        UpdateModel();
      }
      return valid;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this._destSetsControl = null;
        // Dropping the references lets the page and its child control be collected after the
        // wizard closes.
        this.grdMain = null;
      }
      base.Dispose(disposing);
    }
  }
}
