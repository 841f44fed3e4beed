/*
 * Turns a form view source part into a FormViewSourcePart complex type that references its view.
 * It maps ID, ViewID and InstanceID to ids found in the form and the view, and updates those
 * values when referenced items change. Unlike the view field part, it produces nothing unless the
 * shred context holds form ids and the part names a view. View ids are discovered through an
 * IdDiscoverySubContext taken from the shred context rather than by calling the visitor directly.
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
    [HandlesPoType("SourceCode.Workflow.Design.Forms.FieldParts.ViewSourcePart", "SourceCode.Workflow.Design.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    [HandlesType("FormViewSourcePart", "urn:SourceCode/Workflow", "FieldPart", "urn:SourceCode/Workflow")]
    internal class ViewSourceFieldPartExtender : FieldPartExtenderBase
    {
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            var formIds = information.PoShredContext.GetInformation<IReadOnlyDictionary<Guid, ValueRef>>("FormIds");
            // Without form ids, or later with a null or empty ViewName, Shred returns without
            // registering a completion callback.
            if (formIds != null)
            {
                var viewName = (String)information.PoObject.PropertyValue("ViewName");
                if (String.IsNullOrEmpty(viewName))
                    return;

                var viewRef = ReferenceBuilder.CreateViewReference(viewName);
                // Null when the view cannot be obtained through these lookups; viewIds then stays
                // null.
                var viewCt = information.PoShredContext.GetItem<ComplexType>(viewRef, GetOptionFlags.FromCacheForSameSystem | GetOptionFlags.FromCenterForSameSystem | GetOptionFlags.FromCache);
                IReadOnlyDictionary<Guid, ValueRef> viewIds = null;
                if (viewCt != null)
                {
                    // GetSubContext takes a factory, so this lambda supplies the sub-context when
                    // the shred context needs to create one.
                    viewIds = information.PoShredContext.GetSubContext(() => new IdDiscoverySubContext()).DiscoverIds(viewCt);
                }

                var children = information.GetChildren();
                information.CompletesWith(_ =>
                {
                    var ct = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
                    ct.DisplayName = information.PoObject.Name;
                    children.AddTo(ct);
                    ct.References.Add(viewRef);
                    // viewIds is set only when viewCt was found. Otherwise the GUID mapping is
                    // skipped, but the type and its view reference are still returned.
                    if (viewCt != null && viewIds != null)
                    {
                        // formIds is non-null on this path, so the lookup covers both form ids and
                        // view ids.
                        var properties = new AggregateReadOnlyDictionary<Guid, ValueRef>(formIds, viewIds);
                        FormsTools.ShredGuidProperties(information, properties, ct, new[] { "ID", "ViewID", "InstanceID" });
                    }
                    return ct;
                });
            }
        }

        public override void Alter(PoAlterInformation alterInfo)
        {
            var viewRef = alterInfo.ChangedItem as TypeRef;
            // Here the parent's BaseType is tested against FormViewSourcePart. A match that has a
            // ViewName property rewrites the name and skips the GUID updates.
            if (viewRef != null && viewRef.BaseType.IsInheritedFrom("View", "urn:SourceCode/SmartForms")
                && alterInfo.ChangedItem.GetParentOfType<ComplexType>().BaseType.IsInheritedFrom("FormViewSourcePart", "urn:SourceCode/Workflow"))
            {
                var simpleValueElement = alterInfo.Replacement.Property("ViewName");
                if (simpleValueElement != null)
                {
                    simpleValueElement.Clear();
                    simpleValueElement.Append(new PoValue(viewRef.Name));
                    return;
                }
            }
            // Runs for any other change, or when the replacement lacks ViewName.
            FormsTools.AlterGuidProperty(alterInfo, "ID");
            FormsTools.AlterGuidProperty(alterInfo, "ViewID");
            FormsTools.AlterGuidProperty(alterInfo, "InstanceID");
        }

        protected override TypeRef CreateBaseType()
        {
            return new TypeRef("FormViewSourcePart", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
}
