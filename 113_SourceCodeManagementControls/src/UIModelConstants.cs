/*
 * Maps component-model items to the display text and icons the management controls show for them,
 * and picks the deploy action label for a named item. Every image is read from the project
 * resources once, into a static field, when the class is first initialized. GetItemType and
 * GetImage switch on an item's ItemType. For type references and complex types they hand off to
 * GetTypeRefName or GetTypeRefImage, which try the type's namespace, then its parsed root, then
 * each base type in turn, until a known namespace matches. The versioning helpers parse a
 * namespace with FormalNamespace and choose a create-new-version, use-existing or overwrite label
 * from its root.
 */
#region

using System;
using System.Drawing;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

#endregion

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Interface constants for the Component Management Console.
    /// </summary>
    public static class UIModelConstants
    {
        #region Image Constants
        /// <summary>
        /// Each static readonly initializer reads its resource once, during type initialization.
        /// Every caller then shares that single Image instance rather than getting a fresh copy.
        /// </summary>
        internal static readonly Image CategoriesNamespace = SourceCode.Management.Controls.Properties.Resources.FolderClosed16;
        internal static readonly Image SmartObjectNamespace = SourceCode.Management.Controls.Properties.Resources.SmartObject16px;
        internal static readonly Image ServiceInstanceNamespace = SourceCode.Management.Controls.Properties.Resources.SmartObjectServiceInstance16px;
        internal static readonly Image ServiceNamespace = SourceCode.Management.Controls.Properties.Resources.SmartObjectServiceType16px;
        internal static readonly Image CustomEventsNamespace = SourceCode.Management.Controls.Properties.Resources.Events16;
        internal static readonly Image ViewNamespace = SourceCode.Management.Controls.Properties.Resources.View16;
        internal static readonly Image StateNamespace = SourceCode.Management.Controls.Properties.Resources.State16;
        internal static readonly Image RuleNamespace = SourceCode.Management.Controls.Properties.Resources.Rules16;
        internal static readonly Image FormNamespace = SourceCode.Management.Controls.Properties.Resources.Form16;
        internal static readonly Image WorkflowNamespace = SourceCode.Management.Controls.Properties.Resources.K2Process16;
        internal static readonly Image WebWorkflowNamespace = SourceCode.Management.Controls.Properties.Resources.WebWorkflow;
        internal static readonly Image UserNamespace = SourceCode.Management.Controls.Properties.Resources.User16;
        internal static readonly Image GroupNamespace = SourceCode.Management.Controls.Properties.Resources.Groups16;
        internal static readonly Image EnvironmentFieldNamespace = SourceCode.Management.Controls.Properties.Resources.EnvironmentField16;
        internal static readonly Image ControlNamespace = SourceCode.Management.Controls.Properties.Resources.Control16;
        internal static readonly Image ImageNamespace = SourceCode.Management.Controls.Properties.Resources.Image16;
        internal static readonly Image StyleProfileNamespace = SourceCode.Management.Controls.Properties.Resources.StyleProfile16;

        /// <summary>
        /// Reference variants of the style profile, form, SmartObject, process, view and workflow
        /// icons are returned by GetTypeRefImage only when checkAbstract is true and the type
        /// carries ComplexTypeFlags.Reference.
        /// </summary>
        internal static readonly Image StyleProfileRefNamespace = SourceCode.Management.Controls.Properties.Resources.StyleProfileReference16;
        internal static readonly Image ThemeNamespace = SourceCode.Management.Controls.Properties.Resources.Theme16;
        internal static readonly Image FontNamespace = SourceCode.Management.Controls.Properties.Resources.Font16;
        internal static readonly Image ValidationPatternNamespace = SourceCode.Management.Controls.Properties.Resources.ValidationPattern16;
        internal static readonly Image RoleNamespace = SourceCode.Management.Controls.Properties.Resources.Roles16;
        internal static readonly Image SmartObjectAssociationNamespace = SourceCode.Management.Controls.Properties.Resources.CompositeSmartObject16;
        internal static readonly Image ServiceObjectNamespace = SourceCode.Management.Controls.Properties.Resources.ServiceObject16;
        internal static readonly Image UnknownType = SourceCode.Management.Controls.Properties.Resources.UnknownType;
        internal static readonly Image SmartObjectDataNamespace = SourceCode.Management.Controls.Properties.Resources.SmartBoxDataMove;

        internal static readonly Image VariableImage = Properties.Resources.Variable16;
        internal static readonly Image MethodImage = Properties.Resources.Method16;
        internal static readonly Image PropertiesImage = Properties.Resources.Properties;
        internal static readonly Image Uncategorized = Properties.Resources.Uncategorized16;
        internal static readonly Image FileNamespace = Properties.Resources.File16;

        internal static readonly Image FormRefNamespace = Properties.Resources.FormReference16;
        internal static readonly Image SmartObjectRefNamespace = Properties.Resources.SmartObjectReference16;
        internal static readonly Image ProcessReferenceNamespace = Properties.Resources.ProcessReference16;
        internal static readonly Image ViewRefNamespace = Properties.Resources.ViewReference16;
        internal static readonly Image WebWorkflowRefNamespace = Properties.Resources.WebWorkflow16;

        internal static readonly Image SharePointServerNamespace = Properties.Resources.SPServer16;
        internal static readonly Image SharePointSiteNamespace = Properties.Resources.SPSite16;
        internal static readonly Image SharePointListNamespace = Properties.Resources.SPList16;
        /// <summary>
        /// List settings use the same resource as lists, so both show the same icon.
        /// </summary>
        internal static readonly Image SharePointListSettingsNamespace = Properties.Resources.SPList16;
        internal static readonly Image SharePointWorkflowSettingsNamespace = Properties.Resources.SPWorkflowEventSetting16;
        internal static readonly Image SharePointWorkflowEventNamespace = Properties.Resources.SPWorkflowSetting16;
        internal static readonly Image SharePointFieldNamespace = Properties.Resources.SPCustomField16;
        internal static readonly Image SharePointEventReceiverNamespace = Properties.Resources.SPK2EventReceiver16;

        /// <summary>
        /// The fields from here to the end of the region are static but not readonly, so they can
        /// be reassigned at run time. ParameterImage reads the same resource as UserNamespace, and
        /// GetImage returns it for every parameter.
        /// </summary>
        internal static Image ParameterImage = Properties.Resources.User16;
        internal static Image ClearImage = Properties.Resources.Clear15;
        /// <summary>
        /// Unlike most fields here, these conflict and display images are public, so code outside
        /// this assembly can read them.
        /// </summary>
        public static readonly Image ConflictReadyImage = Properties.Resources.ConflictSuccess15;
        public static readonly Image ConflictWarningImage = Properties.Resources.ConflictWarning15;
        public static readonly Image CannotBeResolvedImage = Properties.Resources.CannotBeResolved;
        public static readonly Image ConflictErrorImage = Properties.Resources.ConflictError15;
        public static readonly Image DisplayWarningImage = Properties.Resources.DisplayWarning;
        public static readonly Image DisplayErrorImage = Properties.Resources.DisplayError;
        internal static Image iButtonHoverImage = Properties.Resources.iButton_32_HoverState;
        internal static Image iButtonImage = Properties.Resources.iButton_32;
        internal static Image InfoImage = Properties.Resources.Info16_2;
        internal static Image BusyDeployingImage = Properties.Resources.PDDeploy15;
        internal static Image NotDeployedImage = Properties.Resources.Grey15;
        internal static Image PackageImage = Properties.Resources.Package16;
        internal static Image ExcludeDeployImage = Properties.Resources.ExcludeDeploy16;
        internal static Image RefreshImage = Properties.Resources.RefreshGreen16;
        internal static Image SelectAllImage = Properties.Resources.SellectAll16;
        internal static Image ClearAllImage = Properties.Resources.ClearAll16;
        internal static Image RemoveImage = Properties.Resources.Remove16;
        internal static Image RemoveWithDependenciesImage = Properties.Resources.RemoveWithDependencies16;
        internal static Image RemoveAllImage = Properties.Resources.RemoveAll16;
        internal static Image PackageByReferenceImage = Properties.Resources.PackageReferenceOnly16;
        internal static Image PackageItemImage = Properties.Resources.PackageItem16;
        internal static Image AnalyseImage = Properties.Resources.Analyze16;
        internal static Image ConfigureImage = Properties.Resources.Configure16;
        internal static Image AddImage = Properties.Resources.Add;
        internal static Image SetAsDefaultImage = Properties.Resources.SetAsDefault16;
        internal static Image UseExistingVersionImage = Properties.Resources.CurrentVersion16;
        internal static Image CreateNewVersionImage = Properties.Resources.NewVersion16;
        internal static Image ChangeValue = Properties.Resources.ChangeValue16;
        internal static Image ExcludeImage = Properties.Resources.Exclude16;
        internal static Image ExcludeDataImage = Properties.Resources.ExcludeData16;
        internal static Image IncludeImage = Properties.Resources.Include16;
        internal static Image IncludeDataImage = Properties.Resources.IncludeData16;
        #endregion Image Constants

        #region String Constants
        /// <summary>
        /// Display names for the reference item kinds, kept as compile-time constants so they are
        /// inlined wherever they are used.
        /// </summary>
        internal const string CategoryItemTypeRef = "Category Reference";
        internal const string SmartObjectItemTypeRef = "SmartObject Reference";
        internal const string ServiceInstanceItemTypeRef = "Service Instance Reference";
        internal const string ServiceItemTypeRef = "Service Reference";
        internal const string AssociationItemTypeRef = "SmartObject Association Reference";
        internal const string CustomEventItemTypeRef = "Event Reference";
        internal const string RoleItemTypeRef = "Role Reference";
        internal const string UserItemTypeRef = "User Reference";
        internal const string GroupItemTypeRef = "Group Reference";
        internal const string ViewItemTypeRef = "View Reference";
        internal const string FormItemTypeRef = "Form Reference";
        internal const string ControlItemTypeRef = "Control Reference";
        internal const string ImageItemTypeRef = "Image Reference";
        internal const string ProcessItemTypeRef = "Process Reference";
        internal const string WebWorkflowItemTypeRef = "Workflow Reference";
        internal const string EnvironmentFieldItemTypeRef = "Environment Field Reference";
        /// <summary>
        /// Used by GetItemType for file items, where {0} receives the extension as returned by
        /// Path.GetExtension, including its leading dot.
        /// </summary>
        internal const string FileItemFormat = "{0} File";
        #endregion String Constants

        #region Helper  Methods
        /// <summary>
        /// Builds the type label for a tree node. It starts from the underlying item's label and
        /// adds a data tag for SmartObject nodes that have linked data children. A null node gives
        /// an empty string.
        /// </summary>
        public static string GetItemType(ViewModelNode item)
        {
            var retval = string.Empty;
            if (item != null)
            {
                // The IModelItem overload returns an empty string for a null item, so a node with
                // no underlying item ends up with an empty label. The checks below are then
                // skipped.
                retval = UIModelConstants.GetItemType(item.UnderlyingItem);
                if (item.UnderlyingItem != null)
                {
                    // The data tag is added only for typed items inheriting from the SmartObject
                    // namespace, and only when the node belongs to a model that has no
                    // CompareContext. In a compare view the plain label is kept.
                    if (item.UnderlyingItem is ITypedItem
                        && ((ITypedItem)item.UnderlyingItem).IsInheritedFrom(@"urn:SourceCode/SmartObjects/SmartObject")
                        && item.Model != null && item.Model.CompareContext == null)
                    {
                        // One child SmartObjectDataNodeRef with a non-null LinkedNode is enough.
                        // Children of other node types, and data refs with no linked node, do not
                        // count.
                        var linkedDataNodes = item.Nodes.OfType<SmartObjectDataNodeRef>().Where(x => x.LinkedNode != null);
                        if (linkedDataNodes.Any())
                        {
                            // For example, a base label of "SmartObject" becomes "SmartObject "
                            // followed by the WithSmoDataTag resource text, joined by a single
                            // space.
                            retval = string.Format("{0} {1}", retval, Resources.WithSmoDataTag);
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Returns the display label for a model item by its ItemType. A null item, or an ItemType
        /// not listed below, yields an empty string.
        /// </summary>
        public static string GetItemType(IModelItem item)
        {
            string retval = string.Empty;

            if (item != null)
            {
                // Ref and non-ref forms of property, method and variable share one label. Type
                // references and complex types go through GetTypeRefName.
                switch (item.ItemType)
                {
                    case ItemTypes.Parameter:
                        retval = Resources.ParameterDisplay;
                        break;
                    case ItemTypes.Property:
                    case ItemTypes.PropertyRef:
                        retval = Resources.PropertyDisplay;
                        break;
                    case ItemTypes.Method:
                    case ItemTypes.MethodRef:
                        retval = Resources.MethodDisplay;
                        break;
                    case ItemTypes.VariableRef:
                    case ItemTypes.Variable:
                        retval = Resources.VariableDisplay;
                        break;
                    case ItemTypes.FileItem:
                        {
                            // The item is cast to FileItem. For a name of "Report.xml" the label
                            // is ".xml File". A name with no extension yields " File", because
                            // Path.GetExtension then returns an empty string.
                            retval = string.Format(FileItemFormat, System.IO.Path.GetExtension(((FileItem)item).Name));
                        }
                        break;
                    case ItemTypes.TypeRef:
                        {
                            TypeRef typeRef = (TypeRef)item;
                            retval = GetTypeRefName(typeRef);
                            if (item.Model != null)
                            {
                                // The model is cast explicitly, so a model that does not implement
                                // IQueryContext throws InvalidCastException here. With no model,
                                // the plain type name is kept.
                                var context = (IQueryContext)item.Model;
                                // A TypeRef does not carry the reference flag itself, so the
                                // stored ComplexType with the same name and namespace is fetched
                                // to read it.
                                var options = GetItemOptions.Create(new ComplexType(typeRef.Name, typeRef.Namespace));
                                var resultComplexType = context.GetItem(options).Result as ComplexType;
                                // If the lookup finds nothing, or finds something that is not a
                                // ComplexType, the plain name from GetTypeRefName stands.
                                if (resultComplexType != null && resultComplexType.Flags.Contains(ComplexTypeFlags.Reference))
                                {
                                    retval = string.Format(Resources.ReferenceTypeDescription, retval);
                                }
                            }
                        }
                        break;
                    case ItemTypes.ComplexType:
                        {
                            // A ComplexType already holds its Flags, so its label is built from
                            // its own reference and flags without a query.
                            ComplexType c = (ComplexType)item;
                            retval = GetTypeRefName(c.GetReference());
                            if (c.Flags.Contains(ComplexTypeFlags.Reference))
                            {
                                retval = string.Format(Resources.ReferenceTypeDescription, retval);
                            }
                        }
                        break;
                    case ItemTypes.PackageDependency:
                        retval = Resources.ModelDisplay;
                        break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns the icon for a model item. The item must not be null, since its ItemType is read
        /// at once. Item types not listed below, such as file items, yield null. checkAbstract is
        /// passed to GetTypeRefImage: when it is false, the reference flag is ignored and
        /// referenced types show their ordinary icon.
        /// </summary>
        public static System.Drawing.Image GetImage(IModelItem item, bool checkAbstract = true)
        {
            System.Drawing.Image retval = null;
            switch (item.ItemType)
            {
                case (ItemTypes.PropertyRef):
                    {
                        // A property whose Value is a VariableRef is shown with the variable icon.
                        // Any other value, including null, shows the properties icon.
                        if (((PropertyRef)item).Value is VariableRef)
                        {
                            retval = UIModelConstants.VariableImage;
                        }
                        else
                        {
                            retval = UIModelConstants.PropertiesImage;
                        }
                    }
                    break;
                case (ItemTypes.Property):
                    {
                        if (((Property)item).Value is VariableRef)
                        {
                            retval = UIModelConstants.VariableImage;
                        }
                        else
                        {
                            retval = UIModelConstants.PropertiesImage;
                        }
                    }
                    break;
                case (ItemTypes.Method):
                case (ItemTypes.MethodRef):
                    retval = UIModelConstants.MethodImage;
                    break;
                case (ItemTypes.VariableRef):
                case (ItemTypes.Variable):
                    retval = UIModelConstants.VariableImage;
                    break;
                case (ItemTypes.Parameter):
                    retval = UIModelConstants.ParameterImage;
                    break;
                case (ItemTypes.TypeRef):
                    {
                        // For type references the icon is chosen entirely by the namespace and
                        // base-type walk in GetTypeRefImage.
                        retval = UIModelConstants.GetTypeRefImage((TypeRef)item, checkAbstract);
                    }
                    break;
                case (ItemTypes.ComplexType):
                    {
                        // Complex types are turned into their reference, so they share the same
                        // icon walk as TypeRef items.
                        retval = UIModelConstants.GetTypeRefImage(((ComplexType)item).GetReference(), checkAbstract);
                    }
                    break;
                case (ItemTypes.PackageDependency):
                    {
                        retval = UIModelConstants.PackageImage;
                    }
                    break;
            }

            return retval;
        }
        #endregion Helper  Methods

        /// <summary>
        /// Turns a type reference into a human-readable kind name. Each type in the base chain gets
        /// two tries: first its full namespace, then the RootNamespace that FormalNamespace.Parse
        /// returns for it. Only after both miss does the walk move to the base type. When the chain
        /// runs out, the original item's own Name is returned.
        /// </summary>
        private static string GetTypeRefName(TypeRef item)
        {
            TypeRef inner = (item);
            bool baseType = false;
            string @namespace = inner.Namespace;
            // Every case either returns or, in the default case, changes @namespace or inner. The
            // loop therefore moves one step per pass until a case matches or the base chain ends.
            while (inner != null)
            {
                switch (@namespace)
                {
                    case (@"urn:SourceCode/Categories"):
                        {
                            return "Category";
                        }
                    case (@"urn:SourceCode/EventBus/Events"):
                        return "Event";
                    case (@"urn:SourceCode/SmartObjects/SmartObject"):
                        return "SmartObject";
                    case (@"urn:SourceCode/SmartObjects/ServiceObject"):
                        return Resources.StringServiceObject;
                    case (@"urn:SourceCode/SmartObjects/SmartObjectData"):
                        return Resources.StringSmartObjectData;
                    case (@"urn:SourceCode/SmartObjects/ServiceInstance"):
                        return "Service Instance";
                    case (@"urn:SourceCode/SmartObjects/Service"):
                        return "Service";
                    case (@"urn:SourceCode/Workflows"):
                        {
                            // For workflows the label is the name of the current type's base type,
                            // taken from the type reached in the walk. "Process" is used only when
                            // that type has no base.
                            if (inner.BaseType != null)
                            {
                                return inner.BaseType.Name;
                            }
                            return "Process";
                        }
                    case (@"urn:SourceCode/Identities/Roles"):
                        return "Role";
                    case (@"urn:SourceCode/Identities/Users"):
                        return "User";
                    case (@"urn:SourceCode/Identities/Groups"):
                        return "Group";
                    case (@"urn:SourceCode/WebWorkflows"):
                        return "Workflow";
                    case (@"urn:SourceCode/EnvironmentSettings/Fields"):
                        return "Field";
                    case (@"urn:SourceCode/SmartForms/View"):
                        // The View and Form checks look at the original item's direct base type,
                        // not at the type the walk has reached. The first matching base name wins,
                        // in the order written.
                        if (item.BaseType != null && item.BaseType.Name.Equals("Rule"))
                        {
                            return "Rule";
                        }
                        if (item.BaseType != null && item.BaseType.Name.Equals("Action"))
                        {
                            return "Action";
                        }
                        return "View";
                    case (@"urn:SourceCode/SmartForms/Form"):
                        // The base name is tested against Rule, then State, then Control, in that
                        // order. A form type with none of these bases is labelled "Form".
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
                    case (@"urn:SourceCode/SmartForms/Control"):
                        return "Control";
                    case (@"urn:SourceCode/SmartForms/Image"):
                        return "Image";
                    case (@"urn:SourceCode/SmartForms/Theme"):
                        return "Theme";
                    case (@"urn:SourceCode/SmartForms/Font"):
                        return "Font";
                    case (@"urn:SourceCode/SmartForms/ValidationPattern"):
                        return "ValidationPattern";
                    case (@"urn:SourceCode/SmartObjects/Association"):
                        return "SmartObject Association";
                    case (@"urn:SourceCode/Files/Assembly"):
                        return "Assembly";
                    case (@"urn:SourceCode/Files/File"):
                        return "File";
                    case (@"urn:SourceCode/SmartForms/StyleProfile"):
                        return "Style Profile";
                    // Workflow file namespaces are labelled "Assembly", the same label as assembly
                    // files.
                    case (@"urn:SourceCode/Files/Workflow"):
                        return "Assembly";
                    case (@"urn:SourceCode/SharePoint"):
                    {
                        // The inheritance checks run in a fixed order and the first match wins. A
                        // type that matches several kinds gets the earliest label. If none match,
                        // it falls back to the generic item resource string.
                        if (inner.IsInheritedFrom("ListSetting", @"urn:SourceCode/SharePoint"))
                        {
                            return string.Format("{0} {1}", Resources.SharePoint, "ListSetting");
                        }
                        if (inner.IsInheritedFrom("List", @"urn:SourceCode/SharePoint"))
                        {
                            return string.Format("{0} {1}", Resources.SharePoint, "List");
                        }
                        if (inner.IsInheritedFrom("Site", @"urn:SourceCode/SharePoint"))
                        {
                            return string.Format("{0} {1}", Resources.SharePoint, "Site");
                        }
                        if (inner.IsInheritedFrom("Server", @"urn:SourceCode/SharePoint"))
                        {
                            return string.Format("{0} {1}", Resources.SharePoint, "Server");
                        }
                        if (inner.IsInheritedFrom("Field", @"urn:SourceCode/SharePoint"))
                        {
                            return string.Format("{0} {1}", Resources.SharePoint, "Field");
                        }
                        if (inner.IsInheritedFrom("WorkflowEvent", @"urn:SourceCode/SharePoint"))
                        {
                            return string.Format("{0} {1}", Resources.SharePoint, "WorkflowEvent");
                        }
                        if (inner.IsInheritedFrom("WorkflowSetting", @"urn:SourceCode/SharePoint"))
                        {
                            return string.Format("{0} {1}", Resources.SharePoint, "WorkflowSetting");
                        }
                        return Resources.SharePointItem;
                    }
                    default:
                        {
                            // On the first miss for a type, @namespace is narrowed to its parsed
                            // root, and the switch is tried again with the same type. On the
                            // second miss, the walk moves to the base type and starts again with
                            // that type's full namespace.
                            if (!baseType)
                            {
                                baseType = true;
                                FormalNamespace fns = FormalNamespace.Parse(inner.Namespace);
                                @namespace = fns.RootNamespace;
                            }
                            else
                            {
                                baseType = false;
                                inner = inner.BaseType;
                                if (inner != null)
                                {
                                    @namespace = inner.Namespace;
                                }
                                else
                                {
                                    // The chain ended without a known namespace, so the caller
                                    // gets the starting item's own name, not the last base type's
                                    // name.
                                    return item.Name;
                                }
                            }
                        }
                        break;
                }
            }
            
            return string.Empty;
        }
        
        /// <summary>
        /// Chooses the icon for a type reference by walking its namespace and base chain, like
        /// GetTypeRefName. The difference is that the first miss strips object names repeatedly,
        /// down to the outermost root, instead of parsing only once. If the chain is used up with
        /// no match, UnknownType is returned.
        /// </summary>
        private static System.Drawing.Image GetTypeRefImage(TypeRef item, bool checkAbstract)
        {
            TypeRef inner = item;
            bool baseType = false;
            string @namespace = inner.Namespace;
            while (inner != null)
            {
                switch (@namespace)
                {
                    case (@"urn:SourceCode/Categories"):
                        return CategoriesNamespace;
                    case (@"urn:SourceCode/SmartObjects/SmartObject"):
                        {
                            // The reference check reads the original item's Flags. A type reached
                            // through the base chain does not contribute its own flag.
                            if (checkAbstract && item.Flags.Contains(ComplexTypeFlags.Reference))
                            {
                                return SmartObjectRefNamespace;
                            }
                            return SmartObjectNamespace;
                        }
                    case (@"urn:SourceCode/SmartObjects/SmartObjectData"):
                        return SmartObjectDataNamespace;
                    case (@"urn:SourceCode/SmartObjects/ServiceInstance"):
                        return ServiceInstanceNamespace;
                    case (@"urn:SourceCode/SmartObjects/ServiceObject"):
                        return ServiceObjectNamespace;
                    case (@"urn:SourceCode/SmartObjects/Service"):
                        return ServiceNamespace;
                    case (@"urn:SourceCode/EventBus/Events"):
                        return CustomEventsNamespace;
                    case (@"urn:SourceCode/SmartForms/View"):
                        // The Rule base check comes before the reference flag. A view rule flagged
                        // as a reference still gets the rule icon.
                        if (item.BaseType != null && item.BaseType.Name.Equals("Rule"))
                        {
                            return RuleNamespace;
                        }
                        if (checkAbstract && item.Flags.Contains(ComplexTypeFlags.Reference))
                        {
                            return ViewRefNamespace;
                        }
                        return ViewNamespace;
                    case (@"urn:SourceCode/SmartForms/Form"):
                        // Forms are checked in the order Rule, State, Control, then the reference
                        // flag, then the plain form icon. The first match wins.
                        if (item.BaseType != null && item.BaseType.Name.Equals("Rule"))
                        {
                            return RuleNamespace;
                        }
                        if (item.BaseType != null && item.BaseType.Name.Equals("State"))
                        {
                            return StateNamespace;
                        }
                        if (item.BaseType != null && item.BaseType.Name.Equals("Control"))
                        {
                            return ControlNamespace;
                        }
                        if (checkAbstract && item.Flags.Contains(ComplexTypeFlags.Reference))
                        {
                            return FormRefNamespace;
                        }
                        return FormNamespace;
                    case (@"urn:SourceCode/Workflows"):
                        {
                            if (checkAbstract && item.Flags.Contains(ComplexTypeFlags.Reference))
                            {
                                return ProcessReferenceNamespace;
                            }
                            return WorkflowNamespace;
                        }
                    case (@"urn:SourceCode/WebWorkflows"):
                        {
                            if (checkAbstract && item.Flags.Contains(ComplexTypeFlags.Reference))
                            {
                                return WebWorkflowRefNamespace;
                            }
                            return WebWorkflowNamespace;
                        }
                    case (@"urn:SourceCode/Identities/Users"):
                        return UserNamespace;
                    case (@"urn:SourceCode/Identities/Groups"):
                        return GroupNamespace;
                    case (@"urn:SourceCode/EnvironmentSettings/Fields"):
                        return EnvironmentFieldNamespace;
                    case (@"urn:SourceCode/SmartForms/Control"):
                        return ControlNamespace;
                    case (@"urn:SourceCode/SmartForms/Image"):
                        return ImageNamespace;
                    case (@"urn:SourceCode/SmartForms/StyleProfile"):
                        {
                            if (checkAbstract && item.Flags.Contains(ComplexTypeFlags.Reference))
                            {
                                return StyleProfileRefNamespace;
                            }
                            return StyleProfileNamespace;
                        }
                    case (@"urn:SourceCode/SmartForms/Theme"):
                        return ThemeNamespace;
                    case (@"urn:SourceCode/SmartForms/Font"):
                        return FontNamespace;
                    case (@"urn:SourceCode/SmartForms/ValidationPattern"):
                        return ValidationPatternNamespace;
                    case (@"urn:SourceCode/Identities/Roles"):
                        return RoleNamespace;
                    case (@"urn:SourceCode/SmartObjects/Association"):
                        return SmartObjectAssociationNamespace;
                    // All four file-related namespaces share the single file icon.
                    case (@"urn:SourceCode/Files/Assembly"):
                    case (@"urn:SourceCode/Files/File"):
                    case (@"urn:SourceCode/Files/Workflow/Assembly"):
                    case (@"urn:SourceCode/Files/Workflow"):
                        return FileNamespace;
                    case (@"urn:SourceCode/SharePoint"):
                    {
                        // The inheritance checks run in order and stop at the first match. Here
                        // Server is tested before Site, and WorkflowSetting before WorkflowEvent.
                        if (inner.IsInheritedFrom("ListSetting", @"urn:SourceCode/SharePoint"))
                        {
                            return SharePointListSettingsNamespace;
                        }
                        if (inner.IsInheritedFrom("List", @"urn:SourceCode/SharePoint"))
                        {
                            return SharePointListNamespace;
                        }
                        if (inner.IsInheritedFrom("Server", @"urn:SourceCode/SharePoint"))
                        {
                            return SharePointServerNamespace;
                        }
                        if (inner.IsInheritedFrom("Site", @"urn:SourceCode/SharePoint"))
                        {
                            return SharePointSiteNamespace;
                        }
                        if (inner.IsInheritedFrom("Field", @"urn:SourceCode/SharePoint"))
                        {
                            return SharePointFieldNamespace;
                        }
                        if (inner.IsInheritedFrom("WorkflowSetting", @"urn:SourceCode/SharePoint"))
                        {
                            return SharePointWorkflowSettingsNamespace;
                        }
                        if (inner.IsInheritedFrom("WorkflowEvent", @"urn:SourceCode/SharePoint"))
                        {
                            return SharePointWorkflowEventNamespace;
                        }
                        if (inner.IsInheritedFrom("EventReceiver", @"urn:SourceCode/SharePoint"))
                        {
                            return SharePointEventReceiverNamespace;
                        }
                        // A type in this namespace that matches none of the known kinds gets the
                        // unknown-type icon at once, without walking further up its base chain.
                        return UIModelConstants.UnknownType;
                    }
                    default:
                        {
                            if (!baseType)
                            {
                                baseType = true;
                                FormalNamespace fns = FormalNamespace.Parse(inner.Namespace);
                                // Each pass replaces @namespace with the parsed root and parses
                                // that root again, while an object name is still present. If the
                                // first parse has no object name, @namespace is left as it was.
                                // The next pass then misses again and moves to the base type.
                                while (!string.IsNullOrEmpty(fns.ObjectName))
                                {
                                    @namespace = fns.RootNamespace;
                                    fns = FormalNamespace.Parse(fns.RootNamespace);
                                }
                            }
                            else
                            {
                                baseType = false;
                                inner = inner.BaseType;
                                if (inner != null)
                                {
                                    @namespace = inner.Namespace;
                                }
                                else
                                {
                                    // With no base type left, inner is null, so the while
                                    // condition fails and the method falls through to the
                                    // unknown-type icon.
                                    @namespace = string.Empty;
                                }
                            }
                        }
                        break;
                }
            }
            return UIModelConstants.UnknownType;
        }

        /// <summary>
        /// Returns true only when ns exactly equals one of the listed namespace strings. The switch
        /// compares strings ordinally, so case and any extra path segments make it return false.
        /// </summary>
        internal static bool IsBaseType(string ns)
        {
            switch (ns)
            {
                case "urn:SourceCode/EnvironmentSettings":
                case "urn:SourceCode/SharePoint":
                case "urn:SourceCode/Workflow":
                case "urn:SourceCode/Identities":
                case "urn:SourceCode/SmartObjects":
                case "urn:SourceCode/SmartForms":
                case "urn:SourceCode/EventBus":
                case "urn:SourceCode/ComponentModel":
                case "urn:SourceCode/Category":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the overwrite or new-version action label for a named item, using the namespace of
        /// a member item or a member reference. Any other kind of item, or null, returns an empty
        /// string.
        /// </summary>
        internal static string GetOverwriteNewVersionActionStringByType(INamedItem INamedItem)
        {
            if (INamedItem is MemberItemBase)
            {
                // The cast is explicit, so a MemberItemBase that reaches this branch must be a
                // ComplexType, or the cast throws InvalidCastException.
                return GetOverwriteNewVersionActionStringBy(((ComplexType)INamedItem).Namespace);
            }
            else if (INamedItem is MemberRefBase)
            {
                return GetOverwriteNewVersionActionStringBy(((MemberRefBase)INamedItem).Namespace);
            }
            return string.Empty;
        }

        /// <summary>
        /// Parses ns and decides the label from its root namespace. Versioned roots get "create new
        /// version", the categories root gets "use existing", and anything else gets "overwrite".
        /// </summary>
        private static string GetOverwriteNewVersionActionStringBy(string ns)
        {
            FormalNamespace fns = FormalNamespace.Parse(ns);
            // Versioning is checked first, so a root that supports versioning never reaches the
            // categories or overwrite cases.
            if (NamespaceSupportVersioning(fns.RootNamespace))
            {
                return Resources.ActionCreateNewVersion;
            }
            else
            {
                switch (fns.RootNamespace)
                {
                    case "urn:SourceCode/Categories":
                        return Resources.ActionUseExisting;
                    default:
                        return Resources.ActionOverwrite;
                }
            }
        }

        /// <summary>
        /// Checks whether the specified model<paramref name="ns"/> supports versioning.
        /// </summary>
        /// <param name="ns">The model namespace.</param>
        /// <returns>true if the specified namespace supports versioning, otherwise false.</returns>
        public static bool NamespaceSupportVersioning(string ns)
        {
            // A null or empty namespace does not support versioning. Otherwise the answer depends
            // on the parsed root, so a namespace whose root is one of the five listed below counts
            // as versioned.
            if (!string.IsNullOrEmpty(ns))
            {
                FormalNamespace fns = FormalNamespace.Parse(ns);
                switch (fns.RootNamespace)
                {
                    case "urn:SourceCode/SmartObjects/SmartObject":
                    case "urn:SourceCode/SmartForms/View":
                    case "urn:SourceCode/SmartForms/Form":
                    case "urn:SourceCode/Workflows":
                    case "urn:SourceCode/WebWorkflows":
                        return true;
                }
            }
            return false;
        }
    }
}
