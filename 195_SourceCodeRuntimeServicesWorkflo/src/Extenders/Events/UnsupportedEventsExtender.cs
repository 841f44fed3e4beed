/*
 * Claims several event and wizard item types, plus the Unsupported workflow type, and skips them.
 * Each override, for namespace creation, pre-child shredding and shredding, throws SkipException
 * instead of doing any work, so this extender signals a skip through the exception rather than
 * through a return value.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Events
{
    [WorkflowExtenderExport]
    [HandlesType("Unsupported", "urn:SourceCode/Workflow")]
    [HandlesPoType("SourceCode.Workflow.Design.InfoPath.InfoPathClientEventItem", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesPoType("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesPoType("SourceCode.Workflow.Design.InfoPath.InfoPathProcessPropertyWizardDefinition", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesPoType("SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.SharePointEventItem", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesPoType("SourceCode.Workflow.Design.FormsGenerationtEventItem", "SourceCode.Workflow.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    internal class UnsupportedEventsExtender : WorkflowExtenderBase
    {
        protected override FormalNamespace OnCreateNamespace(FormalNamespace formalNamespace, PoObject obj, GetItemOptions getOptions)
        {
            throw new SkipException();
        }

        /// <summary>
        /// Throwing before children are shredded means this extender does no processing of child
        /// objects.
        /// </summary>
        protected override void OnBeforeShredChildren(PoShredContext context, PoObject obj, GetItemOptions getOptions)
        {
            throw new SkipException();
        }

        /// <summary>
        /// Shred throws as well, so no type is built from any handled item at this step.
        /// </summary>
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            throw new SkipException();
        }
    }
}
