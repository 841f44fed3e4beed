/*
 * Turns a persisted Active Directory create-user or create-group event into a ComplexType with up
 * to two field members, Domain and Location, and writes later edits of those members back. Shred
 * only registers a callback through CompletesWith. The callback pairs each persisted property that
 * exists with a new member and hands the pairs and the remaining children over. When a member ends
 * up with no members and no references, the callback seeds it with a text variable holding the
 * stored literal and forces an update. Alter handles either that forced update or a later change
 * to the variable's Value, and UpdateProperty writes the string into the matching value node of
 * the replacement object. The member names are shared between Shred and UpdateProperty's switch,
 * so a rename must be made in both places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.PersistableObjects.Dom;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.PersistableObjects;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Events
{
    [WorkflowExtenderExport, HandlesType("ActiveDirectoryEvent", "urn:SourceCode/Workflow", "EventItem", "urn:SourceCode/Workflow"), HandlesPoType("SourceCode.Workflow.Design.ActiveDirectory.CreateUserEventItem", "SourceCode.Workflow.Design.ActiveDirectory, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d"), HandlesPoType("SourceCode.Workflow.Design.ActiveDirectory.CreateGroupEventItem", "SourceCode.Workflow.Design.ActiveDirectory, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d")]
    internal class ActiveDirectoryItemExtender : EventExtenderBase
    {
        protected override void Shred(PoShredInformation information, TypeRef typeRef)
        {
            PoShredContext ctx = information.PoShredContext;
            var obj = information.PoObject;

            // Objects without a Guid produce no item, and no completion callback is registered for
            // them.
            if (obj.Guid == null)
            {
                return;
            }

            // ToList copies the children into a list now, and the callback below works on that
            // list.
            var children = information.GetChildren().ToList();
            information.CompletesWith(
                ifo =>
                {
                    var newItem = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType) { DisplayName = "Active Directory Wizard"};
                    var ns = newItem.CreateNamespace();

                    // Each entry pairs a persisted property with the member built for it, so
                    // AddToAndRemoveFromSource can route that property's content to that member.
                    var valuesAndProperties = new List<Tuple<PoObject, ComplexType>>();

                    ComplexType adDomain = null;
                    PoObject adDomainObj = obj.Property("Domain");
                    if (adDomainObj != null)
                    {
                        // This name must equal the "Active Directory Domain" case in
                        // UpdateProperty, or edits of this member are never written back.
                        adDomain = new ComplexType("Active Directory Domain", ns, new TypeRef("K2Field", "urn:SourceCode/Workflow")); // create a reference property

                        newItem.Members.Add(adDomain);

                        valuesAndProperties.Add(Tuple.Create(adDomainObj, adDomain));
                    }
                    ComplexType adLookupPath = null;
                    PoObject adLookupPathObj = obj.Property("Location");
                    if (adLookupPathObj != null)
                    {
                        // This name must equal the "Active Directory Location" case in
                        // UpdateProperty.
                        adLookupPath = new ComplexType("Active Directory Location", ns, new TypeRef("K2Field", "urn:SourceCode/Workflow")); // create a reference property

                        newItem.Members.Add(adLookupPath);

                        valuesAndProperties.Add(Tuple.Create(adLookupPathObj, adLookupPath));
                    }

                    // The paired properties are handed over first, so that, as the method name
                    // says, they are taken out of the children before the rest are added to the
                    // item.
                    children.AddToAndRemoveFromSource(valuesAndProperties);

                    children.AddTo(newItem);

                    // The fallback applies only when nothing from the children was attached. The
                    // first Parts/ValueTypePart/Value string is then used: a stored "corp" becomes
                    // a text variable with value "corp", referenced by the member.
                    if (adDomain != null && adDomain.Members.Count == 0 && adDomain.References.Count == 0)
                    {
                        string str = (from p in adDomainObj.Properties("Parts").Properties("ValueTypePart").Properties("Value").Values() select (string) p).FirstOrDefault();

                        if (!String.IsNullOrEmpty(str))
                        {
                            VariableRef tempLocation = ctx.CreateVariable("Active Directory Domain", new TypeRef(DataType.Text), new ValueRef(str));

                            adDomain.References.Add(tempLocation);

                            // Marks the member as forced-update, which is the condition Alter's
                            // first branch tests on the changed item.
                            adDomain.ForceUpdate();
                        }
                    }

                    // Same fallback as for the domain, reading the Location property's first
                    // literal value.
                    if (adLookupPath != null && adLookupPath.Members.Count == 0 && adLookupPath.References.Count == 0)
                    {
                        string str = (from p in adLookupPathObj.Properties("Parts").Properties("ValueTypePart").Properties("Value").Values() select (string) p).FirstOrDefault();

                        if (!String.IsNullOrEmpty(str))
                        {
                            VariableRef tempLocation = ctx.CreateVariable("Active Directory Location", new TypeRef(DataType.Text), new ValueRef(str));

                            adLookupPath.References.Add(tempLocation);

                            adLookupPath.ForceUpdate();
                        }
                    }

                    return newItem;
                });
        }

        /// <summary>
        /// A forced update takes the value from the variable in the model. A Value property change
        /// on a VariableRef takes the new value directly.
        /// </summary>
        public override void Alter(PoAlterInformation alterInfo)
        {
            if (alterInfo.ChangedItem.IsForcedUpdate())
            {
                ComplexType ct = alterInfo.ChangedItem.GetParentOfType<ComplexType>();
                // Only the first VariableRef is used, and the lookup recurses fully so that the
                // referenced Variable itself is returned.
                var item = ct.References.OfType<VariableRef>().FirstOrDefault();
                if (item != null && ct.Model != null)
                {
                    var result = ct.Model.GetItem(GetItemOptions.CreateInclude(item, GetOptionFlags.RecurseAll));

                    if (result != null && result.Result is Variable)
                    {
                        object value = ((Variable) result.Result).Value;

                        UpdateProperty(alterInfo, ct, value);
                    }
                }
            }
            else if (alterInfo.Change.Type == ChangeType.PropertyChange)
            {
                PropertyChangeInstruction instruction = (PropertyChangeInstruction) alterInfo.Change;
                VariableRef vr = alterInfo.ChangedItem as VariableRef;

                // The second check requires the changed property to be Value, and the variable's
                // name must equal its enclosing member's name, which holds for the variables Shred
                // creates.
                if (vr != null && instruction.Property.Name == "Value")
                {
                    ComplexType ct = vr.GetParentOfType<ComplexType>();
                    if (ct != null)
                    {
                        if (vr.Name == ct.Name)
                        {
                            object value = instruction.NewValue;
                            UpdateProperty(alterInfo, ct, value);
                        }
                    }
                }
            }
        }

        private static void UpdateProperty(PoAlterInformation alterInfo, ComplexType ct, object value)
        {
            PoObject newObj = null;
            // Any member name other than the two cases leaves newObj null, so nothing is written.
            switch (ct.Name)
            {
                case "Active Directory Domain":
                    newObj = alterInfo.Replacement.Properties("Domain").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
                    break;
                case "Active Directory Location":
                    newObj = alterInfo.Replacement.Properties("Location").Properties("Parts").Properties("ValueTypePart").Properties("Value").FirstOrDefault();
                    break;
            }

            if (newObj != null)
            {
                // Clearing first makes the write replace the stored value instead of adding a
                // second one.
                newObj.Clear();

                newObj.Append(new PoValue(GetValueFromObject<string>(value)).AsCData());
            }
        }

        /// <summary>
        /// Checks run in order: a ValueRef is resolved through its reference, a value already of
        /// type T is cast, and an IConvertible is converted with the invariant culture, so int 42
        /// becomes "42". Anything else, including null, gives null.
        /// </summary>
        private static T GetValueFromObject<T>(object value) where T : class
        {
            if (value is ValueRef)
            {
                return ((ValueRef) value).GetRefTypeFromReference<T>();
            }

            if (value is T)
            {
                return (T) value;
            }

            if (value is IConvertible)
            {
                return (T) ((IConvertible) value).ToType(typeof (T), System.Globalization.CultureInfo.InvariantCulture);
            }

            return null;
        }

        protected override TypeRef CreateBaseType()
        {
            // Puts ActiveDirectoryEvent in front of the base type chain that the base class
            // builds.
            return new TypeRef("ActiveDirectoryEvent", "urn:SourceCode/Workflow", base.CreateBaseType());
        }
    }
}
