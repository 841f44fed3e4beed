/*
 * Turns a form workflow rule into a FormWorkflowRule complex type and maps its RuleID and
 * InstanceID properties to ids collected from the form, following the same pattern as the workflow
 * action extender. Nothing is produced when the shred context has no "FormIds" map. Alter keeps
 * both GUID properties in step with changes to the referenced items.
 */
using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.PersistableObjects;
using SourceCode.Runtime.Services.Extensibility;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Forms
{
    [WorkflowExtenderExport]
    [HandlesPoType("SourceCode.Workflow.Design.Forms.WorkflowRule", "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType("FormWorkflowRule", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
    internal class WorkflowRuleExtender : FieldPartExtenderBase
    {
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            var formIds = information.PoShredContext.GetInformation<IReadOnlyDictionary<Guid, ValueRef>>("FormIds");
            if (formIds != null)
            {
                var children = information.GetChildren();
                information.CompletesWith(_ =>
                {
                    var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
                    ct.DisplayName = information.PoObject.Name;
                    children.AddTo(ct);
                    // A source object for which SkipFormUpdate is true still yields its type and
                    // children, but without GUID mapping.
                    if (!FormsTools.SkipFormUpdate(information.PoObject))
                    {
                        FormsTools.ShredGuidProperties(information, formIds, ct, new[] { "RuleID", "InstanceID" });
                    }
                    return ct;
                });
            }
        }

        public override void Alter(PoAlterInformation alterInfo)
        {
            // Matches the two names shredded above.
            FormsTools.AlterGuidProperty(alterInfo, "RuleID");
            FormsTools.AlterGuidProperty(alterInfo, "InstanceID");
        }

        protected override TypeRef CreateBaseType()
        {
            // Chains FormWorkflowRule over the field-part base type from FieldPartExtenderBase.
            return new TypeRef("FormWorkflowRule", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
}
