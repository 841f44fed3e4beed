/*
 * Turns a persisted sub-process call event into a ComplexType with a ProcessName member, and
 * writes a chosen process back into the stored process name. Shred registers a completion callback
 * and then calls base.Shred. The callback sets up the member only when the base type is
 * SubProcessEventItem. When the children leave the member empty, it builds the name from the typed
 * parts and references the named process type. Alter writes the name of a Process-derived TypeRef
 * into the ProcessName value and always defers to base.Alter afterwards.
 */
using System;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Events
{
    [WorkflowExtenderExport]
    [HandlesType("SubProcessEventItem", "urn:SourceCode/Workflow", "EventItem", "urn:SourceCode/Workflow")]
    [HandlesPoType("SourceCode.Workflow.Design.Shapes.SubProcessEventItem", "SourceCode.Workflow.Design.Shapes, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    public class CallSubWorkflowExtender : EventExtenderBase
    {
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            PoShredContext ctx = information.PoShredContext;
            var obj = information.PoObject;

            // This early return also skips base.Shred.
            if (obj.Guid == null)
            {
                return;
            }

            PoObject processNameProp = obj.Property("ProcessName");

            var children = information.GetChildren().ToList();

            information.CompletesWith(
                si =>
                {
                    ComplexType newItem = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
                    // For any other base type, the bare item is returned without a display name or
                    // members.
                    if (newItem != null && newItem.BaseType != null && newItem.BaseType.Name == "SubProcessEventItem" && newItem.BaseType.Namespace == "urn:SourceCode/Workflow")
                    {
                        newItem.DisplayName = "Call Sub Workflow";
                        var ns = newItem.CreateNamespace();

                        ComplexType processNameParam = new ComplexType("ProcessName", ns, new TypeRef("K2Field", "urn:SourceCode/Workflow"));
                        newItem.Members.Add(processNameParam);

                        children.AddToAndRemoveFromSource(Tuple.Create(processNameProp, processNameParam));

                        children.AddTo(newItem);

                        // The process reference is built only when nothing from the children was
                        // attached to the member.
                        if (processNameParam.Members.Count == 0 && processNameParam.References.Count == 0)
                        {
                            string st = String.Empty;

                            var parts = processNameProp.Properties("Parts");
                            var typedParts = parts.Properties("ValueTypePart");
                            int count = typedParts.Count();

                            var curPart = parts.GetEnumerator();
                            curPart.MoveNext();
                            // NodeCount of the first Parts entry is compared with the number of
                            // ValueTypePart entries below, so the reference is added only when the
                            // two counts are equal.
                            int lineage = curPart.Current.NodeCount;

                            // Several typed parts are joined in order, so "Sub" and "Flow" give
                            // "SubFlow". Otherwise the first value alone is used.
                            if (count > 1)
                            {
                                foreach (var part in typedParts.Properties("Value").Values())
                                {
                                    st += (string) part;
                                }
                            }
                            else
                            {
                                st = (string) typedParts.Properties("Value").Values().FirstOrDefault();
                            }

                            // A reference is added only when the name is non-empty, the request
                            // includes every InfoAll flag, and the part counts match.
                            if (!String.IsNullOrEmpty(st) && (information.GetOptions.IncludeFlags & GetOptionFlags.InfoAll) == GetOptionFlags.InfoAll && lineage == count)
                            {
                                TypeRef tr = new TypeRef(st, "urn:SourceCode/Workflows", new TypeRef("Process", "urn:SourceCode/Workflow", new TypeRef("Object", "urn:SourceCode/Workflow", new TypeRef("PersistableObject", "urn:SourceCode/ComponentModel"))));

                                processNameParam.References.Add(tr);
                            }
                        }
                    }
                    return newItem;
                });

            // The base class shreds after this completion callback has been registered.
            base.Shred(information, typeRef);
        }

        public override void Alter(PoAlterInformation alterInfo)
        {
            TypeRef tr = alterInfo.ChangedItem as TypeRef;
            ComplexType ct = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
            // Only changes under a member named Process or ProcessName, compared
            // case-insensitively, are written back here.
            if ((string.Equals(ct.Name, "Process", StringComparison.OrdinalIgnoreCase) || string.Equals(ct.Name, "ProcessName", StringComparison.OrdinalIgnoreCase)))
            {
                // The value node is cleared and then rewritten with the referenced process type's
                // name.
                if (tr != null && tr.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
                {
                    PoObject part = alterInfo.Replacement.Properties("ProcessName").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
                    part.Clear();
                    part.Append(new PoValue(tr.Name));
                }
            }

            base.Alter(alterInfo);
        }

        protected override TypeRef CreateBaseType()
        {
            // Puts SubProcessEventItem in front of the base type chain.
            return new TypeRef("SubProcessEventItem", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
}
