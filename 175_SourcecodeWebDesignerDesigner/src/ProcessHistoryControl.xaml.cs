/*
 * Wizard page that lists the saved versions of one process and lets the user pick one. The
 * constructor starts an asynchronous request for the history list. Its reply fills the stack of
 * rows with the last listed entry on top, marks that row as current, and then releases any host
 * waiting in NotifyHostWhenInitialized. Rows report clicks through SelectProcessVersion and double
 * clicks through InvokeLoad, which finishes the wizard, and SelectedHistoryId exposes the choice.
 * Most IWizardControl members return fixed answers or do nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ProcessHistoryControl : UserControl, IDisposable, IWizardControl
    {
        private int _processId;
        private bool _isDisposed = false;
        private WizardContainer _wizardContainer;
        /// <summary>
        /// Host callback waiting for the history to load; it is invoked at most once and then
        /// cleared.
        /// </summary>
        private WizardContainer.PageInitializationCompleted _onInitializationCompleted = null;
        private string _pageTitle = string.Empty;
        /// <summary>
        /// A value of -1 means no version has been chosen yet, and IsComplete relies on it.
        /// </summary>
        private int _selectedHistoryId = -1;
        private bool _selectedItemIsCurrent = false;
        /// <summary>
        /// Set once the reply has been handled, so NotifyHostWhenInitialized can answer at once.
        /// </summary>
        private bool _historyLoaded = false;

        public ProcessHistoryControl(string processName, int processId)
        {
            _processId = processId;
            InitializeComponent();

            VersionHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessHistory_Version;
            DateHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessHistory_Date;
            UserHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessHistory_SavedBy;
            MessageHeading.Text = Sourcecode.WebDesigner.Designer.Resources.ProcessHistory_Message;
            // The page title is the process name in brackets, for example "(Invoice)".
            _pageTitle = "(" + processName + ")";

            try
            {
                var client = Page.GetFrameworkInteropSoapClient();
                client.GetProcessXMLHistoryListCompleted += new EventHandler<FrameworkInterop.GetProcessXMLHistoryListCompletedEventArgs>(c_GetProcessXMLHistoryListCompleted);
                // The request starts in the constructor, before SetWizardContainer, so the
                // container may still be null when the reply arrives.
                client.GetProcessXMLHistoryListAsync(_processId, MainApplication.MainApplicationControl.QueryString, MainApplication.MainApplicationControl.InputData);
            }
            catch (Exception e)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Message, false);
                // A failure to start the call is passed to the reply handler with the exception as
                // its error. The message therefore appears a second time there, and the loaded
                // flag is not set.
                c_GetProcessXMLHistoryListCompleted(null, new FrameworkInterop.GetProcessXMLHistoryListCompletedEventArgs(new Object[] { "<Error>" + e.Message + "</Error>" }, e, false, null));
            }
        }

        private void c_GetProcessXMLHistoryListCompleted(object sender, FrameworkInterop.GetProcessXMLHistoryListCompletedEventArgs e)
        {
            // Replies that arrive after Dispose are dropped.
            if (_isDisposed)
                return;

            // The container's loading indicator is hidden whatever the outcome.
            if (_wizardContainer != null)
                _wizardContainer.HideLoading();

            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message, false);
                // Returning here skips setting _historyLoaded, so a waiting host callback is not
                // invoked after a transport error.
                return;
            }

            // An empty result, like an error document, still counts as loaded with no rows.
            if (!string.IsNullOrEmpty(e.Result))
            {
                XDocument x = XDocument.Parse(e.Result);
                if (x.Root.Name == "error" || x.Root.Name == "Error")
                {
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToLoadProcesses + "\r\r" + Page.GetErrorMessage(x), false);
                }
                else
                {
                    ProcessHistoryListItemControl processListItemControl = null;

                    // Only child elements named Process become rows. Each needs HistoryId,
                    // SaveDate and UserName children, and a missing child or a non-numeric
                    // HistoryId throws here.
                    foreach (XElement element in x.Root.Elements().Where(tmp => tmp.Name == "Process"))
                    {
                        processListItemControl = new ProcessHistoryListItemControl(this, int.Parse(element.Element("HistoryId").Value), element.Element("SaveDate").Value, element.Element("UserName").Value);
                        // Inserting at index 0 reverses the document order, so ids 1, 2, 3 show as
                        // 3, 2, 1.
                        ProcessesStack.Children.Insert(0, processListItemControl);
                    }

                    // The variable holds the row for the last Process element, which is now the
                    // top row, and only that row is flagged current. With no rows, nothing is
                    // flagged.
                    if (processListItemControl != null)
                        processListItemControl.FlagAsCurrent();
                }
            }

            _historyLoaded = true;

            if (_onInitializationCompleted != null)
            {
                _onInitializationCompleted(this);
                // Cleared after the call so the host is notified at most once.
                _onInitializationCompleted = null;
            }
        }

        #region IWizardControl Members

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
        {
            //No implementation
        }

        /// <summary>
        /// The page is complete once any version has been selected. With showMessages set, a
        /// missing choice is also reported to the user.
        /// </summary>
        public bool IsComplete(bool showMessages)
        {
            if (showMessages)
            {
                if (_selectedHistoryId == -1)
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.ProcessHistory_NoVersionSelected, false);
            }
            return (_selectedHistoryId > -1);
        }

        public void ApplyToActivity(Activity activity)
        {
            //No implementation
        }

        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Drops the host references so that any late reply does nothing.
        /// </summary>
        public void Dispose()
        {
            _isDisposed = true;
            _wizardContainer = null;
            _onInitializationCompleted = null;
        }

        public void OnActivated()
        {
            //No implementation
        }

        public void OnDeactivated()
        {
            //No implementation
        }

        public string PageTitle
        {
            get { return _pageTitle; }
        }

        public string PageHeading
        {
            get { return Sourcecode.WebDesigner.Designer.Resources.ProcessHistory_Heading; }
        }

        public double RequiredHeight
        {
            // The size asked of the host is the control's own Height minus 4 and its Width plus
            // 12.
            get { return this.Height - 4; }
        }

        public double RequiredWidth
        {
            get { return this.Width + 12; }
        }

        public bool RequiresContextBrowser
        {
            get { return false; }
        }

        public bool RequiresIcon
        {
            get { return false; }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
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
            return true;
        }

        public Point Location
        {
            get
            {
                return new Point();
            }
            set
            {
                //No implementation
            }
        }

        public void OnClose()
        {
            //No implementation
        }

        public bool ContextBrowserUsesSilverlightDragDrop
        {
            get { return true; }
        }

        public string ContextBrowserType
        {
            get { return string.Empty; }
        }

        public string ContextBrowserHeading
        {
            get { return string.Empty; }
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public void SetDragPanel(Panel panel)
        {
            //No implementation
        }

        public bool IsMinMaxButtonEnabled
        {
            get
            {
                return false;
            }
            set
            {
                //No implementation
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {
            //No implementation
        }

        public void OnPageSizeRestored()
        {
            //No implementation
        }

        public int HelpId
        {
            get { return 10207; }
        }

        /// <summary>
        /// If the list is already loaded, the callback runs at once. Otherwise it is kept and run
        /// by the reply handler, and a later call replaces an earlier pending one.
        /// </summary>
        public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
        {
            if (_historyLoaded)
                onInitializationCompleted(this);
            else
                _onInitializationCompleted = onInitializationCompleted;
        }

        #endregion

        public int SelectedHistoryId
        {
            get { return _selectedHistoryId; }
        }

        /// <summary>
        /// Records the clicked row's id and current flag, then shows the selection rectangle on
        /// that row alone. Every child of ProcessesStack must be a list item, or the cast in the
        /// loop throws.
        /// </summary>
        internal void SelectProcessVersion(ProcessHistoryListItemControl processHistoryListItemControl)
        {
            _selectedHistoryId = processHistoryListItemControl.HistoryId;
            _selectedItemIsCurrent = processHistoryListItemControl.IsCurrent;
            foreach (ProcessHistoryListItemControl item in ProcessesStack.Children)
            {
                if (item == processHistoryListItemControl)
                    item.IsSelected = true;
                else
                    item.IsSelected = false;
            }
        }

        internal bool SelectedItemIsCurrent
        {
            get
            {
                return _selectedItemIsCurrent;
            }
        }

        /// <summary>
        /// The row argument is not used, because the same click has already made the selection. The
        /// wizard container must have been set before this runs.
        /// </summary>
        internal void InvokeLoad(ProcessHistoryListItemControl processHistoryListItemControl)
        {
            _wizardContainer.InvokeFinish();
        }
    }
}
