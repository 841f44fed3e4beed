/*
 * Wizard page where the user picks one process XML field for a list item Update, Copy or Delete
 * action. The constructor reads the ListItemWizardDefinition from the event behind DataObject,
 * sets the help topic for the selected action, and hooks the Loaded and AddingFieldPart events.
 * Each activation rebuilds the grid controls and fills them from the definition's CurrentItem, and
 * deactivation writes the field back into that item. OnValidate requires the field to exist in the
 * process and pass a schema check. SelectedAction and CurrentItem are the state shared with the
 * wizard, and Create only gets a help topic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    /// <summary>
    /// Interaction logic for ProcessFieldPage.xaml
    /// </summary>
    public partial class ProcessFieldPage : WizardPage
    {
        #region declarations

        private PropertyWizard _propertyWizard;
        private Window _controlParentWindow;

        private ResManager _resMngr;
        private WizardData _wizardData;        
        /// <summary>
        /// Taken from Event.WizardDefinition in the constructor. Its SelectedAction picks the
        /// branch in every action switch on this page.
        /// </summary>
        private ListItemWizardDefinition _listItemWizardDefinition;        
        /// <summary>
        /// The three current-item fields hold CurrentItem cast to the type that matches the action.
        /// The cast yields null when the type differs.
        /// </summary>
        private UpdateItem _currentUpdateItem;
        private CopyItem _currentCopyItem;
        private DeletionItem _currentDeletionItem;

        /// <summary>
        /// Created with the page and reused: InitializeK2Controls removes and re-adds these same
        /// instances to grdMain on each activation.
        /// </summary>
        K2TextBox _k2TxtProcessField = new K2TextBox();
        Button _btnProcessField = new Button();
        CheckBox _chkPreserveMetadata = new CheckBox();
        #endregion

        #region constructors

        public ProcessFieldPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();

            _wizardData = wizardData;

            // Requires DataObject to be a ListItemEvent and its WizardDefinition to be a
            // ListItemWizardDefinition. Otherwise this line or the switch below throws
            // NullReferenceException.
            _listItemWizardDefinition = Event.WizardDefinition as ListItemWizardDefinition;

            switch (_listItemWizardDefinition.SelectedAction)
            {
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Create:
                    PageHelpIndex = "15020";
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Update:
                    PageHelpIndex = "15007";
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Copy:
                    PageHelpIndex = "15011";
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Delete:
                    PageHelpIndex = "15016";
                    break;
                // Any other action leaves PageHelpIndex unchanged.
                default:
                    break;
            }

            Loaded += new RoutedEventHandler(ListItemProcessField_Loaded);
            // Lets the page reject field parts as they are added to the text box; see
            // _k2TxtProcessField_AddingFieldPart.
            _k2TxtProcessField.AddingFieldPart += new AddingPartHandler(_k2TxtProcessField_AddingFieldPart);
        }

        #endregion

        #region Propeties

        public PropertyWizard PropertyWizard
        {
            get
            {
                // Throws when neither the base Wizard nor a set value is available. A non-null
                // Wizard always overwrites the cached value.
                if (_propertyWizard == null && Wizard == null)
                {
                    throw (new NullReferenceException("PropertyWizard cannot be null."));
                }
                else if (Wizard != null)
                {
                    _propertyWizard = Wizard;
                }
                return _propertyWizard;
            }
            set
            {
                _propertyWizard = value;
            }
        }

        public Window ControlParentWindow
        {
            get { return _controlParentWindow; }
            set { _controlParentWindow = value; }
        }

        public ListItemEvent Event
        {
            get
            { return DataObject as ListItemEvent; }
        }

        public ListItemEventItem EventItem
        {
            get { return (DataObject as ListItemEvent).EventItem; }
        }

        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource");
                }
                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        public WizardData WizardData
        {
            get
            {
                return _wizardData;
            }
            set
            {
                _wizardData = value;
            }
        }

        #endregion

        #region Methods

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            // Resources come before the context service, and InitScreen repeats both on each
            // activation.
            InitializeResources();
            SetControlsPluginContext();
        }

        protected override bool OnActivate()
        {
            // Rebuilds the controls and reloads values on every activation, so the page reflects
            // the definition's CurrentItem as it is now, not as it was at construction.
            InitScreen();
            
            // Repeats the constructor's mapping because SelectedAction is read again here and may
            // differ from its value when the page was built.
            switch (_listItemWizardDefinition.SelectedAction)
            {
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Create:
                    PageHelpIndex = "15020";
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Update:
                    PageHelpIndex = "15007";
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Copy:
                    PageHelpIndex = "15011";
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Delete:
                    PageHelpIndex = "15016";
                    break;
                default:
                    break;
            }

            return true;         
        }

        protected override bool OnDeactivate()
        {
             switch (_listItemWizardDefinition.SelectedAction)
            {
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Update:
                    // Each branch casts CurrentItem to the action's item type. A CurrentItem of
                    // another type gives null, and the next line then throws.
                    _currentUpdateItem = _listItemWizardDefinition.CurrentItem as UpdateItem;

                    _currentUpdateItem.UsePartOfProcessItems = true;
                    // Stores a Clone of the text box's field, not the text box's own instance,
                    // which InitializeK2Controls replaces on the next activation.
                    _currentUpdateItem.ProcessField = _k2TxtProcessField.K2Field.Clone<K2Field>();
                    // The name is written only when a field is chosen. With an empty box, the item
                    // keeps its previous ProcessFieldName.
                    if (!_k2TxtProcessField.IsEmpty)
                    {
                        _currentUpdateItem.ProcessFieldName = (_k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart).XmlFieldName;
                    }
                    // The check box is added to the grid only for items at version 2.0 or later,
                    // but it is read regardless. For older items it still holds the value
                    // PopulatePage loaded, so that value is written back unchanged.
                    _currentUpdateItem.PreserveMetadata = _chkPreserveMetadata.IsChecked.Value;
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Copy:
                    _currentCopyItem = _listItemWizardDefinition.CurrentItem as CopyItem;

                    _currentCopyItem.UsePartOfProcessItems = true;
                    _currentCopyItem.ProcessField = _k2TxtProcessField.K2Field.Clone<K2Field>();
                    if (!_k2TxtProcessField.IsEmpty)
                    {
                        _currentCopyItem.ProcessFieldName = (_k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart).XmlFieldName;
                    }
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Delete:
                    _currentDeletionItem = _listItemWizardDefinition.CurrentItem as DeletionItem;    

                    _currentDeletionItem.UsePartOfProcessItems = true;
                    _currentDeletionItem.ProcessField = _k2TxtProcessField.K2Field.Clone<K2Field>();
                    if (!_k2TxtProcessField.IsEmpty)
                    {
                        _currentDeletionItem.ProcessFieldName = (_k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart).XmlFieldName;
                    }
                    break;
                // Create and any other action store nothing from this page.
                default:
                    break;
            }

            return true;
            
        }

        protected override bool OnValidate()
        {
            bool isValid = true;

            // There are three failure outcomes. An empty box shows errorEmptyValue, a name missing
            // from Process.XmlFields shows errorMissingXMLField, and a known field that fails the
            // schema check shows errorInvalidProcessField. Only a passing field clears the error.
            if (_k2TxtProcessField.IsEmpty)
            {
                isValid = false;
                ShowK2Error(_k2TxtProcessField, SPSharedResources.errorEmptyValue);
            }
            else
            {
                // Only Parts[0] is examined, read as an XmlFieldPart.
                XmlFieldPart xmlFieldPart = _k2TxtProcessField.K2Field.Parts[0] as XmlFieldPart;

                if (Event.Activity.Process.XmlFields.Contains(xmlFieldPart.XmlFieldName))
                {
                    // Checks the part against the embedded schema resource named here, using the
                    // process reached through Event.Activity.
                    if (StandardValidation.EvaluateXmlFieldPartWithSchema(Event.Activity.Process, xmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml"))
                    {
                        HideK2Error(_k2TxtProcessField);
                    }
                    else
                    {
                        isValid = false;
                        ShowK2Error(_k2TxtProcessField, SPSharedResources.errorInvalidProcessField);
                    }
                }
                else
                {
                    isValid = false;
                    ShowK2Error(_k2TxtProcessField, SPSharedResources.errorMissingXMLField);
                }
            }
            
            return isValid;
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are detached before the text box is disposed. Removing with a new
                // delegate works because delegates compare equal when their target and method
                // match.
                if (_k2TxtProcessField != null)
                {
                    _k2TxtProcessField.AddingFieldPart -= new AddingPartHandler(_k2TxtProcessField_AddingFieldPart);
                }
                Loaded -= new RoutedEventHandler(ListItemProcessField_Loaded);

                if (_k2TxtProcessField != null)
                {
                    _k2TxtProcessField.Dispose();
                    _k2TxtProcessField = null;
                }

                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }
            _resMngr = null;

            // The item references are cleared whether or not disposing is true.
            _currentUpdateItem = null;
            _currentCopyItem = null;
            _currentDeletionItem = null;
            base.Dispose(disposing);
        }

        #endregion

        #region event handlers

        void ListItemProcessField_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the cursor in the field box as soon as the page is shown, with any existing
            // text selected.
            _k2TxtProcessField.Focus();
            _k2TxtProcessField.SelectAll();
            _k2TxtProcessField.TabIndex = 1;
        }

        /// <summary>
        /// Returns false to reject the part. Only XmlFieldPart values are checked, and they pass
        /// only when the field's item type is Std or ListItem; any other part type is accepted.
        /// </summary>
        bool _k2TxtProcessField_AddingFieldPart(object sender, K2FieldPart part)
        {
            bool partOk = true;

            if (part is XmlFieldPart)
            {
                // A rejected part clears the whole box, not just the new part, and shows
                // errorInvalidContent.
                if (!StandardValidation.IsValidSPIntegrationField(_wizardData.CurrentProcess, part as XmlFieldPart, new Workflow.Common.SharePoint.ProcessFields.ItemTypes[] { Workflow.Common.SharePoint.ProcessFields.ItemTypes.Std, Workflow.Common.SharePoint.ProcessFields.ItemTypes.ListItem }))
                {
                    ((sender as K2TextBox)).Clear();
                    ShowK2Error(sender as K2TextBox, SPSharedResources.errorInvalidContent);
                    partOk = false;
                    return partOk;
                }
            }

            return partOk;
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Order matters here. InitializeK2Controls sets K2Field to a new empty field for
        /// Event.EventItem, and PopulatePage must follow to overwrite it with the field stored on
        /// CurrentItem.
        /// </summary>
        public void InitScreen()
        {
            InitializeResources();
            SetControlsPluginContext();

            InitializeK2Controls();
            PopulatePage();
        }
        
        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        private void InitializeK2Controls()
        {
            // Removing first means repeated activations leave exactly one copy of each control in
            // grdMain, instead of adding the same element again.
            if (grdMain.Children.Contains(_k2TxtProcessField))
            {
                grdMain.Children.Remove(_k2TxtProcessField);
            }
            if (grdMain.Children.Contains(_btnProcessField))
            {
                grdMain.Children.Remove(_btnProcessField);
            }
            if (grdMain.Children.Contains(_chkPreserveMetadata))
            {
                grdMain.Children.Remove(_chkPreserveMetadata);
            }

            Grid.SetColumn(_k2TxtProcessField, 1);
            grdMain.Children.Add(_k2TxtProcessField);

            Grid.SetColumn(_btnProcessField, 3);
            grdMain.Children.Add(_btnProcessField);

            _btnProcessField.Style = (FindResource("K2ContextBrowserButtonStyle") as Style);

            // The box takes a single field, chosen only through the browser button in column 3 and
            // not by typing.
            _k2TxtProcessField.ContextBrowserButton = _btnProcessField;
            _k2TxtProcessField.SingleField = true;
            _k2TxtProcessField.AllowUserInput = false;
            _k2TxtProcessField.K2Field = new K2Field(Event.EventItem);

            // The preserve-metadata option appears only for Update on event items at version 2.0
            // or later. For example, version 2.0 or 2.1 shows it and 1.0 does not.
            if (_listItemWizardDefinition.SelectedAction == Workflow.Common.SharePoint.ListItem.ActionTypes.Update && EventItem.CurrentVersion >= new Version("2.0"))
            {
                _chkPreserveMetadata.Content = SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource.labelPreserveMetadataNotUpdated;
                _chkPreserveMetadata.Margin = new Thickness(6, 0, 0, 0);
                Grid.SetColumn(_chkPreserveMetadata, 1);
                Grid.SetRow(_chkPreserveMetadata, 2);
                grdMain.Children.Add(_chkPreserveMetadata);
            }

            if (PropertyWizard != null)
                Shared.AddContextService(_k2TxtProcessField, PropertyWizard);
            // Applies the shared text box settings, filtered to content fields.
            Shared.SetK2TextboxProperties(_k2TxtProcessField,
                true,
                FieldFilters.ContentField);
        }

        private void PopulatePage()
        {
            // When CurrentItem is not the action's type, the cast gives null and the box keeps the
            // empty field from InitializeK2Controls.
            switch (_listItemWizardDefinition.SelectedAction)
            {
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Update:
                    _currentUpdateItem = _listItemWizardDefinition.CurrentItem as UpdateItem;
                    if (_currentUpdateItem != null)
                    {
                        _k2TxtProcessField.K2Field = _currentUpdateItem.ProcessField;
                        // Only Update restores the check box; Copy and Delete items carry no
                        // preserve-metadata setting on this page.
                        _chkPreserveMetadata.IsChecked = _currentUpdateItem.PreserveMetadata;
                    }
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Copy:
                    _currentCopyItem = _listItemWizardDefinition.CurrentItem as CopyItem;
                    if (_currentCopyItem != null)
                    {
                        _k2TxtProcessField.K2Field = _currentCopyItem.ProcessField;
                    }
                    break;
                case Workflow.Common.SharePoint.ListItem.ActionTypes.Delete:
                    _currentDeletionItem = _listItemWizardDefinition.CurrentItem as DeletionItem;
                    if (_currentDeletionItem != null)
                    {
                        _k2TxtProcessField.K2Field = _currentDeletionItem.ProcessField;
                    }
                    break;
                default:
                    break;
            }
        }

        private void SetControlsPluginContext()
        {
            if (PropertyWizard != null)
                Shared.AddContextService(_k2TxtProcessField, PropertyWizard);
        }
        
        /// <summary>
        /// Gives the text box a parent. A set ControlParentWindow wins; otherwise the host's window
        /// handle is used when a host exists, and nothing is set without one.
        /// </summary>
        private void SetK2TextBoxHandles()
        {
            if (ControlParentWindow == null)
            {
                if (PropertyWizard.Host != null)
                {
                    IntPtr hostWindow = PropertyWizard.Host.WindowHandle;
                    _k2TxtProcessField.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                }
            }
            else
            {
                _k2TxtProcessField.ParentWindow = ControlParentWindow;
            }
        }
        #endregion

    }
}
