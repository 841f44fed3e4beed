/*
 * Turns a form workflow action into a FormWorkflowAction complex type and maps its handler,
 * condition and action GUID properties to ids collected from the form. Shred does nothing when the
 * shred context holds no "FormIds" map. Otherwise it collects children now and builds the type in
 * a completion callback. Alter passes each of the five GUID properties to FormsTools so they
 * follow changes to the referenced items.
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
    [HandlesPoType("SourceCode.Workflow.Design.Forms.WorkflowAction", "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType("FormWorkflowAction", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
    internal class WorkflowActionExtender : FieldPartExtenderBase
    {
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            var formIds = information.PoShredContext.GetInformation<IReadOnlyDictionary<Guid, ValueRef>>("FormIds");
            if (formIds != null)
            {
                // Children are gathered before the callback and added inside it, together with the
                // display name taken from the source object.
                var children = information.GetChildren();
                information.CompletesWith(_ =>
                {
                    var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
                    ct.DisplayName = information.PoObject.Name;
                    children.AddTo(ct);
                    // When SkipFormUpdate is true for the source object, the type is still
                    // returned with its children, but its GUID properties are not mapped.
                    if (!FormsTools.SkipFormUpdate(information.PoObject))
                    {
                        // Only form ids are used here; no view is consulted for actions.
                        FormsTools.ShredGuidProperties(information, formIds, ct, new[] { "HandlerID", "ConditionID", "PrecedingActionID", "ActionID", "FollowingActionID" });
                    }
                    return ct;
                });
            }
        }

        public override void Alter(PoAlterInformation alterInfo)
        {
            // These are the same five names as in Shred, so every property mapped there can be
            // updated here.
            FormsTools.AlterGuidProperty(alterInfo, "HandlerID");
            FormsTools.AlterGuidProperty(alterInfo, "ConditionID");
            FormsTools.AlterGuidProperty(alterInfo, "PrecedingActionID");
            FormsTools.AlterGuidProperty(alterInfo, "ActionID");
            FormsTools.AlterGuidProperty(alterInfo, "FollowingActionID");
        }

        protected override TypeRef CreateBaseType()
        {
            return new TypeRef("FormWorkflowAction", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
}
