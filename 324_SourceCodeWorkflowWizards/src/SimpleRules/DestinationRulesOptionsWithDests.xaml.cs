using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Wizards.SimpleRules.DestinationRule;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
  /// <summary>
  /// This page asks the required set of options when there are destinations specified.
  /// </summary>
  public partial class DestinationRulesOptionsWithDests : WizardPage
  {
    /// <summary>Defines page constuctor.</summary>		
    public DestinationRulesOptionsWithDests(Activity activity)
      : base(activity)
    {
      // Required to initialize variables
      this.InitializeComponent();

      // UpdateUI runs before the resources are bound and again on initialize and activate, so the
      // controls pick up changes made on earlier pages.
      UpdateUI();
      InitializeResources();
    }

    private void txtSlots_KeyDown(object sender, KeyEventArgs e)
    {
      // Only the top row digit keys get through; keypad digits, Backspace and navigation keys are
      // blocked too. Pasted text is not filtered.
      if (e.Key < Key.D0 || e.Key > Key.D9)
      {
        e.Handled = true;
      }
    }

    protected override void OnInitialize()
    {
      UpdateUI();
      base.OnInitialize();
    }

    protected override bool OnActivate()
    {
      UpdateUI();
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

    /// <summary>
    /// Gets the actitity Data Object.
    /// </summary>
    private Activity Activity
    {
      get
      {
        return this.DataObject as Activity;
      }
    }

    /// <summary>
    /// Gets the Destination Rule from the Activity Object.
    /// </summary>
    private SimpleDestinationRule DestRule
    {
      get
      {
        return
          Activity == null
          || Activity.DestinationRule == null
          ? null
          : Activity.DestinationRule as SimpleDestinationRule;
      }
    }

    /// <summary>
    /// Is for culture-based globalization of the page.
    /// </summary>
    private void InitializeResources()
    {
      PageHelpIndex = DestinationRule.Resources.DestinationRulesOptionsWithDests_HelpIndex;

      using (ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.SimpleRules.DestinationRule.Resources"))
      {
        resManager.InitializeResources(this);
      }
    }

    /// <summary>
    /// This method updates the UI of the control based on the control object.
    /// </summary>
    private void UpdateUI()
    {
      //Set the data to the different controls.
      if (Activity.Slots == 0)
      {
        this.radCreateSlotForEachDest.IsChecked = true;
      }
      else
      {
        this.radSpecifySlotsToCreate.IsChecked = true;
        this.txtSlots.Text = Activity.Slots.ToString();
      }

      // With no simple rule, both role options stay unchecked, and Validate then reports that no
      // role option was chosen.
      if (DestRule != null)
      {
        if (DestRule.ResolveQueuesToUsers)
        {
          this.radResolveRolesToUsers.IsChecked = true;
        }
        else
        {
          radCreateSlotForEachRole.IsChecked = true;
        }

        chkResolveRolesDynamically.IsChecked = DestRule.DynamicQueues;
      }
    }

    /// <summary>
    /// This method updates the model using the UI information of the control.
    /// </summary>
    private void UpdateModel()
    {
      if (this.radCreateSlotForEachDest.IsChecked.Value)
      {
        Activity.Slots = 0;
      }
      else
      {
        // Validate rejects empty text and text that is not a number in the int range. "0" is
        // saved as 0, which reads back as one slot per destination.
        Activity.Slots = int.Parse(this.txtSlots.Text);
      }
      // When neither role option is checked the flag keeps its previous value, though Validate
      // normally rejects that state first.
      if (this.radCreateSlotForEachRole.IsChecked.Value)
      {
        DestRule.ResolveQueuesToUsers = false;
      }
      if (this.radResolveRolesToUsers.IsChecked.Value)
      {
        DestRule.ResolveQueuesToUsers = true;
      }
      DestRule.DynamicQueues = chkResolveRolesDynamically.IsChecked.Value;
    }

    /// <summary>
    /// This method validates the page.
    /// </summary>
    /// <returns>Returns true if the page is valid.</returns>
    private bool Validate()
    {
      bool isError = false;
      int slots;

      // Each group raises its error on both buttons, so the message appears next to every choice
      // in the group.
      if (!this.radCreateSlotForEachDest.IsChecked.Value
        && !this.radSpecifySlotsToCreate.IsChecked.Value)
      {
        isError = true;
        ShowK2Error(this.radCreateSlotForEachDest, DestinationRule.Resources.errorSelectAtLeastSlotOption);
        ShowK2Error(this.radSpecifySlotsToCreate, DestinationRule.Resources.errorSelectAtLeastSlotOption);
      }

      if (!this.radResolveRolesToUsers.IsChecked.Value
        && !this.radCreateSlotForEachRole.IsChecked.Value)
      {
        isError = true;
        ShowK2Error(this.radResolveRolesToUsers, DestinationRule.Resources.errorSelectAtLeastRoleOption);
        ShowK2Error(this.radCreateSlotForEachRole, DestinationRule.Resources.errorSelectAtLeastRoleOption);
      }

      // The text box is checked only when the specify option is chosen; any text left over is
      // ignored for one slot per destination.
      if (this.radSpecifySlotsToCreate.IsChecked.Value
        &&
          (this.txtSlots.Text == null
          || this.txtSlots.Text == string.Empty
          || !int.TryParse(this.txtSlots.Text, out slots))
        )
      {
        isError = true;
        ShowK2Error(this.txtSlots, DestinationRule.Resources.errorSpecifyNumberOfSlots);
      }

      return !isError;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.lblDestsInfo = null;
        this.radCreateSlotForEachDest = null;
        this.radSpecifySlotsToCreate = null;
        this.txtSlots = null;
        this.lblRolesAsDestinations = null;
        this.radResolveRolesToUsers = null;
        this.radCreateSlotForEachRole = null;
        this.chkResolveRolesDynamically = null;
      }
      base.Dispose(disposing);
    }
  }
}
