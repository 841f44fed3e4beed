using System;
using System.Collections.Generic;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

namespace SourceCode.Workflow.SmartWizards.Runtime.Resolver
{
    /// <summary>
    /// The server step of a smart wizard event: the web designer's wizard event item names this type
    /// as its extender. The event's configured values (the wizard definition, reference lists, field
    /// and grid values) are resolved and handed to <see cref="SmartWizardJsonResolver"/>, which runs
    /// the wizard's steps. An asynchronous wizard leaves the event waiting for its serial number.
    /// </summary>
    public class SmartWizardEventItem : IExtenderExecution<ServerEventContext>
    {
        public void Run(ServerEventContext context, IResolverContext resolver)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (resolver == null) throw new ArgumentNullException("resolver");

            Dictionary<string, object> configuration = new Dictionary<string, object>();
            foreach (string key in resolver.Keys)
            {
                configuration[key] = resolver.ResolveValue<object>(key);
            }

            SmartWizardJsonResolver wizard = new SmartWizardJsonResolver(context.ActivityInstanceDestination, configuration);
            wizard.SerialNumber = context.SerialNumber;
            wizard.ResolveSmartWizardData();

            context.Synchronous = !wizard.IsAsyncServerEvent;
        }
    }
}
