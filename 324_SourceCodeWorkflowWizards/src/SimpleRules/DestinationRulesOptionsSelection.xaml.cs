/*
 * A wizard page lets the user choose the activity's instance type from four action items. On
 * construction it preselects the item matching the activity's current type. Each selection
 * switches the visibility of the later destination pages. Validation requires a selection and then
 * writes the chosen type back to the activity. The item names ("actionSingelInst" and the others)
 * link these steps, so they must stay the same in UpdateUI, UpdateModel, ToggleActivityType and
 * the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.SimpleRules.DestinationRule;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
  /// <summary>
  /// This page asks the required set of questions
  /// </summary>
  public partial class DestinationRulesOptionsSelection : WizardPage
  {
    /// <summary>
    /// Constructor 
    /// </summary>
    public DestinationRulesOptionsSelection(Activity activity)
      : base(activity)
    {
      // The controls must exist before UpdateUI searches actTypeActionSelector for the item to
      // select.
      InitializeComponent();
      InitializeResources();
      // UpdateUI reads Activity.Type with no null check, so this constructor needs a non-null
      // Activity as its data object.
      UpdateUI();
    }

    protected override bool OnActivate()
    {
      // ToggleActivityType does nothing while Wizard is null, so a selection made before the page
      // was hosted has not yet set page visibility; running it on every activation applies it for
      // the current selection.
      ToggleActivityType(this.actTypeActionSelector.SelectedItem as K2ActionItem);

      return base.OnActivate();
    }

    protected override bool OnValidate()
    {
      bool isValid = Validate();
      if (isValid)
      {
        UpdateModel();
      }
      return isValid;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.lblActivityPlanOptions = null;
        this.actionDestInstPar = null;
        this.actionDestInstSer = null;
        this.actionGroupPlanPerDest = null;
        this.actionSingelInst = null;
        this.actionSlotInstPar = null;
      }
      base.Dispose(disposing);
    }

    private void ActionItem_Selected(object sender, RoutedEventArgs e)
    {
      // Every change of selection re-runs the page-visibility switch, so the later pages follow
      // the user's latest choice.
      ToggleActivityType(sender as K2ActionItem);
    }

    private void actTypeActionSelector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Double-clicking moves to the next page only when the page is hosted and an item is
      // selected.
      if (Wizard != null
        && Wizard.Host != null
        && this.actTypeActionSelector.SelectedItem != null)
      {
        this.Wizard.Host.ShowNextPage();
      }
    }

    /// <summary>
    /// Returns the activity object from the DataObject object
    /// </summary>
    private Activity Activity
    {
      get
      {
        return DataObject as Activity;
      }
    }

    /// <summary>
    /// Initializes the resources.
    /// </summary>
    private void InitializeResources()
    {
      //Set the page help context index.
      this.PageHelpIndex = DestinationRule.Resources.DestinationRulesOptionsSelection_HelpIndex;

      // Bind the resources.
      actionSingelInst.Text = DestinationRule.Resources.actionSingelInst;
      actionGroupPlanPerDest.Text = DestinationRule.Resources.actionGroupPlanPerDest;
      actionDestInstPar.Text = DestinationRule.Resources.actionDestInstPar;
      actionDestInstSer.Text = DestinationRule.Resources.actionDestInstSer;
      actionSlotInstPar.Text = DestinationRule.Resources.actionSlotInstPar;

      // load any localized resources
      using (ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.SimpleRules.DestinationRule.Resources"))
      {
        resManager.InitializeResources(this);
      }
    }

    /// <summary>
    /// Updates the UI from the data
    /// </summary>
    private void UpdateUI()
    {
      K2ActionItem actTypeActionItem = null;
      // Any other activity type leaves no item selected, and Validate then fails until the user
      // picks one.
      switch (this.Activity.Type)
      {
        case ActivityTypes.DestinationInstanceParralel:
          actTypeActionItem = this.actTypeActionSelector.FindName("actionDestInstPar") as K2ActionItem;
          break;
        case ActivityTypes.DestinationInstanceSerial:
          actTypeActionItem = this.actTypeActionSelector.FindName("actionDestInstSer") as K2ActionItem;
          break;
        case ActivityTypes.SingleInstance:
          actTypeActionItem = this.actTypeActionSelector.FindName("actionSingelInst") as K2ActionItem;
          break;
        case ActivityTypes.SlotInstanceParralel:
          actTypeActionItem = this.actTypeActionSelector.FindName("actionSlotInstPar") as K2ActionItem;
          break;
      }
      if (actTypeActionItem != null)
      {
        actTypeActionItem.IsSelected = true;
      }
    }

    /// <summary>
    /// Validates the page.
    /// </summary>
    /// <returns>Returns true if the page contains valid selections.</returns>
    private bool Validate()
    {
      bool isError = false;

      // The selection is the only rule on this page, and no error message is shown when it fails.
      if (this.actTypeActionSelector.SelectedItem == null)
      {
        isError = true;
      }

      if (!isError)
      {
        // Validate writes the model itself, and OnValidate then calls UpdateModel again, which
        // sets the same Type a second time.
        UpdateModel();
      }

      return !isError;
    }

    /// <summary>
    /// Updates the model
    /// </summary>
    private void UpdateModel()
    {
      if (this.actTypeActionSelector.SelectedItem == null)
      {
        return;
      }

      var actionSelected = this.actTypeActionSelector.SelectedItem as K2ActionItem;

      if (actionSelected == null)
      {
        return;
      }

      // Items are matched by their element Name. A name not listed here leaves Activity.Type
      // unchanged.
      switch (((FrameworkElement)actionSelected).Name)
      {
        case "actionSingelInst":
          Activity.Type = ActivityTypes.SingleInstance;
          break;
        case "actionDestInstPar":
          Activity.Type = ActivityTypes.DestinationInstanceParralel;
          break;
        case "actionDestInstSer":
          Activity.Type = ActivityTypes.DestinationInstanceSerial;
          break;
        case "actionSlotInstPar":
          Activity.Type = ActivityTypes.SlotInstanceParralel;
          break;
      }
    }

    private void ToggleActivityType(K2ActionItem actionItem)
    {
      if (actionItem == null)
      {
        return;
      }
      if (Wizard == null)
      {
        return;
      }
      // In all three branches AddDestSetUsersPage is hidden. Picking actionSingelInst,
      // actionDestInstPar or actionDestInstSer shows AddDestSetPage and
      // DestinationRulesOptionsWithDests and hides DestinationRulesOptionsWithoutDests. An unnamed
      // or unknown item changes no page.
      switch (((FrameworkElement)actionItem).Name)
      {
        case "actionSingelInst":

          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(AddDestSetPage), true);
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(AddDestSetUsersPage), false);

          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(DestinationRulesOptionsWithoutDests), false);
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(DestinationRulesOptionsWithDests), true);
          break;
        case "actionDestInstPar":
        case "actionDestInstSer":
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(AddDestSetPage), true);
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(AddDestSetUsersPage), false);
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(DestinationRulesOptionsWithDests), true);
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(DestinationRulesOptionsWithoutDests), false);
          break;
        // A slot-instance activity has no destination set, so both destination pages and the
        // with-destinations options are hidden and only the without-destinations options page is
        // shown.
        case "actionSlotInstPar":
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(AddDestSetPage), false);
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(AddDestSetUsersPage), false);
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(DestinationRulesOptionsWithDests), false);
          SimpleDestinationRulePropertyWizard.TogglePageVisibility(Wizard.Pages, typeof(DestinationRulesOptionsWithoutDests), true);
          break;
      }
    }
  }
}
