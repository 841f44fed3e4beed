/*
 * Wizard page that edits a SimpleActivityStartRule, which is passed to the base page as its data
 * object. The constructor loads the rule's date, day, hour, minute and second fields and its start
 * mode into the controls. Checking either start option runs ToggleUI, which enables or disables
 * the timing grid. On validation the page checks the entered values and, only if they pass, writes
 * them back to the rule through UpdateModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WizFramework = SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Validation;
using SourceCode.Workflow.Wizards.Validation;
using DesignAuthoring = SourceCode.Workflow.Design.SimpleRules;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
  /// <summary>
  /// Interaction logic for StartRulePage.xaml
  /// </summary>
  public partial class StartRulePage : WizFramework.WizardPage
  {
    #region Constructors

    /// <summary>
    /// Passes a null rule; StartRule is then null, so the constructor skips loading field values
    /// into the controls.
    /// </summary>
    public StartRulePage() : this(null) { }

    public StartRulePage(DesignAuthoring.SimpleActivityStartRule startRule) : base(startRule)
    {
      InitializeComponent();
      InitializeResources();

      // The handlers are attached before UpdateUI runs, so the IsChecked assignments in UpdateUI
      // raise Checked and set the grid's initial enabled state through ToggleUI.
      cboStartUsing.Checked += new RoutedEventHandler(cboStartUsing_Checked);
      cboStartImmediately.Checked += new RoutedEventHandler(cboStartImmediately_Checked);

      if (StartRule != null)
      {
        // Each field box gets the rule's parent as its plugin context before UpdateUI assigns its
        // K2Field.
        this.txtDate.PluginContext = StartRule.Parent;
        this.txtDays.PluginContext = StartRule.Parent;
        this.txtHours.PluginContext = StartRule.Parent;
        this.txtMinutes.PluginContext = StartRule.Parent;
        this.txtSeconds.PluginContext = StartRule.Parent;

        UpdateUI();
      }
    }

    void cboStartImmediately_Checked(object sender, RoutedEventArgs e)
    {
      ToggleUI();
    }

    private void cboStartUsing_Checked(object sender, RoutedEventArgs e)
    {
      ToggleUI();
    }

    private void InitializeResources()
    {
      this.TitleBarContent = global::SourceCode.Workflow.Wizards.SimpleRules.Resources.StartRulePageTitleBar;
      this.InfoBarContent = global::SourceCode.Workflow.Wizards.SimpleRules.Resources.StartRulePageInfoBar;
      this.PageHelpIndex = "51000";

      this.lblDate.Text = global::SourceCode.Workflow.Wizards.SimpleRules.Resources.StartRulePage_lblDate;
      this.lblDays.Text = global::SourceCode.Workflow.Wizards.SimpleRules.Resources.StartRulePage_lblDays;
      this.lblHours.Text = global::SourceCode.Workflow.Wizards.SimpleRules.Resources.StartRulePage_lblHours;
      this.lblMinutes.Text = global::SourceCode.Workflow.Wizards.SimpleRules.Resources.StartRulePage_lblMinutes;
      this.lblSeconds.Text = global::SourceCode.Workflow.Wizards.SimpleRules.Resources.StartRulePage_lblSeconds;

      this.cboStartImmediately.Content = global::SourceCode.Workflow.Wizards.SimpleRules.Resources.StartRulePage_cboStartImmediately;
      this.cboStartUsing.Content = global::SourceCode.Workflow.Wizards.SimpleRules.Resources.StartRulePage_cboStartUsing;

      txtDays.PreviewTextInput += new TextCompositionEventHandler(txtDays_PreviewTextInput);
    }

    /// <summary>
    /// Rejects any typed text that int.TryParse cannot read; for example "7" is inserted, while
    /// "a", "." or "-" is marked handled and never reaches the box. Only the days box is wired to
    /// this handler.
    /// </summary>
    void txtDays_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
      int days;
      bool success = int.TryParse(e.Text, out days);
      if (!success)
      {
        e.Handled = true;
      }
    }


    private void NumberTextBoxes_PreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    #endregion


    #region Properties

    /// <summary>
    /// Returns null when the data object is missing or is not a SimpleActivityStartRule.
    /// </summary>
    public DesignAuthoring.SimpleActivityStartRule StartRule
    {
      get
      {
        return this.DataObject as DesignAuthoring.SimpleActivityStartRule;
      }
    }

    #endregion

    #region Overrides

    protected override bool OnValidate()
    {
      // The model is updated only after validation passes, so invalid entries never reach the
      // rule.
      bool validateSuccess = Validate();

      if (validateSuccess == true)
      {
        UpdateModel();
      }

      return validateSuccess;
    }

    #endregion

    #region Private Methods

    private bool Validate()
    {
      bool hasValidationError = false;      //initial value - no error

      // With the immediate option checked, no box is examined and validation always succeeds.
      if (cboStartImmediately.IsChecked.Value == false)
      { 
        //'started using', need at least one value
        if (txtDays.IsEmpty && txtHours.IsEmpty && txtMinutes.IsEmpty && txtSeconds.IsEmpty && txtDate.IsEmpty)
        {
          hasValidationError = true;
          base.ShowK2Error(cboStartUsing, global::SourceCode.Workflow.Wizards.SimpleRules.Resources.Error_StartRuleAtLeastOneValueRequired);
        }
        else
        {

          #region Days Control

          // Each non-empty numeric box is checked independently and errors accumulate, so every
          // invalid box shows its error instead of only the first. The date box is never
          // type-checked here.
          if (!txtDays.IsEmpty)
          {
            if (StandardValidation.IsNumberTypeField(txtDays.K2Field))
            {
              base.HideK2Error(txtDays);
            }
            else
            {
              base.ShowK2Error(txtDays, global::SourceCode.Workflow.Wizards.SimpleRules.Resources.Error_StartRuleInvalidDataType);
              hasValidationError = true;
            }
          }

          #endregion


          #region Hours Control

          if (!txtHours.IsEmpty)
          {
            if (StandardValidation.IsNumberTypeField(txtHours.K2Field))
            {
              base.HideK2Error(txtHours);
            }
            else
            {
              base.ShowK2Error(txtHours, global::SourceCode.Workflow.Wizards.SimpleRules.Resources.Error_StartRuleInvalidDataType);
              hasValidationError = true;
            }
          }
          #endregion


          #region Minutes Control

          if (!txtMinutes.IsEmpty)
          {
            if (StandardValidation.IsNumberTypeField(txtMinutes.K2Field))
            {
              base.HideK2Error(txtMinutes);
            }
            else
            {
              base.ShowK2Error(txtMinutes, global::SourceCode.Workflow.Wizards.SimpleRules.Resources.Error_StartRuleInvalidDataType);
              hasValidationError = true;
            }
          }
          #endregion


          #region Seconds Control

          if (!txtSeconds.IsEmpty)
          {
            if (StandardValidation.IsNumberTypeField(txtSeconds.K2Field))
            {
              base.HideK2Error(txtSeconds);
            }
            else
            {
              base.ShowK2Error(txtSeconds, global::SourceCode.Workflow.Wizards.SimpleRules.Resources.Error_StartRuleInvalidDataType);
              hasValidationError = true;
            }
          }
          #endregion

        } //end if all fields empty
      } //end if cboStartImmediately not checked

      return !hasValidationError;
    }
    

    private void UpdateUI()
    {
      // Either flag selects the start-using option; only when both are false is the immediate
      // option selected.
      if (StartRule.UseDate == true || StartRule.UseTime == true)
      {
        cboStartUsing.IsChecked = true;
      }
      else
      {
        cboStartImmediately.IsChecked = true;
      }

      txtDate.K2Field = StartRule.StartDate;
      txtDays.K2Field = StartRule.StartDays;
      txtHours.K2Field = StartRule.StartHours;
      txtMinutes.K2Field = StartRule.StartMinutes;
      txtSeconds.K2Field = StartRule.StartSeconds;
    }


    private void UpdateModel()
    {
      // An empty box resets its rule field to a new K2Field rather than keeping the previous
      // value. A filled box assigns a Clone of its K2Field, not the control's own instance.
      if (txtDays.IsEmpty)
      {
        StartRule.StartDays = new SourceCode.Workflow.Authoring.K2Field();
      }
      else
      {
        StartRule.StartDays = txtDays.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
      }

      if (txtHours.IsEmpty)
      {
        StartRule.StartHours = new SourceCode.Workflow.Authoring.K2Field();
      }
      else 
      {
        StartRule.StartHours = txtHours.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
      }

      if (txtMinutes.IsEmpty)
      {
        StartRule.StartMinutes = new SourceCode.Workflow.Authoring.K2Field();
      }
      else 
      {
        StartRule.StartMinutes = txtMinutes.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
      }

      if (txtSeconds.IsEmpty)
      {
        StartRule.StartSeconds = new SourceCode.Workflow.Authoring.K2Field();
      }
      else 
      {
        StartRule.StartSeconds = txtSeconds.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
      }

      if (txtDate.IsEmpty)
      {
        StartRule.StartDate = new SourceCode.Workflow.Authoring.K2Field();
      }
      else 
      {
        StartRule.StartDate = txtDate.K2Field.Clone<SourceCode.Workflow.Authoring.K2Field>();
      }




      // In immediate mode both flags are cleared, but the field values written above stay on the
      // rule.
      if (cboStartImmediately.IsChecked.Value == true)
      {
        StartRule.UseTime = false;
        StartRule.UseDate = false;
      }
      else
      {
        //date
        if (txtDate.IsEmpty == true)
        {
          StartRule.UseDate = false;
        }
        else
        {
          StartRule.UseDate = true;
        }

        //time
        if (txtDays.IsEmpty && txtHours.IsEmpty &&
             txtMinutes.IsEmpty && txtSeconds.IsEmpty)
        {
          //Time is not used
          StartRule.UseTime = false;
        }
        else
        {
          StartRule.UseTime = true;
        }
      }
    }

    private void ToggleUI()
    {
      // The grid is enabled exactly when the start-using option is checked.
      if (cboStartUsing.IsChecked.Value == true) grdStartUsing.IsEnabled = true;
      else grdStartUsing.IsEnabled = false;
    }

    #endregion
  }
}
