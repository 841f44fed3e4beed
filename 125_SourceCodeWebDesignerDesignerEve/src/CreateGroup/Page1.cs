/*
 * Backs a Silverlight wizard page that edits the properties of an Active Directory "create group"
 * event stored as XML on a designer activity. Initialize parses the activity's WizardEventXml,
 * keeps the EventItemProperties children in _propertyList and loads each named property into an
 * expression box or radio button. BeforeNext (and TryFinish) checks the inputs and shows one
 * combined message. ApplyToActivity writes the controls back into the same XElements, so the edits
 * land in _xDocEventData. SetWizardContainer must run before Initialize, and Initialize before
 * ApplyToActivity or BeforeNext, because those read _wizContainer and _propertyList.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer.DragDrop;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.CreateGroup
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Host container; Initialize uses it to disable Next, and the Enter key uses it to invoke
        /// Next.
        /// </summary>
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizContainer;
        /// <summary>
        /// Activity display name, set in Initialize and returned as PageHeading.
        /// </summary>
        private string _activityName = string.Empty;
        public bool IsBack;
        /// <summary>
        /// Set by OnClose; once true, errors and validation messages are no longer shown in the
        /// main page.
        /// </summary>
        private bool windowClosed;
        /// <summary>
        /// Lazy query over the EventItemProperties children of _xDocEventData, so each lookup
        /// re-enumerates the live elements and any Value it sets changes that document.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        public XDocument _xDocEventData;
        /// <summary>
        /// Reference field name as plain text; Initialize loads or generates it, and
        /// txtGroupReference_TextChanged keeps it in step with the box.
        /// </summary>
        public string _itemReferenceFieldName = string.Empty;
        /// <summary>
        /// Activity Name (not display name), passed to General.ReferenceFieldExist when checking
        /// for a duplicate reference field.
        /// </summary>
        string _activityId = string.Empty;
        /// <summary>
        /// Names of the process's existing reference fields; filled only when Initialize has to
        /// generate a default name.
        /// </summary>
        List<string> _referenceFields;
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

        /// <summary>
        /// Copies each control into the Value element of the property whose Name matches; the
        /// activity argument is not read. Single() throws when a name is missing or repeated, and
        /// the catch then shows the message, leaving the properties already written changed.
        /// </summary>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            try
            {
                // Each lambda captures the variable _node, not its value; this still works because
                // Single() runs each query at once, before _node is reassigned.
                string _node = "Description";
                if (txtDescription.IsEmpty())
                {
                    // An empty box stores an empty string, which Initialize later skips instead of
                    // parsing as XML.
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = string.Empty;
                }
                else
                {
                    // Non-empty boxes store the expression XML from GetXml, which Initialize turns
                    // back into an XElement.
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = txtDescription.GetXml();
                }
                _node = "Email";
                if (txtEmail.IsEmpty())
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = string.Empty;
                }
                else
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = txtEmail.GetXml();
                }
                _node = "GroupName";
                if (txtGroupName.IsEmpty())
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = string.Empty;
                }
                else
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = txtGroupName.GetXml();
                }
                _node = "LegacyGroupName";
                if (txtPreGroupName.IsEmpty())
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = string.Empty;
                }
                else
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = txtPreGroupName.GetXml();
                }
                _node = "GroupScope";
                // Writes "Global", "Universal" or, when neither is checked, "Local"; Initialize
                // reads "local" case-insensitively back into the domain-local button, so the value
                // round-trips.
                if (rdbGlobal.IsChecked.Value)
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = "Global";
                }
                else if (rdbUniversal.IsChecked.Value)
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = "Universal";
                }
                else
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = "Local";
                }
                _node = "GroupType";
                // Any state other than Security checked is saved as "Distribution".
                if (rdbSecurity.IsChecked.Value)
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = "Security";
                }
                else
                {
                    _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = "Distribution";
                }
                _node = "ItemReferenceName";
                // Stored as plain text, unlike the expression fields above.
                _propertyList.Where(tmp => tmp.Element("Name").Value == _node).Single().Element("Value").Value = _itemReferenceFieldName;
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        public void OnActivated()
        {
            txtGroupName.SetFocus();
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get
            {
                return ActiveDirectory.Resources.CreateGroupPage1Header;
            }
        }

        public string PageHeading
        {
            get { return _activityName; }
        }

        public double RequiredHeight
        {
            get { return 321; }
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
            get { return false; }
        }

        /// <summary>
        /// Gathers every problem into one message rather than stopping at the first; returns false
        /// and shows it (unless the window is closed) when any was found.
        /// </summary>
        public bool BeforeNext()
        {
            System.Text.StringBuilder _strMessage = new System.Text.StringBuilder();
            if (txtGroupName.IsEmpty())
            {
                // Fills the "{0}" slot of the RequiredField text with the field's label, minus any
                // ':' characters.
                _strMessage.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateGroupPage1GroupName.Replace(":", "")) + Environment.NewLine);
            }
            // E-mail is required only while its box is visible, which the Distribution radio
            // handlers control.
            if (txtEmail.IsEmpty() && txtEmail.Visibility == Visibility.Visible)
            {
                _strMessage.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateGroupPage1Email.Replace(":", "")) + Environment.NewLine);
            }
            else if (txtEmail.Visibility == Visibility.Visible && XDocument.Parse(txtEmail.GetXml()).Element("Expression").Element("ExpressionField") == null)
            {

                Validation val = new Validation();
                if (XDocument.Parse(txtEmail.GetXml()).Element("Expression").Element("Text") != null)
                {
                    // Hands the Email property element, the entered XML and the invalid-e-mail
                    // message to Validation.validateProperties; whatever text it returns is added
                    // to the message.
                    _strMessage.Append(val.validateProperties(_propertyList.Where(tmp => tmp.Element("Name").Value == "Email").Single(), txtEmail.GetXml(), ActiveDirectory.Resources.InvalidEmail));
                }
            }
            // _itemReferenceFieldName mirrors txtGroupReference through its TextChanged handler,
            // so an emptied box fails here.
            if (string.IsNullOrEmpty(_itemReferenceFieldName))
            {
                _strMessage.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateGroupPage1ReferenceFieldHeader.Replace(":", "")) + Environment.NewLine);
            }
            else
            {
                General general = new General();
                // A name that ReferenceFieldExist reports for this activity is rejected, with the
                // entered name filled into the message.
                if (general.ReferenceFieldExist(_activityId, txtGroupReference.GetText()))
                {
                    _strMessage.Append(ActiveDirectory.Resources.CreateGroupPage1DatafieldExists.Replace("{0}", txtGroupReference.GetText()) + Environment.NewLine);
                }
            }

            if (_strMessage.Length > 0)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(_strMessage.ToString(), false);
                }
                return false;
            }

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
        /// Finishing runs the same checks as moving to the next page.
        /// </summary>
        public bool TryFinish()
        {
            return BeforeNext();
        }

        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {

            }
        }

        /// <summary>
        /// Called when the wizard closes; it only sets the flag that suppresses later message
        /// boxes.
        /// </summary>
        public void OnClose()
        {
            windowClosed = true;
        }

        #region IPage Members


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

        /// <summary>
        /// Always reports false; assigning it has no effect.
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set//just for interface implementation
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
        #endregion

        public int HelpId
        {
            get
            {
                return -1;
            }
        }

        #region IEventWizardControl Members
        /// <summary>
        /// Sets the pages.
        /// </summary>
        /// <param name="eventWizardPages">The event wizard pages.</param>
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Initializes the specified process.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <param name="activity">The activity.</param>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            // Any failure below, including a null _wizContainer or malformed event XML, is caught
            // and shown, and the remaining controls are left unloaded.
            try
            {
                // Next starts disabled when the page is initialized.
                _wizContainer.DisableNext();
                lblDescription.Text = ActiveDirectory.Resources.CreateGroupPage1Description;
                lblEmail.Text = ActiveDirectory.Resources.CreateGroupPage1Email;
                lblGroupName.Text = ActiveDirectory.Resources.CreateGroupPage1GroupName;
                lblGroupScope.Text = ActiveDirectory.Resources.CreateGroupPage1GroupScope;
                lblGroupType.Text = ActiveDirectory.Resources.CreateGroupPage1GroupType;
                lblHeader.Text = ActiveDirectory.Resources.CreateGroupPage1HelperText;
                lblPreGroupName.Text = ActiveDirectory.Resources.CreateGroupPage1GroupName;
                lblPreGroupNameSub.Text = ActiveDirectory.Resources.CreateGroupPage1GroupNamePreWin;
                lblReferenceHeader.Text = ActiveDirectory.Resources.CreateGroupPage1ReferenceFieldHelperText;
                lblReferenceName.Text = ActiveDirectory.Resources.CreateGroupPage1ReferenceFieldHeader;
                txtDescription.ExpressionType = "System.String";
                txtEmail.ExpressionType = "System.String";
                txtGroupName.ExpressionType = "System.String";
                txtGroupReference.ExpressionType = "System.String";
                txtPreGroupName.ExpressionType = "System.String";
                txtDescription.EnableExtendedStringDragDrop();
                txtEmail.EnableExtendedStringDragDrop();
                txtGroupName.EnableExtendedStringDragDrop();
                txtGroupReference.EnableExtendedStringDragDrop();
                txtPreGroupName.EnableExtendedStringDragDrop();
                rdbDistribution.Content = ActiveDirectory.Resources.CreateGroupPage1Distribution;
                rdbDomainLocal.Content = ActiveDirectory.Resources.CreateGroupPage1DomainLocal;
                rdbGlobal.Content = ActiveDirectory.Resources.CreateGroupPage1Global;
                rdbSecurity.Content = ActiveDirectory.Resources.CreateGroupPage1Security;
                rdbUniversal.Content = ActiveDirectory.Resources.CreateGroupPage1Universal;
                _activityName = activity.DisplayName;
                _activityId = activity.Name;

                // Both the ExpressionType and the extended drag-drop setup above are applied to
                // the same five expression boxes as here.
                txtGroupReference.EnableSimpleExpressions();
                txtDescription.EnableSimpleExpressions();
                txtEmail.EnableSimpleExpressions();
                txtGroupName.EnableSimpleExpressions();
                txtPreGroupName.EnableSimpleExpressions();

                // The parsed document is kept in _xDocEventData so that ApplyToActivity can edit
                // it in place.
                _xDocEventData = XDocument.Parse(activity.WizardEventXml);
                _propertyList = _xDocEventData.Root.Element("EventItemProperties").Elements().Select(_prop => _prop);
                // Each lookup throws from Single() when a property name is missing or repeated,
                // which ends initialization through the catch below.
                var _groupName = _propertyList.Where(tmp => tmp.Element("Name").Value == "GroupName").Single().Element("Value").Value;
                var _groupPreName = _propertyList.Where(tmp => tmp.Element("Name").Value == "LegacyGroupName").Single().Element("Value").Value;
                var _description = _propertyList.Where(tmp => tmp.Element("Name").Value == "Description").Single().Element("Value").Value;
                var _email = _propertyList.Where(tmp => tmp.Element("Name").Value == "Email").Single().Element("Value").Value;
                var _groupScope = _propertyList.Where(tmp => tmp.Element("Name").Value == "GroupScope").Single().Element("Value").Value;
                var _groupType = _propertyList.Where(tmp => tmp.Element("Name").Value == "GroupType").Single().Element("Value").Value;
                _itemReferenceFieldName = _propertyList.Where(tmp => tmp.Element("Name").Value == "ItemReferenceName").Single().Element("Value").Value;
                // Stored expression values are XML fragments; empty ones are skipped, because
                // XElement.Parse would throw on them.
                if (!string.IsNullOrEmpty(_groupName))
                {
                    txtGroupName.SetValue(XElement.Parse(_groupName));
                }
                if (!string.IsNullOrEmpty(_groupPreName))
                {
                    txtPreGroupName.SetValue(XElement.Parse(_groupPreName));
                }
                if (!string.IsNullOrEmpty(_description))
                {
                    txtDescription.SetValue(XElement.Parse(_description));
                }

                if (!string.IsNullOrEmpty(_itemReferenceFieldName))
                {
                    // The reference name is plain text, so it is set as a string and not parsed.
                    txtGroupReference.SetValue(_itemReferenceFieldName);
                }
                else
                {
                    _referenceFields = new List<string>();
                    // Existing names come from the process held by MainApplicationControl, not
                    // from the process parameter.
                    for (int i = 0; i < Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.Process.ReferenceFields.Count; i++)
                    {
                        _referenceFields.Add(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.Process.ReferenceFields[i].Name);
                    }
                    if (string.IsNullOrEmpty(_itemReferenceFieldName))
                    {
                        // Tries the default name, then appends 1, 2, … until the name is not
                        // taken; if the default and default+"1" both exist, the loop ends with
                        // default+"2".
                        _itemReferenceFieldName = ActiveDirectory.Resources.CreateGroupPage1ReferenceFieldDefaultValue;
                        int i = 1;
                        while (_referenceFields.Contains(_itemReferenceFieldName))
                        {
                            _itemReferenceFieldName = ActiveDirectory.Resources.CreateGroupPage1ReferenceFieldDefaultValue + i;
                            i++;
                        }
                    }

                    txtGroupReference.SetValue(_itemReferenceFieldName);
                }

                // The comparison ignores case; any value other than "local" or "universal", empty
                // included, selects Global.
                if (_groupScope.ToLower() == "local")
                {
                    rdbDomainLocal.IsChecked = true;
                }
                else if (_groupScope.ToLower() == "universal")
                {
                    rdbUniversal.IsChecked = true;
                }
                else
                {
                    rdbGlobal.IsChecked = true;
                }

                // Only "distribution" selects Distribution, which also makes the e-mail box
                // visible through rdbDistribution_Checked; anything else selects Security.
                if (_groupType.ToLower() == "distribution")
                {
                    rdbDistribution.IsChecked = true;
                }
                else
                {
                    rdbSecurity.IsChecked = true;
                }
                if (!string.IsNullOrEmpty(_email))
                {
                    txtEmail.SetValue(XElement.Parse(_email));
                }
            }
            catch (Exception ex)
            {
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Gets the web service binding.
        /// </summary>
        /// <param name="securityMode">The security mode.</param>
        /// <returns>A BasicHttpBinding</returns>
        internal static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            // Builds a BasicHttpBinding with the given security mode, maximum buffer and message
            // sizes, and long timeouts.
            BasicHttpBinding binding = null;
            try
            {
                binding = new BasicHttpBinding(securityMode);
                binding.MaxBufferSize = Int32.MaxValue;
                // Same value as Int32.MaxValue used for MaxBufferSize on the line above.
                binding.MaxReceivedMessageSize = 2147483647;
                // TimeSpan(hours, minutes, seconds), so close is 59 minutes, open 53, receive 30
                // and send 21.
                binding.CloseTimeout = new TimeSpan(0, 59, 0);
                binding.OpenTimeout = new TimeSpan(0, 53, 0);
                binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = new TimeSpan(0, 21, 0);
                binding.Security.Mode = securityMode;

                return binding;
            }
            finally
            {
                // The return value is already evaluated when finally runs, so clearing the local
                // does not affect what the caller receives.
                if (binding != null)
                {
                    binding = null;
                }
            }
        }

        /// <summary>
        /// The page has no asynchronous completion check; BeginAsynchronousIsComplete below does
        /// nothing.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {

        }

        /// <summary>
        /// Notifies the host when initialized.
        /// </summary>
        /// <param name="onInitializationCompleted">The on initialization completed.</param>
        public void NotifyHostWhenInitialized(Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Reports completion immediately, on the calling thread, passing this page.
            onInitializationCompleted(this);
        }
        #endregion

        #region IDisposable Members

        bool _isDisposed = false;
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// Drops the references to the event data and container, disposes the description, e-mail,
        /// group name and pre-group name boxes and empties LayoutRoot; the page cannot be reused
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_propertyList != null)
            {
                _propertyList = null;
            }

            if (_wizContainer != null)
            {
                _wizContainer = null;
            }

            if (_xDocEventData != null)
            {
                _xDocEventData = null;
            }

            txtDescription.Dispose();
            txtEmail.Dispose();
            txtGroupName.Dispose();
            txtPreGroupName.Dispose();
            LayoutRoot.Children.Clear();
        }

        #endregion

        #region IDragDrop Members

        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {

        }

        /// <summary>
        /// Hit-tests the description, e-mail, group name and pre-group name boxes in that order and
        /// delegates to the first one under the pointer; returns null when none is.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop _fieldBuilder = null;
            Point position = e.GetPosition(txtDescription);
            Point emailpos = e.GetPosition(txtEmail);
            Point groupnamepos = e.GetPosition(txtGroupName);
            Point grouppreNamepos = e.GetPosition(txtPreGroupName);
            // The left and top edges are excluded (> 0) but the bottom edge is included (<=
            // ActualHeight); the right edge is excluded.
            if ((position.X > 0 && position.X < txtDescription.ActualWidth && position.Y > 0 && position.Y <= txtDescription.ActualHeight))
            {
                _fieldBuilder = txtDescription.OnDragOver(dragData, e);
            }
            else if ((emailpos.X > 0 && emailpos.X < txtEmail.ActualWidth && emailpos.Y > 0 && emailpos.Y <= txtEmail.ActualHeight))
            {
                _fieldBuilder = txtEmail.OnDragOver(dragData, e);
            }
            else if ((groupnamepos.X > 0 && groupnamepos.X < txtGroupName.ActualWidth && groupnamepos.Y > 0 && groupnamepos.Y <= txtGroupName.ActualHeight))
            {
                _fieldBuilder = txtGroupName.OnDragOver(dragData, e);
            }
            else if ((grouppreNamepos.X > 0 && grouppreNamepos.X < txtPreGroupName.ActualWidth && grouppreNamepos.Y > 0 && grouppreNamepos.Y <= txtPreGroupName.ActualHeight))
            {
                _fieldBuilder = txtPreGroupName.OnDragOver(dragData, e);
            }
            return _fieldBuilder;
        }

        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {

        }

        #endregion

        private void rdbDistribution_Checked(object sender, RoutedEventArgs e)
        {
            txtEmail.Visibility = Visibility.Visible;
            reqEmail.Visibility = Visibility.Visible;
            lblEmail.Visibility = Visibility.Visible;
            // Each time Distribution is selected, the e-mail box is cleared; Initialize sets the
            // stored value after selecting the radio button there. Switching back to Security
            // only hides the box and leaves its text in place.
            txtEmail.SetValue("");
        }

        private void rdbDistribution_Unchecked(object sender, RoutedEventArgs e)
        {
            // Only hides the e-mail controls; the entered value remains and is still written by
            // ApplyToActivity.
            txtEmail.Visibility = Visibility.Collapsed;
            reqEmail.Visibility = Visibility.Collapsed;
            lblEmail.Visibility = Visibility.Collapsed;
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter anywhere on the page asks the container to move to the next page.
            if (e.Key == Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }

        private void txtGroupReference_TextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
        {
            // Keeps the field used by BeforeNext and ApplyToActivity in step with what the user
            // types.
            _itemReferenceFieldName = txtGroupReference.GetText();
        }
    }

}
