using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.Designer.Events.ActiveDirectory.CreateGroup
{
    public partial class Page2 : UserControl, IWizardControl, IEventWizardControl, IDisposable, IDragDrop
    {
        private string activityName = string.Empty;
        private string smoConnectionString = string.Empty;
        private bool _isComplete;
        private WizardContainer _wizContainer;
        public bool IsBack;
        private bool windowClosed;
        private Page1 _page1;
        private bool _isDisposed = false;
        /// <summary>
        /// Constructor
        /// </summary>
        public Page2()
        {
            InitializeComponent();
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get
            {
                return true;
            }
        }



        /// <summary>
        /// Return whether we can exit the wizard
        /// </summary>
        /// <param name="showMessages"></param>
        /// <returns></returns>
        public bool IsComplete(bool showMessages)
        {
            return _isComplete;
        }

        /// <summary>
        /// Applies the configuration to the activity
        /// </summary>
        /// <param name="activity"></param>
        public void ApplyToActivity(Activity activity)
        {
            if (!(txtManageBy.IsEmpty()))
                _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagedBy").Element("Value").Value = this.txtManageBy.GetXml();
            else
                _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagedBy").Element("Value").Value = string.Empty;

            // The flag is saved as lowercase "true" or "false", which Initialize compares
            // case-insensitively. IsChecked.Value throws if the check box is ever left
            // indeterminate, so only set it to true or false.
            _page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagerCanUpdateMembershipList").Element("Value").Value = chkManagerCanUpdate.IsChecked.Value.ToString().ToLower();
            // The edits above change the XElements in _page1._propertyList, which belong to
            // _page1._xDocEventData, so serializing that document carries them into the activity.
            activity.WizardEventXml = _page1._xDocEventData.ToString();
        }


        /// <summary>
        /// Sets the wizard container to which the pages and dialogs are added.
        /// It is stored as a member variable for use later from within the control.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            this._wizContainer = wizardContainer;
            // Resets the user search defaults for this page, then applies the deployment
            // destination's search options from the main application.
            this._wizContainer.SetUserSearchDefaults(false, false, false, false);
            this._wizContainer.SetUserSearchOptions(MainApplication.MainApplicationControl.DeployDestinationSearchOptions);
        }

        /// <summary>
        /// Wizard container calls this when page is being activated.  Required from IWizardControl
        /// </summary>
        public void OnActivated()
        {
            this.txtManageBy.SetFocus();
        }

        /// <summary>
        /// Wizard container calls this when page is being deactivated.  Required from IWizardControl
        /// </summary>
        public new void OnDeactivated()
        {
        }

        /// <summary>
        /// Required from IWizardControl
        /// </summary>
        public string PageTitle
        {
            get { return ActiveDirectory.Resources.CreateGroupPage2Header; }
        }

        /// <summary>
        /// Required from IWizardControl.  Title at the top of the page.
        /// </summary>
        public string PageHeading
        {
            get { return activityName; }
        }

        /// <summary>
        /// This is the window height that the control requires, excluding the chrome on the window.
        /// </summary>
        public double RequiredHeight
        {
            // Matches the Height set in Page2.xaml.
            get { return 165; }
        }

        /// <summary>
        /// This is the window width that the control requires, excluding the chrome on the window.
        /// </summary>
        public double RequiredWidth
        {
            // Matches the Width set in Page2.xaml.
            get { return 566; }
        }

        /// <summary>
        /// Does this wizard require the context browser.
        /// </summary>
        public bool RequiresContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Does this page require the icon props.
        /// </summary>
        public bool RequiresIcon
        {
            get { return true; }
        }

        /// <summary>
        /// Does this page require the top right user search
        /// </summary>
        public bool RequiresUsersSearch
        {
            get { return true; }
        }

        /// <summary>
        /// Happens when the user hits Next.
        /// </summary>
        /// <returns></returns>
        public bool BeforeNext()
        {
            return true;
        }

        /// <summary>
        /// Happens when the user hits back.
        /// </summary>
        /// <returns></returns>
        public bool BeforeBack()
        {
            return true;
        }

        /// <summary>
        /// Not implemented on wizards
        /// </summary>
        /// <returns></returns>
        public bool ForceAllowNextButton()
        {
            return false;
        }

        /// <summary>
        /// Not implemented on wizards
        /// </summary>
        /// <returns></returns>
        public bool ForceAllowBackButton()
        {
            return false;
        }

        /// <summary>
        /// Try to Finish wizard.  When the user hits Finish,
        /// it checks this first to give you the opportunity to finish the page prior to completion.
        /// </summary>
        /// <returns></returns>
        public bool TryFinish()
        {
            return true;
        }

        /// <summary>
        /// Not implemented on wizards.
        /// </summary>
        public System.Windows.Point Location
        {
            get { return new System.Windows.Point(); }
            set { }
        }

        /// <summary>
        /// On Close Wizard
        /// </summary>
        public void OnClose()
        {
            this.windowClosed = true;
        }

        /// <summary>
        /// Return true if using in the silverlight wizard panel.  If this is the case,
        /// you need to override the ContextBrowserType property
        /// </summary>
        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        /// <summary>
        /// Return the context browser type.  Override only if ContextBrowserUsesSilverlightDragDrop is true
        /// </summary>
        public string ContextBrowserType
        {
            get { return "Wizards"; }
        }

        /// <summary>
        /// Return the heading for the context browser
        /// </summary>
        public string ContextBrowserHeading
        {
            get { return ""; }
        }

        /// <summary>
        /// Not implemented on wizards.
        /// </summary>
        public void SetDragPanel(Panel panel)
        {
            
        }

        /// <summary>
        /// Return true if the data fields should be shown in the context browser
        /// </summary>
        public bool ShowDataFieldsInContextBrowser
        {
            get { return true; }
        }

        /// <summary>
        /// Not implemented on wizards.  Always keep as false.
        /// </summary>
        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                // Assigning to value only changes the local parameter, so the property always
                // reads false.
                value = false;
            }
        }

        /// <summary>
        /// Not Implemented on Wizards.
        /// </summary>
        /// <param name="newSize"></param>
        public void OnPageSizeMaximized(System.Windows.Size newSize)
        {
        }

        /// <summary>
        /// Not Implemented on Wizards.  Always keep empty
        /// </summary>
        public void OnPageSizeRestored()
        {
        }

        /// <summary>
        /// Return help id if your page has help, -1 if not.
        /// </summary>
        public int HelpId
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// The host calls this method passing the pages of the wizard.  The first page is kept
        /// so that this page can share its event data.
        /// </summary>
        /// <param name="eventWizardPages"></param>
        public void SetPages(List<Sourcecode.WebDesigner.Designer.MVC.IWizardControl> eventWizardPages)
        {
            // The first page is cast to Page1 and throws if the host passes pages in another
            // order. This page reads and writes Page1's event document and property list instead
            // of keeping its own copy.
            _page1 = (Page1)eventWizardPages[0];
        }

        /// <summary>
        /// Initialize the page
        /// </summary>
        /// <param name="process">The process selected in the plugin</param>
        /// <param name="activity"></param>
        public void Initialize(Process process, Activity activity)
        {
            XDocument _configurationDocument = null;

            this.txtManageBy.EnableSimpleExpressions();

            this.lblHeader.Text = ActiveDirectory.Resources.CreateGroupPage2HelperText;
            this.lblManageBy.Text =  ActiveDirectory.Resources.CreateGroupPage2ManageBy;
            this.txtManageBy.ExpressionType = "System.String";
            this.txtManageBy.EnableExtendedStringDragDrop();
            
            try
            {
                activityName = activity.DisplayName;
                _configurationDocument = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
                // Single throws unless exactly one Name child of a Property element has the value
                // "SmartObjectServer"; the Value beside it is the connection string. The catch
                // below turns that failure into a message, and the page then stays incomplete.
                this.smoConnectionString = _configurationDocument.Root.Elements("Property").Elements().Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
                // This page parses the event data into Page1's fields, so SetPages must run before
                // Initialize or _page1 is null here. Both pages then share one document, which
                // ApplyToActivity relies on.
                this._page1._xDocEventData = XDocument.Parse(activity.WizardEventXml);
                // The query is lazy and reruns on each Single call, but it reads the same parsed
                // document, so changes made through one element show up in later lookups.
                this._page1._propertyList = (from _prop in this._page1._xDocEventData.Root.Element("EventItemProperties").Elements() select _prop);

                // Each setting is found by its Name child; a missing or repeated name makes Single
                // throw and leaves the page incomplete.
                var managedBy = this._page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagedBy").Element("Value").Value;
                var managerCanUpdateList = this._page1._propertyList.Single(tmp => tmp.Element("Name").Value == "ManagerCanUpdateMembershipList").Element("Value").Value;

                
                // An empty or missing flag leaves the check box in its default state. Any text
                // other than "true", in any case, clears it.
                if (!string.IsNullOrEmpty(managerCanUpdateList))
                {
                    if (managerCanUpdateList.ToLower() == "true")
                     chkManagerCanUpdate.IsChecked = true;
                    else
                     chkManagerCanUpdate.IsChecked = false;
                }

                // A manager value must be an XML fragment, as written by GetXml in
                // ApplyToActivity; plain text makes XElement.Parse throw and falls through to the
                // catch.
                if (!string.IsNullOrEmpty(managedBy))
                {
                    XElement xManagedBy = XElement.Parse(managedBy);
                    this.txtManageBy.SetValue(xManagedBy);
                }


                // Set only when every step above succeeded, so IsComplete stays false after any
                // parse or lookup failure.
                this._isComplete = true;

                // Refreshes Next and Finish now that IsComplete reports true.
                _wizContainer.ResetButtonStates();
            }
            catch (Exception ex)
            {
                // Initialize can still be running when the wizard closes; OnClose sets this flag
                // so no error box appears over a closed window.
                if (!windowClosed)
                    MainPage.ShowMessage(ex.Message, false);
            }
        }

        /// <summary>
        /// Not implemented on wizards.
        /// </summary>
        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        /// <summary>
        /// Not implmented on wizards.
        /// </summary>
        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
        }

        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            // The page is ready once constructed and reports it at once; loading happens later in
            // Initialize.
            onInitializationCompleted(this);
        }

        /// <summary>
        /// Return true if disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return this._isDisposed; }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public new void Dispose()
        {
            if (this._wizContainer != null)
            {
                this._wizContainer = null;
            }

            if (this._page1 != null)
            {
                // This page disposes Page1 too, so Page1 must not be used after this page is
                // disposed.
                this._page1.Dispose();
                this._page1 = null;
            }

            this.txtManageBy.Dispose();
            // Clearing the grid removes the child controls after the expression builder has been
            // disposed.
            this.grdFields.Children.Clear();

            this._isDisposed = true;
        }

        #region IDragDrop Members
        /// <summary>
        /// Called when the context menu leaves the UserControl
        /// </summary>
        /// <param name="dragdata">Data that is being dragged</param>
        /// <param name="e">Mouse args</param>
        public void OnDragLeave(object dragdata, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Called when the content menu is over the host.
        /// </summary>
        /// <param name="dragData">Data that is being dragged</param>
        /// <param name="e">MouseEventArgs</param>
        /// <returns>IDragDrop</returns>
        public IDragDrop OnDragOver(object dragData, System.Windows.Input.MouseEventArgs e)
        {
            IDragDrop iddOver = null;
            System.Windows.Point _curPosExp = e.GetPosition(txtManageBy);
            // Drags are forwarded only while the pointer is inside the expression builder's
            // bounds. For a 400 by 24 builder, X must be in (0, 400) and Y in (0, 24]. Elsewhere
            // null is returned, so the page accepts no drop.
            if ((_curPosExp.X > 0) && (_curPosExp.X < txtManageBy.ActualWidth) && (_curPosExp.Y > 0) && (_curPosExp.Y <= txtManageBy.ActualHeight))
            {
                iddOver = txtManageBy.OnDragOver(dragData, e);
            }
            return iddOver;
        }

        /// <summary>
        /// Called when the context menu element is dropped onto the UserControl
        /// </summary>
        /// <param name="dragData">Data that is being dragged (IDraggable)</param>
        /// <param name="e"></param>
        public void OnDrop(object dragData, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void txtManageBy_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {               
                // Enter in the manager field moves the wizard forward, the same as pressing Next.
                this._wizContainer.InvokeNext();
            }
        }
        #endregion
    }
}
