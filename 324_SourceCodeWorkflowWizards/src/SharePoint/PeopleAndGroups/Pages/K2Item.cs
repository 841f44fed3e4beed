/*
 * A WPF grid row in the SharePoint people and groups wizard that edits one entry, either a user or
 * group or a process list item, through a K2 text box, a remove checkbox, a context browser button
 * and, for user or group rows, a Browse button. Field parts dropped into the text box pass through
 * K2TextBox_AddingFieldPart, which accepts or rejects them and may create a backing object in the
 * collections of SharePointPeopleAndGroupsItem. The row keeps that object in Tag, and Reset
 * removes it again before a replacement is made. The Browse click validates the site, loads web
 * details through a credential retry loop, opens the SharePoint principal browser and writes the
 * chosen login name into a UserOrGroup. InitializeK2 must run after WizardHost and EventItem are
 * set, because it builds the SharePointValidation that browsing depends on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups;
using SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.Flow;
using SourceCode.Workflow.Design.SharePoint.ProcessEvents;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Preview;
using SourceCode.Workflow.WizardFramework.DynamicPropertyBuilder;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Wizards.SharePoint.Browser;

using K2Flow = SourceCode.Workflow.Design.SharePoint.PeopleAndGroups.Flow;
using SCD = SourceCode.Workflow.Design;
using SF = SourceCode.Framework;
using SmartObjectClientServer = SourceCode.SmartObjects.Client;
using HostedServers = SourceCode.Workflow.Common.HostedServers;

namespace SourceCode.Workflow.Wizards.SharePoint.PeopleAndGroups.Pages
{
    /// <summary>
    /// Tag on this grid holds at most one backing object: a K2UserOrGroup, a UserOrGroup or a
    /// K2SharePointItem that this row has added to SharePointPeopleAndGroupsItem. Any code that
    /// replaces it first removes the old one from its collection, so the collections never keep an
    /// entry no row points at.
    /// </summary>
    public class K2Item : Grid, IDisposable
    {
        /// <summary>
        /// Supplies the process used for XSD checks of dropped XML parts, the action read by the
        /// Browse handler, and the credential cache shared with web service calls.
        /// </summary>
        public UserManagementEventItem _eventItem;
        public SF.IWizardHostService _IWizardHostService;
        /// <summary>
        /// Holds the fallback SharePointSite and SharePointList fields; IsValidSharePointSite
        /// overwrites SharePointSite when the design-time check returns OK.
        /// </summary>
        public UserManagementWizardDefinition _wizardDefinition;
        /// <summary>
        /// Owns the three collections that backing objects are added to and removed from, and the
        /// IsLockedForEdit flag copied onto new entries.
        /// </summary>
        public SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;

        private K2TextBox _k2TextBox;
        private CheckBox _checkBox;
        private ComboBox _comboBox;
        private K2Item _item;
        /// <summary>
        /// Added to the grid only for UserOrGroup rows, but its Click handler is attached for both
        /// item types and detached in Dispose.
        /// </summary>
        private Button CMDBrowse;
        private string _errorMessage = string.Empty;
        private string _exceptionMessage = string.Empty;
        /// <summary>
        /// Filled by GetSharePointSiteProperties. If no web has been loaded it stays null, and for
        /// Site items the ParentWebId read in CMDBrowse_Click then throws into that method's outer
        /// catch, so no dialog opens.
        /// </summary>
        private K2SPWeb _k2SPWeb;
        /// <summary>
        /// Kept in a field so Dispose can dispose the last browser window created by a Browse
        /// click.
        /// </summary>
        private DialogWindow _sharePointBrowserWindow;
        private eItemType _itemType;
        private PropertyWizard _wizard;
        private SharePointValidation _sharePointValidation;
        /// <summary>
        /// Set by both Dispose and the finalizer so that a second Dispose call returns at once.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// UserOrGroup rows accept users, groups, roles and user/group process fields and show a
        /// Browse button; ProcessListItem rows accept only default process XML fields and reject
        /// user and SmartObject parts.
        /// </summary>
        public enum eItemType
        {
            UserOrGroup = 0,
            ProcessListItem = 1
        }

        /// <summary>
        /// Builds a two-row grid: row 0 is a 4-pixel spacer and row 1 holds the controls. Columns
        /// 0, 2, 4, 6 and 8 hold the checkbox, the star-sized text box, the context button, Browse
        /// and the spacer border, with 4-pixel gaps between them in the odd columns.
        /// </summary>
        public K2Item(eItemType itemType)
        {
            ItemType = itemType;

            // These dictionaries must be merged before the FindResource call below, otherwise
            // K2ContextBrowserButtonStyle cannot be resolved and the button gets no style.
            this.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/SourceCode.Workflow.Wizards;component/Styles/Styles.xaml", UriKind.Relative) });
            this.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/SourceCode.Workflow.WizardFramework;component/themes/WizardPage.generic.xaml", UriKind.Relative) });
            this.AllowDrop = true;
            this.Name = "ItemContent";
            this.Focusable = true;
            this.IsEnabled = true;
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4) });
            this.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
            this.K2TextBox = new K2TextBox();
            this.K2TextBox.SingleField = true;
            // The AddingFieldPart hook lets the row veto each dropped part and attach a backing
            // object before the text box takes it.
            this.K2TextBox.AddingFieldPart += this.K2TextBox_AddingFieldPart;
            this.K2TextBox.HorizontalAlignment = HorizontalAlignment.Left;
            this.K2TextBox.VerticalAlignment = VerticalAlignment.Center;
            this.K2TextBox.Padding = new Thickness(0, 0, 0, 0);
            // ProcessListItem rows, which have no Browse button, get the wider 420 pixels against
            // 370 for user or group rows.
            if (this.ItemType == eItemType.UserOrGroup)
                this.K2TextBox.Width = 370;
            else if (this.ItemType == eItemType.ProcessListItem)
                this.K2TextBox.Width = 420;
            this.Children.Add(this.K2TextBox);

            this.CheckBox = new CheckBox();
            this.CheckBox.Name = "CHKRemove";
            this.CheckBox.HorizontalAlignment = HorizontalAlignment.Center;
            this.CheckBox.VerticalAlignment = VerticalAlignment.Center;
            this.CheckBox.ToolTip = "Remove";
            // Points the checkbox back at its row, so code that holds only the checkbox can reach
            // the K2Item it should remove.
            this.CheckBox.Tag = this;
            this.CheckBox.Margin = new Thickness(10, 0, 0, 0);
            this.Children.Add(this.CheckBox);

            // Used to add extra space for Button text
            Border _border = new Border();
            _border.Width = 4;
            _border.Background = Brushes.Transparent;
            this.Children.Add(_border);

            Button _button = new Button();
            _button.Style = FindResource("K2ContextBrowserButtonStyle") as Style;
            this.Children.Add(_button);
            // Passing the button to the text box lets the text box drive the context browser
            // itself; the row only positions the button in column 4.
            this.K2TextBox.ContextBrowserButton = _button;

            Grid.SetColumn(CheckBox, 0);
            Grid.SetRow(CheckBox, 1);

            Grid.SetColumn(K2TextBox, 2);
            Grid.SetRow(K2TextBox, 1);

            Grid.SetColumn(_button, 4);
            Grid.SetRow(_button, 1);

            CMDBrowse = new Button();
            CMDBrowse.Content = "Browse";
            CMDBrowse.Click += new RoutedEventHandler(CMDBrowse_Click);
            // For ProcessListItem rows the button is never added to Children, so column 6 stays
            // empty and auto-sizes to zero.
            if (this.ItemType == eItemType.UserOrGroup)
                this.Children.Add(CMDBrowse);

            if (this.ItemType == eItemType.UserOrGroup)
            {
                Grid.SetRow(CMDBrowse, 1);
                Grid.SetColumn(CMDBrowse, 6);
            }

            Grid.SetRow(_border, 1);
            Grid.SetColumn(_border, 8);

            // Focusable is set to true above, which lets this call move keyboard focus onto the
            // row.
            this.Focus();
        }

        /// <summary>
        /// Prefills the text box with an existing field. Tag stays null, so a later Reset on a row
        /// loaded this way removes nothing from the collections.
        /// </summary>
        public K2Item(eItemType itemType, K2Field k2Field)
            : this(itemType)
        {
            this.K2TextBox.K2Field = k2Field;
        }

        /// <summary>
        /// Wraps one XML field in a new K2Field that holds only that part.
        /// </summary>
        public K2Item(eItemType itemType, XmlField xmlField)
            : this(itemType)
        {
            K2Field _k2Field = new K2Field();
            _k2Field.Parts.Add(new XmlFieldPart(xmlField));
            this.K2TextBox.K2Field = _k2Field;
        }

        public UserManagementEventItem EventItem
        {
            get { return this._eventItem; }
            set { this._eventItem = value; }
        }

        public SF.IWizardHostService WizardHost
        {
            get { return this._IWizardHostService; }
            set { this._IWizardHostService = value; }
        }

        public UserManagementWizardDefinition WizardDefinition
        {
            get { return this._wizardDefinition; }
            set { this._wizardDefinition = value; }
        }

        public SharePointPeopleAndGroupsItem SharePointPeopleAndGroupsItem
        {
            get { return this._sharePointPeopleAndGroupsItem; }
            set { this._sharePointPeopleAndGroupsItem = value; }
        }

        public PropertyWizard Wizard
        {
            get { return this._wizard; }
            set { this._wizard = value; }
        }

        public K2TextBox K2TextBox
        {
            get { return this._k2TextBox; }
            set { this._k2TextBox = value; }
        }

        public CheckBox CheckBox
        {
            get { return this._checkBox; }
            set { this._checkBox = value; }
        }

        public ComboBox ComboBox
        {
            get { return this._comboBox; }
            set { this._comboBox = value; }
        }

        /// <summary>
        /// Reads IsChecked.Value directly. The checkbox is created two-state, so it holds true or
        /// false unless IsThreeState is turned on, and after Dispose the checkbox field is null and
        /// this throws.
        /// </summary>
        public bool IsSelected
        {
            get { return this.CheckBox.IsChecked.Value; }
        }

        public SharePointValidation SharePointValidation
        {
            get { return this._sharePointValidation; }
            set { this._sharePointValidation = value; }
        }

        public eItemType ItemType
        {
            get { return this._itemType; }
            set { this._itemType = value; }
        }

        /// <summary>
        /// Removes the current backing object from whichever collection matches its runtime type
        /// and clears Tag. With Tag null it does nothing, which makes repeated calls harmless.
        /// </summary>
        private void Reset()
        {
            // Check whether the field part is existing, if so remove it
            if (this.Tag != null)
            {
                if (this.Tag is UserOrGroup)
                    this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Remove(this.Tag as UserOrGroup);
                else if (this.Tag is K2UserOrGroup)
                    this.SharePointPeopleAndGroupsItem.K2UserOrGroupCollection.Remove(this.Tag as K2UserOrGroup);
                else if (this.Tag is K2SharePointItem)
                    this.SharePointPeopleAndGroupsItem.K2SharePointItemCollection.Remove(this.Tag as K2SharePointItem);

                this.Tag = null;
            }
        }

        /// <summary>
        /// Returns false to reject the dropped part and true to let the text box keep it. For a
        /// UserOrGroup row, an XML part matching the default-field schema is rejected; one matching
        /// the users/groups schema replaces the backing object with a new K2UserOrGroup; any other
        /// XML part only resets. Parts that are not XML, user or SmartObject parts fall through and
        /// are accepted without touching Tag.
        /// </summary>
        private bool K2TextBox_AddingFieldPart(object sender, K2FieldPart part)
        {
            // Create a new User or Group
            // Validate the XML Field Part with K2UserOrGroup XSD
            if (part is XmlFieldPart)
            {
                if (this.ItemType == eItemType.UserOrGroup)
                {
                    // Validate field using xsd schema to ensure user does not drag a InitiatorField on to the K2Field
                    if (StandardValidation.EvaluateXmlFieldPartWithSchema(this.EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml"))
                    {
                        return false;
                    }

                    // Validate field using xsd schema to ensure user does not drag a ProcessInstanceField on to the K2Field
                    if (StandardValidation.EvaluateXmlFieldPartWithSchema(this.EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.UsersGroups.xml"))
                    {
                        // Reset the Item
                        Reset();
                        
                        // Create new K2UserOrGroup object
                        K2UserOrGroup _k2UserOrGroup = new K2UserOrGroup(this.SharePointPeopleAndGroupsItem);

                        // Check whether the item is locked for edit
                        if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
                        {
                            _k2UserOrGroup.IsLockedForEdit = true;
                            this.SharePointPeopleAndGroupsItem.K2UserOrGroupCollection.Add(_k2UserOrGroup);
                        }
                        else
                        {
                            this.SharePointPeopleAndGroupsItem.K2UserOrGroupCollection.Add(_k2UserOrGroup);
                        }

                        // Assign k2 field without the xml field part as this one is read only
                        this.K2TextBox.K2Field = _k2UserOrGroup.K2Field;                        
                        this.K2TextBox.AllowUserInput = false;
                        this.K2TextBox.IsReadOnly = true;                        
                        // Tag is set last, so the next Reset, drop or Browse removes exactly this
                        // K2UserOrGroup from its collection.
                        this.Tag = _k2UserOrGroup;                        
                    }
                    else
                    {
                        Reset();
                    }
                }
                else if (this.ItemType == eItemType.ProcessListItem)
                {
                    // The schema checks are the reverse of the user or group branch: here
                    // users/groups fields are rejected and default fields are wanted. An XML part
                    // matching neither schema is accepted without a Reset, so any earlier backing
                    // object stays in Tag.
                    if (StandardValidation.EvaluateXmlFieldPartWithSchema(this.EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.UsersGroups.xml"))
                    {
                        return false;
                    }
                    
                    if (StandardValidation.EvaluateXmlFieldPartWithSchema(this.EventItem.Event.Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml"))
                    {
                        // Reset the Item
                        Reset();

                        // Create new K2SharePointItem object
                        K2SharePointItem _k2SharePointItem = new K2SharePointItem(this.SharePointPeopleAndGroupsItem);

                        // Check whether the item is locked for edit
                        if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
                        {
                            this.SharePointPeopleAndGroupsItem.K2SharePointItemCollection.Add(_k2SharePointItem);
                        }
                        else
                        {
                            this.SharePointPeopleAndGroupsItem.K2SharePointItemCollection.Add(_k2SharePointItem);
                        }

                        // Assign k2 field with the xml field part
                        this.K2TextBox.K2Field = _k2SharePointItem.K2Field;
                        // Unlike the user or group branch, the text box stays editable here,
                        // because AllowUserInput and IsReadOnly are not changed.
                        this.Tag = _k2SharePointItem;
                    }
                }
            }
            else if (part is UserFieldPart)
            {
                if (this.ItemType == eItemType.UserOrGroup)
                {
                    // Reset the Item
                    Reset();

                    // Despite its name, this flag is true when a suitable return property is
                    // already selected: Manager or Name for a user, Name for a group. For example,
                    // a user part with only Email selected leaves it false, so the SmartObject is
                    // rebuilt below to return just Name.
                    bool hasManager = false;
                    UserFieldPart userFieldPart = part as UserFieldPart;
                    if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User
                        || userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                    {
                        // All user, group and role parts are switched off value-type mode before
                        // any further handling.
                        userFieldPart.IsValueType = false;
                        foreach (String returnKey in userFieldPart.SmartObjectFieldPart.Properties.Returns.Keys)
                        {
                            if (userFieldPart.SmartObjectFieldPart.Properties.Returns[returnKey].IsSelected)
                            {
                                if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
                                {
                                    if (userFieldPart.SmartObjectFieldPart.Properties.Returns[returnKey].Name == "Manager"
                                        || userFieldPart.SmartObjectFieldPart.Properties.Returns[returnKey].Name == "Name")
                                    {
                                        hasManager = true;
                                    }
                                }
                                else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                                {
                                    if (userFieldPart.SmartObjectFieldPart.Properties.Returns[returnKey].Name == "Name")
                                    {
                                        hasManager = true;
                                    }
                                }
                            }
                        }

                        if (!hasManager)
                        {
                            // Loads UMUser or UMGroup, then rebinds the part to Get_User_Details
                            // or GetGroup with the dropped user name as the FQN input.
                            SmartObjectClientServer.SmartObject smartObject = GetSmartObject(userFieldPart.UserPartType);

                            // Update the Smart Object
                            if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
                            {
                                userFieldPart.SmartObjectFieldPart.Initialize(smartObject, "Get_User_Details", false);
                            }
                            else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                            {
                                userFieldPart.SmartObjectFieldPart.Initialize(smartObject, "GetGroup", false);
                            }

                            // Replaces the first FQN input value with a literal field holding the
                            // part's UserName, so the lookup uses the dropped principal.
                            userFieldPart.SmartObjectFieldPart.Properties.Inputs["FQN"].Values[0] = new K2Field(new K2FieldPart[] { new ValueTypePart(userFieldPart.UserName) });

                            // Update the Method
                            foreach (String key in userFieldPart.SmartObjectFieldPart.Properties.Returns.Keys)
                            {
                                userFieldPart.SmartObjectFieldPart.Properties.Returns[key].IsSelected = false;
                            }

                            userFieldPart.SmartObjectFieldPart.Properties.Returns["Name"].IsSelected = true;
                        }
                    }
                    else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Role)
                    {
                        // A role gets no SmartObject rework. Instead a UserOrGroup of type K2Role
                        // becomes the backing object, and its LoginName field is what the text box
                        // displays.
                        userFieldPart.IsValueType = false;

                        // Create new UserOrGroup object for the role
                        UserOrGroup _userOrGroup = new UserOrGroup(this.SharePointPeopleAndGroupsItem);

                        // Check whether the item is locked for edit
                        if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
                        {
                            _userOrGroup.IsLockedForEdit = true;
                            this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Add(_userOrGroup);
                        }
                        else
                        {
                            this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Add(_userOrGroup);
                        }

                        this.K2TextBox.K2Field = _userOrGroup.LoginName;
                        _userOrGroup.Type = UserOrGroup.eUserOrGroupType.K2Role;
                        this.Tag = _userOrGroup;
                    }
                }
                else if (this.ItemType == eItemType.ProcessListItem)
                {
                    // ProcessListItem rows take no user parts at all, so even a role is refused.
                    return false;
                }
            }
            else if (part is SmartObjectFieldPart)
            {
                // A SmartObject part on a user or group row only drops the current backing object
                // and is then accepted with Tag null.
                if (this.ItemType == eItemType.UserOrGroup)
                {
                    // Reset the Item
                    Reset();
                }
                else if (this.ItemType == eItemType.ProcessListItem)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the site, loads the web, sets up and shows the principal browser, then writes the
        /// chosen principal into a UserOrGroup held in Tag. Any exception in these steps, including
        /// a null SharePointValidation when InitializeK2 was not called, is swallowed by the outer
        /// catch, and the row stays as it was.
        /// </summary>
        private void CMDBrowse_Click(object sender, RoutedEventArgs Router)
        {
            try
            {
                this._sharePointBrowserWindow = new DialogWindow(WizardHost);
                this._sharePointBrowserWindow.Type = BrowserType.UsersGroups;
                this._sharePointBrowserWindow.ShowK2BuiltInUsers = true;

                // Stops only when the site check fails and the resolved site has an empty
                // design-time value. An exception from the check is swallowed, and the code goes
                // on with whatever site resolves.
                bool isValid = false;
                try
                {
                    isValid = IsValidSharePointSite(true);
                    if (isValid == false && SharePointValidation.GetSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue.Length == 0)
                    {
                        return;
                    }
                }
                catch
                {
                    // This should handle the first time if the design time values do not exist
                }

                this._sharePointBrowserWindow.SiteURL = SharePointValidation.GetSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, WizardDefinition.SharePointSite);

                // May ask the user for credentials several times, and sets _k2SPWeb, which the
                // principal filter below depends on.
                GetSharePointSiteProperties();                

                // The filter defaults to all principals. A Site item whose web has an empty
                // ParentWebId, a top-level web, or any Group item narrows it to groups; a Site
                // item on a subweb keeps All.
                this._sharePointBrowserWindow.PrincipalFilter = K2SPPrincipalType.All;
                if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Site 
                    && _k2SPWeb.ParentWebId == Guid.Empty)
                {
                    this._sharePointBrowserWindow.PrincipalFilter = K2SPPrincipalType.Group;
                }

                if (SharePointPeopleAndGroupsItem.SharePointItemType == SharePointPeopleAndGroupsItem.eSharePointItemType.Group)
                {
                    this._sharePointBrowserWindow.PrincipalFilter = K2SPPrincipalType.Group;
                }

                this._sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
                this._sharePointBrowserWindow.ParentValue = string.Empty;
                this._sharePointBrowserWindow.ResultField = K2TextBox;
                this._sharePointBrowserWindow.SelectionMode = SelectionMode.Single;
                this._sharePointBrowserWindow.ReturnSelectedObject = true;

                // Only List, Item and File items under the CreateListItem action pass the
                // design-time list as ParentValue; every other case leaves it empty.
                switch (SharePointPeopleAndGroupsItem.SharePointItemType)
                {
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.List:
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.Item:
                    case SharePointPeopleAndGroupsItem.eSharePointItemType.File:     

                        if (EventItem.Action == UserManagementEventItem.ePeopleAndGroupsAction.CreateListItem)
                        {
                            this._sharePointBrowserWindow.ParentValue = SharePointValidation.GetSharePointList(SharePointPeopleAndGroupsItem.SharePointList, WizardDefinition.SharePointList).DesignTimeValue;
                        }       

                        break;
                }
                                
                this._sharePointBrowserWindow.ShowDialog();

                // Cancelling the dialog leaves SelectedPrincipal null, and the row is not changed.
                if (this._sharePointBrowserWindow.SelectedPrincipal != null)
                {
                    // A K2UserOrGroup from an earlier field drop is removed, so the chosen
                    // SharePoint principal always ends up in a plain UserOrGroup.
                    if (this.Tag != null && this.Tag is K2UserOrGroup)
                    {
                        this.SharePointPeopleAndGroupsItem.K2UserOrGroupCollection.Remove(this.Tag as K2UserOrGroup);
                        this.Tag = null;
                    }

                    // Create a new User or Group
                    if (this.Tag == null)
                    {
                        UserOrGroup _userOrGroup = new UserOrGroup(this.SharePointPeopleAndGroupsItem);

                        if (this.SharePointPeopleAndGroupsItem.IsLockedForEdit)
                        {
                            _userOrGroup.IsLockedForEdit = true;
                            this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Add(_userOrGroup);
                        }
                        else
                        {
                            this.SharePointPeopleAndGroupsItem.UserOrGroupCollection.Add(_userOrGroup);
                        }

                        if (this._sharePointBrowserWindow.SelectedPrincipal.Type == K2SPPrincipalType.Group)
                            _userOrGroup.Type = UserOrGroup.eUserOrGroupType.SharePointGroup;
                        else if (this._sharePointBrowserWindow.SelectedPrincipal.Type == K2SPPrincipalType.User)
                            _userOrGroup.Type = UserOrGroup.eUserOrGroupType.SharePointUser;
                        
                        // Clear the parts created by SharePointValidation.GetSharePointSite(this.SharePointSite
                        _userOrGroup.LoginName.Parts.Clear();
                        // After this the login name field holds exactly one literal part, so for a
                        // chosen user the text box shows only that user's login name.
                        _userOrGroup.LoginName.Parts.Add(new ValueTypePart(this._sharePointBrowserWindow.SelectedPrincipal.LoginName));
                        this.K2TextBox.K2Field = _userOrGroup.LoginName;
                        this.Tag = _userOrGroup;
                    }
                    else if (this.Tag is UserOrGroup)
                    {
                        UserOrGroup _userOrGroup = this.Tag as UserOrGroup;

                        if (this._sharePointBrowserWindow.SelectedPrincipal.Type == K2SPPrincipalType.Group)
                            _userOrGroup.Type = UserOrGroup.eUserOrGroupType.SharePointGroup;
                        else if (this._sharePointBrowserWindow.SelectedPrincipal.Type == K2SPPrincipalType.User)
                            _userOrGroup.Type = UserOrGroup.eUserOrGroupType.SharePointUser;

                        // Clear the parts created by SharePointValidation.GetSharePointSite(this.SharePointSite
                        _userOrGroup.LoginName.Parts.Clear();
                        _userOrGroup.LoginName.Parts.Add(new ValueTypePart(this._sharePointBrowserWindow.SelectedPrincipal.LoginName));
                        this.K2TextBox.K2Field = _userOrGroup.LoginName;                                
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works on a clone of the definition's site, so the evaluation can change it without
        /// touching the definition. Only an OK result writes a fresh clone back and returns true;
        /// any other result returns false and leaves the definition as it was.
        /// </summary>
        private bool IsValidSharePointSite(bool required)
        {
            K2Field _sharePointSite = WizardDefinition.SharePointSite.Clone<K2Field>();

            // The fixed part is added only when both the item's site and the definition's site
            // have no parts, so any configured site value always takes precedence.
            if (SharePointPeopleAndGroupsItem.SharePointSite.Parts.Count == 0 && _sharePointSite.Parts.Count == 0)
            {
                // Use the local web url
                _sharePointSite.Parts.Add(new ValueTypePart("{F80D552A-515D-40de-87EE-3A3BC7087BF0}"));
            }

            bool retVal = false;
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, ref _sharePointSite, required) == SourceCode.Framework.ModalWindowButtonTypes.OK)
            {
                WizardDefinition.SharePointSite = _sharePointSite.Clone<K2Field>();
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Retries loading the web until it succeeds or the credential prompt returns something
        /// other than OK. The do-while makes the first attempt always run, and success leaves the
        /// loop through break, not through the loop condition.
        /// </summary>
        private void GetSharePointSiteProperties()
        {
            // Only load web at design time. Runtime situations should have multiple webs selected.
            K2SPWebs _k2SPWebs = new K2SPWebs();            
            System.Windows.Forms.DialogResult _dialogResult = System.Windows.Forms.DialogResult.Cancel;
            do
            {
                try
                {
                    // Builds the web service address from the design-time value of the item's
                    // site, or of the definition's site when the item's is not usable.
                    SourceCode.Workflow.Common.Validation.K2Uri k2URI = new SourceCode.Workflow.Common.Validation.K2Uri(SharePointValidation.GetSharePointSite(SharePointPeopleAndGroupsItem.SharePointSite, WizardDefinition.SharePointSite).DesignTimeValue);

                    System.Net.CredentialCache _cred = null;
                    _cred = EventItem.CredentialCache;
                    // Points the proxy at the K2SPWebs service under the site URL with the event's
                    // cached credentials and the SmartObject server connection string.
                    new SourceCode.Workflow.Common.Authentication.WebServices().SetProperties(_k2SPWebs, k2URI.FormatURI(true), "_vti_bin/K2SPWebs.asmx", _cred, false,
                        SourceCode.Workflow.Design.DesignHelper.GetSmartObjectServerConnectionString());

                    // Set credentials 
                    EventItem.CredentialCache = _cred;
                    _k2SPWeb = _k2SPWebs.GetWeb();
                    break;
                }
                catch (Exception ex)
                {
                    System.Net.CredentialCache _cred = null;
                    _cred = EventItem.CredentialCache;
                    // A failed call shows the error message and asks for credentials against the
                    // proxy URL; OK repeats the attempt and Cancel ends the loop with _k2SPWeb
                    // unchanged.
                    _dialogResult = SourceCode.Workflow.WizardFramework.Authentication.EventAssist.GetCorrectCredentials(_k2SPWebs.Url, _cred, ex.Message, false);

                    // Set credentials 
                    EventItem.CredentialCache = _cred;
                }
            } while (_dialogResult == System.Windows.Forms.DialogResult.OK);


            // Runs on both exits from the loop, after success and after cancel.
            _k2SPWebs.Dispose();
        }

        /// <summary>
        /// Must be called after WizardHost and EventItem are set, because EventItem.CredentialCache
        /// is read at once. The SharePointValidation created here is required by the Browse handler
        /// and IsValidSharePointSite.
        /// </summary>
        public void InitializeK2()
        {
            Type[] types = new Type[] { typeof(XmlFieldPart) };
            this.SharePointValidation = new SharePointValidation(this.WizardHost, this.EventItem, this.EventItem.CredentialCache);
            // An explicit Wizard takes precedence; otherwise the host's current wizard is used,
            // and it becomes null if that wizard is not a PropertyWizard.
            if (this.Wizard != null)
            {
                Shared.AddContextService(this.K2TextBox, this.Wizard);
            }
            else
            {
                Shared.AddContextService(this.K2TextBox, this.WizardHost.CurrentWizard as PropertyWizard);  // For the DynamicProperty Wizard Page                
            }

            // Only ProcessListItem rows get the XmlFieldPart type list, which the helper applies
            // to the text box; user or group rows keep their default settings.
            if (this.ItemType == eItemType.ProcessListItem)
            {
                Shared.SetK2TextboxProperties(this.K2TextBox, false, true, false, true, types);
            }
        }

        /// <summary>
        /// Opens a hosted SmartObjects connection for each call and returns the UMUser or UMGroup
        /// definition. Any other part type, such as Role, or a failed lookup returns null, and the
        /// connection is disposed when the using block exits.
        /// </summary>
        private SmartObjectClientServer.SmartObject GetSmartObject(UserFieldPart.UserPartTypes parttype)
        {
            using (HostedServers.SmartObjects _HostedSmartObjects = new HostedServers.SmartObjects(DesignHelper.GetSmartObjectServerConnectionString()))
            {
                SmartObjectClientServer.SmartObject _SmartObject = null;

                if (parttype == UserFieldPart.UserPartTypes.User)
                    _SmartObject = _HostedSmartObjects.GetSmartObject("UMUser");
                else if (parttype == UserFieldPart.UserPartTypes.Group)
                    _SmartObject = _HostedSmartObjects.GetSmartObject("UMGroup");

                if (_SmartObject != null)
                    return _SmartObject;
            }

            return null;
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization. In
        /// this mode it only clears references and disposes no controls.
        /// </summary>
        ~K2Item()
        {
            this.Dispose(false);
            this._isDisposed = true;
        }

        /// <summary>
        /// The flag makes repeated calls no-ops. Finalization is suppressed before the flag is set,
        /// so the finalizer never runs a second cleanup.
        /// </summary>
        public void Dispose()
        {
            if (this._isDisposed)
                return;

            this.Dispose(true);
            GC.SuppressFinalize(this);
            this._isDisposed = true;
        }

        /// <summary>
        /// Disposes every K2TextBox among the grid children, then unhooks and disposes the text box
        /// field, disposes the browser window and detaches the Browse handler. References are
        /// cleared in both modes, so after disposal members that reach CheckBox, K2TextBox or
        /// EventItem find null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (UIElement element in this.Children)
                {
                    if (element is K2TextBox)
                    {
                        (element as K2TextBox).Dispose();
                    }
                }

                if (this._k2TextBox != null)
                {
                    this._k2TextBox.AddingFieldPart -= this.K2TextBox_AddingFieldPart;
                    this._k2TextBox.Dispose();
                    this._k2TextBox = null;
                }

                if (this._sharePointBrowserWindow != null)
                {
                    this._sharePointBrowserWindow.Dispose();
                    this._sharePointBrowserWindow = null;
                }

                CMDBrowse.Click -= new RoutedEventHandler(CMDBrowse_Click);
            }

            this._IWizardHostService = null;
            this._checkBox = null;
            this._comboBox = null;
            this._eventItem = null;
            this._item = null;
            this._k2SPWeb = null;            
            this._sharePointPeopleAndGroupsItem = null;
            this._sharePointValidation = null;
            this._wizard = null;            
        }

        /// <summary>
        /// Lets owners skip rows that have already been torn down, for example before reading
        /// IsSelected, which throws after disposal.
        /// </summary>
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }
    }
}
