/*
 * Maps model items, data types and validation results to the file names of small icons.
 * GetImagePath switches on an item's kind. Properties and parameters pick a variable or property
 * icon by whether their value is a VariableRef. Type references and complex types go to
 * GetTypeRefImagePathRecursive, which calls GetTypeRefImagePath for a type and then for its base
 * types until it gets a non-empty result. GetTypeRefImagePath classifies a type by its namespace
 * and root namespace, then by those of its base types. The class has no mutable state: every
 * lookup reads only its argument and the readonly name fields.
 */
using System;
using SourceCode.ComponentModel;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;
using ModelProperty = SourceCode.ComponentModel.Property;

namespace SourceCode.SmartObjects.Services.Deployment
{
    static class ImagePath
    {
        #region Icon names

        /// <summary>
        /// Returned as the fallback in several places: for a null item, for a data type with no
        /// icon of its own, for a SharePoint type matching none of the listed base types, and when
        /// a base-type walk runs out of types.
        /// </summary>
        internal static readonly string UnknownTypePath = "30pxNoImage.png";
        internal static readonly string NumberIconPath = "Number16.png";
        internal static readonly string DecimalIconPath = "Decimal16.png";
        internal static readonly string GuidIconPath = "Guid16.png";
        internal static readonly string BooleanIconPath = "Boolean16.png";
        internal static readonly string TextIconPath = "Text16.png";
        internal static readonly string DateTimeIconPath = "DateTime16.png";
        internal static readonly string DateIconPath = "Date16.png";
        internal static readonly string TimeIconPath = "Time16.png";
        internal static readonly string UrlIconPath = "UrlDataType16.png";
        internal static readonly string CategoriesNamespacePath = "FolderClosed16.png";
        internal static readonly string SmartObjectNamespacePath = "SmartObject16.png";
        internal static readonly string ServiceInstanceNamespacePath = "ServiceInstance16.png";
        internal static readonly string ServiceNamespacePath = "SmartObjectServiceType16px.png";
        internal static readonly string CustomEventsNamespacePath = "Event16.png";
        internal static readonly string ViewNamespacePath = "View16.png";
        internal static readonly string StateNamespacePath = "State16.png";
        internal static readonly string RuleNamespacePath = "Rules16.png";
        internal static readonly string FormNamespacePath = "Form16.png";
        internal static readonly string WorkflowNamespacePath = "Process16.png";
        internal static readonly string WebWorkflowNamespacePath = "WebWorkflow16.png";
        internal static readonly string UserNamespacePath = "User16.png";
        internal static readonly string GroupNamespacePath = "group16.png";
        internal static readonly string EnvironmentFieldNamespacePath = "EnvironmentField16.png";
        internal static readonly string ControlNamespacePath = "Control16.png";
        internal static readonly string ImageNamespacePath = "Image16.png";
        internal static readonly string ThemeNamespacePath = "Theme16.png";
        internal static readonly string FontNamespacePath = "Font16.png";
        internal static readonly string ValidationPatternNamespacePath = "pattern_2b.png";
        internal static readonly string RoleNamespacePath = "Roles16.png";
        internal static readonly string SmartObjectAssociationNamespacePath = "CompositeSmartObject16.png";
        internal static readonly string ServiceObjectNamespacePath = "ServiceObject16.png";
        internal static readonly string SmartObjectDataNamespacePath = "SmartBoxDataMove16.png";
        internal static readonly string VariableImagePath = "Root16.png";
        internal static readonly string MethodImagePath = "ServiceObjectMethodProperties16.png";
        internal static readonly string PropertiesImagePath = "Properties16.png";
        internal static readonly string UncategorizedPath = "Uncategorized16.png";
        internal static readonly string FileNamespacePath = "File16.png";
        internal static readonly string FormRefNamespacePath = "FormReference16.png";
        internal static readonly string ViewRefNamespacePath = "ViewReference16.png";
        internal static readonly string WebWorkflowRefNamespacePath = "WebWorkflowRef16.png";
        internal static readonly string ProcessRefNamespacePath = "ProcessReference16.png";
        internal static readonly string SmartObjectRefNamespacePath = "SmartObjectReference16.png";
        internal static readonly string SharePointServerNamespacePath = "SPServer16.png";
        internal static readonly string SharePointSiteNamespacePath = "SPSite16.png";
        internal static readonly string SharePointListNamespacePath = "SPList16.png";
        /// <summary>
        /// Names the same file as SharePointListNamespacePath, so list settings and lists show the
        /// same icon.
        /// </summary>
        internal static readonly string SharePointListSettingsNamespacePath = "SPList16.png";
        internal static readonly string SharePointWorkflowSettingsNamespacePath = "SPWorkflowEventSetting16.png";
        internal static readonly string SharePointWorkflowEventNamespacePath = "SPWorkflowSetting16.png";
        internal static readonly string SharePointWorkflowEventReceiverNamespacePath = "SPK2EventReceiver16.png";
        internal static readonly string SharePointFieldNamespacePath = "SPCustomField16.png";
        /// <summary>
        /// Names the same file as UserNamespacePath, so form parameters and users share one icon.
        /// </summary>
        internal static readonly string ParameterImagePath = "User16.png";
        internal static readonly string ConflictReadyImagePath = "Yes16.png";
        internal static readonly string ConflictWarningImagePath = "Warning16.png";
        internal static readonly string ConflictErrorImagePath = "Error16.png";
        internal static readonly string PackageImagePath = "Package16.png";

