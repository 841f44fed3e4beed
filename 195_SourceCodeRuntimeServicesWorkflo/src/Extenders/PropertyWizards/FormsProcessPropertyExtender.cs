using System;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders.PropertyWizards
{
    /// <summary>
    /// Extender for Forms Integration property wizard.
    /// </summary>
    [WorkflowExtenderExport]
    [HandlesType("FormsIntegration", "urn:SourceCode/Workflow", "PropertyWizard", "urn:SourceCode/Workflow")]
    internal class FormsProcessPropertyExtender : PropertyExtenderBase
    {
        /// <inheritdoc/>
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            // Forms Integration Wizard is a pull only type, which should never need to be extended on shred
            // since it must be added to the ProcessSetObject that is the target of the wizard already.
            throw new NotSupportedException();
        }
        /// <inheritdoc/>
        public override void Alter(PoAlterInformation alterInfo)
        {
            // All alteration is delegated to the shared forms handling; this extender adds no
            // behavior of its own on alter.
            GlobalFormsShredding.Alter(alterInfo);
        }
        /// <inheritdoc/>
        protected override TypeRef CreateBaseType()
        {
            // The base type chain is FormsIntegration on top of the property extender's base type,
            // matching the type declared in the HandlesType attribute.
            return new TypeRef("FormsIntegration", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
}
