/*
 * Lets the user edit the list of mail addresses for a mail event or escalation action. Each
 * address appears as a K2MailHeaderControl in ItemCollectionPanel, and the control's Tag holds its
 * AddressItem. Activation rebuilds the panel from AddressItemCollection. Deactivation and
 * validation call Save, which clears that collection and refills it from the controls, checking
 * address format as it goes. A ribbon built on Loaded offers add, remove-selected and remove-all
 * actions, and validation must pass per-control checks before Save runs.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Escalations.Action;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.Mail.WizardPages
{
    public partial class AddressPage : WizardPage
    {
        /// <summary>
        /// Created on first use by the ResourceManager property and disposed in Dispose;
        /// RemoveCollection_Click reads the field directly rather than through the property.
        /// </summary>
        ResManager _resourceManager;
        /// <summary>
        /// Used as the text box's parent window for newly added headers when the page has no
        /// Wizard.
        /// </summary>
        Window _avalonWindow;

        IWizardHostService _IWizardHostService = null;

        /// <summary>
        /// The address items this page edits, supplied through the AddressItemCollection property;
        /// Save rewrites its contents from the panel each time it runs.
        /// </summary>
        AddressItemCollection _addressItemCollection;

        /// <summary>
        /// Set to true by K2TxTUserField_Drop.
        /// </summary>
        private bool _eventK2TxTUserField = false;
        /// <summary>
        /// CreateRibbonItem overwrites this on each call, so after AddressPage_Loaded it holds the
        /// last item created (Remove All).
        /// </summary>
        K2RibbonItem k2RibbonItem;

        /// <summary>
        /// Without a window argument, AvalonWindow stays null until it is set through its property.
        /// </summary>
        public AddressPage(PersistableContainerObject mailobject)
        : base(mailobject)
        {
        	this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(AddressPage_Loaded);
            this.ItemCollectionPanel.MouseDown += new MouseButtonEventHandler(ItemCollectionPanel_MouseDown);
        }

        public AddressPage(PersistableContainerObject mailobject, Window avalonWindow)
        : base(mailobject)
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(AddressPage_Loaded);
            _avalonWindow = avalonWindow;
            this.ItemCollectionPanel.MouseDown += new MouseButtonEventHandler(ItemCollectionPanel_MouseDown);
        }

        /// <summary>
        /// Null when the data object is not a MailEvent, for example when the page edits an
        /// escalation; callers check for null before copying it to header controls.
        /// </summary>
        public MailEventItem EventItem
        {
            get
            {
                if (this.DataObject is MailEvent)
                    return (this.DataObject as MailEvent).EventItem;
                else
                    return null;
            }
        }

        public IWizardHostService WizardHost
        {
            get { return _IWizardHostService; }
            set { _IWizardHostService = value; }
        }

        /// <summary>
        /// Also null when the data object is not a MailEvent, or when its WizardDefinition is not a
        /// MailWizardDefinition, because of the `as` cast.
        /// </summary>
        public MailWizardDefinition WizardDefinition
        {
            get
            {
                if (this.DataObject is MailEvent)
                    return (this.DataObject as MailEvent).WizardDefinition as MailWizardDefinition;
                else
                    return null;
            }
        }

        public AddressItemCollection AddressItemCollection
        {
            get
            {
                return _addressItemCollection;
            }
            set
            {
                _addressItemCollection = value;
            }
        }
        public Window AvalonWindow
        {
            get { return _avalonWindow; }
            set { _avalonWindow = value; }
        }
        /// <summary>
        /// Built lazily from the mail wizard's embedded resource base name and reused for the
        /// page's lifetime.
        /// </summary>
        public ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.Mail.Resources.Resource");
                return _resourceManager;
            }
        }

        public CultureInfo CultureInfo
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        #region WizardPage Event Overrides
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Resources are applied before Load, and Load discards and rebuilds every header control
        /// from AddressItemCollection. The panel therefore shows what the last Save stored.
        /// </summary>
        protected override bool OnActivate()
        {
            InitializePage();
            Load();
            return base.OnActivate();
        }

        /// <summary>
        /// Save copies the panel back into AddressItemCollection so the next OnActivate can rebuild
        /// the same headers; its return value does not block deactivation.
        /// </summary>
        protected override bool OnDeactivate()
        {
            Save();
            return base.OnDeactivate();
        }

        /// <summary>
        /// Uses two passes. The first flags every empty text box and unselected source combo so all
        /// problems are shown at once, then fails if any was found. The second copies field and
        /// type into each tagged AddressItem.
        /// </summary>
        protected override bool OnValidate()
        {
            // check if controls are populated 
            bool _ignore = false;
            foreach (K2MailHeaderControl KMH in ItemCollectionPanel.Children)
            {
                
               // An empty address is turned red and flagged, but the loop continues so later
               // controls are also checked.
               if (KMH.K2TextBox.IsEmpty)
               {
                   KMH.K2TextBox.Foreground = Brushes.Red;
                   ShowK2Error(KMH.K2TextBox, "This email address is required.");
                   _ignore = true;
               }
               // SelectedIndex -1 means no address source was chosen.
               if (KMH.ComboBox.SelectedIndex == -1)
               {
                   ShowK2Error(KMH.ComboBox, "Please select an appropriate email address source.");
                   _ignore = true;
               }
            }
            if (_ignore)
            {
                return false;
            }
             // write the control data into the address items
             foreach (K2MailHeaderControl KMH in ItemCollectionPanel.Children)
                {
                    // Only non-empty boxes are copied; after the first pass every box is
                    // non-empty, so this check does not skip any control here.
                    if (!KMH.K2TextBox.IsEmpty)
                    {
                        (KMH.Tag as AddressItem).K2Field = KMH.K2TextBox.K2Field;
                        (KMH.Tag as AddressItem).AddressType = (MailEventItem.eAddressType)Enum.Parse(typeof(MailEventItem.eAddressType), KMH.ComboBox.SelectedValue.ToString());
      
                    }
                  
                }

             // Because && short-circuits, base.OnValidate runs only when Save succeeds.
             return Save() && base.OnValidate();
         }

        protected internal virtual string OnGetInfoTipText()
        {
            return string.Empty;
        }

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Managed cleanup (resources, handlers, ribbon item) runs only when disposing is true; the
        /// references below are cleared in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resourceManager != null)
                    _resourceManager.Dispose();
                // Removing a new delegate instance works because delegates compare equal when
                // target and method match.
                this.Loaded -= new RoutedEventHandler(AddressPage_Loaded);
                this.ItemCollectionPanel.MouseDown -= new MouseButtonEventHandler(ItemCollectionPanel_MouseDown);
                if (k2RibbonItem != null)
                {
                    // All three handlers are removed because the stored item's type is not
                    // tracked; removing a handler that was never attached does nothing.
                    k2RibbonItem.Click -= new RoutedEventHandler(CreateItem_Click);
                    k2RibbonItem.Click -= new RoutedEventHandler(RemoveItem_Click);
                    k2RibbonItem.Click -= new RoutedEventHandler(RemoveCollection_Click);
                    k2RibbonItem.Dispose();
                    k2RibbonItem = null;
                }
            }
            _resourceManager = null;
            _avalonWindow = null;
            _IWizardHostService = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Builds one ribbon with Add, Remove and Remove All items, separated by separators, each
        /// using a shared icon converted to a PNG bitmap.
        /// </summary>
        void AddressPage_Loaded(object sender, RoutedEventArgs e)
        {
            K2Ribbon k2Ribbon = new K2Ribbon();

            Image image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Add, ImageFormat.Png);

            this.CreateRibbonItem(k2Ribbon, image, "Add", "ADD");
            k2Ribbon.Items.Add(new K2RibbonSeperator());
            image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.Delete, ImageFormat.Png);
            this.CreateRibbonItem(k2Ribbon, image, "Remove", "REMOVE");
            k2Ribbon.Items.Add(new K2RibbonSeperator());
            image = new Image();
            image.Source = CommonMethods.CreateBitmapFromSource(SPSharedResources.DeleteAll, ImageFormat.Png);
            this.CreateRibbonItem(k2Ribbon, image, "Remove All", "REMOVEALL");
            AddressRibbon.Children.Add(k2Ribbon);
        }

        /// <summary>
        /// ribbonItemType picks which click handler is attached; any other value adds an item that
        /// does nothing when clicked.
        /// </summary>
        private void CreateRibbonItem(K2Ribbon k2Ribbon, Image image, string label, string ribbonItemType)
        {
            k2RibbonItem = new K2RibbonItem();
            k2RibbonItem.SetContent(label, image);

            // Add event handler depending on ribbon item type
            if (ribbonItemType == "ADD")
                k2RibbonItem.Click += new RoutedEventHandler(CreateItem_Click);

            if (ribbonItemType == "REMOVE")
                k2RibbonItem.Click += new RoutedEventHandler(RemoveItem_Click);
            if (ribbonItemType == "REMOVEALL")
                k2RibbonItem.Click += new RoutedEventHandler(RemoveCollection_Click);

            k2Ribbon.Items.Add(k2RibbonItem);
        }

        void ItemCollectionPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
          
        }
        //Creates a new mail header
        void CreateItem_Click(object sender, RoutedEventArgs e)
        {        
            
            // The new AddressItem is only tagged to the control, not added to
            // AddressItemCollection; Save adds it later if its text box is filled.
            K2MailHeaderControl KMH = new K2MailHeaderControl();
            // The item's parent is the event item or escalation action chosen by
            // GetContextualParent, and may be null.
            AddressItem ai = new AddressItem(GetContextualParent(DataObject));
            if (EventItem != null)
                KMH.EventItem = this.EventItem;
            KMH.WizardHost = this.WizardHost;
            if (WizardDefinition!=null)
                KMH.WizardDefinition = this.WizardDefinition;
            KMH.Wizard= this.Wizard;
            KMH.InitializeK2();
            // Outside a wizard host, the text box needs AvalonWindow as the owner for any window
            // it opens.
            if (Wizard==null)
                KMH.K2TextBox.ParentWindow = this.AvalonWindow;
            // The Tag links control and item so Remove, Validate and Save can reach the
            // AddressItem.
            KMH.Tag = ai;
            this.ItemCollectionPanel.Children.Add(KMH);
               
        }
        //Removes the currently selected mail headers
        void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            K2MailHeaderControl kmhControl = null;
            
            // Walks backwards so removing a child does not shift indexes not yet visited. For
            // example, with three children, removing index 2 still leaves indexes 1 and 0 valid.
            for (int intIndex = ItemCollectionPanel.Children.Count - 1; intIndex >= 0; intIndex--)
            {
                kmhControl = ItemCollectionPanel.Children[intIndex] as K2MailHeaderControl;
                if (kmhControl.IsSelected)
                {
                    if (kmhControl.Tag != null)
                    {
                        if (kmhControl.Tag is AddressItem)
                        {
                            // The matching item leaves the collection at once as well as the
                            // panel, so both stay in step even before Save runs.
                            if (AddressItemCollection.Contains(kmhControl.Tag as AddressItem))
                            {
                                AddressItemCollection.Remove(kmhControl.Tag as AddressItem);
                            }
                        }
                    }
                    this.ItemCollectionPanel.Children.Remove(kmhControl);
                }
            }
        }
        //Removes all the mail headers from the currently defined mail message    
        void RemoveCollection_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens while the page is hidden. Otherwise the user must confirm with Yes
            // before both the collection and the panel are emptied.
            if (this.Visible)
            {
                // Heading and message text come from resources in the current culture.
                string _prompt = _resourceManager.GetString("addressesRemovalPromptHeading", CultureInfo.CurrentCulture);
                string _message = _resourceManager.GetString("addressesRemovalPromptMessage", CultureInfo.CurrentCulture);
                // The dialog is owned by the wizard host's window handle, so WizardHost must be
                // set.
                if (ModalWindow.ShowMessage(WizardHost.WindowHandle, ModalWindowIconTypes.Warning, _prompt, _message, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No).Equals(ModalWindowButtonTypes.Yes))
                {
                    this.AddressItemCollection.Clear();
                    this.ItemCollectionPanel.Children.Clear();

                }
            }
        }

        void K2TxTUserField_Drop(object sender, System.Windows.DragEventArgs e)
        {
            _eventK2TxTUserField = true;
        }
        private void InitializeK2()
        {
        }
        /// <summary>
        /// Help index, then controls, then localized resources are set up on every activation.
        /// </summary>
        private void InitializePage()
        {
            this.PageHelpIndex = "00000";
            InitializeK2();
            InitializeResources();
        }

        private void InitializeResources()
        {
            this.ResourceManager.InitializeResources(this);
        }

        private void Load()
        {
            this.InitializeItemCollection(this.AddressItemCollection);
        }

        /// <summary>
        /// Clears the collection, then re-adds each tagged item in panel order. It stops at the
        /// first empty or badly formed address, leaving only the earlier items in the collection,
        /// and returns false.
        /// </summary>
        private bool Save()
        {
            string prompt = string.Empty;
            // first try clear the old address items
            this.AddressItemCollection.Clear();
            // now re-add the items
            foreach (K2MailHeaderControl k2mailHeaderControl in ItemCollectionPanel.Children)
            {
                if (!k2mailHeaderControl.K2TextBox.IsEmpty)
                {
                    
                    // Format checks apply only to value-part fields; other field types are
                    // accepted as typed.
                    if (StandardValidation.IsValuePartTypeField(k2mailHeaderControl.K2TextBox.K2Field))
                    {
                        // The source is compared case-insensitively, so "User" and "email" both
                        // trigger the checks.
                        if (k2mailHeaderControl.ComboBox.SelectedItem.ToString().ToUpper() == "USER" || k2mailHeaderControl.ComboBox.SelectedItem.ToString().ToUpper() == "EMAIL")
                        {
                            // A value containing "@" must pass StandardValidation.IsEmail.
                            if (k2mailHeaderControl.K2TextBox.DesignTimeValue.IndexOf("@") > -1)
                            {
                                if (!StandardValidation.IsEmail(k2mailHeaderControl.K2TextBox.K2Field))
                                {
                                    prompt = "The Email address is not well formed!";
                                }
                            }
                            else if (k2mailHeaderControl.K2TextBox.K2Field.DesignTimeValue.IndexOf(@"\") > -1)
                            {
                                int index1 = k2mailHeaderControl.K2TextBox.K2Field.DesignTimeValue.IndexOf(@"\");
                                int index2 = k2mailHeaderControl.K2TextBox.K2Field.DesignTimeValue.LastIndexOf(@"\");

                                if (index2 > index1)
                                {
                                    prompt = "The Email address is not well formed!";
                                }
                                else
                                {
                                    if (k2mailHeaderControl.K2TextBox.DesignTimeValue.IndexOf("@") > -1)
                                    {
                                        prompt = "The Email address is not well formed!";
                                    }
                                }
                            }
                            else
                            {
                                // For USER or EMAIL sources, a value with neither "@" nor a
                                // backslash is rejected.
                                prompt = "The Email address is not well formed!";
                            }
                        }
                    }
                    // A non-empty prompt means a check failed: the box is flagged and Save stops
                    // without adding this or any later item.
                    if (prompt != string.Empty)
                    {
                        this.ShowK2Error(k2mailHeaderControl.K2TextBox, prompt);
                        return false;
                    }
                    this.AddressItemCollection.Add(k2mailHeaderControl.Tag as AddressItem);
                    
                }
                else
                {
                    // An empty text box also stops the save and flags that box.
                    this.ShowK2Error(k2mailHeaderControl.K2TextBox, prompt);
                    return false;

                }

            }

            return true;
        }

        /// <summary>
        /// Takes all address items and creates UI controls to represent the data and adds them to the panel
        /// </summary>
        /// <param name="AddressItemCollection">A collection of address items</param>
        private void InitializeItemCollection(AddressItemCollection AddressItemCollection)
        {
            // Clearing first keeps repeated activations from stacking duplicate headers.
            ItemCollectionPanel.Children.Clear();
            foreach (AddressItem addressitem in AddressItemCollection)
            {
                K2MailHeaderControl k2mailHeaderControl = CreateAddressItemControl(addressitem);
                ItemCollectionPanel.Children.Add(k2mailHeaderControl);
            }
        }

        /// <summary>
        /// Creates a UI control representing an address item
        /// </summary>
        /// <param name="addressItem">A single address item</param>
        /// <returns>A new control</returns>
        private K2MailHeaderControl CreateAddressItemControl(AddressItem addressItem)
        {
            // The control starts from the item's field and address type, and gets the same host
            // and definition context as a newly added header.
            K2MailHeaderControl k2mailHeaderControl = new K2MailHeaderControl(addressItem.K2Field, addressItem.AddressType);
            k2mailHeaderControl.EventItem = EventItem;
            k2mailHeaderControl.WizardHost = WizardHost;
            k2mailHeaderControl.WizardDefinition = WizardDefinition;
            k2mailHeaderControl.AddressItem = addressItem;
            k2mailHeaderControl.Wizard = this.Wizard;
            k2mailHeaderControl.InitializeK2();
            // Both AddressItem and Tag point to the item; the rest of the page finds the item
            // through Tag.
            k2mailHeaderControl.Tag = addressItem;
            return k2mailHeaderControl;
        }

        /// <summary>
        /// Checks if current k2 field contextually matches the compare field
        /// </summary>
        /// <param name="currentField">The current field</param>
        /// <param name="compareField">The field being compared against</param>
        /// <returns>true or false</returns>
        private bool IsContextualFieldMatch(K2Field currentField, K2Field compareField)
        {
            // A case-insensitive match of the whole design-time value counts as a match at once.
            if (currentField.DesignTimeValue.ToUpper() == compareField.DesignTimeValue.ToUpper())
                return true;

            // Otherwise the fields must have the same number of parts, and parts are compared by
            // runtime type and case-insensitive text.
            if (currentField.Parts.Count == compareField.Parts.Count)
            {
                bool blnResult = false;
                for (int ii = 0; ii < currentField.Parts.Count; ii++)
                {
                    // Only check the type of the current and compare fields
                    if (currentField.Parts[ii].GetType() == compareField.Parts[ii].GetType())
                    {
                        // If types match...check the text, else set match to false
                        if (currentField.Parts[ii].Text.ToUpper() == compareField.Parts[ii].Text.ToUpper())
                            blnResult = true;
                        else
                            blnResult = false;
                    }
                    else
                        blnResult = false;
                }
                return blnResult;
            }
            else
                return false;
        }

        /// <summary>
        /// Retrieves address K2 controls that  match a part of the K2 Collection pass in as argument
        /// </summary>
        /// <param name="AddressItemCollection">A collection of address items</param>
        /// <returns>A k2 mail header control</returns>
        private K2MailHeaderControl GetContextualK2Control(AddressItemCollection AddressItemCollection)
        {
            // Returns the first non-empty header, in panel order, whose tagged AddressItem is in
            // the given collection, or null if none is.
            foreach (K2MailHeaderControl KMH in ItemCollectionPanel.Children)
            {
                if (!KMH.K2TextBox.IsEmpty)
                {
                    if (KMH.Tag is AddressItem)
                    {
                        if (AddressItemCollection.Contains(KMH.Tag as AddressItem))
                        {
                            return KMH;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the parent for a new AddressItem: an Escalation gives its Action (null unless it
        /// is an EmailEscalationAction), a MailEvent gives its EventItem, and anything else gives
        /// null.
        /// </summary>
        private PersistableContainerObject GetContextualParent(PersistableContainerObject persistableContainerObject)
        {
            if (persistableContainerObject is Escalation)
                return (persistableContainerObject as Escalation).Action as EmailEscalationAction;

            if (persistableContainerObject is MailEvent)
                return (persistableContainerObject as MailEvent).EventItem;

            return null;
        }
        #endregion
    }
}
