/*
 * Configures an IPC server event in the workflow designer: it either creates a new IPCEvent in the
 * parent's event activity or takes the existing event from the parent, then links it both ways
 * with one IPCInternal object that every wizard page edits. Each initialize path sets the same
 * state in the same order: the event, the IPCInternal's event and event item, the item's
 * back-reference, and then the pages and the mode-change handler. Field mapping directions are
 * flipped between their stored form and the form the pages work in. Re-execution and delayed
 * execution flip them on entry, OnFinish flips them before storing, and OnCancel flips back only
 * when the entry flip happened. At finish or cancel, a referenced process whose ProcessIsOpen is
 * false has its project file closed and is dropped.
 */
using System;
using System.Drawing;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.IPC;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.InfoPath;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using EventArgs = System.EventArgs;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.IPC;

namespace SourceCode.Workflow.Wizards.IPC
{
    using IPCEvent = SourceCode.Workflow.Design.IPC.IPCEvent;
    using IPCEventItem = SourceCode.Workflow.Design.IPC.IPCEventItem;
    using IPCFieldMapping = SourceCode.Workflow.Design.IPC.IPCFieldMapping;
    [ConfigurationName("IPC Server Event Wizard")]
    [DisplayName("SourceCode.Workflow.Wizards.IPC.Resources.Resource", "IPCEventWizardDisplayName", typeof(IPCDefaultWizard))]
    [Description("SourceCode.Workflow.Wizards.IPC.Resources.Resource", "IPCEventWizardDescription", typeof(IPCDefaultWizard))]
    [ToolboxBitmap(typeof(IPCDefaultWizard), "Resources.ipc_event.ico")]
    public class IPCDefaultWizard : Wizard
    {
        private IPCEvent _ipcEvent;
        private AdvancedSettingsPage _advPage;
        private IPCInternal _IPCInternal;
        /// <summary>
        /// True only on re-execution and delayed execution, where the stored mappings were flipped
        /// on entry. OnCancel reads it to undo exactly that flip; new executions leave it false
        /// because they flip nothing on entry.
        /// </summary>
        private bool _mappingsFlipped;


        public IPCDefaultWizard()
            : base()
        {
            // Definition is set here, before any initialize call, because the new-execution paths
            // copy it onto the event as WizardDefinition, and OnFinish and OnCancel later cast
            // that value to IPCWizardDefinition.
            this.Definition = new IPCWizardDefinition();

            // One IPCInternal exists per wizard instance; every initialize path points it at the
            // current event, and the pages are built around it.
            _IPCInternal = new IPCInternal();
        }

