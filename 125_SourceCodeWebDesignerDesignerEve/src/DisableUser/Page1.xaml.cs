using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.WebDesigner.Designer;
using System.Xml.Linq;
using System.Windows.Input;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Diagnostics;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.DisableUser
{
    public partial class Page1 : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.MVC.IEventWizardControl, IDisposable, IDragDrop
    {
        #region Private Members
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizContainer;
        private string activityName = string.Empty;
        private string smoConnectionString = string.Empty;
        public bool contentTypeChanged = false;
        public bool IsBack = false;
        bool windowClosed = false;
        public IEnumerable<XElement> _propertyList = null;
        public XDocument _xDocEventData = null;
        SourceCode.WebDesigner.Designer.Events.Controls.ExpressionBuilderComboBoxHelper _txtUserName;
        private bool _isDisposed = false;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Page1"/> class.
        /// </summary>
        public Page1()
        {
            InitializeComponent();  
        }

        #endregion

        #region IWizardControl Members

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return true; }
        }
        /// <summary>
        /// Gets a value indicating whether the page is complete.
        /// </summary>
        /// <param name="showMessages">If set to <c>true</c> function will show if it is not complete.</param>
        /// <returns></returns>
        public bool IsComplete(bool showMessages)
        {
            
            return true;
        }

        /// <summary>
        /// A typed logon name is kept only while the combo is hidden. Otherwise the step is saved
        /// as a reference to the selected combo item. In that branch UserLogonName is not cleared,
        /// so any earlier value remains in the XML. Each Single throws unless exactly one property
        /// has that name.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            //We'll store the informaiton within the activities wizard xml text
             

            if ((!_txtUserName.IsEmpty()) && cboUsers.Visibility != System.Windows.Visibility.Visible)
            {
                (_propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName")).Element("Value").Value = _txtUserName.GetValue();
                (_propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference")).Element("Value").Value = "false";
                (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value = "";
            
            }
            else
            {
                (_propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference")).Element("Value").Value = "true";
                (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value = cboUsers.SelectedItemText;
            }
            // The property edits only take effect once the XDocument is serialized back into the
            // activity.
            activity.WizardEventXml = _xDocEventData.ToString(); 

            
         
        }
      
        /// <summary>
        /// Sets the wizard container.
        /// </summary>
        /// <param name="wizardContainer">The wizard container.</param>
        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
             _wizContainer = wizardContainer;
            // The search setup must run when the container is assigned, because this page requires
            // user search.
            _wizContainer.SetUserSearchDefaults(false, false, false, false);
            _wizContainer.SetUserSearchOptions(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.DeployDestinationSearchOptions);
        }

        /// <summary>
        /// Called when wizard page becomes active.
        /// </summary>
        public void OnActivated()
        {
            
            
        }
        /// <summary>
        /// Called when wizard page becomes inactive.
        /// </summary>
        public void OnDeactivated()
        {
            
        }
        /// <summary>
        /// Gets the title of the page. (Null or Empty will use the Container Title);
        /// </summary>
        /// <value>The page title.</value>
        public string PageTitle
        {
            get
            {
                return ActiveDirectory.Resources.DisableUserPage1Header;
            }
        }
        /// <summary>
        /// Gets the page heading.
        /// </summary>
        /// <value>The page heading.</value>
        public string PageHeading
        {
            get { return activityName; }
        }
        /// <summary>
        /// Gets the required height for the page.
        /// </summary>
        /// <value>The height of the required.</value>
        public double RequiredHeight
        {
            get { return 165; }
        }
        /// <summary>
        /// Gets the required width for the page.
        /// </summary>
        /// <value>The width of the required.</value>
        public double RequiredWidth
        {
            get { return 566; }

        }
        /// <summary>
        /// Gets a value indicating whether this instance requires context browser.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance requires context browser; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresContextBrowser
        {
            get { return true; }
        }
        /// <summary>
        /// Gets a value indicating whether this instance requires icon.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance requires icon; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresIcon
        {
            get { return true; }
        }
        /// <summary>
        /// Gets a value indicating whether this instance requires users search.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance requires users search; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresUsersSearch
        {
            get { return true; }
        }
        /// <summary>
        /// Called before the wizard container navigates to the next page..
        /// </summary>
        /// <returns><c>True</c> if the container will continues with the navigation
        /// <c>False</c> if the container will cancel the navigation</returns>
        public bool BeforeNext()
        {
            return true;

        }
        /// <summary>
        /// Called before the wizard container navigates back to the previous page.
        /// </summary>
        /// <returns><c>True</c> if the container will continues with the navigation
        /// <c>False</c> if the container will cancel the navigation</returns>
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
        /// Tries the finish.
        /// </summary>
        /// <returns></returns>
        public bool TryFinish()
        {
            if (_txtUserName.IsEmpty())
            {
                string requiredFieldText = ActiveDirectory.Resources.DisableUserPage1UserName;
                // The message names the field the user actually sees: the reference label in combo
                // mode, otherwise the logon-name label.
                if (cboUsers.Visibility == System.Windows.Visibility.Visible)
                {
                    requiredFieldText = ActiveDirectory.Resources.UserReference;
                }
                if (!windowClosed)
                {
                    // The colon is stripped from the label before it fills the "{0}" slot of the
                    // required-field text.
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(ActiveDirectory.Resources.RequiredField.Replace("{0}", requiredFieldText.Replace(":", "")) + Environment.NewLine, false);
                }
                return false;
            }
            return true;
        }
        public Point Location
        {
            get { return new Point(); }
            set { }
        }

        public void OnClose()
        {
            windowClosed = true;
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get
            {
                return true;
            }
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

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                // Assigning to value has no effect, so the property always reads false.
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
            get { return -1; }
        }

        #endregion

        #region IEventWizardControl Members

        /// <summary>
        /// Sets the pages.
        /// </summary>
        /// <param name="eventWizardPages">The event wizard pages.</param>
        public void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Initializes the specified process.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <param name="activity">The activity.</param>
        public void Initialize(SourceCode.WebDesigner.Designer.ObjectModel.Process process, Activity activity)
        {

            // The schema is parsed only to find the SmartObjectServer value. Any exception in this
            // block is shown as a message instead of being thrown.
            XDocument _xDocSchema = null;
            lblHeader.Text = ActiveDirectory.Resources.DisableUserPage1ControlHeader;
            lblUser.Text = ActiveDirectory.Resources.DisableUserPage1UserName;
            try
            {
                activityName = (activity.DisplayName);
               
                _xDocSchema = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);
                _xDocEventData = System.Xml.Linq.XDocument.Parse(activity.WizardEventXml);

                // This is a deferred query, so each Single below re-reads the live
                // EventItemProperties children.
                _propertyList = from _prop in _xDocEventData.Root.Element("EventItemProperties").Elements() select _prop;

                // This throws unless exactly one Name element equals SmartObjectServer.
                smoConnectionString = (from tmp in _xDocSchema.Root.Elements("Property").Elements() where tmp.Name == "Name" && tmp.Value == "SmartObjectServer" select tmp).Single().Parent.Element("Value").Value;
                General gen = new General();

                // Every user created earlier on the incoming path is offered, with no filtering,
                // unlike the remove-group page.
                List<string> refList = gen.GetReferrences(activity.FromLines, activity.Level, "CreateNewADUser");
                string selectedUser = string.Empty;
                // A saved reference name wins over a saved literal logon name.
                if ((_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value.Length > 0)
                {
                    selectedUser = (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value;
                }
                else
                {
                    selectedUser = (_propertyList.Single(tmp => tmp.Element("Name").Value == "UserLogonName")).Element("Value").Value;
                }



                foreach (string refItem in refList)
                {
                    cboUsers.AddItem(refItem, refItem);
                }


               
                // The helper is built after the combo is filled, so it can decide which mode shows
                // the saved value.
                _txtUserName = new SourceCode.WebDesigner.Designer.Events.Controls.ExpressionBuilderComboBoxHelper(cboUsers, grdFields);
                _txtUserName.ToggleClicked += new System.EventHandler(checkUserName);

                // With no saved value, the first reference is preselected if any exist.
                if (!string.IsNullOrEmpty(selectedUser))
                {
                    _txtUserName.SetValue(selectedUser);
                }
                else if(cboUsers.ItemCount != 0)
                {
                    this.cboUsers.SelectFirst();
                }

                // A visible combo means reference mode, so the label is set to match.
                if (cboUsers.Visibility == System.Windows.Visibility.Visible)
                {
                    lblUser.Text = ActiveDirectory.Resources.UserReference;
                }
                else
                {
                    lblUser.Text = ActiveDirectory.Resources.DisableUserPage1UserName;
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
        /// Keeps the label in step when the user toggles between reference and expression.
        /// </summary>
        private void checkUserName(object sender, EventArgs e)
        {
            if (cboUsers.Visibility == System.Windows.Visibility.Visible)
            {
                lblUser.Text = ActiveDirectory.Resources.UserReference;
                return;
            }
            lblUser.Text = ActiveDirectory.Resources.DisableUserPage1UserName;
        }

        #endregion

        #region IAsyncWizardControl Members

        /// <summary>
        /// Starts the asynchronous is complete to determine if complete.
        /// </summary>
        /// <returns></returns>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }
        /// <summary>
        /// Called when container is ready to start IsComplete process.
        /// </summary>
        /// <param name="showMessages">if set to <c>true</c> [show messages].</param>
        /// <param name="onFinishedMethod">The on finished method.</param>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            
           
        }

        /// <summary>
        /// Called when the page is created, the implementation needs to call onInitializationCompleted back to tell the host application that it is ready to display
        /// </summary>
        /// <param name="onInitializationCompleted">The on initialization completed.</param>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // The page is ready as soon as it is created, so the host is notified immediately.
            onInitializationCompleted(this);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        /// <summary>
        /// Releases the references held by this page.
        /// </summary>
        public void Dispose()
        {
            // Drops both the container and the event document. Using ApplyToActivity after this
            // would fail on the null document.
            if (_wizContainer != null)
            {
                _wizContainer = null;
            }
            if (_xDocEventData != null)
            {
                _xDocEventData = null;
            }
        }

        #endregion


        #region IDragDrop Members

        // The page takes the drag itself, as the other Active Directory pages do.
        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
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
            // Enter triggers Next. This needs SetWizardContainer to have run first.
            if(e.Key == Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }
    }
}
