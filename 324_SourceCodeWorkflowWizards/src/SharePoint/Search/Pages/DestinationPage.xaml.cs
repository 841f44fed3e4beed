/*
 * Drives a wizard page that edits a SharePoint search event's destination: which kind of process
 * field receives the results, the destination field itself, and how many items to return or no
 * limit. The combo box shows localized names, and _htProcessFieldTypes maps each name back to the
 * enum member name stored in Event.EventItem.ProcessFieldType. That stored type controls which XML
 * process fields the destination box accepts, and which item type a new field gets when one is
 * made through the modal name box. Values are read from the event item when the page is activated
 * or given its plugin context. They are written back when the page is deactivated or passes
 * validation.
 */
#pragma warning disable 1591

namespace SourceCode.Workflow.Wizards.SharePoint.Search.Pages
{
    using System;
    using System.Drawing;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using SourceCode.HostClientAPI;
    using SourceCode.Framework;
    using SourceCode.Framework.Serialization;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Common;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Interfaces;
    using SourceCode.Workflow.Design.Plugins.Events;
    using SourceCode.Workflow.Design.SharePoint;
    using SourceCode.Workflow.Design.SharePoint.Search;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Workflow.Wizards.Validation;
    using SourceCode.Workflow.Wizards.SharePoint.Common;
    using SourceCode.Workflow.Wizards.SharePoint.Shared.ControlContent;
    using SourceCode.Workflow.Wizards.SharePoint.Search.Common;
    using ProcessFields = SourceCode.Workflow.Common.SharePoint.ProcessFields;
    using SearchResources = SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources;

    /// <summary>
    /// Interaction logic for DestinationPage.xaml
    /// </summary>
    public partial class DestinationPage : WizardPage
    {
        /// <summary>
        /// These constants are compared with Event.EventItem.ProcessFieldType, which holds an enum
        /// member name (the value side of _htProcessFieldTypes), so they must match the
        /// ProcessFields.ItemTypes member names exactly.
        /// </summary>
        private const string Documents = "Documents";
        private const string ListItems = "ListItems";
        private const string Pages = "Pages";
        private const string Records = "Records";

        private ResManager _resMngr;
        /// <summary>
        /// Key is the translated display text and value is the enum member name. Hashtable.Add
        /// throws on a duplicate key, so two members with the same translated text would fail
        /// during construction.
        /// </summary>
        private Hashtable _htProcessFieldTypes = new Hashtable();
        /// <summary>
        /// The fields from here to _modal are created each time the new-process-field button is
        /// clicked and are released in Dispose.
        /// </summary>
        private SourceCode.Workflow.Authoring.K2Field _modelK2Field;
        private SingleTextBox _singleTextBox;
        private IModalWindow _modal;
        private string _lastSelectedType = null;
        public IWizardHostService _IWizardHostService;

        #region Constructor

        public DestinationPage(SearchEvent dataObject)
            : base(dataObject)
        {
            this.PageHelpIndex = "19006";
            InitializeComponent();
            // The table and the combo box use the same resource keys, so every combo item has a
            // matching table key; enum members without a resource string are left out of both.
            InitializeEnumTable(_htProcessFieldTypes, typeof(ProcessFields.ItemTypes), ResMngr, "labelProcessFieldType");
            PopulateCombo(cmbProcessFieldType, typeof(ProcessFields.ItemTypes), ResMngr, "labelProcessFieldType");
        }

        /// <summary>
        /// Filter for parts dropped into txtHowMany: returning false rejects the part. Data field
        /// parts pass only if they are numeric, and every other kind of part passes.
        /// </summary>
        private bool txtHowMany_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is DataFieldPart)
            {
                DataFieldPart dataFieldPart = part as DataFieldPart;
                if (dataFieldPart.Type == DataTypes.Number || StandardValidation.IsNumberTypeField(dataFieldPart))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        #endregion

        #region Properties

        private SearchEvent Event
        {
            // The as-cast gives null when DataObject is not a SearchEvent.
            get { return DataObject as SearchEvent; }
        }

        public ResManager ResMngr
        {
            get
            {
                // Created lazily; the constructor's calls create it first. Dispose sets it back to
                // null, so a later access builds a new one.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources");
                }
                return _resMngr;
            }
        }