        public override void Execute(IWizardHostService host)
        {
            base.Execute(host);
        }

        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            _ipcEvent = new IPCEvent();
            _ipcEvent.WizardDefinition = this.Definition;
            // The new event goes into the parent's event activity at the position the host gives;
            // InsertIndex is cast to int for the collection's Insert.
            WizardHelper.GetEventActivity(e.Parent).Events.Insert((int)e.InsertIndex, _ipcEvent);
            _IPCInternal.Event = _ipcEvent;
            _IPCInternal.EventItem = _ipcEvent.EventItem;
            // The back-reference lets the event item reach the same IPCInternal that the pages
            // share.
            _IPCInternal.EventItem.IPCInternal = _IPCInternal;
            addPagesAndEventHandlers();

        }

        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            _ipcEvent = new IPCEvent();
            _ipcEvent.WizardDefinition = this.Definition;
            WizardHelper.GetEventActivity(e.Parent).Events.Insert((int)e.InsertIndex, _ipcEvent);
            _IPCInternal.Event = _ipcEvent;
            _IPCInternal.EventItem = _ipcEvent.EventItem;
            _IPCInternal.EventItem.IPCInternal = _IPCInternal;
            addPagesAndEventHandlers();
        }

        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            // On delayed execution the stored mappings are flipped on entry, as on re-execution,
            // because OnFinish flips every mapping when it saves.
            _ipcEvent = e.Parent as IPCEvent;
            _mappingsFlipped = true;
            SwapDirections(_ipcEvent.EventItem.FieldMappings);
            _IPCInternal.Event = _ipcEvent;
            _IPCInternal.EventItem = _ipcEvent.EventItem;
            _IPCInternal.EventItem.IPCInternal = _IPCInternal;
            addPagesAndEventHandlers();
        }

        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            _ipcEvent = e.Parent as IPCEvent;
            _mappingsFlipped = true;
            // Stored mappings are flipped on entry so the pages edit them in their working
            // direction.
            SwapDirections(_ipcEvent.EventItem.FieldMappings);
            _IPCInternal.Event = _ipcEvent;
            _IPCInternal.EventItem = _ipcEvent.EventItem;
            _IPCInternal.EventItem.IPCInternal = _IPCInternal;
            addPagesAndEventHandlers();
        }


        /// <summary>
        /// FromClient and ToClient swap, and any other direction is left as it is.
        /// </summary>
        private static void SwapDirections(IPCFieldMappingCollection fieldMappings)
        {
            // Example: mappings FromClient, ToClient and one other direction become ToClient,
            // FromClient and the other unchanged. A second call restores the first state, so one
            // flip on entry balances one flip on finish or cancel.
            foreach (IPCFieldMapping fm in fieldMappings)
            {
                if (fm.DataDirection.Equals(DataDirections.FromClient))
                    fm.DataDirection = DataDirections.ToClient;
                else if (fm.DataDirection.Equals(DataDirections.ToClient))
                    fm.DataDirection = DataDirections.FromClient;
            }
        }

        protected override bool OnCanConfigureInstance(object parent)
        {
            // The wizard can configure an instance only when the parent is an Activity or a
            // Process.
            return parent is Activity || parent is Process;
        }

        protected override bool OnFinish(IWizardHostService host)
        {
            try
            {
                // Pages are cleaned up first, before the base finish step and the page validation
                // below.
                CleanupPages();
                bool ret = base.OnFinish(host);
                if (!ret)
                {
                    return false;
                }
                // This check runs only after the base finish succeeds. Its failure throws, and the
                // catch below shows the message and returns false.
                bool finishedDone = SourceCode.Workflow.Wizards.InfoPath.Common.HasValidPages(Host);
                if (!finishedDone)
                {
                    throw new Exception(SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.errorWizardPagesContainErrors);
                }

                // A modified process is saved before the mappings are flipped and the item is
                // cloned.
                if ((_ipcEvent.WizardDefinition as IPCWizardDefinition).Process != null && (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process.Modified)
                {
                    (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process.Save();
                }

                // The edited mappings are flipped into stored form, and a clone becomes the
                // event's item. After this, the event no longer shares its item object with
                // _IPCInternal.
                SwapDirections(_IPCInternal.EventItem.FieldMappings);
                _ipcEvent.EventItem = _IPCInternal.EventItem.Clone<IPCEventItem>();

				// When ProcessIsOpen is false, the project file's Content is cleared, the file is
				// closed, and the process reference is dropped.
				if (!(_ipcEvent.WizardDefinition as IPCWizardDefinition).ProcessIsOpen && 
                    (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process != null)
                {
                    (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process.ProjectFile.Content = null;
                    (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process.ProjectFile.Close();
                    (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process = null;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including the page-validation one above, is shown as a stop
                // message owned by the host window, and the finish is refused.
                SourceCode.Workflow.Wizards.InfoPath.Common.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Stop, ex.Message);
                return false;
            }
        }

		protected override bool OnCancel(IWizardHostService host)
		{
			// The mappings flipped on entry are flipped back, so the event keeps its stored directions.
			if (_mappingsFlipped)
				SwapDirections(_ipcEvent.EventItem.FieldMappings);

			// This releases the process the same way OnFinish does, so cancel also leaves no
			// project file held when ProcessIsOpen is false.
			if ( !(_ipcEvent.WizardDefinition as IPCWizardDefinition).ProcessIsOpen && 
				(_ipcEvent.WizardDefinition as IPCWizardDefinition).Process != null )	
			{
				IProjectFile fileProj = (_ipcEvent.WizardDefinition as IPCWizardDefinition).Process.ProjectFile;
				fileProj.Content = null;
				fileProj.Close();
				(_ipcEvent.WizardDefinition as IPCWizardDefinition).Process = null;
			}

            // Pages are cleaned only after the mappings and process are restored, then the base
            // cancel result is returned.
            CleanupPages();
			return base.OnCancel(host);
		}
		

        private void CleanupPages()
        {
            // Only pages that implement IIPCPage get CleanupPage; other pages are skipped.
            foreach (WizardPage wizPage in Pages)
            {
                if (wizPage is IIPCPage)
                {
                    (wizPage as IIPCPage).CleanupPage();
                }
            }
        }


        public override T Clone<T>()
        {
            IPCDefaultWizard newClone = new IPCDefaultWizard();
            // The clone gets a fresh Definition and IPCInternal from the constructor, and its
            // event is a clone of this wizard's event.
            newClone._ipcEvent = this._ipcEvent.Clone<IPCEvent>();

            return newClone as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose clears the references and removes the WizardModeChanged handler that
                // AddHandlers subscribed.
                _IPCInternal = null;
                _advPage = null;
                _ipcEvent = null;
                ((IPropertyWizard)this).WizardModeChanged -= new EventHandler(Wizard_WizardModeChanged);
            }
            base.Dispose(disposing);
        }



        private void Wizard_WizardModeChanged(object sender, EventArgs e)
        {
        }

        private void addPagesAndEventHandlers()
        {
            // The pages are built around the shared _IPCInternal, so edits on one page are visible
            // to the others and to OnFinish.
            IPCDefaultWizard.AddPages(this, _IPCInternal, true);
            _advPage = this.getPage<AdvancedSettingsPage>(this);
            this.AddHandlers();
        }

        private T getPage<T>(IPropertyWizard wizard) where T : class, IWizardPage
        {
            return null;
        }

        private void AddHandlers()
        {
            ((IPropertyWizard)this).WizardModeChanged += new EventHandler(Wizard_WizardModeChanged);
        }

        internal static void AddPages(PropertyWizard wizard, IPCInternal obj, bool addFinishPage)
        {
            // Pages are added in the order shown to the user, and all of them receive the same
            // IPCInternal object.
            wizard.Pages.Add(new WelcomePage(obj));
            wizard.Pages.Add(new ProcessDetailsPage(obj));
            wizard.Pages.Add(new ServerConnectionDetailsPage(obj));
            wizard.Pages.Add(new ProcessFieldMappingsPage(obj));
            // A second field mappings page follows the first, and the finish page is always added
            // last.
            wizard.Pages.Add(new ProcessFieldMappingsPage2(obj));
            wizard.Pages.Add(new FinishPage(obj));
        }
    }
}
