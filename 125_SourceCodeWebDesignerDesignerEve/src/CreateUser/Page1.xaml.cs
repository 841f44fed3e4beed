/*
 * Wizard page for an Active Directory create-user event that edits name parts, logon name,
 * password, three password flags, a mailbox flag and the name of the item reference field.
 * Initialize parses the activity's WizardEventXml, reads each named entry under
 * EventItemProperties into the text boxes and check boxes, and keeps the parsed document.
 * ApplyToActivity writes the controls back into the same XML elements, and BeforeNext (also used
 * by TryFinish) validates them and reports every problem in one message. The wizard container must
 * be supplied through SetWizardContainer before Initialize runs, and Initialize must run before
 * ApplyToActivity or BeforeNext, since both read fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using static Sourcecode.WebDesigner.Designer.Page;
using System.ComponentModel;
using System.ServiceModel.Channels;
using C1.Silverlight.RichTextBox;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.CreateUser
{
    public partial class Page1 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        /// <summary>
        /// Wizard host given by SetWizardContainer; Initialize calls DisableNext on it and the
        /// Enter key handler calls InvokeNext, so it must be set before either runs. Dispose clears
        /// it.
        /// </summary>
        private WizardContainer _wizContainer;
        public bool contentTypeChanged;
        public bool IsBack;
        /// <summary>
        /// Set by OnClose; once true, error messages from Initialize, ApplyToActivity and
        /// BeforeNext are no longer shown.
        /// </summary>
        bool windowClosed = false;
        #region Helper Variables
        /// <summary>
        /// Identity projection over the children of EventItemProperties; the elements it yields are
        /// the live nodes of _xDocEventData, so assigning a Value through it edits that document.
        /// </summary>
        public IEnumerable<XElement> _propertyList;
        public XDocument _xDocEventData;
        private string activityName = string.Empty;
        /// <summary>
        /// Holds the ItemReferenceName value, or a generated default when that is empty;
        /// txtUserReference_TextChanged keeps it equal to the reference box text.
        /// </summary>
        private string _itemReferenceFieldName = string.Empty;
        /// <summary>
        /// Names of the process reference fields, filled only when no reference name is stored, to
        /// pick a default that does not collide.
        /// </summary>
        List<String> _referenceFields;
        private bool _isDisposed;
        /// <summary>
        /// Activity name, passed to General.ReferenceFieldExist when checking whether the chosen
        /// reference name is already taken.
        /// </summary>
        private string _activityId = string.Empty;
        /// <summary>
        /// Public flag set from outside; it decides whether Initialize starts the loader animation
        /// and whether UserControl_Loaded stops it.
        /// </summary>
        public bool loaded;
        #endregion

        #region Constructor
        public Page1()
        {
            InitializeComponent();
            txtUserReference.TypeOnly();
        }
        #endregion

        #region IEventWizardControl Members

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always reports complete; the actual validation happens in BeforeNext.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        /// <summary>
        /// Persit the data back to the Activty object
        /// </summary>
        /// <param name="activity"></param>
        public void ApplyToActivity(SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            // Each lookup uses Single, which throws if a property name is missing or appears
            // twice; the exception is caught below, so properties after the failing one keep their
            // previous values.
            try
            {
                #region Update the XML with new values


                // A non-empty box stores its GetXml markup, which Initialize later parses back
                // with XElement.Parse; an empty box stores an empty string so a cleared field also
                // clears the stored value.
                if (!txtFirstName.IsEmpty())
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "FirstName").Element("Value").Value = txtFirstName.GetXml();
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "FirstName").Element("Value").Value = string.Empty;
                }

                if (!txtInitials.IsEmpty())
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Initials").Element("Value").Value = txtInitials.GetXml();
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Initials").Element("Value").Value = string.Empty;
                }

                if (!txtLastName.IsEmpty())
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "LastName").Element("Value").Value = txtLastName.GetXml();
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "LastName").Element("Value").Value = string.Empty;
                }

                if (!txtFullName.IsEmpty())
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "FullName").Element("Value").Value = txtFullName.GetXml();
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "FullName").Element("Value").Value = string.Empty;
                }

                if (!txtUserLoginName.IsEmpty())
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value = txtUserLoginName.GetXml();
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value = string.Empty;
                }

                if (!txtPassword.IsEmpty())
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Password").Element("Value").Value = txtPassword.GetXml();
                }
                else
                {
                    _propertyList.Single(tmp => tmp.Element("Name").Value == "Password").Element("Value").Value = string.Empty;
                }

                // IsChecked is a nullable bool, and its ToString gives "True" or "False", the text
                // that bool.Parse in Initialize reads back.
                _propertyList.Single(tmp => tmp.Element("Name").Value == "UserMustChangePassword").Element("Value").Value = chkChangeOnLogin.IsChecked.ToString();

                _propertyList.Single(tmp => tmp.Element("Name").Value == "UserCannotChangePassword").Element("Value").Value = chkCannotChangePassword.IsChecked.ToString();

                _propertyList.Single(tmp => tmp.Element("Name").Value == "PasswordNeverExpires").Element("Value").Value = chkPasswordNeverExpire.IsChecked.ToString();

                _propertyList.Single(tmp => tmp.Element("Name").Value == "CreateMailBox").Element("Value").Value = chkCreateExchange.IsChecked.ToString();

                // The reference name goes both into the property list and into EventPageDetails,
                // where the reference type is always set to ADUser.
                _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value = _itemReferenceFieldName;
                _xDocEventData.Root.Element("EventPageDetails").Element("ItemReferenceName").Value = _itemReferenceFieldName;
                _xDocEventData.Root.Element("EventPageDetails").Element("ItemReferenceType").Value = "ADUser";

                #endregion
            }
            catch (Exception ex)
            {
                // Errors are shown only while the wizard window is still open.
                if (!windowClosed)
                {
                    MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            _wizContainer = wizardContainer;
        }

        public void OnActivated()
        {
        }

        public void OnDeactivated()
        {
        }

        public string PageTitle
        {
            get { return ActiveDirectory.Resources.CreateUserPage1WizardHeader; }
        }

        public string PageHeading
        {
            get { return activityName; }
        }

        public double RequiredHeight
        {
            // Fixed page size reported through the wizard interface: 566 wide by 283 high.
            get { return 283; }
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
        /// Collects every validation error into one message, one per line, shows it and returns
        /// false; returns true only when nothing was added.
        /// </summary>
        public bool BeforeNext()
        {
            StringBuilder result = new StringBuilder();
            // An empty reference name is reported as a required field; otherwise General is asked
            // whether a reference field with the box's text already exists for this activity.
            if (string.IsNullOrEmpty(_itemReferenceFieldName))
            {
                // The resource's {0} placeholder is replaced by the field label with colons
                // removed, e.g. a label "Full Name:" becomes "Full Name".
                result.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage1UserReference.Replace(":", "")) + Environment.NewLine);
            }
            else
            {
                General gen = new General();
                if (gen.ReferenceFieldExist(_activityId, txtUserReference.GetText()))
                {
                    result.Append(ActiveDirectory.Resources.CreateUserPage1DatafieldExists.Replace("{0}",txtUserReference.GetText())+Environment.NewLine);
                }
            }
            if (txtFullName.IsEmpty())
            {
                result.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage1FullName.Replace(":", "")) + Environment.NewLine);
            }
            if (txtUserLoginName.IsEmpty())
            {
                result.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage1UserLogonName.Replace(":", "")) + Environment.NewLine);
            }
            else if (XDocument.Parse(txtUserLoginName.GetXml()).Root.Elements().Count(a => a.Name == "ExpressionField") == 0)
            {
                // This character check runs only when the logon name XML has no ExpressionField
                // child under its root, that is when it holds typed text alone; the loop stops at
                // the first listed character so the message is added once, however many such
                // characters appear.
                string invalidChars = @"""/\[]:;|=,+*?<>";
                string txt = txtUserLoginName.GetText();
                for (int i = 0; i < txt.Length; i++)
                {
                    if (invalidChars.Contains(txt[i]))
                    {
                        result.Append(ActiveDirectory.Resources.InvalidUsername+ Environment.NewLine);
                        break;
                    }

                }
            }
            if (txtPassword.IsEmpty())
            {
                result.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.CreateUserPage1Password.Replace(":", "")) + Environment.NewLine);
            }
            // Must-change plus cannot-change is rejected and the cannot-change box is unticked, so
            // the next attempt passes this check.
            if (chkChangeOnLogin.IsChecked.Value)
            {
                if (chkCannotChangePassword.IsChecked.Value)
                {
                    result.Append(ActiveDirectory.Resources.CreateUserPage1ErrorUserMustChangePasswrdButCant + Environment.NewLine);
                    chkCannotChangePassword.IsChecked = false;
                }
            }

            // This check reads chkChangeOnLogin after the step above. With all three boxes ticked,
            // both messages are added, cannot-change is unticked first, then must-change, leaving
            // only never-expires ticked.
            if (chkChangeOnLogin.IsChecked.Value)
            {
                if (chkPasswordNeverExpire.IsChecked.Value)
                {
                    result.Append(ActiveDirectory.Resources.CreateUserPage1ErrorUserWillNotBeRequiredToChange + Environment.NewLine);
                    chkChangeOnLogin.IsChecked = false;
                }
            }

            // Messages are suppressed after the window closes, but the result is still false.
            if (result.Length > 0)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(result.ToString(), false);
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
        /// Finishing applies exactly the same validation as moving to the next page.
        /// </summary>
        public bool TryFinish()
        {
            return BeforeNext();
        }

        /// <summary>
        /// Always reports the origin; assigned values are ignored.
        /// </summary>
        public Point Location
        {
            get { return new Point(); }
            set { }
        }

        /// <summary>
        /// Marks the window closed so later errors are not shown.
        /// </summary>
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
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }
        /// <summary>
        /// The getter always reports false.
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
                // -1 is returned as the help id.
                return -1;
            }
        }
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }
        /// <summary>
        /// Loads the stored event settings into the controls. Any exception, such as a missing
        /// property or unparsable XML, stops loading at that point and is shown as a message.
        /// </summary>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, SourceCode.WebDesigner.Designer.ObjectModel.Activity activity)
        {
            try
            {
                // The loader animation starts only when loaded is still false.
                if(!loaded)
                {
                    loader.StartAnimation();
                }
                // Next is disabled while the page is set up.
                _wizContainer.DisableNext();

                // Every expression box, the reference box included, is set to the System.String
                // expression type and accepts extended string drag and drop.
                txtFirstName.ExpressionType = "System.String";
                txtFirstName.EnableExtendedStringDragDrop();
                
                txtFullName.ExpressionType = "System.String";
                txtFullName.EnableExtendedStringDragDrop();
                
                txtInitials.ExpressionType = "System.String";
                txtInitials.EnableExtendedStringDragDrop();
                
                txtLastName.ExpressionType = "System.String";
                txtLastName.EnableExtendedStringDragDrop();

                txtPassword.ExpressionType = "System.String";
                txtPassword.EnableExtendedStringDragDrop();
                
                txtUserLoginName.ExpressionType = "System.String";
                txtUserLoginName.EnableExtendedStringDragDrop();

                txtUserReference.ExpressionType = "System.String";
                txtUserReference.EnableExtendedStringDragDrop();

                // Localize UI
                lblFirstName.Text = ActiveDirectory.Resources.CreateUserPage1FirstName;
                lblHeader.Text = ActiveDirectory.Resources.CreateUserPage1Header;
                lblLastName.Text = ActiveDirectory.Resources.CreateUserPage1LastName;
                lblLFullName.Text = ActiveDirectory.Resources.CreateUserPage1FullName;
                lblPassword.Text = ActiveDirectory.Resources.CreateUserPage1Password;
                lblUserLogonName.Text = ActiveDirectory.Resources.CreateUserPage1UserLogonName;
                lblReferenceHeader.Text = ActiveDirectory.Resources.CreateUserPage1UserReferenceHelperText;
                lblReferenceName.Text = ActiveDirectory.Resources.CreateUserPage1UserReference;
            
                chkCannotChangePassword.Content = ActiveDirectory.Resources.CreateUserPage1CannotChangePassword;
                chkChangeOnLogin.Content = ActiveDirectory.Resources.CreateUserPage1MustChangePassword;
                chkCreateExchange.Content = ActiveDirectory.Resources.CreateUserPage1ExchangeMailBox;
                chkPasswordNeverExpire.Content = ActiveDirectory.Resources.CreateUserPage1PasswordNeverExpires;
                // Init
                activityName = activity.DisplayName;
                // Activity name is kept for the duplicate reference check in BeforeNext.
                _activityId = activity.Name;
                // A fresh document is parsed on each call, so edits held in a previously parsed
                // document are replaced.
                _xDocEventData = XDocument.Parse(activity.WizardEventXml);
                
                _propertyList = ((IEnumerable<XElement>)(_xDocEventData.Root.Element("EventItemProperties").Elements())).Select<XElement, XElement>(delegate(XElement _prop)
                {
                    return _prop;
                });

                // Each value is the text of the Value element next to a matching Name element;
                // Single throws if the name is absent or repeated.
                string firstName = _propertyList.Single(tmp => tmp.Element("Name").Value == "FirstName").Element("Value").Value;
                string fullName = _propertyList.Single(tmp => tmp.Element("Name").Value == "FullName").Element("Value").Value;
                string initials = _propertyList.Single(tmp => tmp.Element("Name").Value == "Initials").Element("Value").Value;
                string lastName = _propertyList.Single(tmp => tmp.Element("Name").Value == "LastName").Element("Value").Value;
                string userLogonName = _propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName").Element("Value").Value;
                string password = _propertyList.Single(tmp => tmp.Element("Name").Value == "Password").Element("Value").Value;
                string mustChangePassword = _propertyList.Single(tmp => tmp.Element("Name").Value == "UserMustChangePassword").Element("Value").Value;
                string cannotChangePassword = _propertyList.Single(tmp => tmp.Element("Name").Value == "UserCannotChangePassword").Element("Value").Value;
                string passwordNeverExpires = _propertyList.Single(tmp => tmp.Element("Name").Value == "PasswordNeverExpires").Element("Value").Value;
                string createMailBox = _propertyList.Single(tmp => tmp.Element("Name").Value == "CreateMailBox").Element("Value").Value;
                _itemReferenceFieldName = _propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName").Element("Value").Value;

                // Text values are stored as XML markup from GetXml and must be parsed back before
                // SetValue; an empty value leaves the box untouched.
                if (!string.IsNullOrEmpty(firstName))
                {
                    XElement reference = XElement.Parse(firstName);
                    txtFirstName.SetValue(reference);
                }

                if (!string.IsNullOrEmpty(fullName))
                {
                    XElement reference = XElement.Parse(fullName);
                    txtFullName.SetValue(reference);
                }

                if (!string.IsNullOrEmpty(initials))
                {
                    XElement reference = XElement.Parse(initials);
                    txtInitials.SetValue(reference);
                }

                if (!string.IsNullOrEmpty(lastName))
                {
                    XElement reference = XElement.Parse(lastName);
                    txtLastName.SetValue(reference);
                }

                if (!string.IsNullOrEmpty(userLogonName))
                {
                    XElement reference = XElement.Parse(userLogonName);
                    txtUserLoginName.SetValue(reference);
                }

                if (!string.IsNullOrEmpty(password))
                {
                    XElement reference = XElement.Parse(password);
                    txtPassword.SetValue(reference);
                }

                // A stored reference name is shown as plain text, unlike the other fields, which
                // are passed as parsed XML.
                if (!string.IsNullOrEmpty(_itemReferenceFieldName))
                {
                    txtUserReference.SetValue(_itemReferenceFieldName);
                }
                else
                {
                    // With no stored name, the existing process reference field names are gathered
                    // to choose a free default.
                    _referenceFields = new List<string>();
                    for (int i = 0; i < MainApplicationControl.Process.ReferenceFields.Count; i++)
                    {
                        _referenceFields.Add(MainApplicationControl.Process.ReferenceFields[i].Name);
                    }
                    if (string.IsNullOrEmpty(_itemReferenceFieldName))
                    {
                        // Appends a growing number until the name is unused. With default D and
                        // existing fields D and D1: D is taken, try D1 (ix becomes 2), D1 is
                        // taken, try D2, which is free.
                        _itemReferenceFieldName = ActiveDirectory.Resources.UserReferenceDefaultItem;
                        int ix = 1;
                        while (_referenceFields.Contains(_itemReferenceFieldName))
                        {
                            _itemReferenceFieldName = ActiveDirectory.Resources.UserReferenceDefaultItem + ix;
                            ix++;
                        }
                    }
                    txtUserReference.SetValue(_itemReferenceFieldName);
                }
                // bool.Parse accepts only True or False text, ignoring case; anything else throws
                // into the catch below and leaves the remaining boxes unset.
                chkCannotChangePassword.IsChecked = bool.Parse(cannotChangePassword);

                chkChangeOnLogin.IsChecked = bool.Parse(mustChangePassword);

                chkPasswordNeverExpire.IsChecked = bool.Parse(passwordNeverExpires);

                chkCreateExchange.IsChecked = bool.Parse(createMailBox);
            }
            catch (Exception e)
            {
                if (!windowClosed)
                {
                    MainPage.ShowMessage(e.Message, false);
                }
            }
        }

        /// <summary>
        /// Builds a basic HTTP binding with the given security mode, message and buffer limits at
        /// the largest int value, and timeouts of 59, 53, 30 and 21 minutes for close, open,
        /// receive and send.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            System.ServiceModel.BasicHttpBinding bind = null;
            try
            {
                bind = new System.ServiceModel.BasicHttpBinding(securityMode);
                bind.MaxBufferSize = Int32.MaxValue;
                // 2147483647 equals Int32.MaxValue, matching MaxBufferSize.
                bind.MaxReceivedMessageSize = 2147483647;
                bind.CloseTimeout = new TimeSpan(0, 59, 0);
                bind.OpenTimeout = new TimeSpan(0, 53, 0);
                bind.ReceiveTimeout = new TimeSpan(0, 30, 0);
                bind.SendTimeout = new TimeSpan(0, 21, 0);
                bind.Security.Mode = securityMode;
                return bind;
            }
            finally
            {
                // The return value is taken before finally runs, so clearing the local here does
                // not affect what the caller receives.
                if (bind != null)
                {
                    bind = null;
                }
            }
        }
        #endregion

        #region IWizardControl Members
        /// <summary>
        /// Returns false, and BeginAsynchronousIsComplete below does nothing.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        /// <summary>
        /// Reports the page as initialized at once, on the caller's thread.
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
        /// Drops the references to the property query, the wizard container and the parsed
        /// document.
        /// </summary>
        public void Dispose()
        {
            #region Dispose the variables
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
            #endregion
        }

        #endregion
        #region IDragDrop Members

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Forwards the drag to the first text box under the mouse, checked in the order first
        /// name, full name, last name, password, logon name, initials; the reference box is not
        /// checked. Returns null when disableRectangle is visible or no box is hit.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop idd = null;
            if (disableRectangle.Visibility == Visibility.Collapsed)
            {

                Point p0 = e.GetPosition(txtFirstName);
                Point p1 = e.GetPosition(txtFullName);
                Point p2 = e.GetPosition(txtLastName);
                Point p3 = e.GetPosition(txtPassword);
                Point p4 = e.GetPosition(txtUserLoginName);
                Point p5 = e.GetPosition(txtInitials);
                // A point counts as inside when 0 < X < ActualWidth and 0 < Y <= ActualHeight; for
                // a 200 by 30 box, (10, 30) is inside but (0, 15) is not.
                if (p0.X > 0 && p0.X < txtFirstName.ActualWidth && p0.Y > 0 && p0.Y <= txtFirstName.ActualHeight)
                {
                    idd = txtFirstName.OnDragOver(dragData, e);
                }
                else if (p1.X > 0 && p1.X < txtFullName.ActualWidth && p1.Y > 0 && p1.Y <= txtFullName.ActualHeight)
                {
                    idd = txtFullName.OnDragOver(dragData, e);
                }
                else if (p2.X > 0 && p2.X < txtLastName.ActualWidth && p2.Y > 0 && p2.Y <= txtLastName.ActualHeight)
                {
                    idd = txtLastName.OnDragOver(dragData, e);
                }
                else if (p3.X > 0 && p3.X < txtPassword.ActualWidth && p3.Y > 0 && p3.Y <= txtPassword.ActualHeight)
                {
                    idd = txtPassword.OnDragOver(dragData, e);
                }
                else if (p4.X > 0 && p4.X < txtUserLoginName.ActualWidth && p4.Y > 0 && p4.Y <= txtUserLoginName.ActualHeight)
                {
                    idd = txtUserLoginName.OnDragOver(dragData, e);
                }
                else if (p5.X > 0 && p5.X < txtInitials.ActualWidth && p5.Y > 0 && p5.Y <= txtInitials.ActualHeight)
                {
                    idd = txtInitials.OnDragOver(dragData, e);
                }
            }
            return idd;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }

        #endregion


        /// <summary>
        /// The loader is stopped only if loaded was already true when the control finished loading.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                loader.StopAnimation();
            }
        }

        /// <summary>
        /// Enter pressed anywhere in the page asks the wizard container to move to the next page.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }

        /// <summary>
        /// Shows the password policy text; unlike the error messages, this one is not suppressed
        /// after closing.
        /// </summary>
        private void btnPasswordInfo_Clicked(object sender, EventArgs e)
        {
            MainPage.ShowMessage(ActiveDirectory.Resources.PasswordPolicy, false);
        }

        /// <summary>
        /// Keeps the reference name field equal to the box text, so BeforeNext and ApplyToActivity
        /// see what was typed.
        /// </summary>
        private void txtUserReference_TextChanged(object sender, C1.Silverlight.RichTextBox.C1TextChangedEventArgs e)
        {
            _itemReferenceFieldName = txtUserReference.GetText();
        }

        private void txtUserReference_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab in the reference box moves focus to the first name box.
            if (e.Key == Key.Tab)
            {
                txtFirstName.Focus();
            }
        }
    }
}