        public IWizardHostService WizardHost
        {
            get
            {
                return _IWizardHostService;
            }
            set
            {
                this._IWizardHostService = value;
            }
        }

        #endregion

        #region Overrides

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        protected override bool OnActivate()
        {
            // The page reloads from the event item on every activation. LoadData runs before
            // SetContextButtons because the latter reads chkNoLimit, which LoadData sets.
            LoadData();
            this.SetContextButtons();
            return base.OnActivate();
        }

        protected override void OnSetPluginContext()
        {
            // Here localized labels and context buttons are set up before the data is loaded.
            base.OnSetPluginContext();
            InitializeResources();
            SetContextButtons();
            LoadData();
        }

        protected override bool OnDeactivate()
        {
            // Leaving the page saves without validating.
            SaveData();
            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            // Data is saved only when validation passes; on failure the event item stays unchanged
            // and false is returned.
            if (ValidatePage())
            {
                SaveData();
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Event handlers are removed before their textboxes are disposed; removing a newly
            // built delegate works because delegates with the same target and method compare
            // equal.
            if (disposing)
            {
                if (_resMngr != null) { _resMngr.Dispose(); }
                if (this.txtDestinationSite != null)
                {
                    this.txtDestinationSite.AddingFieldPart -= new AddingPartHandler(this.txtProcessField_AddingFieldPart);
                    this.txtDestinationSite.Dispose();
                    this.txtDestinationSite = null;
                }
                if (this.txtHowMany != null)
                {
                    this.txtHowMany.AddingFieldPart -= new AddingPartHandler(this.txtHowMany_AddingFieldPart);
                    this.txtHowMany.Dispose();
                    this.txtHowMany = null;
                }
                if ((null != _singleTextBox))
                {
                    _singleTextBox.Dispose();
                    _singleTextBox = null;
                }
                if ((null != _modelK2Field)) { _modelK2Field.Dispose(); }
                if ((null != _modal))
                {
                    ((IDisposable)_modal).Dispose();
                    _modal = null;
                }
            }
            // These references are cleared whether or not disposing is true.
            _resMngr = null;
            this._IWizardHostService = null;
            this._modelK2Field = null;
            base.Dispose(disposing);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Builds a fresh K2Field on the event item and a single-text-box page with no validation
        /// types. It then shows that page in a 350x70 modal with OK and Cancel buttons.
        /// </summary>
        private void _btnNewProcessField_Click(object sender, RoutedEventArgs e)
        {
            //show modal window here
            this._modelK2Field = new K2Field(Event.EventItem);
            Type[] validationTypes = new Type[] { };
            _singleTextBox = new SingleTextBox(this._IWizardHostService,
                this._modelK2Field,
                SearchResources.labelProcessFieldName,
                true,
                true,
                false,
                validationTypes,
                "");
            // The name typed in the modal is validated as a process field name against the
            // activity's process.
            _singleTextBox.CurrentProcessForProcessFieldNameValidation = Event.Activity.Process;
            _singleTextBox.ShowContextButton = false;
            _modal = _IWizardHostService.ShowModalWindow
                (new IWizardPage[] { this._singleTextBox }, new System.Drawing.Size(350, 70), false);
            // Gives the text box the modal's underlying WPF Window.
            _singleTextBox.ControlParentWindow = (Window)_modal.AvalonWindowObject;
            // Both handlers detach themselves when they run.
            _modal.OKClicked += this._modal_OKClicked;
            _modal.WindowClosed += this._modal_WindowClosed;
            _modal.ShowButton(ModalWindowButtonTypes.OK);
            _modal.ShowButton(ModalWindowButtonTypes.Cancel);
            _modal.Show();

            ((IDisposable)_modal).Dispose();
            _modal = null;
        }

        private void cmbProcessFieldType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the enum member name for the chosen display text. The destination's parts are
            // then cleared, because an XML field picked for another item type may not pass
            // txtProcessField_AddingFieldPart. The emptied field is assigned back to the textbox.
            Event.EventItem.ProcessFieldType = (_htProcessFieldTypes[this.cmbProcessFieldType.SelectedItem] as string);
            K2Field field = txtDestinationSite.K2Field;
            field.Parts.Clear();
            txtDestinationSite.K2Field = field;
        }

        private void chkNoLimit_Click(object sender, RoutedEventArgs e)
        {
            SetHowMany();
        }

        private void _modal_WindowClosed(object sender, System.EventArgs e)
        {
            _modal.WindowClosed -= this._modal_WindowClosed;
            //Re-enable the new button
            this.btnCreate.IsEnabled = true;
        }

        private void _modal_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            _modal.OKClicked -= this._modal_OKClicked;
            //Validation fails include multiple parts
            if (_singleTextBox.ReturnValue.Parts.Count > 1)
            {
                return;
            }

            this.CreateNewProcessField(_singleTextBox.ReturnValue);

            //Close the modal
            _modal.Close();
        }

