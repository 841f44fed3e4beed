namespace SourceCode.Workflow.Wizards.Forms.Pages
{
  using System.Windows;
  using System.Windows.Controls;
  using SourceCode.Forms.Client;
  using SourceCode.Workflow.Authoring;
  using SourceCode.Workflow.Design;
  using SourceCode.Workflow.Design.Forms;
  using SourceCode.Workflow.Design.Forms.FieldParts;
  using SourceCode.Workflow.Design.Forms.Interfaces;
  using SourceCode.Workflow.Wizards.Forms.Extensions;
  using SourceCode.Workflow.Wizards.Forms.Interfaces;
  using SourceCode.Workflow.Wizards.Forms.Resources;
  using SourceCode.Workflow.WizardFramework;
  using SourceCode.Workflow.WizardFramework.Controls;
  using SourceCode.Workflow.WizardFramework.Pages;

  /// <summary>
  /// Interaction logic for StartProcessRulePage.xaml.
  /// </summary>
  public partial class StartProcessRulePage : ProcessWizardPageBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="StartProcessRulePage"/> class.
    /// </summary>
    public StartProcessRulePage()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StartProcessRulePage"/> class.
    /// </summary>
    /// <param name="processPropertyWizardDefinition">The process property wizard definition.</param>
    /// <param name="formsWizard">The forms wizard.</param>
    internal StartProcessRulePage(ProcessPropertyWizardDefinition processPropertyWizardDefinition, IFormsWizard formsWizard)
      : base(processPropertyWizardDefinition, formsWizard)
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Set on the first activation and never reset here, so it shows whether the rule actions were
    /// ever loaded.
    /// </summary>
    internal bool Activated { get; set; }

    /// <summary>
    /// Saves the rule actions back to the process; called on every deactivation of this page.
    /// </summary>
    internal void Deactivate()
    {
      this.RuleActionsControl.SaveData();
    }

    /// <summary>
    /// Loads the rule actions from the process each time the page is shown, replacing any unsaved
    /// edits in the control.
    /// </summary>
    internal void Activate()
    {
      this.RuleActionsControl.LoadData();
      this.Activated = true;
    }

    #region Overrides
    /// <summary>
    /// Components the wizard page implementation called when the page is being hosted in a wizard and this page is activated.
    /// </summary>
    /// <returns>
    /// True if everything is alright, false otherwise.
    /// </returns>
    protected override bool OnActivate()
    {
      this.Activate();

      return base.OnActivate();
    }

    /// <summary>
    /// Components the wizard page implementation called when the page is being hosted in a wizard and this page is deactivated.
    /// </summary>
    /// <returns>
    /// True if everything is alright, false otherwise.
    /// </returns>
    /// <remarks>The user should use this Event to save all the controls on the page.</remarks>
    protected override bool OnDeactivate()
    {
      this.Deactivate();

      return base.OnDeactivate();
    }

    /// <summary>
    /// Components the wizard page implementation called when the page is being hosted in a wizard and the Next/Finish button is clicked and the current page is valid.
    /// </summary>
    /// <returns>
    /// True if everything is alright, false otherwise.
    /// </returns>
    /// <remarks>The User should use this Event to return the current state of all the controls on the page and just before the page is deactivated.</remarks>
    protected override bool OnValidate()
    {
      // The control is validated first, and the base check is skipped when the control fails.
      return this.RuleActionsControl.Validate() && base.OnValidate();
    }
    #endregion
  }
}
