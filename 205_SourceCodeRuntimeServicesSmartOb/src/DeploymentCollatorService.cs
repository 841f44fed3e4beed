/*
 * Acts as the deployment collator for SmartObject types. It does nothing before a deployment.
 * After a deployment, it asks the imported data service to create dependencies.
 */
using System;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Runtime.Services.Extensibility;

namespace SourceCode.Runtime.Services.SmartObjects
{
    [DeploymentCollatorExport]
    [HandlesTypeAttribute("urn:SourceCode/SmartObjects/SmartObject")]
    [HandlesTypeAttribute("SmartObject", "urn:SourceCode/SmartObjects", HandlesTypeFlags.All)]
    public class DeploymentCollatorService : IDeploymentCollator
    {
        [Import(typeof(IDataService))]
        internal IDataService _serverLayer = null;

        public void PreDeploy(DeploymentPlan plan)
        {
            // nothing to do here
        }

        public void PostDeploy(DeploymentPlan plan)
        {
            if (plan == null) throw new ArgumentNullException(nameof(plan));
            // The type test is false for null or any other IDataService, so dependency creation is
            // skipped. The plan is only null-checked.
            if (_serverLayer is ServerAccessLayer)
                ((ServerAccessLayer)_serverLayer).CreateDependencies();
        }
    }
}
