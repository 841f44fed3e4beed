/*
 * A wizard page where the user picks the one field whose content is downloaded: a data field, an
 * XML root node, or a non-root XML node, optionally inside a repeating section. Each activation
 * rebuilds the page: it loads resources, registers context services, re-adds the code-created text
 * boxes to the grid, resets them and fills them from the wizard definition's CurrentItem. Dropping
 * a field part enables or disables the repeating-node check box and the attachment radio buttons,
 * depending on what kind of part was dropped. On validation the page checks for empty fields, a
 * bad repeating node and duplicate entries. On deactivation it writes the choice back, swapping
 * CurrentItem between DownloadK2FieldItem and DownloadXmlAttItem when the kind of field no longer
 * matches, and carries the shared document settings across the swap through _tmpItemBase.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Globalization;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Wizards.Localization;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using wizControls = SourceCode.Workflow.WizardFramework.Controls;


#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    /// <summary>
    /// Interaction logic for Download CALRELIO Field Page.
    /// </summary>
    public partial class DownloadK2FieldPage : WizardPage
    {
        #region Members
        #region Private

        /// <summary>
        /// REference to the property wizard.
        /// </summary>
        private SourceCode.Workflow.WizardFramework.PropertyWizard _propertyWizard;

        /// <summary>
        /// Reference to the <P4D class="False">ResManager</P4D> object for this wizard.
        /// </summary>
        private ResManager _resMngr = null;

        /// <summary>
        /// WizardData - holds all the combo data
        /// </summary>
        private WizardData _wizardData;

        /// <summary>
        /// By default, the <P4D class="False">Owner</P4D> of the wizard is the main window.
        /// This can be changed to a window other than the main window, by using this parameter..
        /// </summary>
        private Window _controlParentWindow;

        /// <summary>
        /// Ref to the document wizard definition
        /// </summary>
        DocumentWizardDefinition _documentWizardDefinition;

        /// <summary>
        /// Temporary storage for the ItemBase collection.
        /// </summary>
        ItemBase _tmpItemBase;

        /// <summary>
        /// true if the attacment field is from an IP node.
        /// </summary>
        private bool _suppliedNodeIsIPNode;

        /// <summary>
        /// The current item cast to DownloadXmlAttItem; set by PopulatePage and OnDeactivate, and
        /// null when CurrentItem is a DownloadK2FieldItem.
        /// </summary>
        DownloadXmlAttItem _currentDownloadXmlAttItem;

        /// <summary>
        /// These text boxes and their browse buttons are created here in code rather than in the
        /// XAML; InitScreenLayout places them in grdMain on each activation.
        /// </summary>
        private wizControls.K2TextBox k2txtK2Field = new wizControls.K2TextBox();

        private wizControls.K2TextBox k2txtRepeatingSection = new wizControls.K2TextBox();

        private Button btnCK2Field = new Button();

        private Button btnCRepeatingSection = new Button();

        /// <summary>
        /// Validation flags; OnValidate resets both to true before checking, and IsValidPage
        /// requires both.
        /// </summary>
        private bool _validK2Field = true;

        private bool _validFilenameNode = true;

        #endregion Private
        #endregion Members

        #region Properties
        #region Public

        /// <summary>
        /// Convenience property to access the <see cref="PropertyWizard"/> implementation.
        /// </summary>
        /// <value>A <see cref="SourceCode.Workflow.WizardFramework.PropertyWizard"/> object.</value>
        public SourceCode.Workflow.WizardFramework.PropertyWizard PropertyWizard
        {
            // Prefers the framework's Wizard and caches it in the backing field; the value passed
            // to the setter is used only while Wizard is null. The getter throws when neither is
            // available, so it never returns null.
            get
            {
                if (this._propertyWizard == null && this.Wizard == null)
                {
                    throw new System.NullReferenceException("PropertyWizard cannot be null.");
                }

                if (this.Wizard != null)
                {
                    this._propertyWizard = this.Wizard;
                }

                return this._propertyWizard;
            }

            set
            {
                this._propertyWizard = value;
            }
        }

        /// <summary>
        /// Provides a convenience method for accessing the associated DocumentEvent object
        /// </summary>
        public DocumentEvent Event
        {
            // Null when DataObject is not a DocumentEvent.
            get { return this.DataObject as DocumentEvent; }
        }

        /// <summary>
        /// Provides a convenience method for accessing document even item
        /// </summary>
        public SourceCode.Workflow.Design.SharePoint.Documents.DocumentEventItem EventItem
        {
            get {
                // Assumes DataObject is a DocumentEvent; any other object makes this throw
                // NullReferenceException.
                return (this.DataObject as DocumentEvent).EventItem;
            }
        }

        /// <summary>
        /// Provides a convenience method for accessing ResManager object and its methods
        /// </summary>
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                // Created lazily on first use. Dispose sets it back to null, so a later access
                // creates a new manager.
                if (this._resMngr == null)
                {
                    this._resMngr = new SourceCode.Workflow.WizardFramework.Localization.ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
                }

                return this._resMngr;
            }
        }

        /// <summary>
        /// Provides a convenience method for accessing the current culture
        /// </summary>
        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// Holds all the combo data
        /// </summary>
        public WizardData WizardData
        {
            get { return this._wizardData; }
            set { this._wizardData = value; }
        }

        // By default, the Owner of the wizard is the main window.
        // This can be changed to a window other than the main window, by using this parameter.
        public System.Windows.Window ControlParentWindow
        {
            get { return this._controlParentWindow; }
            set { this._controlParentWindow = value; }
        }



        #endregion
        #endregion

        #region Construction

        #region Initialization

        /// <summary>
        /// sets up the screen object
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="wizardData"></param>
        public DownloadK2FieldPage(PersistableContainerObject obj, WizardData wizardData) : base(obj)
		{
            // The XAML controls (grdMain, chkNodeRepeats, the radio buttons) exist only after
            // InitializeComponent, so it must run before the handlers below are attached.
            InitializeComponent();

            // document wizard reference - used to determine if the DownloadK2FieldItem or DownloadXmlAttItem Obj is inserted
            this._documentWizardDefinition = ((DocumentEvent)EventItem.Parent).WizardDefinition as DocumentWizardDefinition;

            // Kept only so that it can be exposed through the WizardData property; nothing else on
            // this page reads it.
            this._wizardData = wizardData;

            // Temporary item collection to store save and retrieve values
            this._tmpItemBase = new ItemBase(EventItem);

            // Help topic index for this page.
            this.PageHelpIndex = "16012";

            // The Loaded handler sets focus and tab order after the controls are in the visual
            // tree.
            this.Loaded			+= new RoutedEventHandler(DownloadK2FieldPage_Loaded);

            // Event Handlers
            this.k2txtK2Field.AddingFieldPart += new wizControls.AddingPartHandler(k2txtK2Field_AddingFieldPart);
            // Toggling the check box enables or disables the repeating-section text box and its
            // button through ToggleRepeatingNodeControls.
            this.chkNodeRepeats.Checked += new RoutedEventHandler(chkNodeRepeats_Checked);
            this.chkNodeRepeats.Unchecked += new RoutedEventHandler(chkNodeRepeats_Unchecked);
        }
        #endregion

        #region Context Plug-in related members
        /// <summary>
        /// Runs when the plug-in context is set; InitScreen repeats the same two steps on every
        /// activation.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            this.InitializeResources();

            this.SetControlsPluginContext();
        }
        #endregion

        #region Wizard related overrides
        /// <summary>
        /// initialization of the property wizard, sets combo box and textbox contents
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            // The page is rebuilt from the wizard definition each time it becomes active, and
            // activation never fails.
            this.InitScreen();

            return true;
        }

        /// <summary>
        /// Returns IsValidPage. Both flags are reset first so that errors from an earlier attempt
        /// are cleared. Each check below shows its error against the text box at fault and clears
        /// one of the flags.
        /// </summary>
        protected override bool OnValidate()
        {
            // Reset all fields to validate
            this.HideK2Error(this.k2txtK2Field);
            this._validK2Field = true;

            this.HideK2Error(this.k2txtRepeatingSection);
            this._validFilenameNode = true;

           // Check if fields are empty
            if (this.k2txtK2Field.IsEmpty)
            {
                // The field label has its colon removed before it is put into the shared
                // empty-field message.
                this.ShowK2Error(this.k2txtK2Field, SPSharedResources.errorEmptyField.Replace("{0}", SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.lblK2Field.Replace(":", "")));
                this._validK2Field = false;
            }

            // The repeating node is optional; it is checked only when one has been chosen.
            if (!k2txtRepeatingSection.IsEmpty) 
            {
                // An XPath of one character or less is rejected as a repeating node.
                if ((k2txtRepeatingSection.K2Field.Parts[0] as XmlFieldPart).XPath.Length <= 1)
                {
                    this.ShowK2Error(k2txtRepeatingSection, SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.errorXPathName);
                    _validFilenameNode = false;
                }
                else if ((k2txtK2Field.K2Field.Parts[0] as XmlFieldPart).XmlFieldName.Equals((k2txtRepeatingSection.K2Field.Parts[0] as XmlFieldPart).XmlFieldName) && (k2txtK2Field.K2Field.Parts[0] as XmlFieldPart).XPath.Equals((k2txtRepeatingSection.K2Field.Parts[0] as XmlFieldPart).XPath))
                {
                    // The repeating node may not be the same node as the main field, meaning the
                    // same XML field name and the same XPath.
                    ShowK2Error(k2txtRepeatingSection, SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.errorUniqueXMLNode);
                    _validFilenameNode = false;
                }
            }

            // Index of the collection entry being compared. It is compared with SelectedItemID so
            // that the item currently being edited is not reported as a duplicate of itself.
            int i = 0;
            
            // The collection searched for duplicates is chosen by the runtime type of CurrentItem:
            // data-field items and XML attachment items are held in separate collections.
            if (_documentWizardDefinition.CurrentItem.GetType().Equals(typeof(DownloadK2FieldItem)))
            {
                // verify cache not already containing an item with same name
                if (IsValidPage())
                {
                    // Duplicates are searched for only when the page is valid so far and the node
                    // does not repeat. Example: with three entries and SelectedItemID 1, only
                    // entries 0 and 2 are compared; a negative ID matches no index, so every entry
                    // is compared.
                    if (chkNodeRepeats.IsChecked == false && EventItem.DownloadK2FieldColl.Count > 0)
                    {
                        foreach (DownloadK2FieldItem dataItem in EventItem.DownloadK2FieldColl)
                        {
                            if (!_documentWizardDefinition.SelectedItemID.Equals(i))
                            {
                                if (this.k2txtK2Field.K2Field.Parts[0].Text.Equals(dataItem.DownloadField.Parts[0].Text))
                                {
                                    this.ShowK2Error(this.k2txtK2Field, SPSharedResources.errorDuplicateItem);
                                    // The error is shown on the main field but the flag cleared is
                                    // _validFilenameNode; either flag makes IsValidPage false.
                                    this._validFilenameNode = false;
                                }
                            }
                            i++;
                        }
                    }
                }
            }
            else
            {
                // verify cache not already containing an item with same name
                if (IsValidPage())
                {
                    if (chkNodeRepeats.IsChecked == false && EventItem.DownloadXmlAttColl.Count > 0)
                    {
                        foreach (DownloadXmlAttItem dataItem in EventItem.DownloadXmlAttColl)
                        {
                            if (!_documentWizardDefinition.SelectedItemID.Equals(i))
                            {
                                // Entries are compared by the text of the first part of their
                                // fields.
                                if (this.k2txtK2Field.K2Field.Parts[0].Text.Equals(dataItem.DownloadAttachmentField.Parts[0].Text))
                                {
                                    this.ShowK2Error(this.k2txtK2Field, SPSharedResources.errorDuplicateItem);
                                    this._validFilenameNode = false;
                                }
                            }
                            i++;
                        }
                    }
                }
            }

            return IsValidPage();
        }

        /// <summary>
        /// Writes the selection into CurrentItem and always returns true. When the field is empty
        /// nothing is written. Data fields and XML root nodes are stored as a DownloadK2FieldItem;
        /// every other XML node is stored as a DownloadXmlAttItem.
        /// </summary>
        protected override bool OnDeactivate()
        {
            // A data field part means a plain field download, so CurrentItem must be a
            // DownloadK2FieldItem.
            if (!this.k2txtK2Field.IsEmpty && this.k2txtK2Field.K2Field.Parts[0].GetType().Equals(typeof(DataFieldPart)))
            {
                if (this._documentWizardDefinition.CurrentItem.GetType().Equals(typeof(DownloadXmlAttItem)))
                {
                    // we need to coerce this into a 'DownloadK2FieldItem' object, and swap it out at its current index position
                    SetBaseItemDataFromCurrentItem();

                    // A SelectedItemID above -1 means an existing entry is being edited. It is
                    // removed from the XML attachment collection, and the ID is set to the last
                    // index of the other collection (for example 2 when that collection holds
                    // three items).
                    if (this._documentWizardDefinition.SelectedItemID > -1)
                    {
                        EventItem.DownloadXmlAttColl.Remove(EventItem.DownloadXmlAttColl[this._documentWizardDefinition.SelectedItemID]);

                        // used to toggle if we add a new item, or modify the currently selected item.
                        this._documentWizardDefinition.SelectedItemID = EventItem.DownloadK2FieldColl.Count - 1;
                    }

                    // SubActionType is set before the new item is created because
                    // SetCurrentItemDataFromBaseItem selects its cast from SubActionType.
                    this._documentWizardDefinition.SubActionType = SubActionTypes.K2FIELD;
                    this._documentWizardDefinition.CurrentItem = new DownloadK2FieldItem(EventItem);

                    // Copies the saved URL, library, folder, document name and check-out flag into
                    // the new item.
                    SetCurrentItemDataFromBaseItem();
                }

                (_documentWizardDefinition.CurrentItem as DownloadK2FieldItem).DownloadField = this.k2txtK2Field.K2Field;
            }
            else if (!this.k2txtK2Field.IsEmpty)
            {
                // An XML root node is handled like a data field: the item is converted to a
                // DownloadK2FieldItem if needed, and the field is stored as DownloadField.
                if (StandardValidation.IsXmlRootNode(k2txtK2Field.K2Field.Parts[0] as XmlFieldPart))
                {
                    if(this._documentWizardDefinition.CurrentItem.GetType().Equals(typeof(DownloadXmlAttItem)))
                    {
                        // we need to coerce this into a 'DownloadK2FieldItem' object, and swap it out at its current index position
                        SetBaseItemDataFromCurrentItem();

                        if (this._documentWizardDefinition.SelectedItemID > -1)
                        {
                            EventItem.DownloadXmlAttColl.Remove(EventItem.DownloadXmlAttColl[this._documentWizardDefinition.SelectedItemID]);

                            // used to toggle if we add a new item, or modify the currently selected item.
                            this._documentWizardDefinition.SelectedItemID = EventItem.DownloadK2FieldColl.Count - 1;
                        }

                        this._documentWizardDefinition.SubActionType = SubActionTypes.K2FIELD;
                        this._documentWizardDefinition.CurrentItem = new DownloadK2FieldItem(EventItem);

                        SetCurrentItemDataFromBaseItem();
                    }

                    (_documentWizardDefinition.CurrentItem as DownloadK2FieldItem).DownloadField = this.k2txtK2Field.K2Field;
                }
                else
                {
                    // A non-root XML node needs a DownloadXmlAttItem; a DownloadK2FieldItem is
                    // converted in the same order as above, but between the two collections in the
                    // opposite direction.
                    if (this._documentWizardDefinition.CurrentItem.GetType().Equals(typeof(DownloadK2FieldItem)))
                    {
                        // we need to coerce this into a 'DownloadXmlAttItem' object, and swap it out at its current index position
                        SetBaseItemDataFromCurrentItem();

                        if (this._documentWizardDefinition.SelectedItemID > -1)
                        {
                            EventItem.DownloadK2FieldColl.Remove(EventItem.DownloadK2FieldColl[this._documentWizardDefinition.SelectedItemID]);

                            // used to toggle if we add a new item, or modify the currently selected item.
                            this._documentWizardDefinition.SelectedItemID = EventItem.DownloadXmlAttColl.Count - 1;
                        }

                        this._documentWizardDefinition.SubActionType = SubActionTypes.XMLATT;
                        this._documentWizardDefinition.CurrentItem = new DownloadXmlAttItem(EventItem);

                        SetCurrentItemDataFromBaseItem();
                    }

                    _currentDownloadXmlAttItem = this._documentWizardDefinition.CurrentItem as DownloadXmlAttItem;

                    _currentDownloadXmlAttItem.DownloadAttachmentField = this.k2txtK2Field.K2Field.Clone<K2Field>();
                    // IsChecked is a nullable bool; reading .Value relies on these controls never
                    // being in the indeterminate state.
                    _currentDownloadXmlAttItem.IsRepeatingNode = this.chkNodeRepeats.IsChecked.Value;
                    // The flag set by TogglePageControls when the chosen node's XML field matched
                    // the checked schema namespace.
                    _currentDownloadXmlAttItem.IsIPAttachment = _suppliedNodeIsIPNode;
                    _currentDownloadXmlAttItem.IsPictureAttachment = this.radPicAtt.IsChecked.Value;
                    // Saved even when empty; unchecking the repeat box clears this field's parts.
                    _currentDownloadXmlAttItem.RepeatingNodeField = this.k2txtRepeatingSection.K2Field.Clone<K2Field>();
                }
            }

            return true;
        }
        #endregion

        #region Misc
        #region Internal
        /// <summary>
        /// Finalization
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Event handlers are detached and owned objects are disposed only on an explicit
            // Dispose. A new delegate instance still removes the handler, because delegates
            // compare equal by target and method.
            if (disposing == true)
            {
                // Event Handlers
                this.Loaded -= new RoutedEventHandler(DownloadK2FieldPage_Loaded);

                if (this.k2txtK2Field != null)
                {
                    this.k2txtK2Field.AddingFieldPart -= new wizControls.AddingPartHandler(k2txtK2Field_AddingFieldPart);
                }

                if (this.chkNodeRepeats != null)
                {
                    this.chkNodeRepeats.Checked -= new RoutedEventHandler(chkNodeRepeats_Checked);
                    this.chkNodeRepeats.Unchecked -= new RoutedEventHandler(chkNodeRepeats_Unchecked);
                }

                if (this.k2txtK2Field != null)
                {
                    this.k2txtK2Field.Dispose();
                    this.k2txtK2Field = null;
                }

                if (this.k2txtRepeatingSection != null)
                {
                    this.k2txtRepeatingSection.Dispose();
                    this.k2txtRepeatingSection = null;
                }

                if (this._resMngr != null)
                {
                    this._resMngr.Dispose();
                }

                if (this._tmpItemBase != null)
                {
                    this._tmpItemBase.Dispose();
                }
            }

            // These references are released on both dispose paths.
            this._resMngr = null;
            this._tmpItemBase = null;
            this._currentDownloadXmlAttItem = null;

            base.Dispose(disposing);
        }

        #endregion
        #endregion    
        #endregion

        #region Event Handlers
        void DownloadK2FieldPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The main field gets focus and its text is selected; the tab order runs main field,
            // repeat check box, repeating section.
            this.k2txtK2Field.Focus();
            this.k2txtK2Field.SelectAll();
            this.k2txtK2Field.TabIndex = 0;
            this.chkNodeRepeats.TabIndex = 1;
            this.k2txtRepeatingSection.TabIndex = 2;
        }

        private bool k2txtK2Field_AddingFieldPart(object sender, K2FieldPart part)
        {
            // Called before a part is added to the main field; TogglePageControls returns true
            // whenever it completes, so the part is always accepted.
            return this.TogglePageControls(part);
        }

        private void chkNodeRepeats_Checked(object sender, RoutedEventArgs e)
        {
            this.ToggleRepeatingNodeControls(true);
        }

        private void chkNodeRepeats_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ToggleRepeatingNodeControls(false);
        }
        #endregion Event Logic

        #region Misc

        #region Internal

        #region Init Methods
        /// <summary>
        /// Init Screen layout
        /// </summary>
        internal void InitScreenLayout()
        {
            // K2Fields
            if (this.grdMain.Children.Contains(this.k2txtK2Field))
            {
                // Removed first because InitScreenLayout runs on every activation, and adding an
                // element that is already a child of the panel would fail.
                this.grdMain.Children.Remove(this.k2txtK2Field);
                this.grdMain.Children.Remove(this.btnCK2Field);
            }

            if (this.grdMain.Children.Contains(this.k2txtRepeatingSection))
            {
                this.grdMain.Children.Remove(this.k2txtRepeatingSection);
                this.grdMain.Children.Remove(this.btnCRepeatingSection);
            }

            // CALRELIO Field
            Grid.SetColumn(this.k2txtK2Field, 1);
            this.grdMain.Children.Add(this.k2txtK2Field);

            Grid.SetColumn(this.btnCK2Field, 3);
            this.grdMain.Children.Add(this.btnCK2Field);
            this.btnCK2Field.Style = ((Style)FindResource("K2ContextBrowserButtonStyle"));
            
            Grid.SetColumn(this.k2txtRepeatingSection, 1);
            Grid.SetRow(this.k2txtRepeatingSection, 8);
            
            this.grdMain.Children.Add(this.k2txtRepeatingSection);
            
            Grid.SetColumn(this.btnCRepeatingSection, 3);
            Grid.SetRow(this.btnCRepeatingSection, 8);
            
            this.grdMain.Children.Add(this.btnCRepeatingSection);
            this.btnCRepeatingSection.Style = ((Style)FindResource("K2ContextBrowserButtonStyle"));
           
            // disable all monitor controls
            DisableControls();
        }

        /// <summary>
        /// Gives both text boxes new empty fields each time; PopulatePage must run afterwards to
        /// restore saved values.
        /// </summary>
        internal void InitControls()
        {
            // K2Field
            this.k2txtK2Field.ContextBrowserButton = this.btnCK2Field;
            this.k2txtK2Field.SingleField = true;
            // Both text boxes accept a single part picked from the context browser and no typed
            // input.
            this.k2txtK2Field.AllowUserInput = false;
            this.k2txtK2Field.K2Field = new K2Field((PersistableContainerObject)EventItem);

            this.k2txtRepeatingSection.ContextBrowserButton = this.btnCRepeatingSection;
            this.k2txtRepeatingSection.SingleField = true;
            this.k2txtRepeatingSection.AllowUserInput = false;
            this.k2txtRepeatingSection.K2Field = new K2Field((PersistableContainerObject)EventItem);
            
            // The main field accepts data and XML field parts; the repeating section accepts
            // content fields only.
            Shared.SetK2TextboxProperties(this.k2txtK2Field, true, FieldFilters.DataAndXMLFieldParts);
            Shared.SetK2TextboxProperties(this.k2txtRepeatingSection, false, FieldFilters.ContentField);
        }

        internal void PopulatePage()
        {
            // A DownloadK2FieldItem needs only its field restored; the repeat and attachment
            // options stay disabled as InitScreenLayout left them.
            if (this._documentWizardDefinition.CurrentItem.GetType().Equals(typeof(DownloadK2FieldItem)))
            {
                this.k2txtK2Field.K2Field = (this._documentWizardDefinition.CurrentItem as DownloadK2FieldItem).DownloadField;
            }
            else
            {
                _currentDownloadXmlAttItem = this._documentWizardDefinition.CurrentItem as DownloadXmlAttItem;

                // An attachment item with no parts leaves the page blank.
                if (_currentDownloadXmlAttItem != null && _currentDownloadXmlAttItem.DownloadAttachmentField.Parts.Count > 0)
                {
                    // Runs before values are restored because its DisableControls call clears the
                    // repeating section and resets the check box and radio buttons.
                    TogglePageControls(_currentDownloadXmlAttItem.DownloadAttachmentField.Parts[0]);

                    this.k2txtK2Field.K2Field = _currentDownloadXmlAttItem.DownloadAttachmentField;

                    if (this.radFileAtt.IsEnabled) { this.radPicAtt.IsChecked = _currentDownloadXmlAttItem.IsPictureAttachment; }
                    // The options are restored only when TogglePageControls enabled them. Checking
                    // the box raises Checked, which enables the repeating-section text box before
                    // its field is assigned.
                    if (this.chkNodeRepeats.IsEnabled) { this.chkNodeRepeats.IsChecked = _currentDownloadXmlAttItem.IsRepeatingNode; }
                    
                    this.k2txtRepeatingSection.K2Field = _currentDownloadXmlAttItem.RepeatingNodeField;
                }
            }
        }
        #endregion Init

        /// <summary>
        /// Toggles monitor controls based on the passed in InfoPath part
        /// </summary>
        /// <param name="droppedPart">The newly added InfoPath field part</param>
        internal bool TogglePageControls(K2FieldPart droppedPart)
        {
            // Every branch starts from the disabled state. Only a non-root XML node enables the
            // repeat box, and the attachment radio buttons are enabled only when the node's XML
            // field matches the checked schema namespace.
            if (droppedPart.GetType().Equals(typeof(DataFieldPart)))
            {
                this.DisableControls();
            }
            else
            {
                XmlFieldPart xmlPart = droppedPart as XmlFieldPart;

                if (StandardValidation.IsXmlRootNode(xmlPart))
                {
                    DisableControls();
                }
                else
                {
                    DisableControls();
                    
                    chkNodeRepeats.IsEnabled = true;

                    XmlField tempField = null;

                    // Scope is a string parsed into K2FieldScopeTypes; a value that is not a
                    // member name makes Enum.Parse throw. A Process scope reads the field from the
                    // process's XmlFields and any other scope from the activity's.
                    K2FieldScopeTypes xmlFieldScope = (K2FieldScopeTypes)System.Enum.Parse(typeof(K2FieldScopeTypes), xmlPart.Scope);
                    if ( xmlFieldScope  == K2FieldScopeTypes.Process)
                    {
                        tempField = ((EventItem)this.EventItem).Event.Activity.Process.XmlFields[xmlPart.XmlFieldName];
                    }
                    else
                    {
                        tempField = ((EventItem)this.EventItem).Event.Activity.XmlFields[xmlPart.XmlFieldName];
                    }

                    // The match is a substring test on the field's schema URI.
                    if (tempField.SchemaURI.Contains("http://schemas.microsoft.com/office/infopath/2003"))
                    {
                        _suppliedNodeIsIPNode = true;
                        ToggleRadioButtons(true);
                    }
                    else
                    {
                        _suppliedNodeIsIPNode = false;
                    }
                }
            }

            return true;
        }

        internal void ToggleRadioButtons(bool isEnabled)
        {
            this.radFileAtt.IsEnabled = isEnabled;
            this.radPicAtt.IsEnabled = isEnabled;

            // Whatever isEnabled is, the file-attachment option is selected.
            this.radFileAtt.IsChecked = true;
        }

        /// <summary>
        /// Disables the controls on the monitor page
        /// </summary>
        internal void DisableControls()
        {
            // Unchecking the box raises Unchecked when it was checked, which clears and disables
            // the repeating section through ToggleRepeatingNodeControls.
            this.chkNodeRepeats.IsChecked = false;
            this.radFileAtt.IsChecked = true;

            this.k2txtRepeatingSection.Clear();

            this.chkNodeRepeats.IsChecked = false;
            this.chkNodeRepeats.IsEnabled = false;

            this.radFileAtt.IsEnabled = false;
            this.radPicAtt.IsEnabled = false;

            this.k2txtRepeatingSection.IsEnabled = false;
            this.btnCRepeatingSection.IsEnabled = false;
        }

        internal void ToggleRepeatingNodeControls(bool isEnabled)
        {
            if (!isEnabled)
            {
                // Both the text and the field parts are cleared, so a repeating node that is no
                // longer wanted is not saved by OnDeactivate.
                this.k2txtRepeatingSection.Clear();
                this.k2txtRepeatingSection.K2Field.Parts.Clear();
            }

            this.k2txtRepeatingSection.IsEnabled = isEnabled;
            this.btnCRepeatingSection.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Saves the five settings that both item types share into _tmpItemBase so they survive
        /// replacing CurrentItem. The cast is chosen from SubActionType, not from the object
        /// itself, so SubActionType must match the actual type of CurrentItem.
        /// </summary>
        internal void SetBaseItemDataFromCurrentItem()
        {
            SubActionTypes subActionType = this._documentWizardDefinition.SubActionType;

            if (subActionType.Equals(SubActionTypes.K2FIELD))
            {
                DownloadK2FieldItem tempItem = (this._documentWizardDefinition.CurrentItem as DownloadK2FieldItem);

                this._tmpItemBase.SPSUrl = tempItem.SPSUrl.Clone<K2Field>();
                this._tmpItemBase.DocumentLibrary = tempItem.DocumentLibrary.Clone<K2Field>();
                this._tmpItemBase.DocLibFolder = tempItem.DocLibFolder.Clone<K2Field>();
                this._tmpItemBase.DocumentName = tempItem.DocumentName.Clone<K2Field>();
                this._tmpItemBase.CheckOutDoc = tempItem.CheckOutDoc;
            }
            else
            {
                DownloadXmlAttItem tempItem = this._documentWizardDefinition.CurrentItem as DownloadXmlAttItem;

                this._tmpItemBase.SPSUrl = tempItem.SPSUrl.Clone<K2Field>();
                this._tmpItemBase.DocumentLibrary = tempItem.DocumentLibrary.Clone<K2Field>();
                this._tmpItemBase.DocLibFolder = tempItem.DocLibFolder.Clone<K2Field>();
                this._tmpItemBase.DocumentName = tempItem.DocumentName.Clone<K2Field>();
                this._tmpItemBase.CheckOutDoc = tempItem.CheckOutDoc;
            }
        }

        /// <summary>
        /// The reverse of SetBaseItemDataFromCurrentItem: copies the saved settings into the new
        /// CurrentItem. SubActionType must already be set to the new item's type.
        /// </summary>
        internal void SetCurrentItemDataFromBaseItem()
        {
            SubActionTypes subActionType = this._documentWizardDefinition.SubActionType;

            if (subActionType.Equals(SubActionTypes.K2FIELD))
            {
                DownloadK2FieldItem tempItem = (this._documentWizardDefinition.CurrentItem as DownloadK2FieldItem);

                tempItem.SPSUrl = this._tmpItemBase.SPSUrl.Clone<K2Field>();
                tempItem.DocumentLibrary = this._tmpItemBase.DocumentLibrary.Clone<K2Field>();
                tempItem.DocLibFolder = this._tmpItemBase.DocLibFolder.Clone<K2Field>();
                tempItem.DocumentName = this._tmpItemBase.DocumentName.Clone<K2Field>();
                tempItem.CheckOutDoc = this._tmpItemBase.CheckOutDoc;
            }
            else
            {
                DownloadXmlAttItem tempItem = this._documentWizardDefinition.CurrentItem as DownloadXmlAttItem;

                tempItem.SPSUrl = this._tmpItemBase.SPSUrl.Clone<K2Field>();
                tempItem.DocumentLibrary = this._tmpItemBase.DocumentLibrary.Clone<K2Field>();
                tempItem.DocLibFolder = this._tmpItemBase.DocLibFolder.Clone<K2Field>();
                tempItem.DocumentName = this._tmpItemBase.DocumentName.Clone<K2Field>();
                tempItem.CheckOutDoc = this._tmpItemBase.CheckOutDoc;
            }
        }

        internal bool IsValidPage()
        {
            // True only when neither the main field nor the filename/repeating node check failed
            // in the last OnValidate.
            return (_validK2Field && _validFilenameNode);
        }

        /// <summary>
        /// Order matters: the layout must add the text boxes to the grid before they are set up,
        /// and InitControls resets their fields before PopulatePage restores the saved values.
        /// </summary>
        internal void InitScreen()
        {
            this.InitializeResources();

            this.SetControlsPluginContext();

            this.InitScreenLayout();
            
            this.InitControls();
            
            this.PopulatePage();
        }

        internal void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);
        }

        private void SetControlsPluginContext()
        {
            // The PropertyWizard getter throws rather than returning null, so in practice this
            // test does not skip the registration.
            if (this.PropertyWizard != null)
            {
                Shared.AddContextService(this.k2txtK2Field, this.PropertyWizard);
                Shared.AddContextService(this.k2txtRepeatingSection, this.PropertyWizard);
            }
        }

        /// <summary>
        /// Without an explicit parent window the text boxes take the host's window handle, and only
        /// when a host exists; otherwise they use ControlParentWindow directly.
        /// </summary>
        private void SetK2TextBoxHandles()
        {
            if (this.ControlParentWindow == null)
            {
                if (this.PropertyWizard.Host != null) //Plugin support
                {
                    this.k2txtK2Field.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
                    this.k2txtRepeatingSection.ParentWindowHandle = this.PropertyWizard.Host.WindowHandle;
                }
            }
            else
            {
                this.k2txtK2Field.ParentWindow = this.ControlParentWindow;
                this.k2txtRepeatingSection.ParentWindow = this.ControlParentWindow;
            }
        }
        #endregion

        #endregion Misc        
    }
}
