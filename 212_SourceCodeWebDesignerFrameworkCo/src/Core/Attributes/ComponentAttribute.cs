using System;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// The component id of the contract, with the handler that deploys it and the authoring types
    /// it is imported from; these make the contract's entry in the deployment lookup.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class ComponentAttribute : Attribute
    {
        public ComponentAttribute(LookupTypes componentId, string deploymentClass = null, string objectModelClass = null)
        {
            ComponentId = componentId;
            DeploymentClass = deploymentClass;
            ObjectModelClass = objectModelClass;
        }

        public LookupTypes ComponentId { get; }

        /// <summary>
        /// Assembly-qualified name of the deployment handler, or null where none deploys it.
        /// </summary>
        public string DeploymentClass { get; }

        /// <summary>
        /// Assembly-qualified name of the object model class, or null for the class generated from
        /// the contract.
        /// </summary>
        public string ObjectModelClass { get; }

        public string[] AuthoringTypes { get; set; }
    }
}
