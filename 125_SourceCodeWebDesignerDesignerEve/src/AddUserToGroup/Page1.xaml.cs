/*
 * Wizard page that edits an add-user-to-group activity by reading and rewriting the XML in its
 * WizardEventXml. Initialize parses that XML and keeps a live query over its EventItemProperties
 * children. It then fills the user combo with names that GetReferrences returns for
 * "CreateNewADUser". It also fills the group list with "CreateADGroup" names that are absent from
 * the "RemoveADGroup" names. TryFinish gathers every validation error and shows them in one
 * message, and ApplyToActivity writes the user and group choices back into the same XDocument and
 * serializes it. Initialize must run before TryFinish or ApplyToActivity, because it creates
 * _txtUserName, _propertyList and _xDocEventData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using SourceCode.WebDesigner.Designer.Events.Controls;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.Designer.Events.ActiveDirectory;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.AddUserToGroup
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDragDrop
    {
        #region Vars

        /// <summary>
        /// Set from activity.DisplayName in Initialize and returned as PageHeading.
        /// </summary>
        private string activityName = string.Empty;
        /// <summary>
        /// Read in Initialize from the SmartObjectServer property of
        /// MainApplicationControl.InputData.
        /// </summary>
        private string smoConnectionString = string.Empty;
        #endregion

        #region Constructor
        public Page1()
        {
            InitializeComponent();
        }
        #endregion

        #region IWizardControlMembers
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }
        WizardContainer _wizContainer;

        /// <summary>
        /// Always true; the real checks happen in TryFinish.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public bool IsBack;
        /// <summary>
        /// Set by OnClose so that TryFinish and Initialize stop showing message boxes once the
        /// window has closed.
        /// </summary>
        bool windowClosed = false;

        Panel _dragPanel;
        /// <summary>
        /// Deferred LINQ query, so each Single or Count re-enumerates the current children, and
        /// elements added, replaced or removed earlier are seen by later lookups.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        public XDocument _xDocEventData = null;
        public void ApplyToActivity(Activity activity)
        {
            
            // A typed logon name is used only when the helper has a value and the reference combo
            // is hidden. Otherwise the page is in reference mode: UseItemReference becomes "true",
            // ItemReferenceName takes the combo text, and UserLogonName is left untouched.
            if (!_txtUserName.IsEmpty() && cboUsers.Visibility != System.Windows.Visibility.Visible)
            {
                // Single throws if the named property is missing or appears more than once.
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value = _txtUserName.GetValue();
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "false";
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = "";
            }
            else
            {
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "true";
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = cboUsers.SelectedItemText;
            }

            // A null result means no group rows produced XML, so any stored Groups element is
            // dropped rather than kept stale.
            XElement oFieldGroup = grpList.getK2FieldResultXML();
            // There are three outcomes: an existing Groups element is replaced by the new one, an
            // existing one is removed when the result is null, or the new element is appended when
            // none existed.
            if (_propertyList.Count(tmp => tmp.Element("Name").Value == "Groups") > 0)
            {
                if (oFieldGroup != null)
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Groups").ReplaceWith(oFieldGroup);
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Groups").Remove();
                }
            }
            else
            {
                if (oFieldGroup != null)
                {
                    // Parent is the EventItemProperties element, so the new Groups becomes its
                    // last child; First throws if that element has no children.
                    _propertyList.First().Parent.Add(oFieldGroup);
                }
            }
            // The edited elements belong to _xDocEventData, so serializing the whole document
            // captures every change made above.
            activity.WizardEventXml = _xDocEventData.ToString();
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
            // Search defaults are cleared to false before the deploy-destination search options
            // are applied.
            _wizContainer.SetUserSearchDefaults(false, false, false, false);
            _wizContainer.SetUserSearchOptions(MainApplicationControl.DeployDestinationSearchOptions);
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return ActiveDirectory.Resources.AddUserToGroupControlHeader; }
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
            // Errors are collected rather than returned early, so the user sees every problem in
            // one message.
            var txtError = new StringBuilder();


            if (_txtUserName.IsEmpty())
            {
                // The "{0}" in RequiredField is replaced by the user-name label with its colons
                // removed; a label of "User Name:" becomes "User Name".
                txtError.Append(
                    ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.AddUserToGroupUserName.Replace(":", ""))
                    + Environment.NewLine);
            }
            var _grpResult = grpList.Validate();
            if (_grpResult.Length > 0)
            {
                txtError.Append(_grpResult + Environment.NewLine);
            }
            // At least one group row is required, whatever grpList.Validate returned.
            if (grpList.StackFields.Children.Count == 0)
            {
                txtError.Append(ActiveDirectory.Resources.AddAGroupMessage + Environment.NewLine);
            }
            if (txtError.Length > 0)
            {
                // Once the window has closed, no message is shown, but false is still returned.
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(txtError.ToString(), false);
                }

                return false;
            }
            return true;
        }

        public Point Location
        {
            // Always (0,0); the setter stores nothing.
            get
            {
                var _loc = new Point(0, 0);
                return _loc;
            }
            set
            {
                
            }
        }

        public void OnClose()
        {
            windowClosed = true;
        }
        #endregion
        #region IDragDrop Members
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

        #endregion

        bool _isDisposed;
        
        public bool IsMinMaxButtonEnabled
        {
            // The getter always returns false, and assigning to value in the setter changes no
            // state.
            get { return false; }set { value = false; }

        }

        public void OnPageSizeMaximized(Size newSize)
        {
            return;
        }

        public void OnPageSizeRestored()
        {
            return;
        }

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Created in Initialize around cboUsers and grdFields, and null until then.
        /// </summary>
        SourceCode.WebDesigner.Designer.Events.Controls.ExpressionBuilderComboBoxHelper _txtUserName;

        public void SetPages(List<IWizardControl> eventWizardPages)
        {

        }

        public void Initialize(Process process, Activity activity)
        {
            XDocument _xDocEvents = null;
            lblHeader.Text = ActiveDirectory.Resources.AddUserToGroupPageHeader;
            lblUser.Text = ActiveDirectory.Resources.AddUserToGroupUserName;
            try
            {
                this.activityName = activity.DisplayName;
                // MainApplicationControl.InputData holds the event-definition XML, which is
                // searched below for the SmartObjectServer value.
                _xDocEvents = XDocument.Parse(MainApplicationControl.InputData); // Get the XML that defines the events
                _xDocEventData = XDocument.Parse(activity.WizardEventXml);

                _propertyList = from _prop in _xDocEventData.Root.Element("EventItemProperties").Elements() select _prop;
               
                // Finds a child named "Name" whose value is SmartObjectServer, then reads its
                // sibling Value through Parent; Single throws on zero or several matches, and the
                // catch below handles that.
                smoConnectionString =  
                    (from tmp in _xDocEvents.Root.Elements("Property").Elements()
                     where tmp.Name == "Name" && tmp.Value == "SmartObjectServer"
                     select tmp).Single().Parent.Element("Value").Value;

                #region Initialize window data

                var help = new General();
                var createReferences = help.GetReferrences(activity.FromLines, activity.Level, "CreateNewADUser");
                string strUser = string.Empty;
                // A saved reference name takes priority over a logon name; with ItemReferenceName
                // "UserA" and UserLogonName "abc", strUser is "UserA".
                if (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value.Length > 0)
                {
                    strUser = _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value;
                }
                else
                {
                    strUser = _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value;
                }
               
                
                foreach (string reference in createReferences)
                {
                    cboUsers.AddItem(reference, reference);
                }
                // The toggle handler keeps the label in step when the helper switches between
                // typed text and reference selection.
                _txtUserName = new SourceCode.WebDesigner.Designer.Events.Controls.ExpressionBuilderComboBoxHelper(cboUsers, grdFields);
                _txtUserName.ToggleClicked += new EventHandler(checkUserName);

                // When nothing was saved, the first reference is preselected if there is one, so
                // reference mode becomes the default.
                if (!string.IsNullOrEmpty(strUser))
                {
                    _txtUserName.SetValue(strUser);
                }
                else
                {
                    if (cboUsers.ItemCount != 0)
                    {
                        cboUsers.SelectFirst();
                    }
                }
                // The label is chosen after SetValue because SetValue may change whether the combo
                // is visible.
                if (cboUsers.Visibility == System.Windows.Visibility.Visible)
                {
                    lblUser.Text = ActiveDirectory.Resources.UserReference; 
                }
                else
                {
                    lblUser.Text = ActiveDirectory.Resources.AddUserToGroupUserName; 
                }

                var createGroupReferences = help.GetReferrences(activity.FromLines, activity.Level, "CreateADGroup");
                var removeGroupReferences = help.GetReferrences(activity.FromLines, activity.Level, "RemoveADGroup");

                //list of all groups created in process to populate groupsview
                var createdGroups = new Dictionary<string, string>();
                // Only names absent from the removed list are kept; a name returned twice by the
                // create lookup makes Dictionary.Add throw, and the catch below reports it.
                foreach (string name in createGroupReferences)
                {
                    if (!removeGroupReferences.Contains(name))
                    { createdGroups.Add(name, "ADGroup"); }
                }
                grpList.CreatedUsersOrGroups = createdGroups;

                // Saved Property children rebuild the rows. When Groups is missing or empty, one
                // blank row is added so that TryFinish's row count is not zero by default.
                if (_propertyList.Count(tmp => tmp.Element("Name").Value == "Groups") > 0)
                {
                    if (_propertyList.Single(tmp => tmp.Element("Name").Value == "Groups").Elements("Property").Count() > 0)
                    {
                        grpList.populateFields(_propertyList.Single(tmp => tmp.Element("Name").Value == "Groups").Elements("Property"));
                    }
                    else
                    {
                        grpList.AddNew();
                    }
                }
                else
                {
                    grpList.AddNew();
                }
                #endregion
            }
            catch (Exception e)
            {
                // Any parse or lookup failure leaves the page partly initialized and is reported
                // only while the window is open.
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(e.Message, false);
                }
            }
        }

        void checkUserName(object sender, EventArgs e)
        {
            // Same visibility test as in Initialize, but the typed-text label here comes from
            // DisableUserPage1UserName.
            if (cboUsers.Visibility == System.Windows.Visibility.Visible)
            {
                lblUser.Text = ActiveDirectory.Resources.UserReference; 
            }
            else
            {
                lblUser.Text = ActiveDirectory.Resources.DisableUserPage1UserName; 
            }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        #region IWizardControl Members

        /// <summary>
        /// Initialization is synchronous, so the host is notified at once with this page.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        #endregion

        #region IDisposable Members

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Only the container reference is cleared.
        /// </summary>
        public void Dispose()
        {
            if(_wizContainer != null)
            {
                _wizContainer = null;
            }


        }

        #endregion
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }


        /// <summary>
        /// Returning this lets the page act as the drag target, although OnDrop does nothing.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return this;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #region KeyPress Members
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter advances the wizard; this relies on SetWizardContainer having run, because
            // otherwise _wizContainer is null.
            if (e.Key == Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }
        #endregion
    }
}
