/*
 * Property wizard for an existing reference event. Initialize takes the event from the arguments,
 * hooks a static assembly resolver that resolves through the process
 * ReferenceEventWizard.GetProcess finds for the event, and adds the welcome, name, steps and
 * finish pages in that order. The resolver is unhooked on an accepted Finish or on Dispose.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.ReferenceEvent.Pages;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Configuration;

namespace SourceCode.Workflow.ReferenceEvent
{
    [ConfigurationName("propertyWizard:3dcdb680-098c-43de-8d5b-882e028f8ab5", LicensedComponentType.PropertyWizard)]
    [DisplayName(@"SourceCode.Workflow.ReferenceEvent.Properties.Resources", "PropertyWizardDisplayName", typeof(ReferenceEventPropertyWizard))]
    [Description(@"SourceCode.Workflow.ReferenceEvent.Properties.Resources", "PropertyWizardDescription", typeof(ReferenceEventPropertyWizard))]
    public class ReferenceEventPropertyWizard : PropertyWizard
    {
        private ReferenceEvent _event;

        public ReferenceEventPropertyWizard()
        {
            this.Definition = new ReferenceEventPropertyWizardDefinition();
        }

        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);

            // A parent that is not a ReferenceEvent leaves _event null, and the pages then receive
            // null.
            _event = e.Parent as ReferenceEvent;
            // A static event keeps this wizard reachable while it is subscribed.
            RuntimeTypeInformation.ResolveAssembly += new ResolveEventHandler(RuntimeTypeInformation_ResolveAssembly);

            this.Pages.Add(new WelcomePage(_event));
            this.Pages.Add(new EventNamePage(_event));
            this.Pages.Add(new StepsPage(_event));
            this.Pages.Add(new FinishPage(_event));
        }

        private System.Reflection.Assembly RuntimeTypeInformation_ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Process process = ReferenceEventWizard.GetProcess(this._event);
            // Returning null leaves the name unresolved by this handler.
            return process == null ? null : RuntimeTypeInformation.TryResolveAssembly(process, args.Name);
        }

        protected override bool OnFinish(IWizardHostService host)
        {
            bool result = base.OnFinish(host);
            // The handler is removed only when Finish is accepted, so pages keep the resolver otherwise.
            if (result)
                RuntimeTypeInformation.ResolveAssembly -= new ResolveEventHandler(RuntimeTypeInformation_ResolveAssembly);
            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // A fresh delegate for the same instance and method removes the subscription; after an
            // accepted Finish it was already removed, and this does nothing.
            RuntimeTypeInformation.ResolveAssembly -= new ResolveEventHandler(RuntimeTypeInformation_ResolveAssembly);
            base.Dispose(disposing);
        }
    }
}
