/*
 * Shows a two-choice action list on a wizard page, one choice to call a single process and one to
 * call several, and maps it onto the CallSingleProcess flag of the shared IPC event item.
 * OnInitialized builds the selector and both items in code and then loads the flag into their
 * selection. OnValidate writes the selection back, and double-clicking either item moves the
 * wizard to the next page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.Wizards.IPC.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Dialogs;
using SourceCode.Workflow.Design.IPC;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Management;

namespace SourceCode.Workflow.Wizards.IPC
{
    using Resource = SourceCode.Workflow.Wizards.IPC.Resources.Resource;
    public partial class ActionPage : WizardPage
    {
        #region Members
        /// <summary>
        /// Created in code by InitializeActionSelector rather than declared in markup, so it stays
        /// null until OnInitialized runs.
        /// </summary>
        private SourceCode.Workflow.WizardFramework.Controls.K2ActionSelector ctrlActions;
        private SourceCode.Workflow.WizardFramework.Controls.K2ActionItem actSingleProcess;
        private SourceCode.Workflow.WizardFramework.Controls.K2ActionItem actMultiProcess;
        #endregion Members

        #region Constructors
        public ActionPage(IPCInternal dataObject)
            : base(dataObject)
        {
            this.InitializeComponent();
            this.PageHelpIndex = "11004";
        }
        #endregion Constructors

        #region Properties
        private IPCEvent Event
        {
            get { return (base.DataObject as IPCInternal).Event; }
        }

        private IPCEventItem EventItem
        {
            get { return (base.DataObject as IPCInternal).EventItem; }
        }
        #endregion Properties

        #region Event Handlers
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The selector must be built before LoadData, because LoadData sets IsSelected on the
            // two items that InitializeActionSelector creates.
            InitializeActionSelector();
            LoadData();
        }

        protected override bool OnValidate()
        {
            // ValidatePage always returns true here, so every validation of this page also saves
            // the selection.
            bool pageIsValid = this.ValidatePage();

            if (pageIsValid) {
                SaveData();
            }

            return pageIsValid;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (ctrlActions != null) {
                    // Each item is disposed and its field set to null, so a second Dispose call
                    // skips it.
                    ctrlActions.Dispose();
                    ctrlActions = null;
                }

                if (actSingleProcess != null) {
                    actSingleProcess.Dispose();
                    actSingleProcess = null;
                }

                if (actMultiProcess != null) {
                    actMultiProcess.Dispose();
                    actMultiProcess = null;
                }
            }

            base.Dispose(disposing);
        }
        #endregion Event Handlers

        #region Control Event Handlers
        /// <summary>
        /// Only moves the wizard forward; the chosen item is written to the event item by SaveData
        /// during validation, not here.
        /// </summary>
        private void actSingleProcess_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            base.Wizard.Host.ShowNextPage();
        }

        private void actMultiProcess_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            base.Wizard.Host.ShowNextPage();
        }
        #endregion Control Event Handlers

        #region Private Helper Methods
        void InitializeActionSelector()
        {
            ctrlActions = new K2ActionSelector();
            // Places the selector in the first cell of grdMain.
            Grid.SetColumn(ctrlActions, 0);
            Grid.SetRow(ctrlActions, 0);
            grdMain.Children.Add(ctrlActions);

            actSingleProcess = new K2ActionItem();
            actSingleProcess.Text = Resource.actSingleProcess;
            actSingleProcess.DoubleClick += new MouseButtonEventHandler(actSingleProcess_DoubleClick);
            ctrlActions.Items.Add(actSingleProcess);

            actMultiProcess = new K2ActionItem();
            actMultiProcess.Text = Resource.actMultiProcess;
            actMultiProcess.DoubleClick += new MouseButtonEventHandler(actMultiProcess_DoubleClick);
            ctrlActions.Items.Add(actMultiProcess);
        }

        private void LoadData()
        {
            // Exactly one item ends up selected: true selects the single-process item, false
            // selects the multi-process item.
            if (EventItem.CallSingleProcess) {
                actSingleProcess.IsSelected = true;
                actMultiProcess.IsSelected = false;
            }
            else {
                actSingleProcess.IsSelected = false;
                actMultiProcess.IsSelected = true;
            }
        }

        private void SaveData()
        {
            // The flag becomes true only when the single-process item is selected; the
            // multi-process item selected, or no item selected, both store false.
            if (actSingleProcess.IsSelected) {
                EventItem.CallSingleProcess = true;
            }
            else {
                EventItem.CallSingleProcess = false;
            }
        }

        private bool ValidatePage()
        {
            return true;
        }
        #endregion Private Helper Methods
    }
}