        #endregion Icon names

        /// <summary>
        /// Get the unknown type image path.
        /// </summary>
        /// <returns>A <see cref="String"/> value representing the path for the unknown image path.</returns>
        public static string GetUnknownTypeImagePath()
        {
            return UnknownTypePath;
        }

        /// <summary>
        /// Get the path of the image for property.
        /// </summary>
        /// <returns>A <see cref="String"/> value representing the path for the property image path.</returns>
        public static string GetPropertyImagePath()
        {
            return PropertiesImagePath;
        }

        /// <summary>
        /// Get the variable image path.
        /// </summary>
        /// <returns>A <see cref="String"/> value representing the path for the variable image path.</returns>
        public static string GetVariableImagePath()
        {
            return VariableImagePath;
        }

        /// <summary>
        /// Gets the conflict ready image path.
        /// </summary>
        /// <returns>A <see cref="String"/> value representing the path for the alert ok image path.</returns>
        public static string GetReadyStatusImagePath()
        {
            return ConflictReadyImagePath;
        }

        /// <summary>
        /// Gets the conflict warning image path.
        /// </summary>
        /// <returns>A <see cref="String"/> value representing the path for the warning image image path.</returns>
        public static string GetWarningStatusImagePath()
        {
            return ConflictWarningImagePath;
        }

        /// <summary>
        /// Gets the conflict error image path.
        /// </summary>
        /// <returns>A <see cref="String"/> value representing the path for the error image image path.</returns>
        public static string GetErrorStatusImagePath()
        {
            return ConflictErrorImagePath;
        }

