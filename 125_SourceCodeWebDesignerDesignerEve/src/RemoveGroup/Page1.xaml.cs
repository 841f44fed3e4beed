using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SourceCode.WebDesigner.Designer;
using System.Xml.Linq;
using System.Text;
using System.Windows.Input;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Diagnostics;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.DragDrop;
namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.RemoveGroup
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
        SourceCode.WebDesigner.Designer.Events.Controls.ExpressionBuilderComboBoxHelper _txtGroupName;
        public IEnumerable<XElement> _propertyList = null;
        public XDocument _xDocEventData = null;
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
        /// Writes the choice into the parsed event XML and then serializes it back into the
        /// activity. A typed name is kept only while the combo is hidden, that is, in expression
        /// mode. Otherwise the step is saved as a reference to the selected combo item and
        /// GroupName is cleared. Each Single lookup throws unless the property list holds exactly
        /// one entry with that name.
        /// </summary>
        public void ApplyToActivity(Activity activity)
        {
            //We'll store the informaiton within the activities wizard xml text
             

            if( (!_txtGroupName.IsEmpty())  && cboGroups.Visibility != System.Windows.Visibility.Visible ){
            (_propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName")).Element("Value").Value = _txtGroupName.GetValue();
            (_propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference")).Element("Value").Value = "false";
            (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value = "";
            
            }
            else
            {
              (_propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName")).Element("Value").Value = string.Empty;
              (_propertyList.Single(tmp => tmp.Element("Name").Value == "UseItemReference")).Element("Value").Value = "true";
              (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value = cboGroups.SelectedItemText;
            }
            
            // The edits above only change the in-memory XDocument, so they reach the activity only
            // through this assignment.
            activity.WizardEventXml = _xDocEventData.ToString(); 
         
            
        }
      
        /// <summary>
        /// Sets the wizard container.
        /// </summary>
        /// <param name="wizardContainer">The wizard container.</param>
        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
             _wizContainer = wizardContainer;
            // The search defaults and options must be applied as soon as the container is known,
            // because the page requires user search.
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
                return ActiveDirectory.Resources.RemoveGroupHeader;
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
            StringBuilder sbErrors = new StringBuilder();
            if (_txtGroupName.IsEmpty())
            {
                // The label resource contains a colon. It is stripped so that the required-field
                // message reads as a plain field name inside the "{0}" slot.
                sbErrors.Append(ActiveDirectory.Resources.RequiredField.Replace("{0}", ActiveDirectory.Resources.RemoveGroupGroupName.Replace(":", "")) + Environment.NewLine);
            }
 
            if (sbErrors.Length > 0)
            {
                // Once the window has closed, errors are no longer shown, but finishing is still
                // refused.
                if (!windowClosed)
                {
                    Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(sbErrors.ToString(), false);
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
                // Assigning to value has no effect, so the min/max button stays disabled whatever
                // a caller sets.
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

            // The schema document is read only to find the SmartObjectServer property value. Any
            // failure while parsing or looking up properties is caught below and shown as a
            // message.
            XDocument _xDocSchema = null;
            lblHeader.Text = ActiveDirectory.Resources.RemoveGroupHelperText;
            lblGroup.Text = ActiveDirectory.Resources.RemoveGroupGroupName;
            try
            {
                activityName = (activity.DisplayName);

                _xDocSchema = XDocument.Parse(Sourcecode.WebDesigner.Designer.MainApplication.MainApplicationControl.InputData);
                _xDocEventData = System.Xml.Linq.XDocument.Parse(activity.WizardEventXml);

                // This is a deferred LINQ query. Every later Single call re-enumerates the current
                // children of EventItemProperties.
                _propertyList = from _prop in _xDocEventData.Root.Element("EventItemProperties").Elements() select _prop;

                // This throws unless the input data has exactly one Name element equal to
                // SmartObjectServer.
                smoConnectionString = (from tmp in _xDocSchema.Root.Elements("Property").Elements() where tmp.Name == "Name" && tmp.Value == "SmartObjectServer" select tmp).Single().Parent.Element("Value").Value;

                General gen = new General();

                // Groups created earlier on the incoming path are offered as references, excluding
                // any that an earlier step of this kind already removed. For example, created {A,
                // B} and removed {B} leaves only A.
                List<string> refList = gen.GetReferrences(activity.FromLines, activity.Level, "CreateADGroup");
                List<string> refListRemove = gen.GetReferrences(activity.FromLines, activity.Level, "RemoveADGroup");
                string selectedUser = string.Empty;
                // A saved reference name takes precedence over a saved literal group name when the
                // page reopens.
                if ((_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value.Length > 0)
                {
                    selectedUser = (_propertyList.Single(tmp => tmp.Element("Name").Value == "ItemReferenceName")).Element("Value").Value;
                }
                else
                {
                    selectedUser = (_propertyList.Single(tmp => tmp.Element("Name").Value == "GroupName")).Element("Value").Value;
                }



                foreach (string refItem in refList)
                {
                    if (!refListRemove.Contains(refItem))
                    {
                        cboGroups.AddItem(refItem, refItem);
                    }
                }

               
                // The helper must be created after the combo is filled, so it switches between the
                // combo and an expression field holding the saved value.
                _txtGroupName = new SourceCode.WebDesigner.Designer.Events.Controls.ExpressionBuilderComboBoxHelper(cboGroups, grdFields);
                _txtGroupName.ToggleClicked += new System.EventHandler(checkGroupName);

                // With nothing saved, the first available reference is preselected. An empty list
                // leaves the selection empty.
                if (!string.IsNullOrEmpty(selectedUser))
                {
                    _txtGroupName.SetValue(selectedUser);
                }
                else if(cboGroups.ItemCount != 0)
                {
                    this.cboGroups.SelectFirst();
                }

                // The label follows the mode the helper chose. A visible combo means reference
                // mode.
                if (cboGroups.Visibility == System.Windows.Visibility.Visible)
                {
                    lblGroup.Text = ActiveDirectory.Resources.GroupReference;
                }
                else
                {
                    lblGroup.Text = ActiveDirectory.Resources.GroupName;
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
        /// Keeps the label in step with the combo-versus-expression toggle.
        /// </summary>
        private void checkGroupName(object sender, EventArgs e)
        {
            if (cboGroups.Visibility == System.Windows.Visibility.Visible)
            {
                lblGroup.Text = ActiveDirectory.Resources.GroupReference;
                return;
            }
            lblGroup.Text = ActiveDirectory.Resources.GroupName;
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
            // Initialization is synchronous, so the host is told straight away that the page is
            // ready.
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
            // Only the container reference is released here. The event XML stays held by the page.
            if (this._wizContainer != null)
            {
                _wizContainer = null;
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
            // Enter moves the wizard on. Until SetWizardContainer has run, the container is null.
            if(e.Key == Key.Enter)
            {
                _wizContainer.InvokeNext();
            }
        }

       
    }
}
