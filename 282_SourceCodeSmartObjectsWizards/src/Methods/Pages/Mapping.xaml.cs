 /*
  * Lets the user pick how one item of a SmartObject method is mapped: to a method parameter, a
  * SmartObject property, a system value or a literal value. The constructor builds a DataSet of
  * four tables and binds them to the combo boxes. The property and parameter lists combine the
  * method's own items with caller-supplied temporary ones, sorted by display name.
  * SetCurrentMapping preselects an existing mapping, and changing the mapping type shows only the
  * matching input. The Create button opens a modal CreateItem dialog; a new property or parameter
  * made there is appended to the caller's list and to the bound table, then selected. OK validates
  * the choice, raises OKClicked and closes the host window, through which all error messages are
  * shown and hidden, so Window has to be assigned before those paths run.
  */
 using System;
 using System.Collections.Generic;
 using System.Data;
 using System.Linq;
 using System.Windows;
 using System.Windows.Controls;
 using SourceCode.Common;
 using SourceCode.Framework;
 using SourceCode.SmartObjects.Authoring;
 using SourceCode.SmartObjects.Wizards.Methods.Resources;
 using SourceCode.Workflow.VisualDesigners.WizardHost;
 using SourceCode.Workflow.WizardFramework.Controls;
 
 namespace SourceCode.SmartObjects.Wizards.Methods.Pages
 {
     /// <summary>
     /// Interaction logic for Mapping.xaml
     /// </summary>
     public partial class Mapping : IDisposable
     {
         #region Events
 
         /// <summary>
         /// Raised by okButton_Click only after IsValidChoice succeeds, and before the host window
         /// is closed, so handlers run while the page's selections are still in place.
         /// </summary>
         internal delegate void OnOKClicked();
         internal event OnOKClicked OKClicked;
 
         #endregion
 
         #region Variables
 
         /// <summary>
         /// Host modal window; its handle parents the create dialog and warning box, it shows and
         /// hides the K2 errors, and OK and Cancel close it.
         /// </summary>
         private IModalWindow _window;
         private SmartMethodDefinition _method;
         /// <summary>
         /// The temporary lists are the caller's own objects: properties and parameters created on
         /// this page are added to them, so the caller sees the additions even if the dialog is
         /// later cancelled.
         /// </summary>
         private List<SmartPropertyDefinition> _tempProperties;
         private List<SmartMethodParameterDefinition> _tempParameters;
         /// <summary>
         /// Holds the mappingTypes, propertyList, parameterList and systemValues tables that the
         /// combo boxes are bound to; created rows are added here as well.
         /// </summary>
         private DataSet _set;
         /// <summary>
         /// Content of the create dialog; any previous instance is disposed before a new one is
         /// built, and the current one after a valid OK.
         /// </summary>
         private CreateItem _createItem;
         /// <summary>
         /// Passed to CreateItem and used in the create dialog's title; set only by
         /// SetCurrentMapping.
         /// </summary>
         private string _currentObjectName;
         private WizardButtonCanvas _createButton;
         /// <summary>
         /// Type given to newly created properties and parameters; it stays Text unless
         /// SetCurrentMapping supplies another.
         /// </summary>
         private PropertyDefinitionType _propType;
         private WizardButtonCanvas _okButton;
         private WizardButtonCanvas _cancelButton;
         /// <summary>
         /// Non-null only while createButton_Click is showing the create dialog; it is disposed and
         /// cleared once Show returns.
         /// </summary>
         private ModalWindow _createWindow;
         /// <summary>
         /// Stops Dispose from running its cleanup a second time.
         /// </summary>
         private bool _isDisposed;
        
         #endregion
 
         #region Properties
 
         internal IModalWindow Window
         {
             get { return _window; }
             set { _window = value; }
         }
         /// <summary>
         /// Returns the same list passed to the constructor, so it includes any property created on
         /// this page.
         /// </summary>
         internal List<SmartPropertyDefinition> TempProperties
         {
             get { return _tempProperties; }
         }
 
         internal List<SmartMethodParameterDefinition> TempParameters
         {
             get { return _tempParameters; }
         }
 
         #endregion
 
         #region Constructors
 
         /// <summary>
         /// Initializes a new instance of the <see cref="Mapping"/> class.
         /// </summary>
         /// <param name="method">The method.</param>
         /// <param name="tempProperties">The temp properties.</param>
         /// <param name="tempParameters">The temp parameters.</param>
         /// <param name="showParameters">if set to <c>true</c> [show parameters].</param>
         public Mapping(SmartMethodDefinition method, List<SmartPropertyDefinition> tempProperties, List<SmartMethodParameterDefinition> tempParameters, bool showParameters)
         {
             // Default property type until SetCurrentMapping passes the real one.
             _propType = PropertyDefinitionType.Text;
             _method = method;
             _tempParameters = tempParameters;
             _tempProperties = tempProperties;
             // Must run before any of the following lines, since they use controls declared in the
             // markup.
             InitializeComponent();
             SOMethodText.Text = method.Metadata.DisplayName;
             // Initialize creates _createButton, which HideAllOptions touches, so it runs before
             // the combo boxes receive their data.
             Initialize();
             // With showParameters false the mapping-type list has no Parameter entry, so
             // parameter mappings cannot be chosen.
             InitializeDataSet(showParameters);
         }
 
         #endregion
 
         #region Methods
         /// <summary>
         /// Sets the initial state of controls.
         /// </summary>
         /// <param name="name">The name.</param>
         /// <param name="mappingType">Type of the mapping.</param>
         /// <param name="currentObjectName">Name of the current object.</param>
         /// <param name="propType">Type of the prop.</param>
         internal void SetCurrentMapping(string name, string mappingType, string currentObjectName, PropertyDefinitionType propType)
         {
             // Stored for the create dialog; it does not affect which input is shown.
             _currentObjectName = currentObjectName;
             // A null or empty mappingType selects Property in the combo, but the switch below
             // matches no case for it, so this method then changes no input visibility itself.
             if(!string.IsNullOrEmpty(mappingType))
             {
                 this.MappingTypeCombo.SelectedValue = mappingType;
             }
             else
             {
                 this.MappingTypeCombo.SelectedValue = PropertyMappingType.Property;
             }
             // Stored before the switch so a property or parameter created later gets this type.
             _propType = propType;
             // The case labels are the PropertyMappingType member names, which is the text stored
             // in the string-typed mappingType column of the mappingTypes table.
             switch (mappingType)
             {
                 case "Parameter":
                     this.SOParameterCombo.SelectedValue = name;
                     // HideAllOptions disables the create button and clears the value field, so it
                     // has to run before the button is re-enabled and the chosen input shown.
                     HideAllOptions();
                     this._createButton.IsEnabled = true;
                     this.SOParameterCombo.Visibility = Visibility.Visible;
                     this.SOParameterName.Visibility = Visibility.Visible;
                     break;
                 case "Property":
                     this.SOPropertyCombo.SelectedValue = name;
                     HideAllOptions();
                     this._createButton.IsEnabled = true;
                     this.SOPropertyCombo.Visibility = Visibility.Visible;
                     this.SOPropertyName.Visibility = Visibility.Visible;
                     break;
                 // System mappings leave the create button disabled; only parameters and
                 // properties can be created here.
                 case "System":
                     this.SystemCombo.SelectedValue = name;
                     HideAllOptions();
                     this.SystemCombo.Visibility = Visibility.Visible;
                     this.SystemName.Visibility = Visibility.Visible;
                     break;
                 // For Value, name is the literal text: the field's parts are cleared and replaced
                 // by that single part, and the field is assigned back so the control takes the
                 // change.
                 case "Value":
                     HideAllOptions();
                     var field = ValueText.K2Field;
                     field.Parts.Clear();
                     field.Parts.Add(name);
                     ValueText.K2Field = field;
                     ValueText.Visibility = Visibility.Visible;
                     ValueName.Visibility = Visibility.Visible;
                     break;
             }
         }

         /// <summary>
         /// Initializes this instance.
         /// </summary>
         private void Initialize()
         {
             // Caption labels come from the resource strings rather than from the markup.
             SOMethodName.Text = Methods.Resources.Resource.SOMethodName;
             MappingTypeName.Text = Methods.Resources.Resource.MappingTypeName;
             SOParameterName.Text = Methods.Resources.Resource.SOParameterName;
             SOPropertyName.Text = Methods.Resources.Resource.SOPropertyName;
             ValueName.Text = Methods.Resources.Resource.ValueName;
             SystemName.Text = Methods.Resources.Resource.SystemName;
 
             // The Create button starts disabled and is enabled only when Parameter or Property is
             // the mapping type; it sits left-aligned in column 0 of BottomGrid, with OK in column
             // 1 and Cancel in column 3.
             _createButton = new WizardButtonCanvas(Methods.Resources.Resource.CreateButton, 60, WizardButtonStyles.AllRounds);
             _createButton.Click += createButton_Click;
             _createButton.IsEnabled = false;
             BottomGrid.Children.Add(_createButton);
             _createButton.Margin = new Thickness(4, 0, 0, 0);
             _createButton.HorizontalAlignment = HorizontalAlignment.Left;
             Grid.SetColumn(_createButton, 0);
 
             _okButton = new WizardButtonCanvas(Methods.Resources.Resource.OkButton, 60, WizardButtonStyles.AllRounds);
             _okButton.Click += okButton_Click;
             _okButton.HorizontalAlignment = HorizontalAlignment.Right;
             BottomGrid.Children.Add(_okButton);
             Grid.SetColumn(_okButton, 1);
 
             _cancelButton = new WizardButtonCanvas(Methods.Resources.Resource.CancelButton, 60, WizardButtonStyles.AllRounds);
             _cancelButton.Click += cancelButton_Click;
             _cancelButton.HorizontalAlignment = HorizontalAlignment.Right;
             BottomGrid.Children.Add(_cancelButton);
             Grid.SetColumn(_cancelButton, 3);
 
             // Overrides the value field's info message with empty text.
             ValueText.OverrideInfoMessage = true;
             ValueText.InfoMessage = "";
         }
         /// <summary>
         /// Initializes the data set.
         /// </summary>
         /// <param name="showParameters">if set to <c>true</c> [show parameters].</param>
         private void InitializeDataSet(bool showParameters)
         {
             _set = new DataSet();
             var tableMappingTypes = new DataTable("mappingTypes");
             tableMappingTypes.Columns.Add("mappingType");
             tableMappingTypes.Columns.Add("mappingTypeDisplay");
             _set.Tables.Add(tableMappingTypes);
             // This first row is only added when showParameters is true; otherwise it is dropped
             // when row is reassigned below.
             DataRow row = tableMappingTypes.NewRow();
             
             // Rows are added in the order Parameter (optional), Property, System, Value, which is
             // the order the mapping-type combo lists them.
             if (showParameters)
             {
                 row["mappingType"] = PropertyMappingType.Parameter;
                 row["mappingTypeDisplay"] = Resource.MappingParameterInList;
                 tableMappingTypes.Rows.Add(row);
             }
             
             row = tableMappingTypes.NewRow();
             row["mappingType"] = PropertyMappingType.Property;
             row["mappingTypeDisplay"] = Resource.MappingPropertyInList;
             tableMappingTypes.Rows.Add(row);
             
             row = tableMappingTypes.NewRow();
             row["mappingType"] = PropertyMappingType.System;
             row["mappingTypeDisplay"] = Resource.MappingSystemInList;
             tableMappingTypes.Rows.Add(row);
             
             row = tableMappingTypes.NewRow();
             row["mappingType"] = PropertyMappingType.Value;
             row["mappingTypeDisplay"] = Resource.MappingValueInList;
             tableMappingTypes.Rows.Add(row);
             
             // Gathers the SmartObject's own properties followed by the temporary ones into a
             // scratch table, which is never added to the set.
             DataTable tableProperties = new DataTable("propertyList");
             tableProperties.Columns.Add("name");
             tableProperties.Columns.Add("displayname");
             for (int i = 0; i < _method.SmartObjectDefinition.Properties.Count; i++)
             {
                 row = tableProperties.NewRow();
                 row["name"] = _method.SmartObjectDefinition.Properties[i].Name;
                 row["displayname"] = _method.SmartObjectDefinition.Properties[i].Metadata.DisplayName;
                 tableProperties.Rows.Add(row);
             }
             for (int i = 0; i < _tempProperties.Count; i++)
             {
                 row = tableProperties.NewRow();
                 row["name"] = _tempProperties[i].Name;
                 row["displayname"] = _tempProperties[i].Metadata.DisplayName;
                 tableProperties.Rows.Add(row);
             }
 
             // An empty filter with sort "displayname" returns every row ordered by display name
             // as text, for example "Zip", "City", "Name" become "City", "Name", "Zip"; the rows
             // are then copied by ItemArray into a fresh table that is added to the set.
             DataRow[] propertyRows = tableProperties.Select("", "displayname");
             tableProperties = new DataTable("propertyList");
             tableProperties.Columns.Add("name");
             tableProperties.Columns.Add("displayname");
             _set.Tables.Add(tableProperties);
             for (int i = 0; i < propertyRows.Length; i++)
             {
                 tableProperties.Rows.Add(propertyRows[i].ItemArray);
             }
 
             // Same gather, sort and copy steps as for properties, using the method's parameters
             // followed by the temporary parameters.
             DataTable tableParameters = new DataTable("parameterList");
             tableParameters.Columns.Add("name");
             tableParameters.Columns.Add("displayname");
             for (int i = 0; i < _method.Parameters.Count; i++)
             {
                 row = tableParameters.NewRow();
                 row["name"] = _method.Parameters[i].Name;
                 row["displayname"] = _method.Parameters[i].Metadata.DisplayName;
                 tableParameters.Rows.Add(row);
             }
 
             for (int i = 0; i < _tempParameters.Count; i++)
             {
                 row = tableParameters.NewRow();
                 row["name"] = _tempParameters[i].Name;
                 row["displayname"] = _tempParameters[i].Metadata.DisplayName;
                 tableParameters.Rows.Add(row);
             }
 
             DataRow[] parameterRows = tableParameters.Select("", "displayname");
             tableParameters = new DataTable("parameterList");
             tableParameters.Columns.Add("name");
             tableParameters.Columns.Add("displayname");
             _set.Tables.Add(tableParameters);
             for (int i = 0; i < parameterRows.Length; i++)
             {
                 tableParameters.Rows.Add(parameterRows[i].ItemArray);
             }
 
             // Each system row stores the SystemType member name as its value and a resource
             // string as its display text; the rows keep the order written here, so
             // ThisSmartObjectName is first.
             var tableSystem = new DataTable("systemValues");
             tableSystem.Columns.Add("systemValue");
             tableSystem.Columns.Add("displayname");
             _set.Tables.Add(tableSystem);
             row = tableSystem.NewRow();
             row["systemValue"] = SystemType.ThisSmartObjectName.ToString();
             row["displayname"] = Resource.SystemSODisplayName;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] = SystemType.ThisSmartObjectGuid.ToString();
             row["displayname"] = Resource.SystemSOGuid;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] =SystemType.ThisSmartObjectDisplayName.ToString();
             row["displayname"] = Resource.SystemSOName;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] = SystemType.ConnectedUserFQN.ToString();
             row["displayname"] = Resource.SystemSOConnectedUser;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] = SystemType.ConnectedUserEmail.ToString();
             row["displayname"] =Resource.SystemSOConnectedUserEmail;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] = SystemType.ConnectedUserName.ToString();
             row["displayname"] = Resource.SystemSOConnectedUserName;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] = SystemType.ConnectedUserManager.ToString();
             row["displayname"] =Resource.SystemSOConnectedUserManager;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] = SystemType.ConnectedUserDisplayName.ToString();
             row["displayname"] = Resource.SystemSOConnectedUserDisplayName;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] =SystemType.ServerDate.ToString();
             row["displayname"] = Resource.SystemSOServerDate;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] = SystemType.ServerTime.ToString();
             row["displayname"] =Resource.SystemSOServerTime;
             tableSystem.Rows.Add(row);
             row = tableSystem.NewRow();
             row["systemValue"] = SystemType.ServerDateTime.ToString();
             row["displayname"] =Resource.SystemSOServerDateTime;
             tableSystem.Rows.Add(row);
             // Each combo box is bound by setting its DataContext to one table of the set.
             MappingTypeCombo.DataContext =_set.Tables["mappingTypes"];
             SOPropertyCombo.DataContext = _set.Tables["propertyList"];
             SOParameterCombo.DataContext = _set.Tables["parameterList"];
             SystemCombo.DataContext = _set.Tables["systemValues"];
         }

         /// <summary>
         /// Hides all options.
         /// </summary>
         private void HideAllOptions()
         {
             // Collapsed rather than Hidden, so the unused inputs take no layout space.
             _createButton.IsEnabled = false;
             SOParameterCombo.Visibility = Visibility.Collapsed;
             SOParameterName.Visibility = Visibility.Collapsed;
             SOPropertyCombo.Visibility = Visibility.Collapsed;
             SOPropertyName.Visibility = Visibility.Collapsed;
             SystemCombo.Visibility = Visibility.Collapsed;
             SystemName.Visibility = Visibility.Collapsed;
             ValueText.Visibility = Visibility.Collapsed;
             ValueName.Visibility = Visibility.Collapsed;
             // The value field is emptied on every call, so switching to another mapping type
             // discards any literal text already entered.
             var field = ValueText.K2Field;
             field.Parts.Clear();
             ValueText.K2Field = field;
         }

         /// <summary>
         /// Determines whether this instance is valid choice.
         /// </summary>
         /// <returns>
         /// 	<c>true</c> if this instance is valid choice; otherwise, <c>false</c>.
         /// </returns>
         private bool IsValidChoice()
         {
             // Checks a mapping type is chosen first, then that the input for that type has a
             // value; the error is shown beside the control concerned.
             if (MappingTypeCombo.SelectedValue == null)
             {
                 Window.ShowK2Error(MappingTypeCombo, Methods.Resources.Resource.Err_MappingTypeEmpty);
                 return false;
             }
             switch (MappingTypeCombo.SelectedValue.ToString())
             {
                 case "Parameter":
                     if (SOParameterCombo.SelectedValue == null)
                     {
                         Window.ShowK2Error(SOParameterCombo, Methods.Resources.Resource.Err_ParameterEmpty);
                         return false;
                     }
                     break;
                 case  "Property":
                     if (SOPropertyCombo.SelectedValue == null)
                     {
                         Window.ShowK2Error(SOPropertyCombo, Methods.Resources.Resource.Err_PropertyEmpty);
                         return false;
                     }
                     break;
                 case "System":
                     if (SystemCombo.SelectedValue == null)
                     {
                         Window.ShowK2Error(SystemCombo, Methods.Resources.Resource.Err_SystemEmpty);
                         return false;
                     }
                     break;
                 case "Value":
                     // The literal value is checked through the field's IsEmpty rather than
                     // through its parts list.
                     if (ValueText.IsEmpty)
                     {
                         Window.ShowK2Error(ValueText, Methods.Resources.Resource.Err_ValueEmpty);
                         return false;
                     }
                     break;
                 // An unrecognised mapping type fails without showing any message.
                 default:
                     return false;
             }
             return true;
         }
         #endregion
 
         #region Event Handlers

         /// <summary>
         /// Handles the SelectionChanged event of the MappingType control.
         /// </summary>
         /// <param name="sender">The source of the event.</param>
         /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
         private void MappingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
         {
             // A null selection is ignored, leaving the current inputs and errors as they are.
             if(MappingTypeCombo.SelectedValue != null)
             {
                 // Clears errors left by an earlier failed validation before the visible inputs
                 // change.
                 HideK2Errors();
                 switch (MappingTypeCombo.SelectedValue.ToString())
                 {
                     case "Parameter":
                         HideAllOptions();
                         this._createButton.IsEnabled = true;
                         this.SOParameterCombo.Visibility = Visibility.Visible;
                         this.SOParameterName.Visibility = Visibility.Visible;
                         break;
                     case "Property":
                         HideAllOptions();
                         this._createButton.IsEnabled = true;
                         this.SOPropertyCombo.Visibility = Visibility.Visible;
                         this.SOPropertyName.Visibility = Visibility.Visible;
                         break;
                     case "System":
                         HideAllOptions();
                         this.SystemCombo.Visibility = Visibility.Visible;
                         this.SystemName.Visibility = Visibility.Visible;
                         break;
                     case "Value":
                         // Before the page is loaded, choosing Value neither hides the other
                         // inputs nor clears the value field; after loading, it resets the field
                         // to empty.
                         if (IsLoaded)
                         {
                             HideAllOptions();
                         }
                         this.ValueText.Visibility = Visibility.Visible;
                         this.ValueName.Visibility = Visibility.Visible;
                         break;
                 }
             }
         }

         /// <summary>
         /// Handles the Click event of the createButton control.
         /// </summary>
         /// <param name="sender">The source of the event.</param>
         /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
         private void createButton_Click(object sender, RoutedEventArgs e)
         {
             // Disposes dialog content left from an earlier use of the button.
             if (_createItem != null)
             {
                 _createItem.Dispose();
                 _createItem = null;
             }
             if (MappingTypeCombo.SelectedValue == null)
             {
                 return;
             }
             // Enum.Parse turns the selected text back into PropertyMappingType; for Property the
             // property table is passed first and the parameter table second, and for Parameter
             // the two are swapped.
             if (MappingTypeCombo.SelectedValue.ToString() == "Property")
             {
                 _createItem = new CreateItem((PropertyMappingType)Enum.Parse(typeof(PropertyMappingType), MappingTypeCombo.SelectedValue.ToString()), this._currentObjectName, _set.Tables["propertyList"], _set.Tables["parameterList"], _method);
             }
             else if (MappingTypeCombo.SelectedValue.ToString() == "Parameter")
             {
                 _createItem = new CreateItem((PropertyMappingType)Enum.Parse(typeof(PropertyMappingType), MappingTypeCombo.SelectedValue.ToString()), this._currentObjectName, _set.Tables["parameterList"], _set.Tables["propertyList"], _method);
             }
             // The dialog is parented to the host window and sized from the CreateItem content.
             _createWindow = (ModalWindow)SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(_window.WindowHandle, _createItem, new Size(_createItem.Width, _createItem.Height), false);
             _createItem.Window = _createWindow;
             _createWindow.CreateButtonArea(true);
             // The OK handler is attached only for the time Show runs; right after Show returns it
             // is detached and the window disposed and cleared.
             _createWindow.OKClicked += createWindow_OKClicked;
             // The title is the MapProperty resource formatted with the current object name.
             _createWindow.SetTitle(string.Format(Methods.Resources.Resource.MapProperty, this._currentObjectName));
             _createWindow.ShowButton(ModalWindowButtonTypes.OK);
             _createWindow.ShowButton(ModalWindowButtonTypes.Cancel);
             _createWindow.Show();
             _createWindow.OKClicked -= createWindow_OKClicked;
             _createWindow.Dispose();
             _createWindow = null;
         }

         /// <summary>
         /// Handles the OKClicked event of the createWindow control.
         /// </summary>
         /// <param name="sender">The source of the event.</param>
         /// <param name="e">The <see cref="SourceCode.Framework.ModalWindowButtonClickEventArgs"/> instance containing the event data.</param>
         private void createWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
         {
             // Invalid input shows a warning naming the typed text and keeps _createItem.
             if (_createItem.IsValidValue())
             {
                 if (MappingTypeCombo.SelectedValue != null)
                 {
                     if (MappingTypeCombo.SelectedValue.ToString() == "Property")
                     {
                         // A new property takes the typed text as its display name,
                         // FormatSystemName of that text as its system name and _propType as its
                         // type.
                         SmartPropertyDefinition property = new SmartPropertyDefinition();
                         property.Metadata.DisplayName = _createItem.CreatedValue.Text;
                         property.Name = FormatSmartObject.FormatSystemName(_createItem.CreatedValue.Text);
                         property.Type = this._propType;
                         // Added to both the caller's list and the bound table; the new row goes
                         // at the end, so it sits outside the display-name order set up at load.
                         _tempProperties.Add(property);
                         DataRow row = _set.Tables["propertyList"].NewRow();
                         row["name"] = property.Name;
                         row["displayname"] = property.Metadata.DisplayName;
                         _set.Tables["propertyList"].Rows.Add(row);
                         // Selecting by the new system name makes the combo show the property just
                         // created.
                         SOPropertyCombo.SelectedValue = property.Name;
                     }
                     else
                     {
                         // Every mapping type other than Property takes this branch and creates a
                         // method parameter from the typed text.
                         SmartMethodParameterDefinition parameter = new SmartMethodParameterDefinition();
                         parameter.Metadata.DisplayName = _createItem.CreatedValue.Text;
                         parameter.Name = FormatSmartObject.FormatSystemName(_createItem.CreatedValue.Text);
                         // Parameters map Decimal to Memo. Every other property type is copied
                         // unchanged.
                         if (this._propType == PropertyDefinitionType.Decimal)
                         {
                             parameter.Type = PropertyDefinitionType.Memo;
                         }
                         else
                         {
                             parameter.Type = this._propType;
                         }
                         // Added to the caller's list and to the bound table, then selected, the
                         // same as a new property.
                         _tempParameters.Add(parameter);
                         DataRow row = _set.Tables["parameterList"].NewRow();
                         row["name"] = parameter.Name;
                         row["displayname"] = parameter.Metadata.DisplayName;
                         _set.Tables["parameterList"].Rows.Add(row);
                         SOParameterCombo.SelectedValue = parameter.Name;
                     }
                 }
                 // Disposed only after a valid entry, so the next Create click starts with fresh
                 // dialog content.
                 if (_createItem != null)
                 {
                     _createItem.Dispose();
                     _createItem = null;
                 }
             }
             else
             {
                 ModalWindow.ShowMessage(Window.WindowHandle, ModalWindowIconTypes.Warning, Methods.Resources.Resource.ErrorHead, string.Format(Methods.Resources.Resource.InvalidNameMessage, _createItem.CreatedValue.Text), ModalWindowButtonTypes.OK);
             }
         }

         /// <summary>
         /// Handles the Click event of the cancelButton control.
         /// </summary>
         /// <param name="sender">The source of the event.</param>
         /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
         private void cancelButton_Click(object sender, RoutedEventArgs e)
         {
             // Closes without raising OKClicked; anything created in the meantime stays in the
             // caller's temporary lists.
             if (this._window != null)
             {
                 _window.Close();
             }
         }

         /// <summary>
         /// Handles the Click event of the okButton control.
         /// </summary>
         /// <param name="sender">The source of the event.</param>
         /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
         private void okButton_Click(object sender, RoutedEventArgs e)
         {
             // When validation fails, IsValidChoice has already shown the error and the window
             // stays open.
             if (IsValidChoice())
             {
                 if (OKClicked != null)
                 {
                     OKClicked();
                 }
                 if (this._window != null)
                 {
                     _window.Close();
                 }
             }
         }

         #region HideK2Errors
         /// <summary>
         /// Hides the K2 errors.
         /// </summary>
         private void HideK2Errors()
         {
             // Clears the error on all five inputs, whichever one raised it.
             Window.HideK2Error(SOParameterCombo);
             Window.HideK2Error(SOPropertyCombo);
             Window.HideK2Error(MappingTypeCombo);
             Window.HideK2Error(SystemCombo);
             Window.HideK2Error(ValueText);
         }

         #endregion
         #endregion

        #region Dispose

        /// <summary>
        /// Finalizer path: Dispose(false) skips the managed cleanup and only clears the references.
        /// </summary>
        ~Mapping()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // A second call returns at once; SuppressFinalize keeps the finalizer from running
            // Dispose(false) afterwards.
            if (_isDisposed)
            {
                return;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Managed cleanup empties and disposes every table before the set itself, and detaches
            // each button's Click handler and removes it from BottomGrid before disposing it.
            if (disposing)
            {
                if (_set != null)
                {
                    for (int i = 0; i < _set.Tables.Count; i++)
                    {
                        _set.Tables[i].Rows.Clear();
                        _set.Tables[i].Dispose();
                    }
                    _set.Dispose();
                }
                if (_createItem != null)
                {
                    _createItem.Dispose();
                }
                if (_createButton != null)
                {
                    _createButton.Click -= createButton_Click;
                    BottomGrid.Children.Remove(_createButton);
                    _createButton.Dispose();
                }
                if (_okButton != null)
                {
                    _okButton.Click -= okButton_Click;
                    BottomGrid.Children.Remove(_okButton);
                    _okButton.Dispose();
                }
                if (_cancelButton != null)
                {
                    _cancelButton.Click -= cancelButton_Click;
                    BottomGrid.Children.Remove(_cancelButton);
                    _cancelButton.Dispose();
                }
                if (_createWindow != null)
                {
                    _createWindow.OKClicked -= createWindow_OKClicked;
                    _createWindow.Dispose();
                }
                // Clearing the temporary list fields only drops this page's references; the
                // caller's lists keep their items.
                this._currentObjectName = null;
                this._tempProperties = null;
                this._tempParameters = null;
                // The value field is disposed and then removed from mainGrid when that grid is
                // present.
                if(ValueText != null)
                {
                    ValueText.Dispose();
                    if (mainGrid != null)
                    {
                        mainGrid.Children.Remove(ValueText);
                    }
                }
            }
            // These references are cleared on both the Dispose and finalizer paths.
            _window = null;
            _method = null;
            _set = null;
            ValueText = null;
            _createWindow = null;
            _okButton = null;
            _cancelButton = null;
            _createButton = null;
            _createItem = null;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Handles the Loaded event of the Canvas control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            // SelectedIndex -1 means nothing is selected; each filled combo without a selection
            // then defaults to its first row, while a selection made by SetCurrentMapping is kept.
            if (SystemCombo.HasItems && SystemCombo.SelectedIndex == -1)
            {
                SystemCombo.SelectedIndex = 0;
            }
            if (SOPropertyCombo.HasItems && SOPropertyCombo.SelectedIndex == -1)
            {
                SOPropertyCombo.SelectedIndex = 0;
            }
            if(SOParameterCombo.HasItems && SOParameterCombo.SelectedIndex == -1)
            {
                SOParameterCombo.SelectedIndex = 0;
            }
        }

        #endregion

    }
}