        #region Items

        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <param name="item"><see cref="IModelItem"/></param>
        /// <returns>A <see cref="String"/> value representing the path for the specific model item.</returns>
        public static string GetImagePath(IModelItem item)
        {
            // A null item gets the unknown-type icon rather than an exception, but item kinds not
            // listed in the switch below leave imagePath null, so callers can get null back.
            if (item == null)
                return UnknownTypePath;

            string imagePath = null;

            switch (item.ItemType)
            {
                case ItemTypes.Parameter:
                    // The cast follows from the Parameter item kind. A parameter bound to a
                    // VariableRef shows Root16.png, and a parameter holding any other value shows
                    // Properties16.png.
                    imagePath = ((PropertyRef)item).Value is VariableRef
                        ? VariableImagePath
                        : PropertiesImagePath;
                    break;

                case ItemTypes.Property:
                    // Same rule as for parameters, read from the property's own Value.
                    imagePath = ((ModelProperty)item).Value is VariableRef
                        ? VariableImagePath
                        : PropertiesImagePath;
                    break;

                // Both method kinds share one icon.
                case ItemTypes.ServiceObjectMethod:
                case ItemTypes.Method:
                    imagePath = MethodImagePath;
                    break;

                // Derived types are shown with the variable icon, the same as variables.
                case ItemTypes.SODerivedType:
                case ItemTypes.Variable:
                    imagePath = VariableImagePath;
                    break;

                case ItemTypes.FormParameter:
                    imagePath = ParameterImagePath;
                    break;

                case ItemTypes.TypeRef:
                    imagePath = GetTypeRefImagePathRecursive((TypeRef)item);
                    break;

                case ItemTypes.ComplexType:
                    // A complex type has no rule of its own here; it is turned into its type
                    // reference with GetReference and classified like any TypeRef.
                    imagePath = GetTypeRefImagePathRecursive(((ModelComplexType)item).GetReference());
                    break;

                case ItemTypes.Package:
                    imagePath = PackageImagePath;
                    break;
            }

            return imagePath;
        }

        /// <summary>
        /// Gets the image path for value type.
        /// </summary>
        /// <param name="dataType"><see cref="DataType"/>.</param>
        /// <returns>A <see cref="String"/> value representing the path for the model item with the data type.</returns>
        public static string GetImagePathForValueType(DataType dataType)
        {
            // Several data types fold into one icon: every integer width plus InDecisive and
            // InDeterminant use the number icon, and String, Text and File use the text icon; any
            // value not listed gets the unknown icon.
            switch (dataType)
            {
                case DataType.Guid:
                    return GuidIconPath;
                case DataType.InDecisive:
                case DataType.InDeterminant:
                case DataType.Int:
                case DataType.Int16:
                case DataType.Int32:
                case DataType.Int64:
                case DataType.Short:
                case DataType.UInt16:
                    return NumberIconPath;
                case DataType.Decimal:
                    return DecimalIconPath;
                case DataType.String:
                case DataType.Text:
                case DataType.File:
                    return TextIconPath;
                case DataType.Boolean:
                    return BooleanIconPath;
                case DataType.DateTime:
                    return DateTimeIconPath;
                case DataType.Date:
                    return DateIconPath;
                case DataType.Time:
                    return TimeIconPath;
                case DataType.Url:
                    return UrlIconPath;
                default:
                    return UnknownTypePath;
            }
        }

        /// <summary>
        /// Recursively gets the type ref image path.
        /// </summary>
        /// <param name="item">TypeRef to be checked.</param>
        /// <returns>A <see cref="String"/> value representing the path for the serviceobject resource typeref image.</returns>
        public static string GetTypeRefImagePathRecursive(TypeRef item)
        {
            // Walks up the inheritance chain one BaseType at a time and stops at the first type
            // whose lookup yields a non-empty string. GetTypeRefImagePath ends with the type's
            // Name rather than an empty string when nothing matches. So the walk only moves on to
            // the base type when that name is null or empty.
            var tempTypeRef = item;

            while (tempTypeRef != null)
            {
                var toReturn = GetTypeRefImagePath(tempTypeRef);

                if (string.IsNullOrEmpty(toReturn))
                {
                    tempTypeRef = tempTypeRef.BaseType;
                }
                else
                {
                    return toReturn;
                }
            }

            // Reached when item is null, or when every type in the chain yields null or empty. The
            // null check in the loop also keeps GetTypeRefImagePath from being called with null,
            // which would fail on typeRef.Namespace.
            return UnknownTypePath;
        }

