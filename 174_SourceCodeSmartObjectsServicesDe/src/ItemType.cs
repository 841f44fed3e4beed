/*
 * Produces text labels for model navigator nodes: a kind name such as Form, Rule or SharePoint
 * List, and a display name. GetItemType sends type references, and complex types after
 * GetReference, to GetTypeRefName; any other item is labelled by its ItemType value.
 * GetTypeRefName uses the same namespace walk as the icon lookup in ImagePath, trying a type's
 * exact namespace and then its root namespace before moving to its base type. GetDisplayName reads
 * a DisplayName where the item's type has one and otherwise falls back to Name. No state is
 * shared.
 */
#region Using Directives

using System;
using SourceCode.ComponentModel;
using SourceCode.SmartObjects.Management;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;

#endregion Using Directives

namespace SourceCode.SmartObjects.Services.Deployment
{
    static class ItemType
    {
        /// <summary>
        /// Gets the type ref name.
        /// </summary>
        /// <param name="item">TypeRef to be checked.</param>
        /// <returns>A <see cref="String"/> value representing the model navigator's node type.</returns>
        public static string GetTypeRefName(TypeRef item)
        {
            // typeRef walks the base chain while item stays the first type; the View and Form
            // checks read item.BaseType, whereas the Workflows and SharePoint checks read typeRef.
            var typeRef = item;

            var isBaseTypeNamespace = false;

            // item must not be null, since its Namespace is read before the loop's null check.
            string currentNamespace = typeRef.Namespace;

            while (typeRef != null)
            {
                switch (currentNamespace)
                {
                    case "urn:SourceCode/Categories":
                        return "Category";
                    case "urn:SourceCode/EventBus/Events":
                        return "Event";
                    case "urn:SourceCode/SmartObjects/SmartObject":
                        return "SmartObject";
                    case "urn:SourceCode/SmartObjects/ServiceObject":
                        return "Service Object";
                    case "urn:SourceCode/SmartObjects/SmartObjectData":
                        return "Smart Object Data";
                    case "urn:SourceCode/SmartObjects/ServiceInstance":
                        return "Service Instance";
                    case "urn:SourceCode/SmartObjects/Service":
                        return "Service";
                    case "urn:SourceCode/Workflows":
                        // The label is the base type name of the type currently examined, so a
                        // workflow type deriving from a type named Task is labelled Task; a type
                        // with no base type is labelled Process.
                        if (typeRef.BaseType != null)
                        {
                            return typeRef.BaseType.Name;
                        }
                        return "Process";
                    case "urn:SourceCode/Identities/Roles":
                        return "Role";
                    case "urn:SourceCode/Identities/Users":
                        return "User";
                    case "urn:SourceCode/Identities/Groups":
                        return "Group";
                    case "urn:SourceCode/WebWorkflows":
                        return "Workflow";
                    case "urn:SourceCode/EnvironmentSettings/Fields":
                        return "Field";
                    case "urn:SourceCode/SmartForms/View":
                        // Only the direct base type's name is compared, Rule before Action; a view
                        // with neither is labelled View.
                        if (item.BaseType != null && item.BaseType.Name.Equals("Rule"))
                        {
                            return "Rule";
                        }
                        if (item.BaseType != null && item.BaseType.Name.Equals("Action"))
                        {
                            return "Action";
                        }
                        return "View";
                    case "urn:SourceCode/SmartForms/Form":
                        // Rule, State and Control are tested in that order on the direct base
                        // type's name; otherwise the label is Form.
                        if (item.BaseType != null && item.BaseType.Name.Equals("Rule"))
                        {
                            return "Rule";
                        }
                        if (item.BaseType != null && item.BaseType.Name.Equals("State"))
                        {
                            return "State";
                        }
                        if (item.BaseType != null && item.BaseType.Name.Equals("Control"))
                        {
                            return "Control";
                        }
                        return "Form";
                    case "urn:SourceCode/SmartForms/Control":
                        return "Control";
                    case "urn:SourceCode/SmartForms/Image":
                        return "Image";
                    case "urn:SourceCode/SmartForms/Theme":
                        return "Theme";
                    case "urn:SourceCode/SmartForms/Font":
                        return "Font";
                    case "urn:SourceCode/SmartForms/ValidationPattern":
                        return "ValidationPattern";
                    case "urn:SourceCode/SmartObjects/Association":
                        return "SmartObject Association";
                    case "urn:SourceCode/Files/Assembly":
                        return "Assembly";
                    case "urn:SourceCode/Files/File":
                        return "File";
                    case "urn:SourceCode/Files/Workflow":
                        return "Assembly";
                    case "urn:SourceCode/SharePoint":
                        {
                            // The first matching base wins, in this order, with Site tried before
                            // Server. Each label is the word SharePoint, a space and the base
                            // name, for example SharePoint List. A type matching none of them is
                            // labelled SharePoint Item.
                            if (typeRef.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"))
                                return $"{"SharePoint"} {"ListSetting"}";
                            if (typeRef.IsInheritedFrom("List", "urn:SourceCode/SharePoint"))
                                return $"{"SharePoint"} {"List"}";
                            if (typeRef.IsInheritedFrom("Site", "urn:SourceCode/SharePoint"))
                                return $"{"SharePoint"} {"Site"}";
                            if (typeRef.IsInheritedFrom("Server", "urn:SourceCode/SharePoint"))
                                return $"{"SharePoint"} {"Server"}";
                            if (typeRef.IsInheritedFrom("Field", "urn:SourceCode/SharePoint"))
                                return $"{"SharePoint"} {"Field"}";
                            if (typeRef.IsInheritedFrom("WorkflowEvent", "urn:SourceCode/SharePoint"))
                                return $"{"SharePoint"} {"WorkflowEvent"}";
                            if (typeRef.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))
                                return $"{"SharePoint"} {"WorkflowSetting"}";
                            return "SharePoint Item";
                        }
                }

                if (isBaseTypeNamespace == false)
                {
                    isBaseTypeNamespace = true;
                    // Second pass for the same type, using its root namespace from
                    // FormalNamespace.Parse before moving to the base type.
                    currentNamespace = FormalNamespace.Parse(typeRef.Namespace).RootNamespace;
                }
                else
                {
                    isBaseTypeNamespace = false;
                    typeRef = typeRef.BaseType;
                    if (typeRef != null)
                    {
                        currentNamespace = typeRef.Namespace;
                    }
                    else
                    {
                        // When the base chain runs out without a match, the label falls back to
                        // the first type's Name.
                        return item.Name;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the model item's display name.
        /// </summary>
        /// <param name="typedItem"><see cref="ITypedItem "/>.</param>
        /// <returns>A <see cref="String"/> value representing the model navigator's node type.</returns>
        public static string GetDisplayName(ITypedItem typedItem)
        {
            // A null item yields an empty string, not null.
            var displayName = string.Empty;

            if (typedItem == null)
                return displayName;

            displayName = typedItem.Name;

            // MemberRefBase is tested first, so an item passing both checks takes its DisplayName
            // from that cast; otherwise a complex type uses its DisplayName, and anything else
            // keeps Name.
            if (typedItem is MemberRefBase)
            {
                displayName = ((MemberRefBase)typedItem).DisplayName;
            }
            // check the if typedItem is ComplexType
            else if (typedItem is ModelComplexType)
            {
                displayName = ((ModelComplexType)typedItem).DisplayName;
            }

            return displayName;
        }

        /// <summary>
        /// Gets the model navigator's node type of a model item: type references and complex types
        /// by their type, other items by their item kind.
        /// </summary>
        public static string GetItemType(ITypedItem typedItem)
        {
            if (typedItem == null)
                return string.Empty;

            // A TypeRef is checked before a complex type, and a complex type is first turned into
            // its type reference with GetReference.
            if (typedItem is TypeRef)
                return GetTypeRefName((TypeRef)typedItem);

            if (typedItem is ModelComplexType)
                return GetTypeRefName(((ModelComplexType)typedItem).GetReference());

            // Any other item is labelled with the name of its ItemType enum value; for example, an
            // item of kind Method gives Method.
            return typedItem.ItemType.ToString();
        }
    }
}
