/*
 * Wizard that creates a new reference event or reopens an existing one. Its four framework
 * initialize overrides funnel into new-execution setup or re-execution setup. New-execution setup
 * builds the event and inserts it into the event list of the parent's activity under a unique
 * name, while re-execution setup takes the event from the parent; both then hook a static assembly
 * resolver and add the same four pages. A process cached in a static field backs GetProcess when
 * its context gives none, and Finish is refused while any page reports an error.
 */
using System;
using System.Drawing;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.ReferenceEvent.Pages;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Wizards;
using SourceCode.Framework;
using SourceCode.Configuration;

namespace SourceCode.Workflow.ReferenceEvent
{
    [ConfigurationName("wizard:3dcdb680-098c-43de-8d5b-882e028f8ab5", LicensedComponentType.Wizard)]
    [DisplayName(@"SourceCode.Workflow.ReferenceEvent.Properties.Resources", "WizardDisplayName", typeof(ReferenceEventWizard))]
    [Description(@"SourceCode.Workflow.ReferenceEvent.Properties.Resources", "WizardDescription", typeof(ReferenceEventWizard))]
    [ToolboxBitmap(typeof(ReferenceEventWizard), "Resources.ReferenceEvent.ico")]
    [SourceCode.Framework.Design.WizardToolboxItem]
    public class ReferenceEventWizard : SourceCode.Workflow.WizardFramework.Wizard
    {
        private ReferenceEvent _event;
        /// <summary>
        /// Static, so it is shared across wizard instances, and GetProcess falls back to it when
        /// the context passed in gives no process.
        /// </summary>
        private static Process _process;

        public ReferenceEventWizard()
        {
            this.Definition = new ReferenceEventWizardDefinition();
        }

        private void InitializeWizardReExecution(WizardInitializeArgs e)
        {
            _event = e.Parent as ReferenceEvent;
            // The cached process is replaced only when the event has an activity; otherwise the
            // value from an earlier initialization stays.
            if (this._event != null && this._event.Activity != null)
                _process = this._event.Activity.Process;

            InitializeWizard();
        }

        private void InitializeWizardNewExecution(WizardInitializeArgs e)
        {
            _event = new ReferenceEvent();
            _event.EventItem = new ReferenceEventItem();
            _event.WizardDefinition = this.Definition;
            // Overwrites the shared cache, with null if the parent is not a Process.
            _process = e.Parent as Process;

            // Insert event at the right place
            EventCollection tEvents = WizardHelper.GetEventActivity(e.Parent).Events;
            // The event is inserted before it is named, at the index the arguments give.
            tEvents.Insert(e.InsertIndex, _event);

            // Name the event accordingly
            int count = 0;
            string name = Properties.Resources.PropertyWizardDisplayName;
            // Numbers are tried from 1 upward until the name is free. With the display name X and
            // events X and X 1 present, the loop tries X, X 1 and X 2 and picks X 2.
            while (tEvents.Contains(name))
                name = Properties.Resources.PropertyWizardDisplayName + " " + (++count).ToString(System.Globalization.CultureInfo.CurrentUICulture);

            _event.Name = name;

            InitializeWizard();
        }

        private void InitializeWizard()
        {
            // Every initialization adds a subscription to this static event; OnFinish and Dispose
            // remove it.
            RuntimeTypeInformation.ResolveAssembly += new ResolveEventHandler(RuntimeTypeInformation_ResolveAssembly);

            this.Pages.Add(new WelcomePage(_event));
            this.Pages.Add(new EventNamePage(_event));
            this.Pages.Add(new StepsPage(_event));
            this.Pages.Add(new FinishPage(_event));
        }

        private System.Reflection.Assembly RuntimeTypeInformation_ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Process process = GetProcess(this._event);
            return process == null ? null : RuntimeTypeInformation.TryResolveAssembly(process, args.Name);
        }

        protected override bool OnFinish(IWizardHostService host)
        {
            bool result = base.OnFinish(host);

            // Check the pages for errors. Move to the page with the error if one is found.
            WizardPage errorPage = WizardHelper.GetErrorPage(this.Host, this.Pages);
            // A page with errors cancels Finish, and the wizard moves to that page unless it is
            // already shown.
            if (errorPage != null)
            {
                if (host.CurrentWizard.CurrentPage != errorPage)
                    host.CurrentWizard.CurrentPage = errorPage;
                result = false;
            }

            // The handler is removed only when Finish is accepted, so pages keep the resolver otherwise.
            if (result)
                RuntimeTypeInformation.ResolveAssembly -= new ResolveEventHandler(RuntimeTypeInformation_ResolveAssembly);
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            RuntimeTypeInformation.ResolveAssembly -= new ResolveEventHandler(RuntimeTypeInformation_ResolveAssembly);
            base.Dispose(disposing);
        }

        public static Process GetProcess(object context)
        {
            // The checks run in this order and the first match wins, so an Activity returns its
            // own Process even when that is null, without falling back to the cache.
            if (context is Process) return context as Process;
            if (context is Activity) return (context as Activity).Process;
            // An event without an activity falls back to the cached process.
            if (context is Event && (context as Event).Activity != null) return (context as Event).Activity.Process;
            // A process cached by an earlier initialization is used when context gives none.
            return _process;
        }

        /// <summary>
        /// Delayed and immediate re-execution both reach re-execution setup, and the two
        /// new-execution entry points reach new-execution setup; the base call always runs first.
        /// </summary>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            this.InitializeWizardReExecution(e);
        }

        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            this.InitializeWizardNewExecution(e);
        }

        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            this.InitializeWizardNewExecution(e);
        }

        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            this.InitializeWizardReExecution(e);
        }
    }
}