        /// <summary>
        /// Filter for the destination box: only XML field parts are checked. The allowed item types
        /// are always Content plus the one that matches ProcessFieldType. For example, "Pages"
        /// allows {Content, Pages}, and a value matching none of the four constants allows only
        /// Content.
        /// </summary>
        private bool txtProcessField_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is XmlFieldPart)
            {
                List<ProcessFields.ItemTypes> itemList = new List<ProcessFields.ItemTypes>();
                itemList.Add(ProcessFields.ItemTypes.Content);

                if (Event.EventItem.ProcessFieldType == Documents)
                {
                    itemList.Add(ProcessFields.ItemTypes.Documents);
                }
                else if (Event.EventItem.ProcessFieldType == ListItems)
                {
                    itemList.Add(ProcessFields.ItemTypes.ListItems);
                }
                else if (Event.EventItem.ProcessFieldType == Pages)
                {
                    itemList.Add(ProcessFields.ItemTypes.Pages);
                }
                else if (Event.EventItem.ProcessFieldType == Records)
                {
                    itemList.Add(ProcessFields.ItemTypes.Records);
                }

                if (!StandardValidation.IsValidSPIntegrationField(Event.Activity.Process,
                    part as XmlFieldPart, itemList.ToArray()))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Private Methods

        private void LoadData()
        {
            txtHowMany.K2Field = Event.EventItem.NumberOfItems;
            chkNoLimit.IsChecked = Event.EventItem.NoLimit;
            // An empty type selects the first combo item. That selection raises SelectionChanged,
            // which writes that item's enum name and clears the destination parts.
            if (Event.EventItem.ProcessFieldType != string.Empty)
            {
                this.cmbProcessFieldType.SelectedItem = this.GetEnumDisplayName
                (
                    typeof(ProcessFields.ItemTypes),
                    Event.EventItem.ProcessFieldType,
                    ResMngr,
                    "labelProcessFieldType"
                );
            }
            else
            {
                this.cmbProcessFieldType.SelectedIndex = 0;
            }
            // The destination is assigned after the combo selection, because the selection handler
            // clears the destination's parts.
            this.txtDestinationSite.K2Field = Event.EventItem.Destination;

            // InitializeControls marks txtHowMany required, and SetHowMany must run after it so
            // that No limit can clear that flag again.
            this.InitializeControls();
            this.SetHowMany();
        }

        /// <summary>
        /// Method to populate the enumTable passed in. If a translation for the enum is not found, it will not be added to the
        /// table and not be visible to the user. It will however still be there for upgrade compatibility, since all other enums
        /// will be in invariant culture
        /// </summary>
        /// <param name="enumTable">The Hashtable to be populated</param>
        /// <param name="enumType">The enum type</param>
        /// <param name="tempResMngr">A reference to create a local ResManager instead of using <see cref="ResMngr"/> </param>
        /// <param name="prefix">The prefix to check against the Resources.resx for IntelliSense purposes</param>
        private void InitializeEnumTable(Hashtable enumTable, Type enumType, ResManager tempResMngr, string prefix)
        {
            foreach (string enumObject in Enum.GetNames(enumType))
            {
                // Key example: member Documents with prefix "labelProcessFieldType" looks up
                // "labelProcessFieldTypeDocumentsEnum". If it is found, the table gets translated
                // text → "Documents".
                string enumString = tempResMngr.GetString(prefix + enumObject + "Enum");
                if (enumString != null)
                {
                    enumTable.Add(enumString, enumObject);
                }
            }
        }

        /// <summary>
        /// Populates the combobox from the passed in enumerator. Only if there's a translated value, will it be added to the ComboBox
        /// </summary>
        /// <param name="comboBox">The ComboBox to populate</param>
        /// <param name="enumerator">The enum type to add to the ComboBox</param>
        /// <param name="tempResMngr">A reference to create a local ResManager instead of using <see cref="ResMngr"/></param>
        /// <param name="prefix">The prefix to check against the Resources.resx for IntelliSense purposes</param>
        private void PopulateCombo(ComboBox comboBox, Type enumerator, ResManager tempResMngr, string prefix)
        {
            foreach (string s in Enum.GetNames(enumerator))
            {
                //get the name
                string name = tempResMngr.GetString(prefix + s + "Enum");
                if (name != null)
                {
                    comboBox.Items.Add(name);
                }
            }
        }

        /// <summary>
        /// Queries the given enum type for the translated enumeration with the given value. If there does not exist a translation,
        /// returns null
        /// </summary>
        /// <param name="enumType">Type of the enum collection.</param>
        /// <param name="enumObject">The enum object.</param>
        /// <param name="tempResMngr">The temp res MNGR.</param>
        /// <param name="prefix">The prefix.</param>
        /// <returns>if there is an enum, and the enum is translated the translated value. Otherwise null</returns>
        private string GetEnumDisplayName(Type enumType, string enumObject, ResManager tempResMngr, string prefix)
        {
            // Builds the same key as InitializeEnumTable and PopulateCombo, so a non-null result
            // is the same text as the combo item for that member.
            var result = tempResMngr.GetString(prefix + enumObject + "Enum");
            return result;
        }

        private void SaveData()
        {
            // The textbox field objects are stored on the event item as they are.
            Event.EventItem.Destination = txtDestinationSite.K2Field;
            Event.EventItem.NumberOfItems = txtHowMany.K2Field;
            Event.EventItem.NoLimit = this.chkNoLimit.IsChecked.Value;
        }

        private void SetHowMany()
        {
            // Checking No limit disables the count box and its context button and drops its
            // required flag. ValidatePage reads that flag to decide whether to check the count.
            btnCtxHowMany.IsEnabled = !this.chkNoLimit.IsChecked.Value;
            this.txtHowMany.IsEnabled = !chkNoLimit.IsChecked.Value;
            this.txtHowMany.IsRequired = !chkNoLimit.IsChecked.Value;
        }

        private bool ValidatePage()
        {
            // The destination must not be empty; the error names it using the label text from
            // txbProcessField.
            if (K2TextboxIsEmpty(txtDestinationSite, this.txbProcessField))
            {
                return false;
            }
            if (this.txtHowMany.IsRequired)
            {
                // Only a literal value, or a field with no parts, is parsed. A data field part
                // such as a numeric process field is accepted as it is.
                if (this.txtHowMany.K2Field.Parts.Count == 0 || this.txtHowMany.K2Field.Parts[0] is ValueTypePart)
                {
                    int ret;
                    // Example: "5" passes, while "abc", "0" and "-3" all show
                    // errorNotAValidReturnValue and fail the page.
                    if (!Int32.TryParse(this.txtHowMany.DesignTimeValue, out ret))
                    {
                        this.ShowK2Error(this.txtHowMany, SearchResources.errorNotAValidReturnValue);
                        return false;
                    }
                    else if (ret <= 0)
                    {
                        this.ShowK2Error(this.txtHowMany, SearchResources.errorNotAValidReturnValue);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Initializes the resources in the UI
        /// </summary>
        private void InitializeResources()
        {
            //initialize localized labels
            this.ResMngr.InitializeResources(this);
        }

        private void SetContextButtons()
        {
            // The destination box is limited to content fields and is required. The count box's
            // required flag follows the No limit checkbox.
            Shared.AddContextService(this.txtDestinationSite, this.Wizard);
            Shared.SetK2TextboxProperties(this.txtDestinationSite, true, FieldFilters.ContentField);
            Shared.AddContextService(this.txtHowMany, this.Wizard);
            Shared.SetK2TextboxProperties(this.txtHowMany, !this.chkNoLimit.IsChecked.Value);
        }

        private void InitializeControls()
        {
            //Destination Folder
            this.txtDestinationSite.IsRequired = true;
            this.txtDestinationSite.ContextBrowserButton = this.btnCtxDestinationSite;
            // The destination takes exactly one field, with no typed input, so it can be set only
            // by browsing or with the new-field button.
            this.txtDestinationSite.AllowUserInput = false;
            this.txtDestinationSite.SingleField = true;
            //How many items to find
            this.txtHowMany.ContextBrowserButton = this.btnCtxHowMany;
            this.txtHowMany.IsRequired = true;
        }

        private void CreateNewProcessField(K2Field value)
        {
            // A new XML process field is created only when none with that name exists yet. Its
            // item type follows ProcessFieldType and falls back to Documents when the type matches
            // none of the four constants.
            if (!Event.Activity.Process.XmlFields.Contains(value.DesignTimeValue))
            {
                ProcessFields.ItemTypes itemType = ProcessFields.ItemTypes.Documents;

                if (Event.EventItem.ProcessFieldType == Documents)
                {
                    itemType = ProcessFields.ItemTypes.Documents;
                }
                else if (Event.EventItem.ProcessFieldType == ListItems)
                {
                    itemType = ProcessFields.ItemTypes.ListItems;
                }
                else if (Event.EventItem.ProcessFieldType == Pages)
                {
                    itemType = ProcessFields.ItemTypes.Pages;
                }
                else if (Event.EventItem.ProcessFieldType == Records)
                {
                    itemType = ProcessFields.ItemTypes.Records;
                }

                SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.CreateXMLField(Event.Activity.Process, value.DesignTimeValue,
                    itemType);
            }
            // In both cases the destination is replaced by a single XmlFieldPart for the named
            // field, so an existing field is reused with whatever item type it already has.
            K2Field newR = new K2Field();
            newR.Parts.Add(new XmlFieldPart(Event.Activity.Process.XmlFields[value.DesignTimeValue], string.Empty));
            this.txtDestinationSite.K2Field = newR;
            this.txtDestinationSite.UpdateLayout();
        }

        /// <summary>
        /// Shows the shared empty-field error with the label text put in place of {0}, and returns
        /// whether the box was empty.
        /// </summary>
        private bool K2TextboxIsEmpty(K2TextBox k2Textbox, TextBlock textBlock)
        {
            bool isEmpty = false;

            isEmpty = StandardValidation.IsEmpty(k2Textbox);

            if (isEmpty)
            {
                ShowK2Error(k2Textbox, SPSharedResources.errorEmptyField.Replace("{0}", textBlock.Text));
            }
            return isEmpty;
        }
        #endregion
    }
}
#pragma warning restore 1591
