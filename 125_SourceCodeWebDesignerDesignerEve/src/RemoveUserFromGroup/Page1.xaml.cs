/*
 * Edits the event XML of a remove-user-from-group activity. Initialize parses the activity's
 * WizardEventXml into _xDocEventData, restores the stored user name or user reference into the
 * user combo, and loads the stored groups into grpList. TryFinish validates the page and shows one
 * combined message. ApplyToActivity writes the user and group choices back into that same
 * XDocument and serializes it to activity.WizardEventXml. Initialize must run first, because
 * _txtUserName, _propertyList and _xDocEventData stay null until it does.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.General;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.Events.Controls;
using SourceCode.WebDesigner.Designer.Events.ActiveDirectory;
namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.RemoveUserFromGroup
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Set by SetWizardContainer and cleared in Dispose; the Enter-key handler depends on it.
        /// </summary>
        WizardContainer _wizContainer;
        string activityName = string.Empty;
        public bool IsBack = false;
        /// <summary>
        /// Set by OnClose so that TryFinish and Initialize stop showing message boxes after the
        /// window has closed.
        /// </summary>
        bool windowClosed = false;
        string smoConnectionString = string.Empty;
        /// <summary>
        /// Wraps cboUsers and grdFields; created in Initialize after the combo items are added.
        /// </summary>
        ExpressionBuilderComboBoxHelper _txtUserName;
        private Panel _dragPanel;
        /// <summary>
        /// A deferred LINQ query over the children of EventItemProperties, so each Single or Count
        /// re-reads the live _xDocEventData; assigning to a result edits that document in place.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        private bool _isDisposed;
        public XDocument _xDocEventData;
        public Page1()
        {
            InitializeComponent();
        }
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
            // A typed user name with the reference combo hidden stores a literal logon name and
            // clears the reference; any other state stores the selected combo text as the
            // reference, and UserLogonName keeps its old value.
            if (_txtUserName.IsEmpty() == false && this.cboUsers.Visibility != Visibility.Visible)
            {
                // Single throws if the property is missing or appears more than once.
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value = _txtUserName.GetValue();
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "false";
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = "";
            }
            else
            {
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "true";
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = this.cboUsers.SelectedItemText;
            }

            // An existing Groups element is replaced by the grid's XML, or removed when the grid
            // returns null; with no Groups element, non-null XML is appended to the parent of the
            // first property, which is EventItemProperties.
            XElement _grpXML = grpList.getK2FieldResultXML();
            if (_propertyList.Count(tmp => tmp.Element("Name").Value == "Groups") > 0)
            {
                if (_grpXML != null)
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Groups").ReplaceWith(_grpXML);
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Groups").Remove();
                }
            }
            else
            {
                if (_grpXML != null)
                    _propertyList.First().Parent.Add(_grpXML);
            }
            // The ToString output includes the edits above because they were made on
            // _xDocEventData through _propertyList.
            activity.WizardEventXml = _xDocEventData.ToString();
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
            _wizContainer.SetUserSearchDefaults(false, false, false, false);
            _wizContainer.SetUserSearchOptions(MainApplication.MainApplicationControl.DeployDestinationSearchOptions);
        }

        public void OnActivated() { }

        public void OnDeactivated() { }

        public string PageTitle
        {
            get
            {
                return ActiveDirectory.Resources.RemoveUsersFromGroupControlHeader;
            }
        }

        public string PageHeading
        {
            get
            {
                return this.activityName;
            }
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

        /// <summary>
        /// Gathers every problem first and then shows them together, so the user sees all of them
        /// at once.
        /// </summary>
        public bool TryFinish()
        {
            StringBuilder validationMessage = new StringBuilder();

            if (_txtUserName.IsEmpty())
                validationMessage.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.AddUserToGroupUserName.Replace(":", "")) + Environment.NewLine);


            string errMsg = grpList.Validate();
            if (errMsg.Length > 0)
                validationMessage.Append(errMsg + Environment.NewLine);
            // No rows in grpList means no group was entered.
            if (grpList.StackFields.Children.Count == 0)
                validationMessage.Append(ActiveDirectory.Resources.AddAGroupMessage + Environment.NewLine);

            if (validationMessage.Length > 0)
            {
                // The result is still false after the window closes; only the message is
                // suppressed.
                if (windowClosed == false)
                    MainPage.ShowMessage(validationMessage.ToString(), false);
                return false;
            }

            return true;
        }

        public Point Location
        {
            get { return default(Point); }
            set { }
        }

        public void OnClose()
        {
            windowClosed = true;
        }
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
            this._dragPanel = panel;
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            // The setter assigns only to its parameter, so the property always reads false.
            set { value = false; } //Page is not Resizeable.
        }

        public void OnPageSizeMaximized(Size newSize){}

        public void OnPageSizeRestored(){}

        public int HelpId
        {
            get
            {
                return -1;
            }
        }


        /// <summary>
        /// SetPages is not implemented.
        /// </summary>
        public void SetPages(List<IWizardControl> eventWizardPages)
        { }

        public void Initialize(Process process, Activity activity)
        {
            XDocument eventData = null;
            lblHeader.Text = ActiveDirectory.Resources.AddUserToGroupHeaderUser;
            lblUser.Text = ActiveDirectory.Resources.RemoveUsersFromGroupUserName;
            try
            {
                activityName = activity.DisplayName;
                // The host's input data is read for the SmartObjectServer property value.
                eventData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                _xDocEventData = XDocument.Parse(activity.WizardEventXml);

                _propertyList = _xDocEventData.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);
                // Single throws when there is no match or more than one; the catch below reports
                // it.
                smoConnectionString = eventData.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

                General criteriaForm = new General();
                // Takes the names GetReferrences returns for "CreateNewADUser" from the incoming
                // lines at this level; they become the combo items.
                List<string> referencedUsers = criteriaForm.GetReferrences(activity.FromLines, activity.Level, "CreateNewADUser");
                string Name = string.Empty;

                // A non-empty ItemReferenceName takes priority over UserLogonName when restoring
                // the user.
                if (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value.Length > 0)
                {
                    Name = _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value;

                }
                else
                {
                    Name = _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value;
                }

                foreach (string refUser in referencedUsers)
                {
                    string value = refUser;
                    cboUsers.AddItem(value, value);
                }
                _txtUserName = new ExpressionBuilderComboBoxHelper(cboUsers, grdFields);
                _txtUserName.ToggleClicked += new EventHandler(checkUserName);
                // A stored name is restored. If there is none, the first reference is selected
                // when the combo has items, and an empty combo is left unselected.
                if (!string.IsNullOrEmpty(Name))
                {
                    this._txtUserName.SetValue(Name);
                }
                else if (this.cboUsers.ItemCount != 0)
                {
                    this.cboUsers.SelectFirst();
                }

                // The label shows whether the page is in reference mode or literal-name mode.
                if (this.cboUsers.Visibility == Visibility.Visible)
                    lblUser.Text = ActiveDirectory.Resources.UserReference;
                else
                    lblUser.Text = ActiveDirectory.Resources.RemoveUsersFromGroupUserName;

                List<string> createdGroups = criteriaForm.GetReferrences(activity.FromLines, activity.Level, "CreateADGroup");
                List<string> removedGroups = criteriaForm.GetReferrences(activity.FromLines, activity.Level, "RemoveADGroup");
                Dictionary<string, string> dictGroups = new Dictionary<string, string>();

                // Only groups that were created and not later removed are offered. For example,
                // created {A, B} and removed {B} give {A: "ADGroup"}. A duplicate name in
                // createdGroups makes Add throw, and the catch reports it.
                foreach (string group in createdGroups)
                {
                    if (removedGroups.Contains(group) == false)
                        dictGroups.Add(group, "ADGroup");
                }
                grpList.CreatedUsersOrGroups = dictGroups;

                // A stored Groups property with Property children repopulates the grid; otherwise
                // the grid starts with one blank row.
                if (_propertyList.Count(tmp => tmp.Element("Name").Value == "Groups") > 0)
                {
                    if (_propertyList.Single(tmp => tmp.Element("Name").Value == "Groups").Elements("Property").Count() > 0)
                        grpList.populateFields(_propertyList.Single(tmp => tmp.Element("Name").Value == "Groups").Elements("Property"));
                    else
                        grpList.AddNew();
                }
                else
                {
                    grpList.AddNew();
                }
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure is shown as a message unless the window has closed,
                // and the page stays partly initialized.
                if (windowClosed == false)
                    MainPage.ShowMessage(ex.Message, false);
            }
        }

        /// <summary>
        /// Handler for the helper's ToggleClicked; keeps the label in step with the combo's
        /// visibility after each toggle.
        /// </summary>
        public void checkUserName(object sender, EventArgs e)
        {
            if (this.cboUsers.Visibility == Visibility.Visible)
                lblUser.Text = ActiveDirectory.Resources.UserReference;
            else
                lblUser.Text = ActiveDirectory.Resources.RemoveUsersFromGroupUserName;
        }

        /// <summary>
        /// WaitForAsynchronousIsComplete is not implemented.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        /// <summary>
        /// BeginAsynchronousIsComplete is not implemented.
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// Initialization happens synchronously in Initialize, so the host is told right away.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            onInitializationCompleted(this);
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Drops only the container reference.
        /// </summary>
        public void Dispose()
        {
            if (_wizContainer != null)
                _wizContainer = null;
         }
        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e) { }

        /// <summary>
        /// Returning this makes the page its own drag target.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            return this;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e) { }

        /// <summary>
        /// Enter advances the wizard through the container, so SetWizardContainer must have been
        /// called first.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                this._wizContainer.InvokeNext();
        }
    }
}
