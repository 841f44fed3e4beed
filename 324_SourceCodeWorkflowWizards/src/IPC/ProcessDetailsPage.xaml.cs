/*
 * Lets the user choose which process the IPC event starts, set its folio and, for multiple starts,
 * a repeating node, and pick synchronous or asynchronous mode. On initialization the page sets up
 * its field text boxes, overwrites them with the event item's saved fields, and shows or hides the
 * multi-start controls. The process browser dialog turns a selection into a new field and then
 * loads that process on a thread-pool thread behind a busy indicator. Validation checks the inputs
 * and may force the design-time values dialog or a circular-reference prompt; only then is
 * everything written back to the event item. The mode radio buttons show or hide the
 * ProcessFieldMappingsPage2 page in the same wizard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Threading;

using SourceCode.Framework;
using SourceCode.Framework.Design;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.IPC;
using SourceCode.Workflow.Publishing;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.IPC.Resources;
using SourceCode.Workflow.Common.IPC;
using System.Windows.Markup;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.IPC
{
    using IPCEvent = SourceCode.Workflow.Design.IPC.IPCEvent;
    using IPCEventItem = SourceCode.Workflow.Design.IPC.IPCEventItem;
    using IPCFieldMapping = SourceCode.Workflow.Design.IPC.IPCFieldMapping;
    /// <summary>
    /// Interaction logic for ProcessDetailsPage.xaml
    /// </summary>
    public partial class ProcessDetailsPage : WizardPage
    {
        // The Process that is chosen.
        private string _process = string.Empty; 
        /// <summary>
        /// Page shown in the modal window by OpenProcessBrowser; its SelectedItem becomes the
        /// process field when OK is clicked.
        /// </summary>
        private ProcessBrowserPage _processBrowser;
        /// <summary>
        /// Recreated on every OpenDesignTimeValues call, so this holds only the most recent
        /// design-time dialog page.
        /// </summary>
        private IPCDesignTimeValuesPage _designTimeValues;        
        /// <summary>
        /// DesignTimeValues_OKClicked sets this, and each opening of the design-time dialog resets
        /// it to false. ValidateDesignTimeValues reads it right after the dialog is shown to decide
        /// whether validation can pass.
        /// </summary>
        private bool _hasOkClicked = false;

        //Open up dialogs
        IWizardPage[] pages;
        /// <summary>
        /// Both dialogs share these fields, so they always refer to whichever modal window was
        /// opened last. That is why Dispose unhooks both OK handlers.
        /// </summary>
        IModalWindow modalWindow;
       
        /// <summary>
        /// Created again for each process selection; the worker thread closes the busy indicator
        /// through the same instance.
        /// </summary>
        WizardHelper wizardHelper;
        /// <summary>
        /// Holds the field built from the browser selection, and the background load reads its
        /// design-time value. Dispose leaves it alone when it is the same object as the event
        /// item's ProcessRunTime, because the event item still refers to it.
        /// </summary>
        K2Field processField;

        /// <summary>
        /// Kept after initialization because ProcessBrowser_OKClicked also reads the loading
        /// message from it.
        /// </summary>
        private ResManager _resourceManager;
        
        public ProcessDetailsPage(IPCInternal dataObject)
            : base(dataObject)
        {
            InitializeComponent();

            PageHelpIndex = "11002";
        }

        #region Private Properties

        /// <summary>
        /// Casts DataObject on every read, so DataObject must be an IPCInternal or the access
        /// throws a NullReferenceException.
        /// </summary>
        private IPCEvent Event
        {
            get
            {
                return (DataObject as IPCInternal).Event;
            }
        }

        private IPCEventItem EventItem
        {
            get
            {
                return (DataObject as IPCInternal).EventItem;
            }
        }                

        /// <summary>
        /// Every member here dereferences this result directly, so the event's wizard definition
        /// must be an IPCWizardDefinition.
        /// </summary>
        private IPCWizardDefinition WizardDefinition
        {
            get
            {
                return Event.WizardDefinition as IPCWizardDefinition;
            }
        }
        
        #endregion

        #region Overrides

        /// <summary>
        /// The order matters. The text boxes get default empty fields first, LoadData then replaces
        /// them with the event item's saved fields, and visibility is set last from
        /// CallSingleProcess.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.Enabled = true;
            
            InitializeResources();
            InitializeK2TextBoxes();
            LoadData();
            ToggleControlVisibility();
        }

        /// <summary>
        /// Visibility is recomputed on every activation, so changes to CallSingleProcess or
        /// ProcessDesignTime made since initialization are reflected.
        /// </summary>
        protected override bool OnActivate()
        {            
            ToggleControlVisibility();
            return base.OnActivate();

        }

        /// <summary>
        /// The event item is written only when every check passes, so a failed validation leaves
        /// the previously saved values in place.
        /// </summary>
        protected override bool OnValidate()
        {
            bool result = ValidatePage();
            if (result)
            {
                SaveData();
            }
            return result;
        }

        /// <summary>
        /// The radio handlers do nothing while Wizard is null. Replaying whichever one is checked
        /// once the plugin context is set brings the mappings page visibility into line with the
        /// mode.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            CheckAsyncSettings();
        }

        private void CheckAsyncSettings()
        {
            //Check the async/sync selections to update the serialization in the process dialog.
            if (rbAsynchronous.IsChecked.Value)
                rbAsynchronous_Checked(null, null);

            if (rbSynchronous.IsChecked.Value)
                rbSynchronous_Checked(null, null);
        }

        /// <summary>
        /// Besides disposing the dialog pages and the resource manager, this unhooks the page's
        /// handlers from the last modal window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resourceManager != null)
                    _resourceManager.Dispose();

                if (_processBrowser != null)
                {
                    _processBrowser.Dispose();
                    _processBrowser = null;
                }

                if (_designTimeValues != null)
                {
                    _designTimeValues.Dispose();
                    _designTimeValues = null;
                }

                // The event item keeps its own reference to ProcessRunTime, so a field that is
                // also stored there must not be disposed here.
                if (processField != null && !object.ReferenceEquals(processField, EventItem.ProcessRunTime))
                {
                    processField.Dispose();
                }

                if (pages != null)
                {
                    foreach (IWizardPage page in pages)
                    {
                        page.Dispose();
                    }
                    pages = null;
                }

                if (modalWindow != null)
                {
                    // Either handler may be attached, depending on which dialog was opened last.
                    // Removing a delegate that was never added has no effect, so both removals are
                    // harmless.
                    modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(ProcessBrowser_OKClicked);
                    modalWindow.OKClicked -= new EventHandler<ModalWindowButtonClickEventArgs>(DesignTimeValues_OKClicked);
                }
            }
            //Null all the objects.
            _resourceManager = null;            
            processField = null;
            modalWindow = null;

            base.Dispose(disposing);
        }

        #endregion
        
        #region Event Handlers

        private void btnProcessBrowser_Click(object sender, RoutedEventArgs e)
        {
            OpenProcessBrowser();
        }

        private void hlDesignTimeValues_Click(object sender, RoutedEventArgs e)
        {
            OpenDesignTimeValues(false);
        }

        /// <summary>
        /// Process browser click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessBrowser_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {                        
            //Create a new K2Field to save the selected Process
            processField = new K2Field(EventItem);
            // The selection is stored as a single literal value part, which replaces whatever the
            // text box held before.
            processField.Parts.Add(new ValueTypePart(_processBrowser.SelectedItem));
            txtProcess.K2Field = processField;
            
            //Load the Process 
            wizardHelper = new WizardHelper();
            // Loading happens on a thread-pool thread so the busy indicator can be shown while it
            // runs.
            ThreadPool.QueueUserWorkItem(new WaitCallback(RunLongRunningProcess), new AutoResetEvent(true));

            // The message is the localized loading text, then a line break, then the selected
            // process's design-time value.
            string waitingMessage = _resourceManager.GetString("messageProcessLoading", System.Globalization.CultureInfo.CurrentCulture) + Environment.NewLine + processField.DesignTimeValue;
            // The busy indicator is shown only when the page belongs to a wizard; the worker calls
            // CloseWizardIsBusy in either case.
            if (Wizard != null)
                wizardHelper.ShowWizardIsBusy(Wizard, waitingMessage);                       
        }

        /// <summary>
        /// Runs on a worker thread. Its only result is WizardDefinition.Process, which IsValid and
        /// ValidateDesignTimeValues read later.
        /// </summary>
        private void RunLongRunningProcess(object e)
        {
            try
            {
                // If LoadProcess throws, this assignment never happens, so Process keeps whatever
                // value it had before.
                WizardDefinition.Process = WizardDefinition.LoadProcess(Event, processField.DesignTimeValue);
            }
            catch (Exception)
            {
                // A failed load leaves the process unloaded; page validation reports it later.
            }
            finally
            {
                //Sleep for 1 second - makes this process look slower and less "Process Loaded: RandomProcess"
                //message confusion.
                Thread.Sleep(1000);

                // Closing the busy indicator is the only signal that loading finished, and it runs
                // whether or not LoadProcess succeeds.
                wizardHelper.CloseWizardIsBusy();
            }
        }

        /// <summary>
        /// Design time values click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DesignTimeValues_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Only the OK button sets the flag. Closing the dialog any other way leaves it false,
            // and the validation that opened the dialog then fails.
            _hasOkClicked = true;
        }

        #endregion

        #region Initialize Controls for K2 

        private void InitializeResources()
        {
            // The resource base name must match the IPC resource set; InitializeResources applies
            // localized text to this page's controls.
            _resourceManager = new ResManager("SourceCode.Workflow.Wizards.IPC.Resources.Resource");
            _resourceManager.InitializeResources(this);
        }

        /// <summary>
        /// These default fields keep each text box non-null before LoadData runs. The repeating
        /// node keeps its default when the event item has none stored, so IsEmpty can still be
        /// checked on it during validation.
        /// </summary>
        private void InitializeK2TextBoxes()
        {
            //K2TextBox - Process
            txtProcess.AllowUserInput = true;
            txtProcess.SingleField = false;
            txtProcess.K2Field = new K2Field(Event);
            txtProcess.ContextBrowserButton = btnProcessContextBrowser;            
            txtProcess.PluginContext = Event;

            //K2TextBox - RepeatingNode
            txtRepeatingNode.AllowUserInput = false;
            txtRepeatingNode.SingleField = true;
            // The repeating node accepts only XmlFieldPart parts and no typed input.
            txtRepeatingNode.FieldPartFilter = new Type[] { typeof(XmlFieldPart)};
            txtRepeatingNode.K2Field = new K2Field(Event);
            txtRepeatingNode.ContextBrowserButton = btnRepeatingNodeContextBrowser;

            //K2TextBox - Folio
            txtFolio.AllowUserInput = true;
            txtFolio.SingleField = false;
            txtFolio.K2Field = new K2Field(Event);
            txtFolio.ContextBrowserButton = btnFolioContextBrowser;            
            txtFolio.PluginContext = Event;
        }
        #endregion

        #region Private Methods

        
        private void LoadData()
        {
            // Process and folio are replaced unconditionally. The repeating node is replaced only
            // when a stored field exists, so its empty default otherwise stays.
            txtProcess.K2Field = EventItem.ProcessRunTime;
            if (EventItem.MultiProcessRepeatingNode != null)
                txtRepeatingNode.K2Field = EventItem.MultiProcessRepeatingNode;
            txtFolio.K2Field = EventItem.Folio;

            //Synchronous or Asynchronous
            if (EventItem.Synchronous)
            {
                rbSynchronous.IsChecked = true;
                rbSynchronous_Checked(null, null);
            }
            else
            {
                rbAsynchronous.IsChecked = true;
                rbAsynchronous_Checked(null, null);
            }
        }
        
        private void SaveData()
        {
            EventItem.ProcessRunTime = txtProcess.K2Field;

            // In single-process mode the stored repeating node is left untouched rather than
            // cleared.
            if (!EventItem.CallSingleProcess)
                EventItem.MultiProcessRepeatingNode = txtRepeatingNode.K2Field;

            EventItem.Folio = txtFolio.K2Field;

            //Synchronous or Asynchronous
            if (rbSynchronous.IsChecked.Value)
            {
                EventItem.Synchronous = true;
            }
            else
            {
                EventItem.Synchronous = false;
            }
        }

        /// <summary>
        /// Collects every mapping that fails IsValid. The user is prompted only when the process's
        /// design-time value differs from _process, ignoring case, and at least one mapping is
        /// invalid. For example, "Sales\Order" and "sales\order" count as the same process.
        /// Answering Yes removes all collected mappings.
        /// </summary>
        private void ValidateFieldMappings()
        {
            List<IPCFieldMapping> invalidFieldMappings = new List<IPCFieldMapping>();
            
            foreach (IPCFieldMapping mapping in EventItem.FieldMappings)
            {
                if (!this.IsValid(mapping))
                {
                    invalidFieldMappings.Add(mapping);
                }
            }

            //If there were invalid mappings and the new Process is different from the old process, prompt user to remove these.            
            bool processChanged = !WizardDefinition.GetProcessDesignTimeValue(EventItem).ToLower().Equals(this._process.ToLower());
            if (processChanged && EventItem.FieldMappings.Count > 0 && invalidFieldMappings.Count > 0)
            {
                ModalWindowButtonTypes destWindow = ModalWindowButtonTypes.None;
                ModalWindowButtonTypes[] destButton = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No };
                destWindow = InfoPath.Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Question, String.Format(Resource.warningProcessChanged, Resource.errorInvalidFieldMappings), destButton);
                
                if (destWindow == ModalWindowButtonTypes.Yes)
                    this.RemoveInvalidMappings(invalidFieldMappings.ToArray());
            }
        }

        private bool ValidatePage()
        {
            //Don't validate the page if the page is not visible            
            if (!Visible) return true;

            // Errors from an earlier attempt are cleared first, so only errors from this run are
            // shown.
            HideErrorControls();

            bool result = true;
            bool currentResult = false;

            //Validate Process
            currentResult = ValidateProcess();
            if (!currentResult) result = false;

            //Validate RepeatingNode
            currentResult = ValidateRepeatingNode();
            if (!currentResult) result = false;

            //Validate Folio
            currentResult = ValidateFolio();
            if (!currentResult) result = false;

            //Validate the design time values
            if(result)
                result = ValidateDesignTimeValues();

            //Validate that the selected Process is not the parent Process or this will create a circular reference
            if(result)
                result = ValidateProcessWarning();
            
            return result;
        }        

        private bool ValidateProcess()
        {
            if (txtProcess.IsEmpty)
            {
                ShowK2Error(txtProcess, Resource.errorProcessEmpty);                
                return false;
            }
            return true;
        }

        private bool ValidateRepeatingNode()
        {
            if (!EventItem.CallSingleProcess && txtRepeatingNode.IsEmpty)
            {
                ShowK2Error(txtRepeatingNode, Resource.errorRepeatingNodeEmpty);
                return false;
            }
            return true;
        }

        private bool ValidateFolio()
        {
            return true;
        }

        /// <summary>
        /// Copies the process text box field into the event item ahead of SaveData, then decides
        /// whether the design-time values dialog must be completed. With no design-time value on
        /// the field and no ProcessDesignTime stored, the dialog is forced. With a value whose
        /// process does not exist, the dialog is forced unless ProcessDesignTime names a process
        /// that does exist. For example, a runtime value of "Folder\Missing" with a stored
        /// design-time process "Folder\Proc" that exists passes without a dialog.
        /// </summary>
        private bool ValidateDesignTimeValues()
        {
            //Update the values in the EventItem
            if (!txtProcess.IsEmpty)
            {
                EventItem.ProcessRunTime = txtProcess.K2Field;

                if (!txtProcess.IsEmpty)
                {

                    if (string.IsNullOrEmpty(EventItem.ProcessRunTime.DesignTimeValue))
                    {
                        if (string.IsNullOrEmpty(EventItem.ProcessDesignTime))
                        {                            
                            // A process that LoadProcess opened (not one already open) has its
                            // project file content cleared and the file closed before Process is
                            // dropped.
                            if (!WizardDefinition.ProcessIsOpen && WizardDefinition.Process != null)
                            {
                                //Needed to close the Process as the "LoadProcess" method was used to open the Process.
                                IProjectFile workingProjectFile = WizardDefinition.Process.ProjectFile;
                                workingProjectFile.Content = null;
                                workingProjectFile.Close();

                                WizardDefinition.Process = null;

                                // The flag check that follows is meaningful only if Show returns
                                // after the dialog has closed.
                                this.OpenDesignTimeValues(true);                                
                                if (!_hasOkClicked) 
                                    return false;
                            }
                            else
                            {
                                WizardDefinition.Process = null;

                                this.OpenDesignTimeValues(true);
                                if (!_hasOkClicked)
                                    return false;
                            }
                        }
                    }
                    else
                    {
                        //If they have not entered design time values for the selected Process.
                        if (!WizardDefinition.ProcessExists(Event, this.EventItem.ProcessRunTime.DesignTimeValue))
                        {
                            if (!string.IsNullOrEmpty(EventItem.ProcessDesignTime))
                            {
                                if (!WizardDefinition.ProcessExists(Event, this.EventItem.ProcessDesignTime))
                                {
                                    this.OpenDesignTimeValues(true);
                                    if (!_hasOkClicked)
                                        return false;
                                }
                            }
                            else
                            {
                                this.OpenDesignTimeValues(true);
                                if (!_hasOkClicked)
                                    return false;
                            }
                        }
                    }
                }
                else return false;
            }

            return true;
        }

        private bool ValidateProcessWarning()
        {
            // Builds "ServerFolderPath\Name" for the process that contains this event; a folder
            // "Sales" and a name "Order" give "Sales\Order". The comparison is exact and
            // case-sensitive.
            bool parentProcess = WizardDefinition.GetProcessDesignTimeValue(EventItem).Equals(String.Format(@"{0}\{1}", Event.Activity.Process.ServerFolderPath, Event.Activity.Process.Name));
            if (parentProcess)
            {
                ModalWindowButtonTypes destWindow = ModalWindowButtonTypes.None;
                ModalWindowButtonTypes[] destButton = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No };
                destWindow = InfoPath.Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.warningProcessCircularReference, destButton);
                // Any answer other than Yes fails validation, so the user must confirm explicitly
                // before a process can start itself.
                if (destWindow != ModalWindowButtonTypes.Yes)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each HideK2Error call is wrapped separately, so an exception from one text box does not
        /// stop the others from being cleared. The exceptions are discarded.
        /// </summary>
        private void HideErrorControls()
        {
            try
            {
                HideK2Error(txtProcess);
            }
            catch { }
            try
            {
                HideK2Error(txtRepeatingNode);
            }
            catch { }
            try
            {
                HideK2Error(txtFolio);
            }
            catch { }
        }

        private void OpenProcessBrowser()
        {
            //Create the page which will act like a modal window            
            List<IPCProcessInfo> processes = WizardDefinition.LoadProcesses(Event);
            _processBrowser = new ProcessBrowserPage(DataObject as IPCInternal, processes.ToArray(), GetProcessDTV());

            // The page's Width and Height must be finite and fit in Int16; otherwise
            // Convert.ToInt16 throws an OverflowException. Fractional sizes are rounded.
            System.Drawing.Size size = new System.Drawing.Size(Convert.ToInt16(_processBrowser.Width), Convert.ToInt16(_processBrowser.Height));
            // This replaces any previous dialog's pages and window references; Dispose later
            // disposes only whichever pages array is current.
            pages = new IWizardPage[] { _processBrowser };
            modalWindow = Wizard.Host.ShowModalWindow(pages, size, false);

            // The handler is attached to the new window object that ShowModalWindow just returned.
            modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(ProcessBrowser_OKClicked);

            modalWindow.SetTitle(Resource.dialogProcessBrowser);
            modalWindow.ShowButton(ModalWindowButtonTypes.Ok);
            modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
            modalWindow.Show();
        }

        /// <summary>
        /// mustValidatePage is true when validation forces the dialog and false when the hyperlink
        /// opens it. The flag reset comes first, so only an OK in this dialog counts.
        /// </summary>
        private void OpenDesignTimeValues(bool mustValidatePage)
        {
            _hasOkClicked = false;
            _designTimeValues = new IPCDesignTimeValuesPage(DataObject as IPCInternal, Wizard.Host);
            _designTimeValues.MustValidatePage = mustValidatePage;

            System.Drawing.Size size = new System.Drawing.Size(Convert.ToInt16(_designTimeValues.Width), Convert.ToInt16(_designTimeValues.Height));
            pages = new IWizardPage[] { _designTimeValues };
            modalWindow = Wizard.Host.ShowModalWindow(pages, size, false);
            // The process text box on the dialog page is given the dialog's underlying Window as
            // its parent. The cast requires AvalonWindowObject to be a WPF Window.
            _designTimeValues.txtProcess.ParentWindow = (Window)modalWindow.AvalonWindowObject;
            
            modalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(DesignTimeValues_OKClicked);

            modalWindow.SetTitle(Resource.dialogDesignTimeValues);
            modalWindow.ShowButton(ModalWindowButtonTypes.Ok);
            modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
            modalWindow.Show();
        }

        private string GetProcessDTV()
        {
            // Reads the field currently in the text box, which is either the loaded field, the
            // default empty field, or the last browser selection.
            return txtProcess.K2Field.DesignTimeValue;
        }

        private void ToggleControlVisibility()
        {
            if (EventItem.CallSingleProcess)
            {
                HideMultipleStartControls();
            }
            else
            {
                ShowMultipleStartControls();
            }

            // The design-time values hint is shown only once a design-time process has been stored
            // on the event item.
            if (string.IsNullOrEmpty(EventItem.ProcessDesignTime))
            {
                txbDesignTimeValues.Visibility = Visibility.Collapsed;
            }
            else
            {
                txbDesignTimeValues.Visibility = Visibility.Visible;
            }
        }

        private void ShowMultipleStartControls()
        {
            // Spacer rows of 8 and 6 units separate the multi-start controls;
            // HideMultipleStartControls sets them to 0 so no gap is left.
            rowSpace1.Height = new GridLength(8);
            rowSpace2.Height = new GridLength(6);
            txbMultiProcessTitle.Visibility = Visibility.Visible;
            lblRepeatingNode.Visibility = Visibility.Visible;
            txtRepeatingNode.Visibility = Visibility.Visible;
            btnRepeatingNodeContextBrowser.Visibility = Visibility.Visible;
        }

        private void HideMultipleStartControls()
        {
            rowSpace1.Height = new GridLength(0);
            rowSpace2.Height = new GridLength(0);
            txbMultiProcessTitle.Visibility = Visibility.Collapsed;
            lblRepeatingNode.Visibility = Visibility.Collapsed;
            txtRepeatingNode.Visibility = Visibility.Collapsed;
            btnRepeatingNodeContextBrowser.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Only In and InOut mappings check their source. Such a mapping fails when its destination
        /// value is not a plain value part and the source field does not exist, while Out mappings
        /// skip this step. Every mapping must also have its destination field in the loaded process
        /// (checked only when a process is loaded) and pass the field type and data type checks.
        /// </summary>
        internal bool IsValid(IPCFieldMapping mapping)
        {
            switch (mapping.DataDirection)
            {
                case DataDirections.In:
                case DataDirections.InOut:
                    SharePointValidation sharePointValidation = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(Event);
                    if (!sharePointValidation.IsValueTypePartField(mapping.DestinationFieldValue) && !WizardDefinition.SourceFieldExists(Event, mapping))
                    {
                        return false;
                    }
                    sharePointValidation = null;
                    break;
            }

            if (WizardDefinition.Process != null && !WizardDefinition.DestinationFieldExists(WizardDefinition.Process, mapping))
                return false;

            if (!mapping.IsValidFieldType())
                return false;

            if (!mapping.IsValidDataType())
                return false;

            return true;
        }

        internal void RemoveInvalidMappings(IPCFieldMapping[] mappings)
        {
            // Each given mapping is removed from the event item's live collection. Callers must
            // pass a separate array, not the collection itself, to avoid changing it during
            // enumeration.
            foreach(IPCFieldMapping mapping in mappings)
                EventItem.FieldMappings.Remove(mapping);            
        }        

        #endregion

        #region Synchronous/Asynchronous

        /// <summary>
        /// Shows the first ProcessFieldMappingsPage2 in the wizard; break stops after that first
        /// match. Nothing happens when the page is not attached to a wizard.
        /// </summary>
        private void rbSynchronous_Checked(object sender, RoutedEventArgs e)
        {
            if(this.Wizard != null)
                foreach (WizardPage page in Wizard.Pages)
                {
                    if ((page is ProcessFieldMappingsPage2))
                    {
                        page.Visible = true;
                        break;
                    }
                }
        }

        /// <summary>
        /// Hides the same mappings page that the synchronous handler shows, so asynchronous mode
        /// skips that step of the wizard.
        /// </summary>
        private void rbAsynchronous_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Wizard != null)
                foreach (WizardPage page in Wizard.Pages)
                {
                    if ((page is ProcessFieldMappingsPage2))
                    {
                        page.Visible = false;
                        break;
                    }
                }
        }

        #endregion

        
    }
}
