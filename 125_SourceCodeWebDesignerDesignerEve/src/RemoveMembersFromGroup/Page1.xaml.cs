/*
 * Wizard page that edits a remove-members-from-group event stored as XML on an activity.
 * Initialize parses the activity's WizardEventXml and the application's InputData. It offers
 * groups created upstream and not removed, restores the saved group name or reference, and loads
 * saved members into usrList. ApplyToActivity writes the group choice and member XML back into the
 * same XDocument and then serializes it into WizardEventXml. TryFinish checks the group and member
 * list before the wizard finishes. Initialize must run first, because _propertyList,
 * _xDocEventData and _txtGroupName are only set there.
 */
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.Events.Controls;


namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.RemoveMembersFromGroup
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Host wizard, set by SetWizardContainer and cleared by Dispose; the Enter key handler
        /// forwards to it.
        /// </summary>
        private WizardContainer _wizContainer;

        /// <summary>
        /// Filled from the activity's DisplayName in Initialize and returned as PageHeading; it
        /// stays empty until then.
        /// </summary>
        private string activityName = string.Empty;

        public bool IsBack = false;

        /// <summary>
        /// Set by OnClose; once true, TryFinish and Initialize stop showing messages on the main
        /// page.
        /// </summary>
        private bool windowClosed;

        private Panel _dragPanel;

        /// <summary>
        /// Deferred query over the children of EventItemProperties, so each lookup re-reads the
        /// live document and sees elements replaced or removed by ApplyToActivity.
        /// </summary>
        public IEnumerable<XElement> _propertyList;

        /// <summary>
        /// Parsed event XML that ApplyToActivity edits in place and serializes back to the
        /// activity.
        /// </summary>
        public XDocument _xDocEventData;

        string smoConnectionString = string.Empty;

        /// <summary>
        /// Wraps cboGroups and grdFields; created in Initialize, it supplies the group text that
        /// TryFinish checks and ApplyToActivity writes.
        /// </summary>
        ExpressionBuilderComboBoxHelper _txtGroupName;

        private Activity _activity;
        private bool _isDisposed;

        public Page1()
        {
            InitializeComponent();
        }

        #region IWizardControl Members

        #region EventWizardPages
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public void ApplyToActivity(Activity activity)
        {
            // A literal group name is stored only when text is present and the reference combo is
            // hidden. Otherwise GroupName is cleared and the combo's selected text is stored as an
            // item reference. For example, a typed name with the combo hidden gives
            // UseItemReference "false" and an empty ItemReferenceName.
            if (!_txtGroupName.IsEmpty() && cboGroups.Visibility != Visibility.Visible)
            {
                // Each Single here throws if its property is missing or appears more than once.
                _propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName").Element("Value").Value = _txtGroupName.GetValue();

                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "false";
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = "";
            }
            else
            {
                _propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName").Element("Value").Value = string.Empty;

                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "true";
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = cboGroups.SelectedItemText;
            }

            // When this is null, the branches below drop any existing Members element instead of
            // replacing it.
            XElement _memberXML = usrList.getK2FieldResultXML();


            // There are three outcomes. An existing Members element is replaced by the new XML, or
            // removed when there is none. With no Members element, new XML is appended to the
            // parent of the first property, which is EventItemProperties.
            if (_propertyList.Count(tmp => tmp.Element("Name").Value == "Members") > 0)
            {
                if (_memberXML != null)
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Members").ReplaceWith(_memberXML);
                else
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Members").Remove();
            }
            else if (_memberXML != null)
                _propertyList.First().Parent.Add(_memberXML);

            // Serialized last, so the activity receives every edit above in one string.
            activity.WizardEventXml = _xDocEventData.ToString();
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
            // Turns off all four user-search defaults, then applies the deployment destination's
            // search options to the host.
            _wizContainer.SetUserSearchDefaults(false, false, false, false);
            _wizContainer.SetUserSearchOptions(MainApplicationControl.DeployDestinationSearchOptions);
        }

        public void OnActivated() { }

        public void OnDeactivated() { }

        public string PageTitle
        {
            get { return ActiveDirectory.Resources.RemoveMembersToGroupHeader; }
        }

        public string PageHeading
        {
            get { return activityName; }
        }


        public double RequiredHeight
        {
            get { return 256; }
        }

        public double RequiredWidth
        {
            get { return 566; }
        }

        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        public bool RequiresIcon
        {
            get { return true; }
        }

        public bool RequiresUsersSearch
        {
            get { return true; }
        }

        #endregion EventWizardPages

        #region WizardPages
        public bool BeforeNext()
        {
            return true;
        }

        public bool BeforeBack()
        {
            return true;
        }

        public bool ForceAllowNextButton()
        {
            return false;
        }

        public bool ForceAllowBackButton()
        {
            return false;
        }

        public bool TryFinish()
        {
            // Collects every problem before reporting, so the user sees a missing group name,
            // member-list errors and an empty member list together.
            StringBuilder sbErrorMessage = new StringBuilder();

            // The group-name label has its colon removed and is placed into the {0} slot of the
            // required-field message.
            if (_txtGroupName.IsEmpty())
                sbErrorMessage.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.RemoveMembersToGroupGroupName.Replace(":", "")) + Environment.NewLine);
            
            string val;

            val = usrList.Validate(true);

            if (val.Length > 0)
                sbErrorMessage.Append(val + Environment.NewLine);

            // StackFields holds the member rows, so zero children means no member was added.
            if (usrList.StackFields.Children.Count == 0)
                sbErrorMessage.Append(ActiveDirectory.Resources.AddAGroupMessage + Environment.NewLine);

            if (sbErrorMessage.Length > 0)
            {
                // After OnClose no message is shown, but false is still returned, so finishing
                // stays blocked.
                if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(sbErrorMessage.ToString(), false);
                return false;
            }
            else
                return true;
        }

        public System.Windows.Point Location
        {
            get { return default(System.Windows.Point); }
            set { }
        }
                

        public void OnClose()
        {
            windowClosed = true;
        }

        #endregion WizardPages

        #region ContextBrowserTypeElements

        /// <summary>
        /// Inform the parent window it uses silverlight and not html browser for drag and drop
        /// </summary>
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        public void SetDragPanel(Panel panel)
        {
            _dragPanel = panel;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }
 
      #endregion  ContextBrowserTypeElements

        /// <summary>
        /// Set to allow mazimize button to be toggled
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                value = false;            
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
           
        }

        public void OnPageSizeRestored()
        {
          
        }




        public int HelpId
        {
            get
            {
                return -1;
            }
        }

        public void SetPages(List<IWizardControl> eventWizardPages)
        {      
        
        }

        public void Initialize(Process process, Activity activity)
        {
            XDocument _params = null;
            _activity = activity;
            lblHeader.Text = ActiveDirectory.Resources.RemoveMembersToGroupHelperText;
            lblGroup.Text = ActiveDirectory.Resources.RemoveMembersToGroupGroupName;

            // Runs before the parsing steps, so the member list is prepared even if those steps
            // throw.
            usrList.ApplyMemberList();

            try
            {
                activityName = activity.DisplayName;
                _params = XDocument.Parse(MainApplicationControl.InputData);
                                

                _xDocEventData = XDocument.Parse(activity.WizardEventXml);
                                
                _propertyList = _xDocEventData.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);

                // Finds the Name child equal to SmartObjectServer and reads its sibling Value;
                // Single throws, and initialization stops, unless exactly one matches.
                smoConnectionString = _params.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                
                General gen = new General();
                // Group names from earlier CreateADGroup and RemoveADGroup events, reached through
                // the activity's incoming lines and level.
                List<string> objCreateADGroup = gen.GetReferrences(activity.FromLines, activity.Level, "CreateADGroup");
                List<string> objRemoveADGroup = gen.GetReferrences(activity.FromLines, activity.Level, "RemoveADGroup");
                string groupReference = string.Empty;
                                          
                // A saved item reference takes precedence over a literal name; with
                // ItemReferenceName "" and GroupName "Sales", "Sales" is used.
                if (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value.Length > 0)
                    groupReference = _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value;
                else
                    groupReference = _propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName").Element("Value").Value;

                // Only groups created and not removed upstream are offered; a name found in both
                // lists is left out.
                foreach (string obj in objCreateADGroup)
                {
                    if (!objRemoveADGroup.Contains(obj))
                    {
                        cboGroups.AddItem(obj, obj);
                    }
                }

                // Built after the combo is filled, so the SetValue or SelectFirst below acts on
                // the final item set.
                _txtGroupName = new ExpressionBuilderComboBoxHelper(cboGroups, grdFields);
                _txtGroupName.ToggleClicked += checkGroupName;

                // A saved value is restored; without one, the first offered group is preselected
                // if any exist.
                if (!string.IsNullOrEmpty(groupReference))
                    _txtGroupName.SetValue(groupReference);
                else if (cboGroups.ItemCount != 0)
                    cboGroups.SelectFirst();

                if (cboGroups.Visibility == Visibility.Visible)
                    lblGroup.Text = ActiveDirectory.Resources.GroupReference;
                else
                    lblGroup.Text = ActiveDirectory.Resources.GroupName;

                // Upstream users and groups are gathered again here to build the set of names
                // usrList can pick from.
                List<string> objCreateNewADUser = gen.GetReferrences(activity.FromLines, activity.Level, "CreateNewADUser");
                List<string> objCreateADGroups = gen.GetReferrences(activity.FromLines, activity.Level, "CreateADGroup");
                List<string> objRemoveADGroups = gen.GetReferrences(activity.FromLines, activity.Level, "RemoveADGroup");

                 // Keys are names and values their kind; Add throws on a repeated name, such as a
                 // user and a group sharing a name, which ends initialization through the catch.
                 Dictionary<string, string> lUsers = new Dictionary<string, string>();
                 foreach(string obj in objCreateADGroups) {
                     if(!objRemoveADGroups.Contains(obj)) {
                         lUsers.Add(obj, "ADGroup");
                     }
                 }
                 foreach(string obj in objCreateNewADUser) {
                     lUsers.Add(obj, "ADUser");
                 }

                 // The selected group text goes to usrList as ExcludeGroup only when the combo has
                 // any items.
                 if(cboGroups.ItemCount > 0) {
                     usrList.ExcludeGroup = cboGroups.SelectedItemText.ToString();
                 }

                 usrList.CreatedUsersOrGroups = lUsers;

                 // Saved member rows are loaded when the Members property has Property children;
                 // otherwise one blank row is added for input.
                 if(_propertyList.Count(tmp => tmp.Element("Name").Value == "Members") > 0)
                {
                    if (_propertyList.Single(tmp => tmp.Element("Name").Value == "Members").Elements("Property").Count() > 0)
                         usrList.populateFields(_propertyList.Single(tmp => tmp.Element("Name").Value == "Members").Elements("Property"));
                    else
                        usrList.AddNew();
                 }
                 else
                     usrList.AddNew();
            }
            catch (Exception ex)
            {
                // Any failure above stops initialization at that step and is only reported, so
                // anything set later, such as _txtGroupName, stays unset.
                if (!windowClosed)
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
            }
        }


        /// <summary>
        /// Handles the helper's toggle so the label matches the mode: a visible combo means a group
        /// reference, a hidden one means a typed name.
        /// </summary>
        private void checkGroupName(object sender, EventArgs e)
        {
            if (cboGroups.Visibility == Visibility.Visible)
                lblGroup.Text = ActiveDirectory.Resources.GroupReference;
            else
                lblGroup.Text = ActiveDirectory.Resources.GroupName;

        }
        #endregion IWizardControl Members

        #region DragDrop

        public bool WaitForAsynchronousIsComplete() { return false; }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        { }

        /// <summary>
        /// Reports completion immediately, since all setup is done synchronously in Initialize.
        /// </summary>
        public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Only drops the reference to the wizard container.
        /// </summary>
        public void Dispose()
        {
            if (_wizContainer != null)
                _wizContainer = null;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e) { }

        /// <summary>
        /// Returns this page as the drag target; OnDrop takes no action.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return this;
        }

        public void OnDrop(object dragData, MouseEventArgs e) { }
      
        #endregion DragDrop

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves the wizard forward through the container supplied by SetWizardContainer.
            if (e.Key == Key.Enter)
            {
                this._wizContainer.InvokeNext();
            }
        }

        private void cboGroups_Selected(object sender, EventArgs e)
        {
            // Passes the newly selected group text to usrList so the member list follows the
            // current group.
            usrList.GroupChanged(cboGroups.SelectedItemText.ToString());
        }
    }
}
