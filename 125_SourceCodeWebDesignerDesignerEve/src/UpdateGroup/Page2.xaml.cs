/*
 * Edits an update-group activity's settings: new name, legacy name, description, email, group
 * scope and group type, held as expression boxes and radio buttons. SetPages must run first,
 * because Initialize, ApplyToActivity and BeforeNext all go through the first wizard page's XML
 * document and property list. Initialize parses the activity's WizardEventXml into that page and
 * fills the controls. BeforeNext and TryFinish validate the email before the wizard moves on, and
 * ApplyToActivity writes the control values back into the same property elements. Drag-over events
 * are routed to whichever expression box lies under the pointer.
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
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.DragDrop;
using System.Xml.Linq;
using System.Text;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.UpdateGroup
{
    public partial class Page2 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        #region Private Fields
        /// <summary>
        /// Set from activity.DisplayName in Initialize and returned as PageHeading, so the heading
        /// is empty until Initialize has run.
        /// </summary>
        private string activityName = string.Empty;
        

        private WizardContainer _wizContainer;
        public bool IsBack;
        /// <summary>
        /// Set only by OnClose; once true, error and validation messages are no longer shown,
        /// though BeforeNext still returns false on invalid input.
        /// </summary>
        private bool windowClosed = false;
        /// <summary>
        /// First wizard page, assigned in SetPages. It owns the parsed event XML and property list
        /// this page reads and edits, and Dispose disposes it along with this page.
        /// </summary>
        private Page1 _page1 = null;
        private bool _isDisposed;
        #endregion Private Fields
        #region IEventWizardControl Members

        public Page2()
        {
            InitializeComponent();
        }
        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Always reports complete; the only input check on this page is the email check in
        /// BeforeNext.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            return true;
        }

        public void ApplyToActivity(Activity activity)
        {
            // Each property is found by its Name child with Single(), so a missing or duplicated
            // property throws, and the catch shows the message. Assignments made before the throw
            // stay in place. An empty box stores an empty string rather than expression XML, and
            // Initialize treats an empty value as "leave the box blank".
            try
            {
                if (txtDescription.IsEmpty())
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "Description" select tmp).Single().Element("Value").Value = string.Empty;
                else
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "Description" select tmp).Single().Element("Value").Value = txtDescription.GetXml();

                if (txtEmail.IsEmpty())
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "Email" select tmp).Single().Element("Value").Value = string.Empty;
                else
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "Email" select tmp).Single().Element("Value").Value = txtEmail.GetXml();

                if (txtGroupName.IsEmpty())
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "NewGroupName" select tmp).Single().Element("Value").Value = string.Empty;
                else
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "NewGroupName" select tmp).Single().Element("Value").Value = txtGroupName.GetXml();

                if (txtPreGroupName.IsEmpty())
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "LegacyGroupName" select tmp).Single().Element("Value").Value = string.Empty;
                else
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "LegacyGroupName" select tmp).Single().Element("Value").Value = txtPreGroupName.GetXml();

                // If none of the scope buttons is checked, GroupScope keeps its previous value.
                // The domain-local button is stored as "Local", which is the text Initialize maps
                // back to rdbDomainLocal.
                if (rdbGlobal.IsChecked.Value)
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "GroupScope" select tmp).Single().Element("Value").Value = "Global";
                else if (rdbUniversal.IsChecked.Value)
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "GroupScope" select tmp).Single().Element("Value").Value = "Universal";
                else if (rdbDomainLocal.IsChecked.Value)
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "GroupScope" select tmp).Single().Element("Value").Value = "Local";

                // As with scope, GroupType is left unchanged when neither type button is checked.
                if (rdbSecurity.IsChecked.Value)
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "GroupType" select tmp).Single().Element("Value").Value = "Security";
                else if (rdbDistribution.IsChecked.Value)
                    (from tmp in _page1._propertyList where tmp.Element("Name").Value == "GroupType" select tmp).Single().Element("Value").Value = "Distribution";
                
            }
            catch (Exception ex)
            {
                // Suppresses the message once the wizard window has been closed.
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage(ex.Message, false);
                }
            }
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizContainer = wizardContainer;
        }
        public void OnActivated()
        {
            // Puts the cursor in the new group name box each time the page is shown.
            this.txtGroupName.SetFocus();
        }
        public void OnDeactivated()
        {
        }
        public string PageTitle
        {
            get { return ActiveDirectory.Resources.UpdateGroupPage2Header; }
        }
        public string PageHeading
        {
            get { return this.activityName; }
        }
        public double RequiredHeight
        {
            get { return 280; }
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
        /// Collects validation text and blocks navigation if any was gathered. A visible, empty
        /// email box yields the required-field message, built from the email label resource with
        /// its colons removed.
        /// </summary>
        public bool BeforeNext()
        {
            //1. Validate the email address
            StringBuilder sbr = new StringBuilder();
            if (txtEmail.IsEmpty() && txtEmail.Visibility == Visibility.Visible)
                sbr.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}",ActiveDirectory.Resources.CreateGroupPage1Email.Replace(":","")) + Environment.NewLine);
            else if (XDocument.Parse(this.txtEmail.GetXml()).Element("Expression").Element("ExpressionField") == null)
            {
                Validation _validation = new Validation();
                if (XDocument.Parse(this.txtEmail.GetXml()).Element("Expression").Element("Text") != null)
                    sbr.Append(_validation.validateProperties((from tmp in this._page1._propertyList where tmp.Element("Name").Value == "Email" select tmp).Single(), this.txtEmail.GetXml(), ActiveDirectory.Resources.InvalidEmail));
            }

            // Any collected text means failure: it is shown once as a single message and the
            // wizard stays on this page.
            if (sbr.Length > 0)
            {
                if (!windowClosed)
                {
                    Page.MainPage.ShowMessage((sbr).ToString(), false);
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
        /// Finishing runs the same email check as moving to the next page.
        /// </summary>
        public bool TryFinish()
        {
            return this.BeforeNext();
        }

        public Point Location
        {
            get { return new Point(); }
            // The location is fixed at the default point; assigned values are discarded.
            set { /* does nothing */ }
        }
        public void OnClose()
        {
            this.windowClosed = true;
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

        /// <summary>
        /// Gets a value indicating whether to show data fields in context browser.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show data fields in context browser]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }
        /// <summary>
        /// Determines if the min/max button should be enabled or not.
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
            // The getter always returns false, and the setter does not store the incoming value.
            set { value = false; }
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
                // Returns -1 instead of a help topic id.
                return -1;
            }
        }
        public void SetPages(List<IWizardControl> eventWizardPages)
        {
            // Assumes the first page in the list is a Page1. An empty list or a page of another
            // type throws here.
            this._page1 = (Page1)eventWizardPages[0];
        }
        public void Initialize(Process process, Activity activity)
        {
            try
            {
                // The labels reuse the create-group resources. The legacy name label gets the same
                // group name text, and lblPreGroupNameSub carries the pre-Windows wording.
                lblDescription.Text = ActiveDirectory.Resources.CreateGroupPage1Description;
                lblEmail.Text = ActiveDirectory.Resources.CreateGroupPage1Email;
                lblGroupName.Text = ActiveDirectory.Resources.CreateGroupPage1GroupName;
                lblGroupScope.Text = ActiveDirectory.Resources.CreateGroupPage1GroupScope;
                lblGroupType.Text = ActiveDirectory.Resources.CreateGroupPage1GroupType;
                lblHeader.Text = ActiveDirectory.Resources.UpdateGroupPage2HelperText;
                lblPreGroupName.Text = ActiveDirectory.Resources.CreateGroupPage1GroupName;
                lblPreGroupNameSub.Text = ActiveDirectory.Resources.CreateGroupPage1GroupNamePreWin;
                rdbDistribution.Content = ActiveDirectory.Resources.CreateGroupPage1Distribution;
                rdbDomainLocal.Content = ActiveDirectory.Resources.CreateGroupPage1DomainLocal;
                rdbGlobal.Content = ActiveDirectory.Resources.CreateGroupPage1Global;
                rdbSecurity.Content = ActiveDirectory.Resources.CreateGroupPage1Security;
                rdbUniversal.Content = ActiveDirectory.Resources.CreateGroupPage1Universal;
                this.activityName = activity.DisplayName;

                // All four boxes hold string-typed expressions with extended string drag and drop.
                this.txtDescription.ExpressionType = "System.String";
                this.txtDescription.EnableExtendedStringDragDrop();
                this.txtEmail.ExpressionType = "System.String";
                this.txtEmail.EnableExtendedStringDragDrop();
                this.txtGroupName.ExpressionType = "System.String";
                this.txtGroupName.EnableExtendedStringDragDrop();
                this.txtPreGroupName.ExpressionType = "System.String";
                this.txtPreGroupName.EnableExtendedStringDragDrop();

                // Replaces Page1's document with one parsed from the activity. The property list
                // is a deferred query over the EventItemProperties children, so every later lookup
                // re-enumerates them and the Value edits land in this same document.
                this._page1._xDocEventData = XDocument.Parse(activity.WizardEventXml);
                this._page1._propertyList = ((from _prop in _page1._xDocEventData.Root.Element("EventItemProperties").Elements() select _prop));

                // Each lookup uses Single(), so a missing property throws. The catch then shows
                // the message and leaves the later controls unfilled.
                string newGroup = (from tmp in _page1._propertyList where tmp.Element("Name").Value == "NewGroupName" select tmp).Single().Element("Value").Value;
                string prewin = (from tmp in _page1._propertyList where tmp.Element("Name").Value == "LegacyGroupName" select tmp).Single().Element("Value").Value;
                string description = (from tmp in _page1._propertyList where tmp.Element("Name").Value == "Description" select tmp).Single().Element("Value").Value;
                string email = (from tmp in _page1._propertyList where tmp.Element("Name").Value == "Email" select tmp).Single().Element("Value").Value;
                string groupScope = (from tmp in _page1._propertyList where tmp.Element("Name").Value == "GroupScope" select tmp).Single().Element("Value").Value;
                string groupType = (from tmp in _page1._propertyList where tmp.Element("Name").Value == "GroupType" select tmp).Single().Element("Value").Value;

                // Stored values are expression XML and are parsed with XElement.Parse; an empty
                // value leaves the box blank.
                if (!string.IsNullOrEmpty(newGroup))
                    this.txtGroupName.SetValue(XElement.Parse(newGroup));
                if (!string.IsNullOrEmpty(prewin))
                    this.txtPreGroupName.SetValue(XElement.Parse(prewin));
                if (!string.IsNullOrEmpty(description))
                    this.txtDescription.SetValue(XElement.Parse(description));
                if (!string.IsNullOrEmpty(email))
                    this.txtEmail.SetValue(XElement.Parse(email));
                
                // The comparison ignores case, so "GLOBAL" and "global" both select rdbGlobal. An
                // unrecognised value leaves the radio buttons in their XAML state.
                if (groupScope.ToLower() == "global")
                    this.rdbGlobal.IsChecked = true;
                else if (groupScope.ToLower() == "universal")
                    this.rdbUniversal.IsChecked = true;
                else if (groupScope.ToLower() == "local")
                    this.rdbDomainLocal.IsChecked = true;
                if (groupType.ToLower() == "security")
                    this.rdbSecurity.IsChecked = true;
                else if (groupType.ToLower() == "distribution")
                    this.rdbDistribution.IsChecked = true;
                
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
        /// Builds a basic HTTP binding with the given security mode, the largest message and buffer
        /// sizes (int.MaxValue is 2147483647), and timeouts of 59, 53, 30 and 21 minutes for close,
        /// open, receive and send.
        /// </summary>
        internal static System.ServiceModel.BasicHttpBinding GetWebServiceBinding(System.ServiceModel.BasicHttpSecurityMode securityMode)
        {
            System.ServiceModel.BasicHttpBinding basicHttpBinding1 = null;
            try
            {
                basicHttpBinding1 = new System.ServiceModel.BasicHttpBinding(securityMode);
                basicHttpBinding1.MaxBufferSize = int.MaxValue;
                basicHttpBinding1.MaxReceivedMessageSize = 2147483647;
                basicHttpBinding1.CloseTimeout = new System.TimeSpan(0, 59, 0);
                basicHttpBinding1.OpenTimeout = new System.TimeSpan(0, 53, 0);
                basicHttpBinding1.ReceiveTimeout = new System.TimeSpan(0, 30, 0);
                basicHttpBinding1.SendTimeout = new System.TimeSpan(0, 21, 0);
                basicHttpBinding1.Security.Mode = securityMode;
                return basicHttpBinding1;
            }
            finally
            {
                // Clears only the local variable after the return value has been taken, so the
                // caller still receives the binding.
                if ((basicHttpBinding1 != null))
                {
                    basicHttpBinding1 = null;
                }
            }
        }
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // Reports initialization finished at once, from within this call.
            onInitializationCompleted(this);
        }
        #endregion

        public bool IsDisposed { get { return this._isDisposed; } }

        /// <summary>
        /// Disposes Page1 as well, so this page owns its lifetime. It also disposes the four
        /// expression boxes and empties the layout root before marking itself disposed.
        /// </summary>
        public void Dispose()
        {
            if (this._page1 != null)
            {
                this._page1.Dispose();
                this._page1 = null;
            }
            if (this._wizContainer != null)
            {
                this._wizContainer = null;
            }
            this.txtDescription.Dispose();
            this.txtEmail.Dispose();
            this.txtGroupName.Dispose();
            this.txtPreGroupName.Dispose();
            this.LayoutRoot.Children.Clear();
            this._isDisposed = true;
        }

        #region Drag and Drop Implementation

        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Measures the pointer against each expression box in order and hands the drag to the
        /// first box that contains it; returns null when none does.
        /// </summary>
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            IDragDrop target = null;
            Point description = e.GetPosition(this.txtDescription);
            Point email = e.GetPosition(this.txtEmail);
            Point groupName = e.GetPosition(this.txtGroupName);
            Point preWinName = e.GetPosition(this.txtPreGroupName);
            // Left and top edges are excluded and the bottom edge is included. For a 200×30 box,
            // (10,30) is inside, while (0,10) and (200,10) are not.
            if ((description.X > 0 && description.X < this.txtDescription.ActualWidth) && (description.Y > 0 && description.Y <= this.txtDescription.ActualHeight))
                target = this.txtDescription.OnDragOver(dragData, e);
            else if ((email.X > 0 && email.X < this.txtEmail.ActualWidth) && (email.Y > 0 && email.Y <= this.txtEmail.ActualHeight))
                target = this.txtEmail.OnDragOver(dragData, e);
            else if ((groupName.X > 0 && groupName.X < this.txtGroupName.ActualWidth) && (groupName.Y > 0 && groupName.Y <= this.txtGroupName.ActualHeight))
                target = this.txtGroupName.OnDragOver(dragData, e);
            else if ((preWinName.X > 0 && preWinName.X < this.txtPreGroupName.ActualWidth) && (preWinName.Y > 0 && preWinName.Y <= this.txtPreGroupName.ActualHeight))
                target = this.txtPreGroupName.OnDragOver(dragData, e);

            return target;
        }
        public void OnDrop(object dragData, MouseEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Choosing a distribution group shows the email box and its required marker, which makes
        /// the empty-email check in BeforeNext apply.
        /// </summary>
        private void rdbDistribution_Checked(object sender, RoutedEventArgs e)
        {
            this.txtEmail.Visibility = System.Windows.Visibility.Visible;
            this.reqEmail.Visibility = System.Windows.Visibility.Visible;
            this.lblEmail.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Leaving distribution hides the email controls and clears the box, so a typed address is
        /// discarded and ApplyToActivity then stores an empty Email.
        /// </summary>
        private void rdbDistribution_Unchecked(object sender, RoutedEventArgs e)
        {
            this.txtEmail.Visibility = System.Windows.Visibility.Collapsed;
            this.reqEmail.Visibility = System.Windows.Visibility.Collapsed;
            this.lblEmail.Visibility = System.Windows.Visibility.Collapsed;
            this.txtEmail.SetValue("");
            
        }

        /// <summary>
        /// Enter moves the wizard forward, so SetWizardContainer must have run before the page
        /// receives key input.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                this._wizContainer.InvokeNext();
            }
        }
        
        
    }
}
