/*
 * Dialog page that edits where one mapped value of a reference-event step is stored and retrieved:
 * either in a workflow field chosen in a K2 text box, or in a named object instance chosen from a
 * combo box. OnActivate loads the current settings from the IInstanceFieldStorage into two
 * radio-button groups, OnValidate stops a previously stored instance from being removed, and
 * OnDeactivate writes the choice back. Field and instance stay mutually exclusive on each side,
 * and renaming a stored instance is recorded on the step as an old-to-new name pair.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.ReferenceEvent.Properties;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Framework;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
  /// <summary>
  ///   Interaction logic for MappingEditorDialogWindow.xaml
  /// </summary>
  public partial class MappingEditorDialogWindow : IPageAwareWizardPage
  {
    /// <summary>
    /// The storage is edited in place; OnDeactivate writes the user's choices straight into it.
    /// </summary>
    private IInstanceFieldStorage _storage;
    private ReferenceEventStep _eventStep;
    private ReferenceEvent _event;

    public IWizardPage[] WizardPages { get; set; }
    public IWizardHostService WizardHost { get; set; }
    public int Index { get; set; }

    public MappingEditorDialogWindow(ReferenceEvent theEvent, IInstanceFieldStorage storage, ReferenceEventStep eventStep)
      : base(theEvent)
    {
      InitializeComponent();

      _storage = storage;
      _eventStep = eventStep;
      _event = theEvent;

      // Gotcha: These need to be set on the page level for some reason, since they don't work it setting them on the
      // UserControls directly
      this.retrieveFieldTextBox.ContextBrowserButton = this.retrieveFieldTextBoxContextButton;
      this.storeFieldTextBox.ContextBrowserButton = this.storeFieldTextBoxContextButton;
    }

    protected override bool OnActivate()
    {
      // Setup visibility
      storeValueGrid.Visibility = _storage.AllowStore ? Visibility.Visible : Visibility.Collapsed;
      retrieveValueGrid.Visibility = _storage.AllowRetrieve ? Visibility.Visible : Visibility.Collapsed;

      // Setup the list of instances
      foreach (InstanceStorageInfo instanceInfo in Helpers.DiscoverInstances(_eventStep, _event).Where(x => x.InheritsFrom(_storage.DeclarationType)))
      {
        storeInstanceComboBox.Items.Add(instanceInfo.StoreName);
        retrieveInstanceComboBox.Items.Add(instanceInfo.StoreName);
      }

      SetupTextbox(_storage.RetrieveField, _storage.RetrieveInstance,
        this.retrieveFieldRadioButton, this.retrieveFieldTextBox, 
        this.retrieveInstanceRadioButton, this.retrieveInstanceComboBox, 
        x => _storage.RetrieveField = x);

      SetupTextbox(_storage.StoreField, _storage.StoreInstance,
        this.storeFieldRadioButton, this.storeFieldTextBox,
        this.storeInstanceRadioButton, this.storeInstanceComboBox,
        x => _storage.StoreField = x);

      // Field mode is allowed only for primitive declaration types; if the loaded settings
      // selected a field for a non-primitive type, the checks below switch that side to instance
      // mode.
      storeFieldRadioButton.IsEnabled = retrieveFieldRadioButton.IsEnabled = _storage.DeclarationType.IsPrimitiveType();

      if (storeFieldRadioButton.IsChecked == true && !storeFieldRadioButton.IsEnabled)
      {
        storeInstanceRadioButton.IsChecked = true;
      }

      if (retrieveFieldRadioButton.IsChecked == true && !retrieveFieldRadioButton.IsEnabled)
      {
        retrieveInstanceRadioButton.IsChecked = true;
      }

      TitleBarContent = string.Format(Properties.Resources.MappingEditor_TitleBar, _storage.Name, _storage.DeclarationType.Name);

      // Each text box gets its context service from Wizard when one is set, otherwise from
      // WizardHost, and its browser button is assigned again afterwards.
      if (Wizard != null)
      {
        Shared.AddContextService(this.storeFieldTextBox, Wizard);
      }
      else
      {
        Shared.AddContextService(this.storeFieldTextBox, this.WizardHost);
      }
      this.storeFieldTextBox.ContextBrowserButton = this.storeFieldTextBoxContextButton;

      if (Wizard != null)
      {
        Shared.AddContextService(this.retrieveFieldTextBox, Wizard);
      }
      else
      {
        Shared.AddContextService(this.retrieveFieldTextBox, this.WizardHost);
      }
      this.retrieveFieldTextBox.ContextBrowserButton = this.retrieveFieldTextBoxContextButton;

      return base.OnActivate();
    }

    protected override bool OnDeactivate()
    {
      // Each side writes exactly one of field or instance and nulls the other, so a single choice
      // stays active; a side the storage does not allow is left untouched.
      if (_storage.AllowStore)
      {
        if (storeFieldRadioButton.IsChecked == true)
        {
          _storage.StoreField = storeFieldTextBox.K2Field;
          Helpers.CorrectFieldPart(_storage.StoreField);
          _storage.StoreInstance = null;
        }
        else
        {
          // Must run before StoreInstance is overwritten, since it reads the old name from
          // _storage.
          RenameDepedancies();

          _storage.StoreField = null;
          _storage.StoreInstance = Normalize(storeInstanceComboBox.K2Field.DesignTimeValue);
        }
      }

      if (_storage.AllowRetrieve)
      {
        if (retrieveFieldRadioButton.IsChecked == true)
        {
          _storage.RetrieveField = retrieveFieldTextBox.K2Field;
          Helpers.CorrectFieldPart(_storage.RetrieveField);
          _storage.RetrieveInstance = null;
        }
        else
        {
          _storage.RetrieveField = null;
          _storage.RetrieveInstance = Normalize(retrieveInstanceComboBox.K2Field.DesignTimeValue);
        }
      }

      return base.OnDeactivate();
    }

    /// <summary>
    /// Turns both null and empty into null, so an unset combo box clears the instance name.
    /// </summary>
    private static string Normalize(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return null;
      }
      return value;
    }

    /// <summary>
    /// The check applies only when an instance was already stored: switching to field mode or
    /// emptying the combo box would drop that instance, so the page refuses with an error. Retrieve
    /// settings are not checked here.
    /// </summary>
    protected override bool OnValidate()
    {
      // There is an existing instance - check to see if the user removed it
      if (!string.IsNullOrEmpty(_storage.StoreInstance))
      {
        // Checked the radio button? Means the user switched to storing in a field, so the instance name is invalid :)
        string instance = this.storeInstanceComboBox.K2Field.DesignTimeValue;
        if (this.storeFieldRadioButton.IsChecked == true) instance = null; 

        // Check if the instance has been removed
        if (string.IsNullOrEmpty(instance)) {
          ShowK2Error(this.storeInstanceComboBox, Properties.Resources.Error_CanNotRemoveInstance);
          return false;
        }

        HideK2Error(this.storeInstanceComboBox);
      }

      return base.OnValidate();
    }

    /// <summary>
    /// Records an old-to-new pair on the step when an existing stored instance is given a different
    /// name. Example: stored "order" with combo "order2" adds (order, order2); an empty old or new
    /// name, or an unchanged one, adds nothing.
    /// </summary>
    private void RenameDepedancies()
    {
      string oldName = _storage.StoreInstance;

      if (string.IsNullOrEmpty(oldName))
      {
        return;
      }

      string newName = storeInstanceComboBox.K2Field.DesignTimeValue;

      if (string.IsNullOrEmpty(newName))
      {
        return;
      }

      if (oldName == newName)
      {
        // Nothing to do
        return;
      }

      _eventStep.RenamedOutputParameters.Add(
        new System.Collections.Generic.KeyValuePair<string, string>(oldName, newName));
    }

    /// <summary>
    /// Sets one side of the dialog from stored values: an empty instance name selects field mode,
    /// otherwise instance mode. In instance mode an editable combo box gets both its text and a
    /// K2Field holding the name, while a non-editable one just selects the matching item.
    /// </summary>
    private void SetupTextbox(K2Field fieldPart, string instanceText, RadioButton fieldRadioButton, K2TextBox fieldTextBox, RadioButton instanceRadioButton, 
      K2ComboBox instanceComboBox, Action<K2Field> fieldInitializer)
    {
      if (string.IsNullOrEmpty(instanceText))
      {
        // Was null/empty, so we're in field value mode
        fieldRadioButton.IsChecked = true;

        if (fieldPart == null)
        {
          // With no stored field, one new K2Field is assigned to the text box and, through
          // fieldInitializer, to the storage, so both refer to the same object.
          fieldInitializer(fieldTextBox.K2Field = new K2Field());
        }
        else
        {
          fieldTextBox.K2Field = fieldPart;
        }
      }
      else
      {
        instanceRadioButton.IsChecked = true;

        if (instanceComboBox.AllowUserInput)
        {
          instanceComboBox.Text = instanceText;

          instanceComboBox.K2Field = new K2Field(new ValueTypePart(instanceText));
        }
        else
        {
          instanceComboBox.SelectedItem = instanceText;
        }
      }
    }

    /// <summary>
    /// On each side the field controls and the instance combo box are enabled as opposites,
    /// following the field radio button's state.
    /// </summary>
    private void retrieveFieldRadioButton_Checked(object sender, RoutedEventArgs e)
    {
      retrieveFieldTextBoxContextButton.IsEnabled = retrieveFieldTextBox.IsEnabled = 
        retrieveFieldRadioButton.IsChecked == true;
      retrieveInstanceComboBox.IsEnabled = retrieveFieldRadioButton.IsChecked != true;
    }

    private void storeFieldRadioButton_Checked(object sender, RoutedEventArgs e)
    {
      storeFieldTextBoxContextButton.IsEnabled = storeFieldTextBox.IsEnabled = 
        storeFieldRadioButton.IsChecked == true;
      storeInstanceComboBox.IsEnabled = storeFieldRadioButton.IsChecked != true;
    }

    public void OnWizardClosed()
    {
    }

    /// <summary>
    /// The store box accepts only parts that can be written and the retrieve box below only parts
    /// that can be read; a null part is refused.
    /// </summary>
    private bool storeFieldTextBox_AddingFieldPart(object sender, K2FieldPart part)
    {
      if (part == null)
      {
        return false;
      }

      return part.CanWrite;
    }

    private bool retrieveFieldTextBox_AddingFieldPart(object sender, K2FieldPart part)
    {
      if (part == null)
      {
        return false;
      }

      return part.CanRead;
    }
  }
}
