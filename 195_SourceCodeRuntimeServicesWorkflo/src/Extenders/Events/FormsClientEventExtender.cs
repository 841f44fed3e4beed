/*
 * Supports forms client event items for altering only. Shred always throws NotSupportedException,
 * and Alter passes every change to GlobalFormsShredding.Alter.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Events
{
    [WorkflowExtenderExport]
    [HandlesType("FormsClientEventItem", "urn:SourceCode/Workflow", "EventItem", "urn:SourceCode/Workflow")]
    internal class FormsClientEventExtender : EventExtenderBase
    {
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            throw new NotSupportedException();
        }

        public override void Alter(PoAlterInformation alterInfo)
        {
            GlobalFormsShredding.Alter(alterInfo);
        }

        protected override TypeRef CreateBaseType()
        {
            // FormsClientEventItem is placed in front of the base class's type chain.
            return new TypeRef("FormsClientEventItem", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
}
