/*
 * Wizard page for an activity that removes a user from all groups, letting the designer pick a
 * user either as a reference from earlier steps or as a typed logon name. Initialize parses the
 * host's input data and the activity's WizardEventXml, fills the user combo and loads the saved
 * choice. ApplyToActivity writes the choice back into the same XDocument and serializes it onto
 * the activity, so Initialize must run first. TryFinish refuses to finish while the user name is
 * empty, and OnClose stops error messages from appearing once the window is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.RemoveUserFromAllGroups
{
    public partial class Page1 : System.Windows.Controls.UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
    {

        /// <summary>
        /// Host container set by SetWizardContainer; the Enter key handler uses it to move to the
        /// next page, and Dispose sets it back to null.
        /// </summary>
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizContainer;
        public bool contentTypeChanged = false;
        public bool IsBack = false;
        /// <summary>
        /// Lazy query over the EventItemProperties children, so each Single call enumerates it
        /// again; values set through it change the nodes of _xDocEventData, which is what
        /// ApplyToActivity serializes.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        public XDocument _xDocEventData;
        /// <summary>
        /// Created in Initialize around cboUsers and grdFields, so it stays null until Initialize
        /// gets that far.
        /// </summary>
        Events.Controls.ExpressionBuilderComboBoxHelper _txtUserName;
        /// <summary>
        /// Set by OnClose; once true, validation and load errors are no longer shown, though
        /// TryFinish still returns false.
        /// </summary>
        private bool windowClosed = false;
        private string activityName = string.Empty;
        string smoConnectionString = string.Empty;

        private bool _isDisposed = false;

        public Page1()
        {
            InitializeComponent();
        }

        #region IWizardControl Members

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        #region IWizardControl Members


        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {

            // Typed-name mode applies only when the helper holds text and the combo is hidden; an
            // empty helper or a visible combo falls to the reference branch, which stores the
            // selected item's text and leaves UserLogonName as it was.
            if (!_txtUserName.IsEmpty() && cboUsers.Visibility != Visibility.Visible)
            {
                // Single throws if the property is missing or listed twice.
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value = _txtUserName.GetValue();
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "false";
                // Clearing the reference name matters because Initialize prefers a non-empty
                // ItemReferenceName over UserLogonName when it reloads.
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = "";
            }
            else
            {
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference").Element("Value").Value = "true";
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = cboUsers.SelectedItemText;
            }
            // The whole edited document is stored, and Initialize parses it back on the next open.
            activity.WizardEventXml = _xDocEventData.ToString();

        }

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
            // Search defaults are set before the options, which come from the main application's
            // deploy destination settings.
            _wizContainer.SetUserSearchDefaults(false, false, false, false);
            _wizContainer.SetUserSearchOptions(MainApplication.MainApplicationControl.DeployDestinationSearchOptions);
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return ActiveDirectory.Resources.RemoveUsersFromAllGroupControlHeader; }
        }

        /// <summary>
        /// Returns the formatted page heading for the UserControl to display.
        /// </summary>
        public string PageHeading
        {
            // Empty until Initialize copies the activity's display name.
            get { return this.activityName; }
        }

        public double RequiredHeight
        {
            get { return 165; }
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
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // The only required field is the user name; "{0}" in the message is replaced by the
            // user-name label with its colons removed, so a label "User:" gives "User".
            if (_txtUserName.IsEmpty())
            {
                sb.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.RemoveUsersFromGroupUserName.Replace(":", "")) + Environment.NewLine);
            }

            if (sb.Length > 0)
            {
                // A message is not shown after the window closes, but finishing is still refused.
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(sb.ToString(), false);
                }
                return false;
            }

            return true;
        }


        public Point Location
        {
            get
            {
                // No position is tracked; reads give the default point and writes are ignored.
                return default(Point);
            }
            set
            {
            }
        }

        public void OnClose()
        {
            windowClosed = true;
        }


        #region Context Browser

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
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        #endregion


        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            set { }
        }

        public void OnPageSizeMaximized(System.Windows.Size newSize)
        {
        }

        public void OnPageSizeRestored()
        {
        }

        public int HelpId
        {
            get { return -1; }
        }

        public void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
        {
            
        }

        #endregion

        #region IEventWizardControl Members
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            XDocument _xDocInput = null;

            lblHeader.Text = ActiveDirectory.Resources.RemoveUsersFromAllGroupHelperText;
            lblUser.Text = ActiveDirectory.Resources.RemoveUsersFromGroupUserName;

            // Any failure here, such as bad XML, a missing element or a Single with no or several
            // matches, skips the remaining steps and only shows the message.
            try
            {
                activityName = activity.DisplayName;

                _xDocInput = XDocument.Parse(MainApplication.MainApplicationControl.InputData);

                _xDocEventData = XDocument.Parse(activity.WizardEventXml);

                _propertyList = _xDocEventData.Root.Element("EventItemProperties").Elements().Select((_prop) => _prop);
                // Finds the "Name" element whose value is "SmartObjectServer" among the Property
                // children, then reads its sibling "Value"; Single throws unless exactly one such
                // element exists.
                smoConnectionString = _xDocInput.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;

                General wd = new General();

                // Each returned name is added to the combo as both text and value.
                List<string> _userList = wd.GetReferrences(activity.FromLines, activity.Level, "CreateNewADUser");

                string matchingProperty = string.Empty;

                // A saved reference name wins; otherwise the saved logon name is used, and if both
                // are empty matchingProperty stays empty.
                if (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value.Length > 0)
                    matchingProperty = _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value;
                else
                    matchingProperty = _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value;

                foreach (var obj in _userList)
                {
                    cboUsers.AddItem(obj, obj);
                }

                // The helper is built after the items are added so that SetValue below can match a
                // saved value against them.
                _txtUserName = new Events.Controls.ExpressionBuilderComboBoxHelper(cboUsers, grdFields);

                _txtUserName.ToggleClicked += new EventHandler(checkUserName);

                // With nothing saved, the first reference is preselected when any exist; with no
                // references either, nothing is selected.
                if (!string.IsNullOrEmpty(matchingProperty))
                {
                    _txtUserName.SetValue(matchingProperty);
                }
                else if (cboUsers.ItemCount > 0)
                    cboUsers.SelectFirst();

                // The label follows the combo's visibility, which the helper has set by this
                // point.
                if (cboUsers.Visibility == Visibility.Visible)
                    lblUser.Text = ActiveDirectory.Resources.UserReference;
                else
                    lblUser.Text = ActiveDirectory.Resources.RemoveUsersFromGroupUserName;

            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Runs when the helper toggles between combo and text input, and updates the label with
        /// the same rule Initialize uses.
        /// </summary>
        public void checkUserName(object sender, EventArgs e)
        {

            if (cboUsers.Visibility == Visibility.Visible)
                lblUser.Text = ActiveDirectory.Resources.UserReference;
            else
                lblUser.Text = ActiveDirectory.Resources.RemoveUsersFromGroupUserName;

        }

        #endregion

        #region IWizardControl Members


        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Initialization finishes synchronously, so the host is told straight away.
            onInitializationCompleted(this);
        }

        #endregion
        #endregion

        #region IDisposable Members

        public bool IsDisposed { get { return _isDisposed; } }

        /// <summary>
        /// Only the container reference is dropped.
        /// </summary>
        public void Dispose()
        {
            if (_wizContainer != null)
                _wizContainer = null;
        }
        #endregion

        #region IDragDrop methods

        // The page takes the drag itself, as the other Active Directory pages do.
        public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return this;
        }

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }
        #endregion

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) //Required for 'Return' to work for other UIElements.
            {
                // This relies on SetWizardContainer having been called; without it _wizContainer
                // is null.
                _wizContainer.InvokeNext();
            }
        }
    }
}