        /// <summary>
        /// Gets the type ref image path.
        /// </summary>
        /// <param name="item">TypeRef to be checked.</param>
        /// <returns>A <see cref="String"/> value representing the path for the serviceobject resource typeref image.</returns>
        static string GetTypeRefImagePath(TypeRef item)
        {
            // typeRef moves along the base chain while item stays fixed. The Flags, BaseType and
            // DataType checks inside the switch read item, the type first passed in. The
            // SharePoint checks read typeRef, the type currently being examined.
            var typeRef = item;

            // Toggles between two checks per type: first the type's exact namespace, then its root
            // namespace from FormalNamespace.Parse, and only then the base type.
            var isBaseTypeNamespace = false;

            string currentNamespace = typeRef.Namespace;
            // For a type T with base B, the namespaces tried are: T's namespace, then T's root
            // namespace, then B's namespace, then B's root namespace, and so on. The first one
            // that matches a case returns. For example, if T matches nothing but B's namespace is
            // urn:SourceCode/Workflow, the third pass returns ProcessReference16.png when T
            // carries the Reference flag, and Process16.png otherwise.
            while (typeRef != null)
            {
                switch (currentNamespace)
                {
                    case "urn:SourceCode/Categories":
                        return CategoriesNamespacePath;
                    case "urn:SourceCode/SmartObjects/SmartObject":
                        // The Reference flag on item picks the reference variant of the icon;
                        // views, forms, workflows and web workflows below follow the same pattern.
                        return item.Flags.Contains(ComplexTypeFlags.Reference) ? SmartObjectRefNamespacePath : SmartObjectNamespacePath;
                    case "urn:SourceCode/SmartObjects/SmartObjectData":
                        return SmartObjectDataNamespacePath;
                    case "urn:SourceCode/SmartObjects/ServiceInstance":
                        return ServiceInstanceNamespacePath;
                    case "urn:SourceCode/SmartObjects/ServiceObject":
                        return ServiceObjectNamespacePath;
                    case "urn:SourceCode/SmartObjects/Service":
                        return ServiceNamespacePath;
                    case "urn:SourceCode/ComponentModel":
                        {
                            // For this namespace the icon comes from the data type of item rather
                            // than from the namespace.
                            return GetImagePathForValueType(item.DataType);
                        }
                    case "urn:SourceCode/EventBus/Events":
                        return CustomEventsNamespacePath;
                    case "urn:SourceCode/SmartForms/View":
                        // A view whose direct base type is named Rule gets the rule icon ahead of
                        // the view or view-reference icon; only the immediate base type's name is
                        // compared, not deeper ancestors.
                        if (item.BaseType != null && item.BaseType.Name.Equals("Rule"))
                        {
                            return RuleNamespacePath;
                        }
                        return item.Flags.Contains(ComplexTypeFlags.Reference) ? ViewRefNamespacePath : ViewNamespacePath;
                    case "urn:SourceCode/SmartForms/Form":
                        // The direct base type's name is tested for Rule, then State, then
                        // Control, and the first match wins; a form with none of these falls
                        // through to the form or form-reference icon.
                        if (item.BaseType != null && item.BaseType.Name.Equals("Rule"))
                        {
                            return RuleNamespacePath;
                        }
                        if (item.BaseType != null && item.BaseType.Name.Equals("State"))
                        {
                            return StateNamespacePath;
                        }
                        if (item.BaseType != null && item.BaseType.Name.Equals("Control"))
                        {
                            return ControlNamespacePath;
                        }
                        return item.Flags.Contains(ComplexTypeFlags.Reference) ? FormRefNamespacePath : FormNamespacePath;
                    // urn:SourceCode/Workflow here and urn:SourceCode/Workflows below map to the
                    // same pair of process icons.
                    case "urn:SourceCode/Workflow":
                        return item.Flags.Contains(ComplexTypeFlags.Reference) ? ProcessRefNamespacePath : WorkflowNamespacePath;
                    case "urn:SourceCode/WebWorkflows":
                        return item.Flags.Contains(ComplexTypeFlags.Reference) ? WebWorkflowRefNamespacePath : WebWorkflowNamespacePath;
                    case "urn:SourceCode/Workflows":
                        return item.Flags.Contains(ComplexTypeFlags.Reference) ? ProcessRefNamespacePath : WorkflowNamespacePath;
                    case "urn:SourceCode/Identities/Users":
                        return UserNamespacePath;
                    case "urn:SourceCode/Identities/Groups":
                        return GroupNamespacePath;
                    case "urn:SourceCode/EnvironmentSettings":
                        return EnvironmentFieldNamespacePath;
                    case "urn:SourceCode/SmartForms/Control":
                        return ControlNamespacePath;
                    case "urn:SourceCode/SmartForms/Image":
                        return ImageNamespacePath;
                    case "urn:SourceCode/SmartForms/Theme":
                        return ThemeNamespacePath;
                    case "urn:SourceCode/SmartForms/Font":
                        return FontNamespacePath;
                    case "urn:SourceCode/SmartForms/ValidationPattern":
                        return ValidationPatternNamespacePath;
                    case "urn:SourceCode/Identities/Roles":
                        return RoleNamespacePath;
                    case "urn:SourceCode/SmartObjects/Association":
                        return SmartObjectAssociationNamespacePath;
                    // Assembly and file namespaces, both plain and workflow ones, all use the file
                    // icon.
                    case "urn:SourceCode/Files/Assembly":
                    case "urn:SourceCode/Files/File":
                        return FileNamespacePath;
                    case "urn:SourceCode/Files/Workflow/Assembly":
                    case "urn:SourceCode/Files/Workflow":
                        return FileNamespacePath;
                    case "urn:SourceCode/SharePoint":
                        {
                            // The tests run in this fixed order, and the first base that typeRef
                            // inherits from decides the icon, so a type inheriting from both
                            // ListSetting and List gets the list-settings icon. IsInheritedFrom is
                            // given both the base type name and the namespace to match.
                            if (typeRef.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint"))
                                return SharePointListSettingsNamespacePath;
                            if (typeRef.IsInheritedFrom("List", "urn:SourceCode/SharePoint"))
                                return SharePointListNamespacePath;
                            if (typeRef.IsInheritedFrom("Server", "urn:SourceCode/SharePoint"))
                                return SharePointServerNamespacePath;
                            if (typeRef.IsInheritedFrom("Site", "urn:SourceCode/SharePoint"))
                                return SharePointSiteNamespacePath;
                            if (typeRef.IsInheritedFrom("Field", "urn:SourceCode/SharePoint"))
                                return SharePointFieldNamespacePath;
                            if (typeRef.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint"))
                                return SharePointWorkflowSettingsNamespacePath;
                            if (typeRef.IsInheritedFrom("WorkflowEvent", "urn:SourceCode/SharePoint"))
                                return SharePointWorkflowEventNamespacePath;
                            if (typeRef.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint"))
                                return SharePointWorkflowEventReceiverNamespacePath;
                            // A SharePoint type matching none of the listed bases gets the unknown
                            // icon directly. That value is non-empty, so the recursive caller does
                            // not go on to the base type.
                            return UnknownTypePath;
                        }
                }

                if (isBaseTypeNamespace == false)
                {
                    isBaseTypeNamespace = true;
                    // Root namespace of the same type, tried before leaving it; typeRef does not
                    // change, only the string the switch sees.
                    currentNamespace = FormalNamespace.Parse(typeRef.Namespace).RootNamespace;
                }
                else
                {
                    isBaseTypeNamespace = false;
                    // Moves to the base type; when there is none, the loop ends.
                    typeRef = typeRef.BaseType;
                    if (typeRef != null)
                    {
                        currentNamespace = typeRef.Namespace;
                    }
                }
            }

            // When no namespace along the chain matched, this returns the type's name, not an
            // image file name. GetTypeRefImagePathRecursive accepts any non-empty value, so this
            // name is what it passes on.
            return item.Name;
        }

        #endregion Items

        #region Message box icon methods

        /// <summary>
        /// Ready and Warning map to their own icons; every other result type, not only errors, gets
        /// the error icon.
        /// </summary>
        internal static string GetMessageTypePath(ValidationResultType validationResultType)
        {
            switch (validationResultType)
            {
                case ValidationResultType.Ready:
                    return GetReadyStatusImagePath();
                case ValidationResultType.Warning:
                    return GetWarningStatusImagePath();
                default:
                    return GetErrorStatusImagePath();
            }
        }

        #endregion Message box icon methods
    }
}
