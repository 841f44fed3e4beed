/*
 * Turns a form view field part into a FormViewFieldPart complex type that references its view, and
 * keeps the view name and GUID properties in step when referenced items change. Shred reads the
 * form ids stored in the shred context under "FormIds" and resolves the named view type. It then
 * registers a completion callback that builds the type, attaches children, and maps ID, ViewID and
 * InstanceID against the ids found in the form and the view. Alter handles a view rename directly
 * and otherwise passes the three GUID properties to FormsTools.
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
    [HandlesPoType("SourceCode.Workflow.Design.Forms.FieldParts.ViewFieldPart", "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType("FormViewFieldPart", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
    internal class ViewFieldPartExtender : FieldPartExtenderBase
    {
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            // May be null, in which case only the ids discovered in the view are used.
            var formIds = information.PoShredContext.GetInformation<IReadOnlyDictionary<Guid, ValueRef>>("FormIds");
            // A missing ViewName falls back to "Unknown", so a view reference is added even when
            // no view is named.
            var viewName = (String)information.PoObject.PropertyValue("ViewName") ?? "Unknown";
            var viewRef = ReferenceBuilder.CreateViewReference(viewName);
            // May be null when the view is not found through these lookup options; the GUID
            // mapping is then skipped.
            var viewCt = information.PoShredContext.GetItem<ComplexType>(viewRef, GetOptionFlags.FromCacheForSameSystem | GetOptionFlags.FromCenterForSameSystem | GetOptionFlags.FromCache);
            // Children are collected now, before the callback runs, and are added to the new type
            // inside it.
            var children = information.GetChildren();
            information.CompletesWith(_ =>
            {
                var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
                ct.DisplayName = information.PoObject.Name;
                children.AddTo(ct);
                ct.References.Add(viewRef);
                if (viewCt != null)
                {
                    var ids = IdDiscoveryVisitor.DiscoverIds(viewCt);
                    var properties = formIds != null ? new AggregateReadOnlyDictionary<Guid, ValueRef>(formIds, ids) : ids;
                    FormsTools.ShredGuidProperties(information, properties, ct, new[] { "ID", "ViewID", "InstanceID" });
                }
                return ct;
            });
        }

        public override void Alter(PoAlterInformation alterInfo)
        {
            var viewRef = alterInfo.ChangedItem as TypeRef;
            // A rename of the referenced view arrives as a changed TypeRef that inherits from the
            // SmartForms View type, inside a FormViewFieldPart. The new name is written into
            // ViewName and the GUID properties are left untouched.
            if (viewRef != null && viewRef.BaseType.IsInheritedFrom("View", "urn:SourceCode/SmartForms")
                && alterInfo.ChangedItem.GetParentOfType<ComplexType>().IsInheritedFrom("FormViewFieldPart", "urn:SourceCode/Workflow"))
            {
                var simpleValueElement = alterInfo.Replacement.Property("ViewName");
                if (simpleValueElement != null)
                {
                    simpleValueElement.Clear();
                    simpleValueElement.Append(new PoValue(viewRef.Name));
                    return;
                }
            }

            // Reached when the change is not a view rename, or when the replacement has no
            // ViewName property.
            FormsTools.AlterGuidProperty(alterInfo, "ID");
            FormsTools.AlterGuidProperty(alterInfo, "ViewID");
            FormsTools.AlterGuidProperty(alterInfo, "InstanceID");
        }

        protected override TypeRef CreateBaseType()
        {
            // Chains FormViewFieldPart over the field-part base type.
            return new TypeRef("FormViewFieldPart", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
}
