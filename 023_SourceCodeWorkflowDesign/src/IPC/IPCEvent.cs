/*
 * Design-time IPC event: the constructor marks the event as IPC and installs an IPCEventItem, and
 * the EventItem property exposes that item in its typed form. When the wizard definition reports a
 * non-empty design-time process value for the item, Verbs adds a designer verb. That verb's
 * handler finds the containing Process and its document service. It then loads the linked process
 * and opens its file, but only if the loaded process's folder and name match the stored value.
 */
using System;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.IPC
{
    [Serializable]
    [K2Image(typeof(IPCEventIcon))]
    public class IPCEvent : SourceCode.Workflow.Design.IPCEvent
    {
        public IPCEvent() {
            // Override event item type
            base.Type = EventTypes.IPC;
            base.EventItem = new IPCEventItem();
        }

        public new IPCEventItem EventItem {
            get {
                // The "as" cast gives null if the base item is not an IPCEventItem, so Verbs and
                // GotoIPCProcess check for null before using it.
                return base.EventItem as IPCEventItem;
            }
            set {
                base.EventItem = value;
            }
        }

        private void GotoIPCProcess(object sender, EventArgs e)
        {
            // Each step can come back empty: no containing process, no document service, no item,
            // an empty design-time value, or a process that fails to load. In every such case the
            // handler does nothing.
            Process parentProcess = base.FindContainerOfType<Process>();
            if (parentProcess != null) {
                SourceCode.Framework.IDocumentService ds = parentProcess.GetService(typeof(SourceCode.Framework.IDocumentService)) as SourceCode.Framework.IDocumentService;
                if (ds != null) {
                    if (EventItem != null && !string.IsNullOrEmpty(((IPCWizardDefinition)WizardDefinition).GetProcessDesignTimeValue(EventItem))) {
                        Process linkedProcess = ((IPCWizardDefinition)WizardDefinition).LoadProcess(this, EventItem.Process);
                        // For example, ServerFolderPath "Folder" and Name "Proc" combine to
                        // "Folder\Proc" on Windows. That value must equal the design-time value,
                        // ignoring case, or no window is opened.
                        if (linkedProcess != null && string.Compare(System.IO.Path.Combine(linkedProcess.ServerFolderPath, linkedProcess.Name), ((IPCWizardDefinition)WizardDefinition).GetProcessDesignTimeValue(EventItem), StringComparison.CurrentCultureIgnoreCase) == 0)
                            ds.ShowWindow(linkedProcess.FullFileName);
                    }
                }
            }
        }

        public override WorkflowDesignerVerbCollection Verbs {
            get {
                WorkflowDesignerVerbCollection verbs = base.Verbs;
                // we have an IPCProcess
                if (EventItem != null && !string.IsNullOrEmpty(((IPCWizardDefinition)WizardDefinition).GetProcessDesignTimeValue(EventItem))) {
                    // The condition above matches the one in GotoIPCProcess, so the verb is
                    // offered only when the handler has a process value to work with.
                    verbs.Add(new WorkflowDesignerVerb(Resources.GotoIPCProcessDesignerVerb, new EventHandler(GotoIPCProcess)));
                }
                return verbs;
            }
        }

        public override T Clone<T>()
        {
            // Clones as the base IPC event type and converts the result to T with "as", so a T the
            // clone can't be converted to yields null.
            return base.Clone<SourceCode.Workflow.Design.IPCEvent>() as T;
        }
    }
}
