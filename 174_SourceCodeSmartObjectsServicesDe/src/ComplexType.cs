/*
 * Implements the ComplexType service object of a deployment service broker. DescribeSchema
 * publishes its properties, parameters and twelve methods, and Execute maps an incoming method
 * name to one private handler. Each handler reads its inputs from
 * broker.Service.ServiceObjects[Name], opens the named client session through
 * broker.GetManagerInstance, then queries or edits that session's model of complex types. Most
 * handlers hand a DataTable to broker.ServicePackage.ResultTable. Include, Exclude, Package and
 * RemoveItem change the Reference flag or model membership inside changesets and then synchronize
 * the session. Shared helpers fill result rows with status, category and URL values and decide
 * whether an item can be excluded or removed.
 */
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using ModelComplexType = SourceCode.ComponentModel.ComplexType;
using ModelValidationResult = SourceCode.ComponentModel.ValidationResult;

namespace SourceCode.SmartObjects.Services.Deployment
{
    internal static class ComplexType
    {
        /// <summary>
        /// Full type name tested with IsInheritedFrom against the Service Instance references of a
        /// SmartObject in AddComplexTypeToReturnTable, paired there with the namespace
        /// urn:SourceCode/SmartObjects/Service, to set the IsSmartBoxSMO column.
        /// </summary>
        private const string SmartBoxServiceType = "SourceCode.SmartObjects.Services.SmartBox.SBService";
        /// <summary>
        /// Method Parameters
        /// </summary>
        private static class ParameterNames
        {
            /// <summary>
            /// The string values, not the constant names, are the keys the schema registers and the
            /// handlers read back, so FindItemsReturnCategories is registered and looked up as
            /// "FindItemReturnCategories". Changing a value changes the public parameter name in
            /// both places at once.
            /// </summary>
            public const string FindItemsReturnCategories = "FindItemReturnCategories";
            public const string FindItemsReturnDependencies = "FindItemReturnDependencies";
            public const string PackageIncludeCategories = "PackageIncludeCategories";
            public const string PackageIncludeDependencies = "PackageIncludeDependencies";
            public const string GetPackageItemsIncludeCategories = "GetPackageItemsIncludeCategories";
            public const string GetPackageItemsIncludeSupportingItems = "GetPackageItemsIncludeSupportingItems";
            public const string GetSupportingItemsShowSystemItems = "GetSupportingItemsShowSystemItems";
            public const string FindItemsFilterBaseTypeName = "FindItemsFilterBaseTypeName";
            public const string FindItemsFilterBaseTypeNamespace = "FindItemsFilterBaseTypeNamespace";
            public const string FindItemsUsingFilterBaseTypeName = "FindItemsUsingFilterBaseTypeName";
            public const string FindItemsUsingFilterBaseTypeNamespace = "FindItemsUsingFilterBaseTypeNamespace";
            public const string FindItemsUsedByFilterBaseTypeName = "FindItemsUsedByFilterBaseTypeName";
            public const string FindItemsUsedByFilterBaseTypeNamespace = "FindItemsUsedByFilterBaseTypeNamespace";
        }

        /// <summary>
        /// Property Names
        /// </summary>
        private static class PropertyNames
        {
            /// <summary>
            /// Property keys shared by DescribeSchema, the handlers that read inputs, and the
            /// DataTable column names. AddAndSortOutputElements also sorts by the literal strings
            /// CategoryName, BaseTypeName and DisplayName, so renaming those values means changing
            /// those strings as well.
            /// </summary>
            public const string Id = "Id";
            public const string SessionName = "SessionName";
            public const string DisplayName = "DisplayName";
            public const string Name = "Name";
            public const string Namespace = "Namespace";
            public const string BaseDisplayName = "BaseDisplayName";
            public const string BaseTypeName = "BaseTypeName";
            public const string BaseTypeNamespace = "BaseTypeNamespace";
            public const string ImagePath = "ImagePath";
            public const string ConfigurePropertiesUrl = "ConfigurePropertiesUrl";
            public const string SelectTargetItemUrl = "SelectTargetItemUrl";
            public const string CompareUrl = "CompareUrl";
            public const string Status = "Status";
            public const string StatusImagePath = "StatusImagePath";
            public const string CategoryName = "CategoryName";
            public const string CategoryPath = "CategoryPath";
            public const string Excluded = "Excluded";
            public const string CanExclude = "CanExclude";
            public const string IsSmartBoxSMO = "IsSmartBoxSMO";
            public const string IncludeSmartBoxData = "IncludeSmartBoxData";
            public const string ListName = "ListName";
            public const string FormId = "FormId";
            public const string IsSystem = "IsSystem";
            public const string CtIdList = "CtIdList";
            public const string PackageItemMode = "PackageItemMode";
            public const string CanRemove = "CanRemove";
            public const string IncludeCategory = "IncludeCategory";
        }

        #region Enums
        /// <summary>
        /// Each member names one schema method, and Execute parses incoming names against these
        /// members. Values run from zero in declaration order, so Enum.TryParse also accepts a
        /// numeric string, and "1" selects Package.
        /// </summary>
        private enum ComplexTypeMethods
        {
            DiscoverItems,
            Package,
            GetPackageItems,
            GetInstalledTypes,
            FindItems,
            FindItemsUsing,
            FindItemsUsedBy,
            GetSupportingItems,
            Include,
            Exclude,
            SetDefaultForm,
            RemoveItem
        }
        #endregion

        /// <summary>
        /// Service Object Name
        /// </summary>
        public const string Name = "ComplexType";
        /// <summary>
        /// Alias of Name, so the service object name and its service type are both "ComplexType".
        /// </summary>
        public const string SmartObjectType = Name;

        /// <summary>
        /// Describes the ComplexType service object schema
        /// </summary>
        /// <param name="serviceInstance"></param>
        /// <param name="serviceFolders"></param>
        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            #region Service Object

            // Properties are declared once for the whole object, and methods pick from them by
            // name. Parameters for DiscoverItems, Package, GetPackageItems and GetSupportingItems
            // are also registered with WithParameterDefinition just before the method that takes
            // them. Each WithMethodBuilder … EndMethod pair describes one handler's inputs,
            // parameters and returned fields. An enum member needs a case in Execute's switch for
            // its handler to run.
            var service = new ServiceObjectBuilder<ComplexTypeMethods>(Name)
                .WithServiceType(Name)
                #region Properties

                .WithProperty(PropertyNames.Id, SoType.Number)
                .WithProperty(PropertyNames.SessionName, SoType.Text)
                .WithProperty(PropertyNames.DisplayName, SoType.Text)
                .WithProperty(PropertyNames.Name, SoType.Text)
                .WithProperty(PropertyNames.Namespace, SoType.Text)
                .WithProperty(PropertyNames.BaseDisplayName, SoType.Text)
                .WithProperty(PropertyNames.BaseTypeName, SoType.Text)
                .WithProperty(PropertyNames.BaseTypeNamespace, SoType.Text)
                .WithProperty(PropertyNames.ImagePath, SoType.Text)
                .WithProperty(PropertyNames.ConfigurePropertiesUrl, SoType.Text)
                .WithProperty(PropertyNames.SelectTargetItemUrl, SoType.Text)
                .WithProperty(PropertyNames.CompareUrl, SoType.Text)
                .WithProperty(PropertyNames.Status, SoType.Text)
                .WithProperty(PropertyNames.StatusImagePath, SoType.Text)
                .WithProperty(PropertyNames.CategoryName, SoType.Text)
                .WithProperty(PropertyNames.CategoryPath, SoType.Text)
                .WithProperty(PropertyNames.Excluded, SoType.YesNo)
                .WithProperty(PropertyNames.CanExclude, SoType.YesNo)
                .WithProperty(PropertyNames.IsSmartBoxSMO, SoType.YesNo)
                .WithProperty(PropertyNames.IncludeSmartBoxData, SoType.YesNo)
                .WithProperty(PropertyNames.ListName, SoType.Text)
                .WithProperty(PropertyNames.FormId, SoType.Number)
                .WithProperty(PropertyNames.IsSystem, SoType.YesNo)
                .WithProperty(PropertyNames.CtIdList, SoType.Text)
                .WithProperty(PropertyNames.PackageItemMode, SoType.Text)
                .WithProperty(PropertyNames.CanRemove, SoType.YesNo)
                .WithProperty(PropertyNames.IncludeCategory, SoType.YesNo)
                #endregion
                #region Method Parameters

                .WithParameterDefinition(ParameterNames.FindItemsReturnCategories, SoType.YesNo)
                .WithParameterDefinition(ParameterNames.FindItemsReturnDependencies, SoType.YesNo)
                .WithMethodBuilder(ComplexTypeMethods.DiscoverItems, MethodType.List)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.Name)
                .WithInput(true, PropertyNames.Namespace)
                .WithInput(true, PropertyNames.BaseTypeName)
                .WithInput(true, PropertyNames.BaseTypeNamespace)
                .WithParameter(ParameterNames.FindItemsReturnCategories, SoType.YesNo, true, ComplexTypeResources.ParamFindItemsReturnCategories)
                .WithParameter(ParameterNames.FindItemsReturnDependencies, SoType.YesNo, true, ComplexTypeResources.ParamFindItemsReturnDependencies)
                .WithReturn(PropertyNames.DisplayName, PropertyNames.ImagePath, PropertyNames.Name, PropertyNames.Namespace, PropertyNames.BaseTypeName, PropertyNames.BaseTypeNamespace)
                .EndMethod()

                .WithParameterDefinition(ParameterNames.PackageIncludeCategories, SoType.YesNo)
                .WithParameterDefinition(ParameterNames.PackageIncludeDependencies, SoType.YesNo)
                .WithMethodBuilder(ComplexTypeMethods.Package, MethodType.List)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.Name)
                .WithInput(true, PropertyNames.Namespace)
                .WithInput(true, PropertyNames.BaseTypeName)
                .WithInput(true, PropertyNames.BaseTypeNamespace)
                .WithParameter(ParameterNames.PackageIncludeCategories, SoType.YesNo, true, ComplexTypeResources.ParamPackageIncludeCategories)
                .WithParameter(ParameterNames.PackageIncludeDependencies, SoType.YesNo, true, ComplexTypeResources.ParamPackageIncludeDependencies)
                .WithReturn(PropertyNames.Id, PropertyNames.DisplayName, PropertyNames.Name, PropertyNames.Namespace, PropertyNames.BaseTypeName, PropertyNames.BaseTypeNamespace)
                .EndMethod()

                .WithParameterDefinition(ParameterNames.GetPackageItemsIncludeCategories, SoType.YesNo)
                .WithParameterDefinition(ParameterNames.GetPackageItemsIncludeSupportingItems, SoType.YesNo)
                .WithMethodBuilder(ComplexTypeMethods.GetPackageItems, MethodType.List)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.ListName)
                .WithParameter(ParameterNames.GetPackageItemsIncludeCategories, SoType.YesNo, false, ComplexTypeResources.ParamGetPackageItemsIncludeCategories)
                .WithParameter(ParameterNames.GetPackageItemsIncludeSupportingItems, SoType.YesNo, false, ComplexTypeResources.ParamGetPackageItemsIncludeSupportingItems)
                .WithReturn(PropertyNames.Id, PropertyNames.ImagePath, PropertyNames.ConfigurePropertiesUrl, PropertyNames.DisplayName, PropertyNames.Name, PropertyNames.Namespace, PropertyNames.BaseDisplayName, PropertyNames.BaseTypeName, 
                PropertyNames.BaseTypeNamespace, PropertyNames.Status, PropertyNames.StatusImagePath, PropertyNames.CategoryName, PropertyNames.CategoryPath, PropertyNames.Excluded, PropertyNames.CanExclude, PropertyNames.IsSmartBoxSMO, PropertyNames.IncludeSmartBoxData, PropertyNames.CanRemove)
                .EndMethod()
                
                .WithMethodBuilder(ComplexTypeMethods.GetInstalledTypes, MethodType.List)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.Name)
                .WithInput(true, PropertyNames.Namespace)
                .WithInput(true, PropertyNames.BaseTypeName)
                .WithInput(true, PropertyNames.BaseTypeNamespace)
                .WithReturn(PropertyNames.Id, PropertyNames.ImagePath, PropertyNames.ConfigurePropertiesUrl, PropertyNames.DisplayName, PropertyNames.Name, PropertyNames.Namespace, PropertyNames.BaseDisplayName, PropertyNames.BaseTypeName, PropertyNames.BaseTypeNamespace, 
                PropertyNames.Status, PropertyNames.StatusImagePath, PropertyNames.CategoryName, PropertyNames.CategoryPath, PropertyNames.Excluded, PropertyNames.CanExclude, PropertyNames.IsSmartBoxSMO, PropertyNames.IncludeSmartBoxData)
                .EndMethod()

                .WithMethodBuilder(ComplexTypeMethods.FindItems, MethodType.List)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.Name)
                .WithInput(true, PropertyNames.Namespace)
                .WithInput(true, PropertyNames.BaseTypeName)
                .WithInput(true, PropertyNames.BaseTypeNamespace)
                .WithParameter(ParameterNames.FindItemsFilterBaseTypeName, SoType.Text, false, ComplexTypeResources.ParamFindItemsFilterBaseTypeName)
                .WithParameter(ParameterNames.FindItemsFilterBaseTypeNamespace, SoType.Text, false, ComplexTypeResources.ParamFindItemsFilterBaseTypeNamespace)
                .WithReturn(PropertyNames.Name, PropertyNames.Namespace, PropertyNames.DisplayName, PropertyNames.BaseTypeName, PropertyNames.BaseTypeNamespace, PropertyNames.IsSystem)
                .EndMethod()

                .WithMethodBuilder(ComplexTypeMethods.FindItemsUsedBy, MethodType.List)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.Name)
                .WithInput(true, PropertyNames.Namespace)
                .WithInput(true, PropertyNames.BaseTypeName)
                .WithInput(true, PropertyNames.BaseTypeNamespace)
                .WithParameter(ParameterNames.FindItemsUsedByFilterBaseTypeName, SoType.Text, false, ComplexTypeResources.ParamFindItemsUsedByFilterBaseTypeName)
                .WithParameter(ParameterNames.FindItemsUsedByFilterBaseTypeNamespace, SoType.Text, false, ComplexTypeResources.ParamFindItemsUsedByFilterBaseTypeNamespace)
                .WithReturn(PropertyNames.Name, PropertyNames.Namespace, PropertyNames.DisplayName, PropertyNames.BaseTypeName, PropertyNames.BaseTypeNamespace, PropertyNames.IsSystem)
                .EndMethod()

                .WithMethodBuilder(ComplexTypeMethods.FindItemsUsing, MethodType.List)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.Name)
                .WithInput(true, PropertyNames.Namespace)
                .WithInput(true, PropertyNames.BaseTypeName)
                .WithInput(true, PropertyNames.BaseTypeNamespace)
                .WithParameter(ParameterNames.FindItemsUsingFilterBaseTypeName, SoType.Text, false, ComplexTypeResources.ParamFindItemsUsingFilterBaseTypeName)
                .WithParameter(ParameterNames.FindItemsUsingFilterBaseTypeNamespace, SoType.Text, false, ComplexTypeResources.ParamFindItemsUsingFilterBaseTypeNamespace)
                .WithReturn(PropertyNames.Name, PropertyNames.Namespace, PropertyNames.DisplayName, PropertyNames.BaseTypeName, PropertyNames.BaseTypeNamespace, PropertyNames.IsSystem)
                .EndMethod()

                .WithParameterDefinition(ParameterNames.GetSupportingItemsShowSystemItems, SoType.YesNo)
                .WithMethodBuilder(ComplexTypeMethods.GetSupportingItems, MethodType.List)
                .WithInput(true, PropertyNames.SessionName)
                .WithParameter(ParameterNames.GetSupportingItemsShowSystemItems, SoType.YesNo, false, ComplexTypeResources.ShowSystemItems)
                .WithReturn(PropertyNames.Id, PropertyNames.ImagePath, PropertyNames.ConfigurePropertiesUrl, PropertyNames.DisplayName, PropertyNames.Name, PropertyNames.Namespace, PropertyNames.BaseDisplayName, PropertyNames.BaseTypeName, 
                PropertyNames.BaseTypeNamespace, PropertyNames.Status, PropertyNames.StatusImagePath, PropertyNames.CategoryName, PropertyNames.CategoryPath, PropertyNames.Excluded, PropertyNames.CanExclude, PropertyNames.IsSmartBoxSMO, PropertyNames.IncludeSmartBoxData)
                .EndMethod()

                .WithMethodBuilder(ComplexTypeMethods.Include, MethodType.Create)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.Name)
                .WithInput(true, PropertyNames.Namespace)
                .WithInput(false, PropertyNames.PackageItemMode)
                .WithInput(false, PropertyNames.IncludeCategory)
                .WithReturn(PropertyNames.Status)
                .EndMethod()

                .WithMethodBuilder(ComplexTypeMethods.Exclude, MethodType.Create)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.Name)
                .WithInput(true, PropertyNames.Namespace)
                .WithReturn(PropertyNames.Id)
                .EndMethod()

                .WithMethodBuilder(ComplexTypeMethods.SetDefaultForm, MethodType.Create)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.FormId)
                .EndMethod()

                .WithMethodBuilder(ComplexTypeMethods.RemoveItem, MethodType.Create)
                .WithInput(true, PropertyNames.SessionName)
                .WithInput(true, PropertyNames.CtIdList)
                .EndMethod()
                #endregion
                .Service;

            // The built object is cleared of a version and added to serviceInstance.ServiceObjects
            // under Name, which is the key every handler later uses to read
            // broker.Service.ServiceObjects[Name].
            service.Version = string.Empty;
            serviceInstance.ServiceObjects.Create(service);

            #endregion
        }

        /// <summary>
        /// Dispatches one call. The method string is matched against ComplexTypeMethods with case
        /// ignored, so "findItemsUsing" runs FindItemsUsing. A string that does not parse throws
        /// NotImplementedException, with the service name and the method name formatted into
        /// MethodNotSupportedError. Handlers read their own inputs from the broker, so only the
        /// name is passed.
        /// </summary>
        public static void Execute(DeploymentService broker, string method)
        {
            ComplexTypeMethods actualMethod;
            if (!Enum.TryParse(method, true, out actualMethod))
                throw new NotImplementedException(string.Format(Resources.MethodNotSupportedError, Name, method));
            // Every enum member has a case here, so each defined method name reaches exactly one
            // handler; GetInstalledTypes is served by GetInstatlledTypes.
            switch (actualMethod)
            {
                case ComplexTypeMethods.DiscoverItems:
                    DiscoverItems(broker);
                    break;
                case ComplexTypeMethods.Package:
                    Package(broker);
                    break;
                case ComplexTypeMethods.GetPackageItems:
                    GetPackageItems(broker);
                    break;
                case ComplexTypeMethods.GetInstalledTypes:
                    GetInstatlledTypes(broker);
                    break;
                case ComplexTypeMethods.FindItems:
                    FindItems(broker);
                    break;
                case ComplexTypeMethods.FindItemsUsedBy:
                    FindItemsUsedBy(broker);
                    break;
                case ComplexTypeMethods.FindItemsUsing:
                    FindItemsUsing(broker);
                    break;
                case ComplexTypeMethods.GetSupportingItems:
                    GetSupportingItems(broker);
                    break;
                case ComplexTypeMethods.Include:
                    Include(broker);
                    break;
                case ComplexTypeMethods.Exclude:
                    Exclude(broker);
                    break;
                case ComplexTypeMethods.SetDefaultForm:
                    SetDefaultForm(broker);
                    break;
                case ComplexTypeMethods.RemoveItem:
                    RemoveItem(broker);
                break;
            }
        }
        /// <summary>
        /// Chooses a configuration page by item kind. Items derived from Service Instance get
        /// ConfigureServiceInstance.aspx; this test runs first, so a Reference-flagged service
        /// instance still gets it. Complex types carrying the Reference flag get
        /// ConfigureProperties.aspx, and anything else, including null, gets the bare error page
        /// path. The session name is percent-escaped: id 42 in session "My Session" yields
        /// ConfigureServiceInstance.aspx?SessionName=My%20Session&amp;ItemId=42.
        /// </summary>
        internal static string GetConfigureUrl(ITypedItem item, string sessionName)
        {
            if (item != null && item.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
            {
                return string.Format(CultureInfo.InvariantCulture, "ConfigureServiceInstance.aspx?SessionName={0}&ItemId={1}", Uri.EscapeDataString(sessionName), ((IModelItem)item).Id);
            }
            if (item != null && item is ModelComplexType && ((ModelComplexType)item).Flags.Contains(ComplexTypeFlags.Reference))
            {
                return string.Format(CultureInfo.InvariantCulture, "ConfigureProperties.aspx?SessionName={0}&ItemId={1}", Uri.EscapeDataString(sessionName), ((IModelItem)item).Id);
            }
            return string.Format("ErrorPage.aspx?");

        }
        internal static string GetSelectTargetItemUrl(ClientSession session, TypeRef typeRef)
        {
            return string.Empty;
        }

        internal static string GetCompareUrl(ClientSession session, TypeRef typeRef)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the display name, falling back to Name when it is null or empty, and to an empty
        /// string for a null member. Table display names, category names and category path segments
        /// all go through here.
        /// </summary>
        internal static string GetMemberDisplayName(MemberItemBase type)
        {
            if (type == null) return string.Empty;
            return string.IsNullOrEmpty(type.DisplayName) ? type.Name : type.DisplayName;
        }
        /// <summary>
        /// Resolves typeRef in the session and names it by DisplayName, or Name when that is empty,
        /// when the resolved type lacks the Reference flag or lives in urn:SourceCode/Workflow.
        /// Otherwise it names typeRef.BaseType through a recursive call, and with no base it uses
        /// typeRef.Name. The flags argument only controls the suffix: when it contains Reference, "
        /// Reference" is appended. A non-reference base type named "SmartObject", passed with a
        /// Reference-flagged item's flags, becomes "SmartObject Reference".
        /// </summary>
        internal static string GetReturnTypeDisplayName(ClientSession clientSession, TypeRef typeRef, ComplexTypeFlags flags = ComplexTypeFlags.None)
        {
            string displayName = "";
            if (typeRef == null) throw new ArgumentNullException(nameof(typeRef));
            if (clientSession == null) throw new ArgumentNullException(nameof(clientSession));
            var type = (ModelComplexType)clientSession.GetItem(GetItemOptions.CreateInclude(typeRef, GetOptionFlags.None)).Result;
            var isReference = false;
            // The type is resolved again through GetComplexTypeFromTypeRef so that isReference
            // reads the flags of the model item. When that lookup yields no complex type,
            // isReference stays false and the type is named directly.
            var complexTypeFromTypeRef = GetComplexTypeFromTypeRef(clientSession, (TypeRef)type);
            if (complexTypeFromTypeRef != null)
            {
                isReference = complexTypeFromTypeRef.Flags.Contains(ComplexTypeFlags.Reference);
            }
            if ((type != null && !isReference) || type.Namespace.Equals("urn:SourceCode/Workflow"))
            {
                if (string.IsNullOrEmpty(type.DisplayName))
                {
                    displayName = type.Name;
                }
                else
                {
                    displayName = type.DisplayName;
                }
            }
            else if (typeRef.BaseType != null)
            {
                displayName = GetReturnTypeDisplayName(clientSession, typeRef.BaseType, flags);
            }
            else
            {
                displayName = typeRef.Name;
            }
            if (flags.Contains(ComplexTypeFlags.Reference))
            {
                displayName += " Reference";
            }
            return displayName;
        }

        /// <summary>
        /// Looks the reference up in any query context and returns the item only when it is a
        /// complex type. Any other item kind, or no item, gives null through the as cast.
        /// </summary>
        internal static ModelComplexType GetComplexTypeFromTypeRef(IQueryContext resolvingContext, TypeRef typeRef)
        {
            return resolvingContext.GetItem(GetItemOptions.CreateInclude(typeRef, GetOptionFlags.None)).Result as ModelComplexType;
        }

        /// <summary>
        /// Finds out if a particular item is not packaged but additional
        /// </summary>
        /// <param name="item"></param>
        /// <param name="includeSystemItems"></param>
        /// <returns></returns>
        internal static bool IsAdditionalItem(ITypedItem item, bool includeSystemItems)
        {
            // Packaged kinds are never additional. With system items requested, every other item
            // counts except SmartObject associations, SharePoint list and workflow settings,
            // categories and service objects. Without them, only Miscellaneous Field and Service
            // Instance items count. A Service Instance is therefore additional in both modes,
            // while a category is additional in neither.
            if (IsPackagedItem(item)) return false;
            if (includeSystemItems)
            {
                if (item.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects") ||
                    item.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint") ||
                    item.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint") ||
                    item.IsInheritedFrom("Category", "urn:SourceCode/Category") ||
                    item.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"))
                {
                    return false;
                }
                return true;
            }

            if (item.IsInheritedFrom("Miscellaneous Field", "urn:SourceCode/EnvironmentSettings") ||
                item.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Finds out if a particular item definition exists in a package
        /// </summary>
        /// <param name="item"></param>
        /// <returns>TRUE-Packaged</returns>
        internal static bool IsPackagedItem(ITypedItem item)
        {
            // An item is packaged when it derives from SmartObject, Form, View or Workflow in
            // their namespaces. GetPackageItems always lists these, and IsAdditionalItem rejects
            // them before any other test.
            if (
                item.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") ||
                item.IsInheritedFrom("Form", "urn:SourceCode/SmartForms") ||
                item.IsInheritedFrom("View", "urn:SourceCode/SmartForms") ||
                item.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the first Category among the items that use the given item and returns that
        /// category's display name, or an empty string when no category uses it. A Workflow Process
        /// is first swapped for the same-named item in urn:SourceCode/WebWorkflows when one exists,
        /// and the category lookup is then made for that item instead.
        /// </summary>
        internal static string GetCategoryDisplayName(ClientSession clientSession, ModelComplexType item)
        {

            var actualItem = item;

            if (item.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
            {
                var webworkflow = clientSession.Model.GetModelItemsByName<ModelComplexType>(item.Name, "urn:SourceCode/WebWorkflows").FirstOrDefault();
                if (webworkflow != null)
                {
                    actualItem = webworkflow;
                }
            }

            var options = SourceCode.ComponentModel.QueryItemOptions.Create(actualItem.GetReference(), QueryItemSelectionMode.ItemsUsingCurrentItem);
            // FirstOrDefault keeps one category; when several categories use the item, the first
            // one FindItems returns wins.
            var category = clientSession.Model.FindItems(options).Result.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")).FirstOrDefault();
            if (category != null)
            {
                return GetMemberDisplayName(clientSession.Model.GetModelItemsByName<ModelComplexType>(category.Name, category.Namespace).FirstOrDefault());
            }
            return string.Empty;
        }

        /// <summary>
        /// Appends the display name of the category named by typeRef, then finds the Category that
        /// uses this category and recurses into it. The list therefore grows from the innermost
        /// category outward and ends at a category that no other category uses. A name that
        /// resolves to no model item stops the walk without adding anything.
        /// </summary>
        private static void GetCategoryPathRecursive(ClientSession clientSession, TypedItemRefBase typeRef, ref List<string> path)
        {
            var category = clientSession.Model.GetModelItemsByName<ModelComplexType>(typeRef.Name, typeRef.Namespace).FirstOrDefault();
            if (category != null)
            {
                path.Add(GetMemberDisplayName(category));
                var options = SourceCode.ComponentModel.QueryItemOptions.Create(category.GetReference(), QueryItemSelectionMode.ItemsUsingCurrentItem);
                var parent = clientSession.Model.FindItems(options).Result.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")).FirstOrDefault();
                if (parent != null)
                {
                    GetCategoryPathRecursive(clientSession, parent, ref path);
                }
            }
        }
        /// <summary>
        /// Builds a backslash-separated path from the outermost to the innermost category. The
        /// recursion collects names innermost first, and Reverse flips them. For an item in Reports
        /// whose parent is Finance, the list [Reports, Finance] is reversed to [Finance, Reports],
        /// giving Finance\Reports. An item with no category gives an empty string.
        /// </summary>
        internal static string GetCategoryPath(ClientSession clientSession, ModelComplexType item)
        {
            var pathlist = new List<string>();
            var options = SourceCode.ComponentModel.QueryItemOptions.Create(item.GetReference(), QueryItemSelectionMode.ItemsUsingCurrentItem);
            var category = clientSession.Model.FindItems(options).Result.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")).FirstOrDefault();
            if (category != null)
            {
                GetCategoryPathRecursive(clientSession, category, ref pathlist);
            }
            if (pathlist.Count > 0)
            {
                var sb = new StringBuilder();
                pathlist.Reverse();
                sb.Append(pathlist[0]);
                if (pathlist.Count > 1)
                {
                    // Index 0 is written without a separator, so the path never starts with a
                    // backslash and a single category yields just its name.
                    for (var i = 1; i < pathlist.Count; i++)
                    {
                        sb.Append(@"\" + pathlist[i]);
                    }
                }
                return sb.ToString();
            }

            return string.Empty;
        }

        #region Deployment Packaging Methods
        /// <summary>
        /// Asks the session which items packaging the given type would bring in and returns one row
        /// per discovered complex type. FindItemsReturnDependencies picks full dependencies or
        /// dependencies as references. FindItemsReturnCategories decides whether Category-based
        /// items stay in the output.
        /// </summary>
        private static void DiscoverItems(DeploymentService broker)
        {
            var methodName = ComplexTypeMethods.DiscoverItems.ToString();
            var methods = broker.Service.ServiceObjects[Name].Methods;

            // A null parameter value means false. Any other value goes through Convert.ToBoolean
            // on its string form, so only True or False in any letter case is accepted; other text
            // throws FormatException.
            var paramFindItemsReturnCategories = methods[methodName].MethodParameters[ParameterNames.FindItemsReturnCategories].Value != null ? Convert.ToBoolean((methods[methodName].MethodParameters[ParameterNames.FindItemsReturnCategories].Value).ToString()) : false;
            var paramFindItemsReturnDependencies = methods[methodName].MethodParameters[ParameterNames.FindItemsReturnDependencies].Value != null ? Convert.ToBoolean((methods[methodName].MethodParameters[ParameterNames.FindItemsReturnDependencies].Value).ToString()) : false;

            var so = broker.Service.ServiceObjects[Name];

            // All five properties are read through ToString, so each must be supplied; a null
            // Value throws before the session is opened. The base type pair becomes the parent of
            // the TypeRef built below.
            var sessionName = (so.Properties[PropertyNames.SessionName].Value).ToString();
            var name = (so.Properties[PropertyNames.Name].Value).ToString();
            var nameSpace = (so.Properties[PropertyNames.Namespace].Value).ToString();
            var baseTypeName = (so.Properties[PropertyNames.BaseTypeName].Value).ToString();
            var baseTypeNamespace = (so.Properties[PropertyNames.BaseTypeNamespace].Value).ToString();

            var returnTable = new DataTable();
            returnTable.Columns.Add(PropertyNames.DisplayName);
            returnTable.Columns.Add(PropertyNames.Name);
            returnTable.Columns.Add(PropertyNames.Namespace);
            returnTable.Columns.Add(PropertyNames.BaseTypeName);
            returnTable.Columns.Add(PropertyNames.BaseTypeNamespace);

            using (var clientManager = broker.GetManagerInstance())
            {
                // A null session is reported as SessionDoesNotExistError before it is wrapped in
                // using, so no query runs against a missing session.
                var clientSession = clientManager.OpenSession(sessionName);
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);

                using (clientSession)
                {
                    clientSession.DisconnectOnClose = true;

                    var typeRef = new TypeRef(name, nameSpace, new TypeRef(baseTypeName, baseTypeNamespace));
                    var po = PackageItemOptions.Create();
                    // A false dependencies parameter selects IncludeDependenciesAsReference rather
                    // than leaving dependencies out of the discovery.
                    po.Include(typeRef, paramFindItemsReturnDependencies ? PackageItemMode.IncludeDependencies : PackageItemMode.IncludeDependenciesAsReference);
                    IEnumerable<ModelComplexType> discoveredItemsIncludeCategories = null;


                    // DiscoverItems fills discoveredItemsIncludeCategories through the out
                    // argument, and both branches below enumerate that same sequence.
                    clientSession.DiscoverItems(po, out discoveredItemsIncludeCategories);

                    if (paramFindItemsReturnCategories)
                    {
                        foreach (var complexType in discoveredItemsIncludeCategories)
                        {
                            var baseTypeNameValue = complexType.BaseType != null ? complexType.BaseType.Name : string.Empty;
                            var baseTypeNamespaceValue = complexType.BaseType != null ? complexType.BaseType.Namespace : string.Empty;

                            returnTable.Rows.Add(complexType.DisplayName, complexType.Name, complexType.Namespace, baseTypeNameValue, baseTypeNamespaceValue);
                        }
                    }
                    else
                    {
                        //Return all except categories
                        foreach (var complexType in discoveredItemsIncludeCategories)
                        {
                            // A row is dropped only when the base name is exactly Category and the
                            // base namespace is exactly urn:SourceCode/Category, compared
                            // case-sensitively. A type derived from Category in another namespace
                            // is still returned, and so is a type with no base type, whose base
                            // values are empty strings.
                            var baseTypeNameValue = complexType.BaseType != null ? complexType.BaseType.Name : string.Empty;
                            var baseTypeNamespaceValue = complexType.BaseType != null ? complexType.BaseType.Namespace : string.Empty;

                            //don't include categories
                            if (string.Compare(baseTypeNameValue, "Category") != 0 || string.Compare(baseTypeNamespaceValue, "urn:SourceCode/Category") != 0)
                            {
                                returnTable.Rows.Add(complexType.DisplayName, complexType.Name, complexType.Namespace, baseTypeNameValue, baseTypeNamespaceValue);
                            }
                        }
                    }
                }
            }

            // The table is assigned after the session and manager are disposed; it holds only
            // copied string values.
            broker.ServicePackage.ResultTable = returnTable;
        }
        /// <summary>
        /// Packages the given type into the session model, then looks the item up by name and
        /// namespace. If packaging left the item flagged as Reference, the flag is cleared in a
        /// changeset, the session is synchronized, and the item's Id is returned as the only row.
        /// When the item is missing or carries no Reference flag, the table has the Id column and
        /// no rows.
        /// </summary>
        private static void Package(DeploymentService broker)
        {
            var methodName = ComplexTypeMethods.Package.ToString();
            var methods = broker.Service.ServiceObjects[Name].Methods;

            var paramIncludeCategories = (string)methods[methodName].MethodParameters[ParameterNames.PackageIncludeCategories].Value;
            var paramIncludeDependencies = (string)methods[methodName].MethodParameters[ParameterNames.PackageIncludeDependencies].Value;

            // bool.TryParse assigns its out argument on every call, so a null or unparsable
            // parameter leaves the flag false rather than the initial true. "true" and "TRUE" both
            // parse.
            bool includeCategories = true;
            bool.TryParse(paramIncludeCategories, out includeCategories);
            bool includeDependencies = true;
            bool.TryParse(paramIncludeDependencies, out includeDependencies);

            var so = broker.Service.ServiceObjects[Name];

            // Values are cast to string, so a non-string property value throws
            // InvalidCastException, while a null value passes into the TypeRef as a null string.
            var sessionName = (string)so.Properties[PropertyNames.SessionName].Value;
            var name = (string)so.Properties[PropertyNames.Name].Value;
            var nameSpace = (string)so.Properties[PropertyNames.Namespace].Value;
            var baseTypeName = (string)so.Properties[PropertyNames.BaseTypeName].Value;
            var baseTypeNamespace = (string)so.Properties[PropertyNames.BaseTypeNamespace].Value;

            var returnTable = new DataTable();
            returnTable.Columns.Add(PropertyNames.Id, typeof(Int32));

            using (var clientManager = broker.GetManagerInstance())
            using (var clientSession = clientManager.OpenSession(sessionName))
            {
                clientSession.DisconnectOnClose = true;

                //Populate the service broker model for the corresponding packaged item
                // -> set package parameters and
                // -> package item
                var po = PackageItemOptions.Create();
                po.IncludeParentCategories = includeCategories;
                po.PackageItemMode = includeDependencies ? PackageItemMode.IncludeDependencies : PackageItemMode.IncludeDependenciesAsReference;
                po.Include(new TypeRef(name, nameSpace, new TypeRef(baseTypeName, baseTypeNamespace)));
                // PackageItems is a single call here, while Include uses the BeginPackageItems and
                // EndPackageItems pair and checks ItemsPackaged.
                clientSession.PackageItems(po);

                //Retrieve back the definition and it's unique id, send the result table for the respective id back
                var packagedItem = clientSession.Model.GetModelItemsByName<ModelComplexType>(name, nameSpace).FirstOrDefault();
                if (packagedItem != null)
                {
                    // Clearing the bit with &= ~ keeps every other flag on the item, so flags
                    // DeployableItem|Reference become DeployableItem.
                    if (packagedItem.Flags.Contains(ComplexTypeFlags.Reference))
                    {
                        // The flag change is committed inside its changeset before Synchronize is
                        // called on the session.
                        using (var changeset = clientSession.Model.CreateChangeset(Resources.IncludingDefinitionChangeSetDescription))
                        {
                            packagedItem.Flags &= ~ComplexTypeFlags.Reference;

                            changeset.Commit();
                        }
                        clientSession.Synchronize();

                        returnTable.Rows.Add(packagedItem.Id);
                    }
                }
            }

            broker.ServicePackage.ResultTable = returnTable;
        }

        /// <summary>
        /// Lists the deployable complex types of the session model for the package view. Packaged
        /// kinds are always listed. Other DeployableItem types are listed only when
        /// GetPackageItemsIncludeSupportingItems is true, and Category types only when
        /// GetPackageItemsIncludeCategories is true. ListName then moves the rows of the category
        /// with that name to the top.
        /// </summary>
        private static void GetPackageItems(DeploymentService broker)
        {
            var methodName = ComplexTypeMethods.GetPackageItems.ToString();
            var methods = broker.Service.ServiceObjects[Name].Methods;

            //Paramaters
            var paramIncludeCategories = (methods[methodName].MethodParameters[ParameterNames.GetPackageItemsIncludeCategories].Value != null) ? ((string)(methods[methodName].MethodParameters[ParameterNames.GetPackageItemsIncludeCategories].Value)).ToString() : string.Empty;
            // A null or empty parameter means false. Otherwise the value must be a string that
            // Convert.ToBoolean accepts, or FormatException is thrown; a non-string value already
            // fails at the cast.
            var includeCategories = (!string.IsNullOrEmpty(paramIncludeCategories)) ? Convert.ToBoolean(paramIncludeCategories) : false;
            var paramIncludeSupportingItems = (methods[methodName].MethodParameters[ParameterNames.GetPackageItemsIncludeSupportingItems].Value != null) ? ((string)(methods[methodName].MethodParameters[ParameterNames.GetPackageItemsIncludeSupportingItems].Value)).ToString() : string.Empty;
            var includeAdditional = (!string.IsNullOrEmpty(paramIncludeSupportingItems)) ? Convert.ToBoolean(paramIncludeSupportingItems) : false;

            //Properties
            var so = broker.Service.ServiceObjects[Name];
            var sessionName = ((string)so.Properties[PropertyNames.SessionName].Value).ToString();
            var listName = ((string)so.Properties[PropertyNames.ListName].Value).ToString();


            var returnTable = new DataTable();
            returnTable.Columns.Add(PropertyNames.Id, typeof(Int32));
            returnTable.Columns.Add(PropertyNames.ImagePath);
            returnTable.Columns.Add(PropertyNames.ConfigurePropertiesUrl);
            returnTable.Columns.Add(PropertyNames.DisplayName);
            returnTable.Columns.Add(PropertyNames.Name);
            returnTable.Columns.Add(PropertyNames.Namespace);
            returnTable.Columns.Add(PropertyNames.BaseDisplayName);
            returnTable.Columns.Add(PropertyNames.BaseTypeName);
            returnTable.Columns.Add(PropertyNames.BaseTypeNamespace);
            returnTable.Columns.Add(PropertyNames.Status);
            returnTable.Columns.Add(PropertyNames.StatusImagePath);
            returnTable.Columns.Add(PropertyNames.CategoryName);
            returnTable.Columns.Add(PropertyNames.CategoryPath);
            returnTable.Columns.Add(PropertyNames.Excluded, typeof(bool));
            returnTable.Columns.Add(PropertyNames.CanExclude, typeof(bool));
            returnTable.Columns.Add(PropertyNames.IsSmartBoxSMO, typeof(bool));
            returnTable.Columns.Add(PropertyNames.IncludeSmartBoxData, typeof(bool));
            returnTable.Columns.Add(PropertyNames.CanRemove, typeof(bool));


            // This handler opens its session with OpenSessionOptions.All; the other handlers use
            // the overload without options.
            using (var clientManager = broker.GetManagerInstance())
            using (var clientSession = clientManager.OpenSession(sessionName, OpenSessionOptions.All))
            {
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                clientSession.DisconnectOnClose = true;

                // A set, so each model item is added once and AddAndSortOutputElements writes one
                // row per item. Insertion order does not matter because the rows are sorted
                // afterwards.
                var complexTypeCollection = new HashSet<ModelComplexType>();
                //Also add categories only the once that are complex types and are not
                //references this is basically the same behaviour as the ItemsToPackageView.ascx control
                foreach (var item in clientSession.Model.Members.OfType<ModelComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.DeployableItem) && (includeCategories || !x.IsInheritedFrom("Category", "urn:SourceCode/Category"))))
                {
                    // Packaged types are always listed. Other DeployableItem types are listed only
                    // when supporting items are requested.
                    if (IsPackagedItem(item) || includeAdditional)
                    {
                        complexTypeCollection.Add(item);
                    }
                }

                // Passing listName selects the category-first sort, so rows whose CategoryName
                // equals ListName come first.
                returnTable = AddAndSortOutputElements(clientSession, complexTypeCollection, returnTable, listName);
            }

            broker.ServicePackage.ResultTable = returnTable;
        }

        /// <summary>
        /// Lists the session's base types whose name, namespace, base name and base namespace all
        /// match the four wildcard patterns taken from the properties, adding a full status row for
        /// each match. A type with no base type is matched as if its base were Object in
        /// urn:SourceCode/ComponentModel. Base patterns that match Object therefore still list root
        /// types.
        /// </summary>
        private static void GetInstatlledTypes(DeploymentService broker)
        {
            //Properties
            var so = broker.Service.ServiceObjects[Name];
            var sessionName = ((string)so.Properties[PropertyNames.SessionName].Value).ToString();
            var name = (so.Properties[PropertyNames.Name].Value).ToString();
            var nameSpace = (so.Properties[PropertyNames.Namespace].Value).ToString();
            var baseTypename = (so.Properties[PropertyNames.BaseTypeName].Value).ToString();
            var baseTypenamespace = (so.Properties[PropertyNames.BaseTypeNamespace].Value).ToString();

            var returnTable = new DataTable();
            returnTable.Columns.Add(PropertyNames.Id, typeof(Int32));
            returnTable.Columns.Add(PropertyNames.ImagePath);
            returnTable.Columns.Add(PropertyNames.ConfigurePropertiesUrl);
            returnTable.Columns.Add(PropertyNames.DisplayName);
            returnTable.Columns.Add(PropertyNames.Name);
            returnTable.Columns.Add(PropertyNames.Namespace);
            returnTable.Columns.Add(PropertyNames.BaseDisplayName);
            returnTable.Columns.Add(PropertyNames.BaseTypeName);
            returnTable.Columns.Add(PropertyNames.BaseTypeNamespace);
            returnTable.Columns.Add(PropertyNames.Status);
            returnTable.Columns.Add(PropertyNames.StatusImagePath);
            returnTable.Columns.Add(PropertyNames.CategoryName);
            returnTable.Columns.Add(PropertyNames.CategoryPath);
            returnTable.Columns.Add(PropertyNames.Excluded, typeof(bool));
            returnTable.Columns.Add(PropertyNames.CanExclude, typeof(bool));
            returnTable.Columns.Add(PropertyNames.IsSmartBoxSMO, typeof(bool));
            returnTable.Columns.Add(PropertyNames.IncludeSmartBoxData, typeof(bool));

            using (var clientManager = broker.GetManagerInstance())
            using (var clientSession = clientManager.OpenSession(sessionName))
            {
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                clientSession.DisconnectOnClose = true;

                // The patterns are created inside an open wildcard context whose options include
                // IgnoreCase. The context is disposed only after the loop, once all matching is
                // done.
                using (var wildcardContext = Wildcard.OpenContext(WildcardOptions.PreCompile | WildcardOptions.IgnoreCase | WildcardOptions.ContainerExpansion | WildcardOptions.Multiline))
                {
                    var nameWildcard = Wildcard.Create(name);
                    var namespaceWildcard = Wildcard.Create(nameSpace);
                    var baseTypenameWildcard = Wildcard.Create(baseTypename);
                    var baseTypenamespaceWildcard = Wildcard.Create(baseTypenamespace);

                    // Name and namespace are tested first; the base-type patterns are checked only
                    // for types that pass both.
                    foreach (var item in clientSession.GetBaseTypes())
                    {
                        if (nameWildcard.IsMatch(item.Name) && namespaceWildcard.IsMatch(item.Namespace))
                        {
                            var baseTypeNameValue = "Object";
                            var baseTypeNamespaceValue = "urn:SourceCode/ComponentModel";

                            if (item.BaseType != null)
                            {
                                baseTypeNameValue = item.BaseType.Name;
                                baseTypeNamespaceValue = item.BaseType.Namespace;
                            }

                            if (baseTypenameWildcard.IsMatch(baseTypeNameValue) && baseTypenamespaceWildcard.IsMatch(baseTypeNamespaceValue))
                            {
                                AddComplexTypeToReturnTable(clientSession, returnTable, item); // append data to the returnTable
                            }
                        }
                    }
                }
            }
            broker.ServicePackage.ResultTable = returnTable;
        }

        /// <summary>
        /// Runs a plain query for the given type and returns the matching TypeRefs through
        /// FindItemsInternal. FindItemsUsing and FindItemsUsedBy differ from it only in their
        /// parameter names and in the selection mode passed to QueryItemOptions.Create.
        /// </summary>
        private static void FindItems(DeploymentService broker)
        {
            var methodName = ComplexTypeMethods.FindItems.ToString();

            //Service Object + Properties
            var so = broker.Service.ServiceObjects[Name];
            var sessionName = ((string)so.Properties[PropertyNames.SessionName].Value).ToString();
            var name = (so.Properties[PropertyNames.Name].Value).ToString();
            var nameSpace = (so.Properties[PropertyNames.Namespace].Value).ToString();
            var baseTypeName = (so.Properties[PropertyNames.BaseTypeName].Value).ToString();
            var baseTypeNamespace = (so.Properties[PropertyNames.BaseTypeNamespace].Value).ToString();

            //Parameters
            var methods = so.Methods;
            var paramFindItemsFilterBaseTypeName = (string)methods[methodName].MethodParameters[ParameterNames.FindItemsFilterBaseTypeName].Value;
            var paramFindItemsFilterBaseTypeNamespace = (string)methods[methodName].MethodParameters[ParameterNames.FindItemsFilterBaseTypeNamespace].Value;

            using (var clientManager = broker.GetManagerInstance())
            {
                var clientSession = clientManager.OpenSession(sessionName);
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                using (clientSession)
                {
                    clientSession.DisconnectOnClose = true;
                    // The TypeRef carries the base type pair as its parent, the same way Package
                    // and DiscoverItems name an item.
                    var options = QueryItemOptions.Create(new TypeRef(name, nameSpace, new TypeRef(baseTypeName, baseTypeNamespace)));
                    broker.ServicePackage.ResultTable = FindItemsInternal(clientSession, options, paramFindItemsFilterBaseTypeName, paramFindItemsFilterBaseTypeNamespace);
                }
            }
        }
        /// <summary>
        /// Queries with ItemsUsingCurrentItem, the mode the category lookups in this class use to
        /// find the Category that holds an item. It has its own pair of filter parameters.
        /// </summary>
        private static void FindItemsUsing(DeploymentService broker)
        {

            var methodName = ComplexTypeMethods.FindItemsUsing.ToString();
            //Service Object + Properties
            var so = broker.Service.ServiceObjects[Name];
            var sessionName = ((string)so.Properties[PropertyNames.SessionName].Value).ToString();
            var name = (so.Properties[PropertyNames.Name].Value).ToString();
            var nameSpace = (so.Properties[PropertyNames.Namespace].Value).ToString();
            var baseTypeName = (so.Properties[PropertyNames.BaseTypeName].Value).ToString();
            var baseTypeNamespace = (so.Properties[PropertyNames.BaseTypeNamespace].Value).ToString();

            //Parameters
            var methods = so.Methods;
            var paramFindItemsFilterBaseTypeName = (string)methods[methodName].MethodParameters[ParameterNames.FindItemsUsingFilterBaseTypeName].Value;
            var paramFindItemsFilterBaseTypeNamespace = (string)methods[methodName].MethodParameters[ParameterNames.FindItemsUsingFilterBaseTypeNamespace].Value;

            using (var clientManager = broker.GetManagerInstance())
            {
                var clientSession = clientManager.OpenSession(sessionName);
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                using (clientSession)
                {
                    clientSession.DisconnectOnClose = true;
                    var options = QueryItemOptions.Create(new TypeRef(name, nameSpace, new TypeRef(baseTypeName, baseTypeNamespace)), QueryItemSelectionMode.ItemsUsingCurrentItem);
                    broker.ServicePackage.ResultTable = FindItemsInternal(clientSession, options, paramFindItemsFilterBaseTypeName, paramFindItemsFilterBaseTypeNamespace);
                }
            }
        }

        /// <summary>
        /// Queries with ItemsUsedByCurrentItem, the opposite direction to FindItemsUsing, and reads
        /// its own pair of filter parameters.
        /// </summary>
        private static void FindItemsUsedBy(DeploymentService broker)
        {

            var methodName = ComplexTypeMethods.FindItemsUsedBy.ToString();
            //Service Object + Properties
            var so = broker.Service.ServiceObjects[Name];
            var sessionName = ((string)so.Properties[PropertyNames.SessionName].Value).ToString();
            var name = (so.Properties[PropertyNames.Name].Value).ToString();
            var nameSpace = (so.Properties[PropertyNames.Namespace].Value).ToString();
            var baseTypeName = (so.Properties[PropertyNames.BaseTypeName].Value).ToString();
            var baseTypeNamespace = (so.Properties[PropertyNames.BaseTypeNamespace].Value).ToString();

            //Parameters
            var methods = so.Methods;
            var paramFindItemsFilterBaseTypeName = (string)methods[methodName].MethodParameters[ParameterNames.FindItemsUsedByFilterBaseTypeName].Value;
            var paramFindItemsFilterBaseTypeNamespace = (string)methods[methodName].MethodParameters[ParameterNames.FindItemsUsedByFilterBaseTypeNamespace].Value;

            using (var clientManager = broker.GetManagerInstance())
            {
                var clientSession = clientManager.OpenSession(sessionName);
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                using (clientSession)
                {
                    clientSession.DisconnectOnClose = true;
                    var options = QueryItemOptions.Create(new TypeRef(name, nameSpace, new TypeRef(baseTypeName, baseTypeNamespace)), QueryItemSelectionMode.ItemsUsedByCurrentItem);
                    broker.ServicePackage.ResultTable = FindItemsInternal(clientSession, options, paramFindItemsFilterBaseTypeName, paramFindItemsFilterBaseTypeNamespace);
                }
            }
        }

        /// <summary>
        /// Builds the six-column table shared by the three find methods, skipping results that are
        /// not TypeRef. The base-type filter applies only when both filter strings are non-empty.
        /// Name SmartObject with namespace urn:SourceCode/SmartObjects keeps only results
        /// inheriting from that type, while giving only the name returns every result.
        /// </summary>
        private static DataTable FindItemsInternal(ClientSession clientSession, QueryItemOptions options, string filterBaseTypeName, string filterBaseTypeNamespace)
        {
            var returnTable = new DataTable();
            returnTable.Columns.Add(PropertyNames.Name);
            returnTable.Columns.Add(PropertyNames.Namespace);
            returnTable.Columns.Add(PropertyNames.DisplayName);
            returnTable.Columns.Add(PropertyNames.BaseTypeName);
            returnTable.Columns.Add(PropertyNames.BaseTypeNamespace);
            returnTable.Columns.Add(PropertyNames.IsSystem);

            var useFilter = !string.IsNullOrEmpty(filterBaseTypeName) && !string.IsNullOrEmpty(filterBaseTypeNamespace);

            foreach (var typeRef in clientSession.FindItems(options).Result.OfType<TypeRef>())
            {
                if (!useFilter || typeRef.IsInheritedFrom(filterBaseTypeName, filterBaseTypeNamespace))
                {
                    // typeRef.BaseType is read without a null check. IsSystem reports the
                    // SystemDeployable flag.
                    returnTable.Rows.Add(typeRef.Name, typeRef.Namespace, typeRef.DisplayName, typeRef.BaseType.Name, typeRef.BaseType.Namespace, typeRef.Flags.Contains(ComplexTypeFlags.SystemDeployable));
                }
            }

            return returnTable;
        }

        /// <summary>
        /// Lists DeployableItem types that IsAdditionalItem accepts, which never includes packaged
        /// kinds. GetSupportingItemsShowSystemItems switches IsAdditionalItem to its wider mode and
        /// follows the same null-means-false parsing as GetPackageItems. No list name is passed, so
        /// rows are sorted by base type name and then display name.
        /// </summary>
        private static void GetSupportingItems(DeploymentService broker)
        {
            var methodName = ComplexTypeMethods.GetSupportingItems.ToString();
            var methods = broker.Service.ServiceObjects[Name].Methods;

            //Paramaters
            var paramGetSupportingItemsShowSystemItems = (methods[methodName].MethodParameters[ParameterNames.GetSupportingItemsShowSystemItems].Value != null) ? ((string)(methods[methodName].MethodParameters[ParameterNames.GetSupportingItemsShowSystemItems].Value)).ToString() : string.Empty;
            var showSystemItems = (!string.IsNullOrEmpty(paramGetSupportingItemsShowSystemItems)) ? Convert.ToBoolean(paramGetSupportingItemsShowSystemItems) : false;

            //Properties
            var so = broker.Service.ServiceObjects[Name];
            var sessionName = ((string)so.Properties[PropertyNames.SessionName].Value).ToString();

            var returnTable = new DataTable();
            returnTable.Columns.Add(PropertyNames.Id, typeof(Int32));
            returnTable.Columns.Add(PropertyNames.ImagePath);
            returnTable.Columns.Add(PropertyNames.ConfigurePropertiesUrl);
            returnTable.Columns.Add(PropertyNames.DisplayName);
            returnTable.Columns.Add(PropertyNames.Name);
            returnTable.Columns.Add(PropertyNames.Namespace);
            returnTable.Columns.Add(PropertyNames.BaseDisplayName);
            returnTable.Columns.Add(PropertyNames.BaseTypeName);
            returnTable.Columns.Add(PropertyNames.BaseTypeNamespace);
            returnTable.Columns.Add(PropertyNames.Status);
            returnTable.Columns.Add(PropertyNames.StatusImagePath);
            returnTable.Columns.Add(PropertyNames.CategoryName);
            returnTable.Columns.Add(PropertyNames.CategoryPath);
            returnTable.Columns.Add(PropertyNames.Excluded, typeof(bool));
            returnTable.Columns.Add(PropertyNames.CanExclude, typeof(bool));
            returnTable.Columns.Add(PropertyNames.IsSmartBoxSMO, typeof(bool));
            returnTable.Columns.Add(PropertyNames.IncludeSmartBoxData, typeof(bool));
            returnTable.Columns.Add(PropertyNames.CanRemove, typeof(bool));


            using (var clientManager = broker.GetManagerInstance())
            using (var clientSession = clientManager.OpenSession(sessionName))
            {
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                clientSession.DisconnectOnClose = true;

                var complexTypeCollection = new HashSet<ModelComplexType>();
                //Also add categories only the once that are complex types and are not
                //references this is basically the same behaviour as the ItemsToPackageView.ascx control
                foreach (var item in clientSession.Model.Members.OfType<ModelComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.DeployableItem)))
                {
                    // DeployableItem types that are not packaged items are listed here when
                    // IsAdditionalItem accepts them.
                    if (IsAdditionalItem(item, showSystemItems))
                    {
                        complexTypeCollection.Add(item);
                    }
                }

                returnTable = AddAndSortOutputElements(clientSession, complexTypeCollection, returnTable);
            }

            broker.ServicePackage.ResultTable = returnTable;
        }

        #region Conditional Start Behavior

        private static bool IsConditionalStartRule(ITypedItem item)
        {
            return item.IsInheritedFrom("ConditionalStartRule", "urn:SourceCode/SharePoint");
        }
        #endregion

        /// <summary>
        /// Turns a referenced item, or its whole category when IncludeCategory is true, back into a
        /// packaged definition. Packaging runs with validation and with the exclusions of
        /// SetPackageItemModeExcludes. On success, the Reference flag is cleared on the item, or on
        /// every Reference-flagged item the category references, and related workflow items receive
        /// the new flags. The single Status row reads Success or Failed.
        /// </summary>
        private static void Include(DeploymentService broker)
        {
            var so = broker.Service.ServiceObjects[Name];
            var sessionName = (so.Properties[PropertyNames.SessionName].Value).ToString();
            var name = (so.Properties[PropertyNames.Name].Value).ToString();
            var nameSpace = (so.Properties[PropertyNames.Namespace].Value).ToString();
            // PackageItemMode is later given to Enum.Parse, which is case-sensitive and throws for
            // null or unknown names. IncludeCategory goes through bool.Parse on its string form,
            // so it must be supplied as True or False.
            var packageItemMode = (string)so.Properties[PropertyNames.PackageItemMode].Value;
            var includeCategory = bool.Parse((so.Properties[PropertyNames.IncludeCategory].Value).ToString());

            var returnTable = new DataTable();
            returnTable.Columns.Add(PropertyNames.Status, typeof(string));
            var returnRow = returnTable.NewRow();

            using (var clientManager = broker.GetManagerInstance())
            using (var clientSession = clientManager.OpenSession(sessionName))
            {
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                clientSession.DisconnectOnClose = true;

                var itemToBeIncluded = clientSession.Model.GetModelItemsByName<ModelComplexType>(name, nameSpace).FirstOrDefault();

                // A missing target fails the call with TargetDoesNotExist rather than returning a
                // Failed status.
                if (itemToBeIncluded == null)
                    throw new InvalidOperationException(string.Format(Resources.TargetDoesNotExist, name, nameSpace));

                // Status starts as Success and is changed only when EndPackageItems reports that
                // nothing was packaged.
                returnRow[PropertyNames.Status] = "Success";

                var packagingOptions = PackageItemOptions.Create();
                packagingOptions.ValidatePackage = true;
                // SetPackageItemModeExcludes changes and returns the same options object, so the
                // reassignment keeps that instance with validation still on.
                packagingOptions = SetPackageItemModeExcludes(packagingOptions);
                ModelComplexType existingCategory = null;
                // With includeCategory, the category that uses the item is fetched as a complex
                // type and packaged in place of the item. An item with no such category throws,
                // naming the missing target as the item's Category.
                if (includeCategory)
                {
                    var options = QueryItemOptions.Create(itemToBeIncluded.GetReference(), QueryItemSelectionMode.ItemsUsingCurrentItem);
                    var category = clientSession.FindItems(options).Result.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")).FirstOrDefault();
                    if (category != null)
                    {
                        existingCategory = clientSession.GetItem(GetItemOptions.Create(category)).Result as ModelComplexType;
                    }
                    if (existingCategory == null)
                    {
                        throw new InvalidOperationException(string.Format(Resources.TargetDoesNotExist, name + "'s Category", nameSpace));
                    }
                    packagingOptions.Include((TypeRef)existingCategory, PackageItemMode.IncludeDependencies);
                }
                else
                {
                    packagingOptions.Include((TypeRef)itemToBeIncluded, PackageItemMode.IncludeDependencies);
                }

                // The mode from the property is set after Include has registered the item or
                // category with IncludeDependencies.
                packagingOptions.PackageItemMode = (PackageItemMode)Enum.Parse(typeof(PackageItemMode), packageItemMode);
                // BeginPackageItems and EndPackageItems are called back to back, so the packaging
                // result is known before any flag is touched.
                clientSession.BeginPackageItems(packagingOptions);
                var result = clientSession.EndPackageItems();
                if (!result.ItemsPackaged)
                    returnRow[PropertyNames.Status] = "Failed";
                else
                {
                    using (var changeset = clientSession.Model.CreateChangeset(Resources.IncludingDefinitionChangeSetDescription))
                    {
                        if (includeCategory)
                        {
                            // Only references that resolve to complex types still flagged
                            // Reference are changed. For each one, SetAttributePropForRelatedItem
                            // copies the cleared flags to its companion Process or WebWorkflows
                            // item.
                            foreach (var typeRef in existingCategory.References.OfType<TypeRef>())
                            {
                                var reference = clientSession.Model.GetItem(GetItemOptions.Create(typeRef)).Result as ModelComplexType;
                                if (reference != null && reference.Flags.Contains(ComplexTypeFlags.Reference))
                                {
                                    reference.Flags &= ~ComplexTypeFlags.Reference;
                                    SetAttributePropForRelatedItem(reference, clientSession);
                                }
                            }
                        }
                        else
                        {
                            itemToBeIncluded.Flags &= ~ComplexTypeFlags.Reference;
                            SetAttributePropForRelatedItem(itemToBeIncluded, clientSession);
                        }
                        changeset.Commit();
                    }
                }

                // Synchronize runs on both the Success and the Failed paths.
                clientSession.Synchronize();

                returnTable.Rows.Add(returnRow);
            }

            broker.ServicePackage.ResultTable = returnTable;
        }

        /// <summary>
        /// Adds base-type exclusions to the options: SmartObjectData, plus six environment
        /// settings, each built as a TypeRef whose base is Field in
        /// urn:SourceCode/EnvironmentSettings. The same instance is returned so the caller can
        /// reassign it.
        /// </summary>
        private static PackageItemOptions SetPackageItemModeExcludes(PackageItemOptions packageOptions)
        {
            packageOptions.ExcludeBaseType(new TypeRef("SmartObjectData", "urn:SourceCode/SmartObjects"));
            var moduleTypeRef = new TypeRef("Field", "urn:SourceCode/EnvironmentSettings");
            packageOptions.ExcludeBaseType(new TypeRef("SmartForms Runtime URL", "urn:SourceCode/EnvironmentSettings", moduleTypeRef));
            packageOptions.ExcludeBaseType(new TypeRef("SmartForms Designer URL", "urn:SourceCode/EnvironmentSettings", moduleTypeRef));
            packageOptions.ExcludeBaseType(new TypeRef("SmartForms Server", "urn:SourceCode/EnvironmentSettings", moduleTypeRef));
            packageOptions.ExcludeBaseType(new TypeRef("SmartForms Runtime SSL", "urn:SourceCode/EnvironmentSettings", moduleTypeRef));
            packageOptions.ExcludeBaseType(new TypeRef("Web Service URL", "urn:SourceCode/EnvironmentSettings", moduleTypeRef));
            packageOptions.ExcludeBaseType(new TypeRef("Web Service SSL", "urn:SourceCode/EnvironmentSettings", moduleTypeRef));

            return packageOptions;
        }

        /// <summary>
        /// Marks an item as a reference so it leaves the package. For items not derived from
        /// SmartObjectData, it also pushes the new flags to related workflow items and prunes
        /// dependencies that nothing else needs. The item's Id is returned as one row. An unknown
        /// name yields an empty table, and the session is still synchronized.
        /// </summary>
        private static void Exclude(DeploymentService broker)
        {
            //Properties
            var so = broker.Service.ServiceObjects[Name];
            var sessionName = (so.Properties[PropertyNames.SessionName].Value).ToString();
            var name = (so.Properties[PropertyNames.Name].Value).ToString();
            var nameSpace = (so.Properties[PropertyNames.Namespace].Value).ToString();

            var returnTable = new DataTable();
            returnTable.Columns.Add(PropertyNames.Id, typeof(Int32));

            using (var clientManager = broker.GetManagerInstance())
            using (var clientSession = clientManager.OpenSession(sessionName))
            {
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                clientSession.DisconnectOnClose = true;

                var excludedItem = clientSession.Model.GetModelItemsByName<ModelComplexType>(name, nameSpace).FirstOrDefault();

                if (excludedItem != null)
                {
                    // The category is looked up before any change, so RemoveUnusedDependencies can
                    // leave it in the model and clean its references.
                    var options = SourceCode.ComponentModel.QueryItemOptions.Create(excludedItem.GetReference(), QueryItemSelectionMode.ItemsUsingCurrentItem);
                    var category = clientSession.Model.FindItems(options).Result.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")).FirstOrDefault();
                    using (var changeset = clientSession.Model.CreateChangeset(Resources.ExcludingDefinitionChangeSetDescription))
                    {
                        // |= sets the Reference bit and keeps the others, so DeployableItem
                        // becomes DeployableItem|Reference. SetAttributePropForRelatedItem then
                        // sees the item as a reference and copies that state.
                        excludedItem.Flags |= ComplexTypeFlags.Reference;
                        if (!excludedItem.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects"))
                        {
                            // remove all references recursivly that are not used any where else in the model
                            SetAttributePropForRelatedItem(excludedItem, clientSession);
                            RemoveUnusedDependencies(excludedItem, excludedItem.Model, category);

                        }
                        returnTable.Rows.Add(excludedItem.Id);
                        changeset.Commit();
                    }
                }
                clientSession.Synchronize();
            }

            broker.ServicePackage.ResultTable = returnTable;
        }

        /// <summary>
        /// Walks the required TypeRefs of targetItem and removes each DeployableItem dependency
        /// whose users are all Reference-flagged, Category items, or the item being walked. It then
        /// repeats the walk from that dependency, so its own orphaned dependencies go too. Return
        /// types, SharePoint Field, Server, List and Site items, and SmartForms Rule, State, Action
        /// and Handler items are never candidates. A SmartObject used only by an excluded View is
        /// removed, but one also used by a packaged Form stays.
        /// </summary>
        private static void RemoveUnusedDependencies(ModelComplexType targetItem, SourceCode.ComponentModel.Model model, TypedItemRefBase currentCategoryRef)
        {
            var excludedItem = targetItem;
            if (excludedItem == null) return;

            // Distinct collapses repeated references, so each dependency is inspected once per
            // call, and only references marked Required are followed.
            foreach (var typeRef in ReferenceVisitor.GetReferences(excludedItem).OfType<TypeRef>().Where(x => x.Required).Distinct())
            {
                if (!typeRef.Namespace.EndsWith("/ReturnType"))
                {
                    // && binds tighter than ||, so the test passes when there is no base type,
                    // when the base namespace is not SharePoint, or when the base name is none of
                    // Field, Server, List and Site (case ignored). The next condition applies the
                    // same pattern to SmartForms Rule, State, Action and Handler.
                    if (typeRef.BaseType == null || !typeRef.BaseType.Namespace.Equals("urn:SourceCode/SharePoint") || !typeRef.BaseType.Name.Equals("Field", StringComparison.OrdinalIgnoreCase) && !typeRef.BaseType.Name.Equals("Server", StringComparison.OrdinalIgnoreCase) && !typeRef.BaseType.Name.Equals("List", StringComparison.OrdinalIgnoreCase) && !typeRef.BaseType.Name.Equals("Site", StringComparison.OrdinalIgnoreCase))
                    {
                        if (typeRef.BaseType == null || !typeRef.BaseType.Namespace.Equals("urn:SourceCode/SmartForms") || !typeRef.BaseType.Name.Equals("Rule", StringComparison.OrdinalIgnoreCase) && !typeRef.BaseType.Name.Equals("State", StringComparison.OrdinalIgnoreCase) && !typeRef.BaseType.Name.Equals("Action", StringComparison.OrdinalIgnoreCase) && !typeRef.BaseType.Name.Equals("Handler", StringComparison.OrdinalIgnoreCase))
                        {
                            // Types without DeployableItem, or references that do not resolve to a
                            // complex type, are left in place and not walked further.
                            var foundType = model.GetItem(GetItemOptions.Create(typeRef)).Result as ModelComplexType;
                            // Only types carrying DeployableItem are candidates, so types outside the
                            // package are left alone.
                            if (foundType != null && foundType.Flags.HasFlag(ComplexTypeFlags.DeployableItem))
                            {
                                // Go Through all items that references the found type, if they all are excluded or are the same as the current item - remove the reference and the type recursivly
                                var referencesOfFoundType = model.FindItems(QueryItemOptions.Create(typeRef, QueryItemSelectionMode.ItemsUsingCurrentItem)).Result.Select((TypedItemRefBase x) => model.GetModelItemsByName<ModelComplexType>(x.Name, x.Namespace).FirstOrDefault());

                                var allExcluded = true;

                                // A user blocks removal only when it is neither Reference-flagged
                                // nor a Category and differs from the walked item by name or
                                // namespace (case ignored). The first such user ends the scan.
                                foreach (var reference in referencesOfFoundType)
                                {
                                    if (!reference.Flags.HasFlag(ComplexTypeFlags.Reference) && !reference.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                                    {
                                        if (!reference.Name.Equals(excludedItem.Name, StringComparison.OrdinalIgnoreCase) || !reference.Namespace.Equals(excludedItem.Namespace, StringComparison.OrdinalIgnoreCase))
                                        {
                                            allExcluded = false;
                                            break;
                                        }
                                    }
                                }

                                // The recursive call runs even when the type is kept because it is
                                // the current category, so that category's own dependencies can
                                // still be pruned.
                                if (allExcluded)
                                {
                                    // remove the type, but only if it isn't the current unpackaged category
                                    if (!typeRef.Equals(currentCategoryRef))
                                    {
                                        // After the type leaves the model, its entry is also
                                        // removed from the category's references so the category
                                        // does not point at a deleted item.
                                        model.Members.Remove(foundType);
                                        // remove the removed type's reference from the parent category
                                        CleanParentCategory(model, currentCategoryRef, foundType);
                                    }

                                    RemoveUnusedDependencies(foundType, model, currentCategoryRef);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts warnings and errors among the session's validation results whose source is this
        /// item. An error wins over any number of warnings, so one error and three warnings give
        /// the error image. No results, or results of other types only, give the ready image.
        /// </summary>
        private static string GetStatusIconPath(ClientSession clientSession, ModelComplexType complexType)
        {
            uint warningCount = 0;
            uint errorCount = 0;

            var relatedResults = clientSession.ValidationResults.Where((ModelValidationResult x) => x.Source.Id == complexType.Id);

            if (!relatedResults.Any())
            {
                return ImagePath.GetReadyStatusImagePath();
            }
            foreach (var result in relatedResults)
            {
                switch (result.Type)
                {
                    case ValidationResultType.Warning:
                        warningCount += 1;
                        break;
                    case ValidationResultType.Error:
                        errorCount += 1;
                        break;
                }
            }
            if (errorCount == 0 && warningCount == 0)
            {
                return ImagePath.GetReadyStatusImagePath();
            }
            if (errorCount > 0)
            {
                return ImagePath.GetErrorStatusImagePath();
            }
            return ImagePath.GetWarningStatusImagePath();
        }
        /// <summary>
        /// Returns the message of the first warning for this item and ignores errors. With no
        /// warning, the generic PackageItemStatus text is used, even when errors exist.
        /// </summary>
        private static string GetFirstValidationWarning(ClientSession clientSession, ModelComplexType complexType)
        {
            var firstResult = clientSession.ValidationResults.Where((ModelValidationResult x) => (x.Source.Id == complexType.Id) && (x.Type == ValidationResultType.Warning)).FirstOrDefault();
            if (firstResult != null)
            {
                return firstResult.Message;
            }
            return Resources.PackageItemStatus;
        }

        /// <summary>
        /// Appends one row of status, URL, category and flag values for a complex type. Values are
        /// passed by position, so their order must follow the column order the calling handler
        /// created.
        /// </summary>
        private static void AddComplexTypeToReturnTable(ClientSession session, DataTable dataTable, ModelComplexType complexType)
        {
            var baseTypeName = string.Empty;
            var baseTypeNamespace = string.Empty;
            if (complexType.BaseType != null)
            {
                baseTypeName = complexType.BaseType.Name;
                baseTypeNamespace = complexType.BaseType.Namespace;
            }
            var statusImagePath = string.Empty;
            var statusText = string.Empty;

            // Reference-flagged items get the fixed reference status and the ready icon without
            // consulting validation. Other items take both text and icon from the session's
            // validation results.
            if (complexType.Flags.Contains(ComplexTypeFlags.Reference))
            {
                statusText = Resources.PackageItemReferenceStatus;
                statusImagePath = ImagePath.GetReadyStatusImagePath();
            }
            else
            {
                statusText = GetFirstValidationWarning(session, complexType);
                statusImagePath = GetStatusIconPath(session, complexType);
            }
            // DefaultPage holds a form id string written by SetDefaultForm, and it must parse as
            // an integer or int.Parse throws. For item 7 with DefaultPage "7", the status text
            // gains the suffix " as Default".
            var defaultPage = session.Model.ModelProperties["DefaultPage"];
            if (defaultPage != null && complexType.Id == int.Parse(defaultPage))
            {
                statusText += " as Default";
            }

            var canExclude = false;

            // Only DeployableItem types derived from View, Form, Workflow, Process, SmartObject or
            // Service Instance can be excluded; a Category never can.
            if (complexType.Flags.Contains(ComplexTypeFlags.DeployableItem))
            {
                if (complexType.IsInheritedFrom("View", "urn:SourceCode/SmartForms") || complexType.IsInheritedFrom("Form", "urn:SourceCode/SmartForms") || complexType.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow") || complexType.IsInheritedFrom("Process", "urn:SourceCode/Workflow") || complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") || complexType.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
                {
                    canExclude = true;
                }
            }

            var isSmartBoxSMO = false;
            var isSmartBoxSMOIncludeData = false;
            // For SmartObjects, IsSmartBoxSMO is set when any referenced Service Instance derives
            // from the SmartBox service type. IncludeSmartBoxData is set when the referenced
            // SmartObjectData exists in the model either with no flags, or as a DeployableItem
            // without the Reference flag. With no SmartObjectData reference, both stay false, even
            // for a SmartBox SmartObject.
            if (complexType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
            {
                foreach (var typeRef in complexType.References.OfType<TypeRef>().Where(r => r.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")))
                {
                    if (typeRef.IsInheritedFrom(SmartBoxServiceType, "urn:SourceCode/SmartObjects/Service"))
                    {
                        isSmartBoxSMO = true;
                    }
                }

                var smartObjectDataTypeRef = complexType.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects")).FirstOrDefault();
                if (smartObjectDataTypeRef != null) //it must have smartobjectdata being referenced
                {
                    isSmartBoxSMOIncludeData = session.Model.GetModelItemsByName<ModelComplexType>(smartObjectDataTypeRef.Name, smartObjectDataTypeRef.Namespace)
                        .Where(x => x.Flags.Equals(ComplexTypeFlags.None) ||
                                    (x.Flags.Contains(ComplexTypeFlags.DeployableItem) && !x.Flags.Contains(ComplexTypeFlags.Reference)))
                        .Any();
                }
                else
                {
                    isSmartBoxSMO = false;
                    isSmartBoxSMOIncludeData = false;
                }
            }
            // BaseDisplayName is empty for types without a base, and the last value, CanRemove,
            // comes from DetermineWhetherComplexCanBeRemoved.
            dataTable.Rows.Add(complexType.Id,
                ImagePath.GetImagePath(complexType),
                GetConfigureUrl(new TypeRef(complexType), session.Name),
                GetMemberDisplayName(complexType),
                complexType.Name,
                complexType.Namespace,
                complexType.BaseType != null ? GetReturnTypeDisplayName(session, complexType.BaseType, complexType.Flags) : string.Empty,
                baseTypeName,
                baseTypeNamespace,
                statusText,
                statusImagePath,
                GetCategoryDisplayName(session, complexType),
                GetCategoryPath(session, complexType),
                complexType.Flags.Contains(ComplexTypeFlags.Reference),
                canExclude,
                isSmartBoxSMO,
                isSmartBoxSMOIncludeData,
                DetermineWhetherComplexCanBeRemoved.CanThisItemBeRemoved(complexType));
        }

        /// <summary>
        /// Adds one row per complex type, then returns a new table built by CopyToDataTable, so
        /// callers must use the returned table rather than the one they passed in. With a list
        /// name, rows are ordered by that category first, then by category name, then SmartObject
        /// base types before the others, then by base type name. Without a list name, rows sort by
        /// base type name and then display name.
        /// </summary>
        private static DataTable AddAndSortOutputElements(ClientSession clientSession, HashSet<ModelComplexType> complexTypeList, DataTable returnTable, string sortListName = null)
        {
            foreach (var complexType in complexTypeList)
            {
                AddComplexTypeToReturnTable(clientSession, returnTable, complexType);
            }

            // OrderBy with a constant key keeps the existing order and only supplies the sequence
            // that the sorts below start from.
            var rows = returnTable.AsEnumerable().OrderBy(x => 0);

            // CopyToDataTable throws InvalidOperationException on an empty sequence, so an empty
            // table is returned as given, with its columns intact.
            if (rows.Count() > 0)
            {
                if (!string.IsNullOrEmpty(sortListName)) //used in getpackageitems only
                {
                    // false sorts before true, so negating the match moves rows whose CategoryName
                    // equals sortListName to the top. With ListName Sales, the Sales rows come
                    // first and the other categories follow alphabetically.
                    returnTable = rows.OrderBy(x => !x.Field<string>("CategoryName").Equals(sortListName))
                        .ThenBy(x => x.Field<string>("CategoryName"))
                        .ThenBy(x => !x.Field<string>("BaseTypeName").Equals("SmartObject")) // keep SmartObjects first
                        .ThenBy(x => x.Field<string>("BaseTypeName"))
                        .CopyToDataTable();
                }
                else
                {
                    // Without a list name, the base type name is the primary key, so rows of the
                    // same kind stay together.
                    returnTable = rows.OrderBy(x => x.Field<string>("BaseTypeName"))
                        .ThenBy(x => x.Field<string>("DisplayName"))
                        .CopyToDataTable();
                }
            }

            return returnTable;
        }


        /// <summary>
        /// Copies targetItem's flags onto its companion item: a Workflow's referenced Process, or,
        /// for a Process, the same-named item in urn:SourceCode/WebWorkflows. When a
        /// Reference-flagged Workflow references a WorkflowSetting, that setting, its
        /// WorkflowEvents, and their EventReceivers and ConditionalStartRules are first removed
        /// from the model. Include and Exclude call this inside their open changeset, after
        /// changing the flag that is copied.
        /// </summary>
        private static void SetAttributePropForRelatedItem(ModelComplexType targetItem, ClientSession clientSession)
        {
            ModelComplexType relatedTargetItem = null;

            if (targetItem.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
            {
                // The settings chain is removed only while the Workflow carries the Reference
                // flag. Include clears the flag before calling here, so on that path only the flag
                // copy happens.
                var relatedWorkflowSettingsRef = targetItem.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint")).FirstOrDefault();
                if ((relatedWorkflowSettingsRef != null) && targetItem.Flags.HasFlag(ComplexTypeFlags.Reference))
                {
                    #region remove the WorkflowSettings and it's related items that are packaged

                    var relatedWorkflowSettings = clientSession.Model.GetItem(GetItemOptions.Create(relatedWorkflowSettingsRef)).Result as ModelComplexType;
                    if (relatedWorkflowSettings != null)
                    {
                        clientSession.Model.Members.Remove(relatedWorkflowSettings);
                    }

                    foreach (var relatedWorkflowEventRef in relatedWorkflowSettings.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("WorkflowEvent", "urn:SourceCode/SharePoint")))
                    {
                        var relatedWorkflowEvent = clientSession.Model.GetItem(GetItemOptions.Create(relatedWorkflowEventRef)).Result as ModelComplexType;
                        if (relatedWorkflowEvent != null)
                        {
                            clientSession.Model.Members.Remove(relatedWorkflowEvent);
                        }

                        foreach (var relatedEventReceiverRef in relatedWorkflowEvent.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint")))
                        {
                            var relatedEventReceiver = clientSession.Model.GetItem(GetItemOptions.Create(relatedEventReceiverRef)).Result as ModelComplexType;
                            if (relatedEventReceiver != null)
                            {
                                clientSession.Model.Members.Remove(relatedEventReceiver);
                            }
                        }
                        foreach (var conditionalEventRef in relatedWorkflowEvent.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("ConditionalStartRule", "urn:SourceCode/SharePoint")))
                        {
                            var conditionalEvent = clientSession.Model.GetItem(GetItemOptions.Create(conditionalEventRef)).Result as ModelComplexType;
                            if (conditionalEvent != null)
                            {
                                clientSession.Model.Members.Remove(conditionalEvent);
                            }
                        }
                    }
                    #endregion
                }

                // First throws InvalidOperationException when a Workflow references no Process, so
                // every Workflow passed here must reference one.
                var workflowProcessReference = targetItem.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Process", "urn:SourceCode/Workflow")).First();
                relatedTargetItem = clientSession.Model.GetItem(GetItemOptions.Create(workflowProcessReference)).Result as ModelComplexType;
            }
            else if (targetItem.IsInheritedFrom("Process", "urn:SourceCode/Workflow"))
            {
                // A Process's companion is found by the same name in urn:SourceCode/WebWorkflows,
                // the same mapping GetCategoryDisplayName uses.
                relatedTargetItem = clientSession.Model.GetModelItemsByName<ModelComplexType>(targetItem.Name, "urn:SourceCode/WebWorkflows").FirstOrDefault();
            }

            if (relatedTargetItem != null)
            {
                // The whole flag set is assigned, not just Reference, so the companion ends up
                // with exactly the target's flags.
                relatedTargetItem.Flags = targetItem.Flags;
            }
        }
        #endregion

        /// <summary>
        /// Stores FormId as a string in the model property DefaultPage, which
        /// AddComplexTypeToReturnTable compares against each item's Id. Only one default is held,
        /// and a new call replaces the old one.
        /// </summary>
        private static void SetDefaultForm(DeploymentService broker)
        {
            var so = broker.Service.ServiceObjects[Name];

            //Properties
            var sessionName = ((string)so.Properties[PropertyNames.SessionName].Value).ToString();
            var formId = (so.Properties[PropertyNames.FormId].Value).ToString();

            using (var clientManager = broker.GetManagerInstance())
            using (var clientSession = clientManager.OpenSession(sessionName))
            {
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                clientSession.DisconnectOnClose = true;

                clientSession.Model.ModelProperties["DefaultPage"] = formId;
            }
        }

        /// <summary>
        /// Removes each item named by a pipe-separated list of model ids, together with its
        /// SmartObject or Workflow parts. It then deletes categories left empty and the removed
        /// item's entry in its category. Ids that match no complex type are skipped, and the
        /// session is synchronized once at the end.
        /// </summary>
        private static void RemoveItem(DeploymentService broker)
        {
            var so = broker.Service.ServiceObjects[Name];

            //Properties
            var sessionName = ((string)so.Properties[PropertyNames.SessionName].Value).ToString();
            var ctIdListValue = ((string)so.Properties[PropertyNames.CtIdList].Value).ToString();
            // Empty entries are dropped, so "12|40|" yields 12 and 40. Each entry is trimmed and
            // must parse as an unsigned integer, or uint.Parse throws and the remaining ids are
            // not processed.
            var ctIdList = ctIdListValue.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            using (var clientManager = broker.GetManagerInstance())
            using (var clientSession = clientManager.OpenSession(sessionName))
            {
                if (clientSession == null) throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                clientSession.DisconnectOnClose = true;

                var model = (SourceCode.ComponentModel.Model)clientSession.Model;

                foreach (var item in ctIdList)
                {
                    var id = uint.Parse(item.Trim());
                    var complexType = model.GetModelItem<ModelComplexType>(id);
                    if (complexType == null) continue;

                    // remove all the references recursivly (RecurseAndRemoveItems)
                    var options = QueryItemOptions.Create(complexType.GetReference(), QueryItemSelectionMode.ItemsUsingCurrentItem);
                    // The category is found before removal, while the item still has users to
                    // query.
                    var category = model.FindItems(options).Result.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")).FirstOrDefault();
                    if (complexType != null)
                    {
                        RecurseAndRemoveItems(model, complexType);
                    }

                    // remove empty categories of the item after the removal is finished
                    if (category != null)
                    {
                        // Category cleanup runs in its own changeset after RecurseAndRemoveItems
                        // has committed the removal of the item.
                        using (var changeset = model.CreateChangeset(string.Format(CultureInfo.InvariantCulture, "Remove references from [{0}] and empty category on removed item [{1}]", category.UniqueName, complexType.UniqueName)))
                        {
                            RemoveEmptyParentCategories(model, category);

                            //Check for orphan categories
                            CleanParentCategory(model, category, complexType);

                            changeset.Commit();
                        }
                    }
                }

                clientSession.Synchronize();
            }
        }

        /// <summary>
        /// Removes from the category's references each TypeRef that inherits from the removed
        /// item's base type and matches its name and namespace, ignoring case. ToList takes a
        /// snapshot, so References can be changed during the loop. A category name that resolves to
        /// nothing leaves the model unchanged.
        /// </summary>
        private static void CleanParentCategory(SourceCode.ComponentModel.Model model, TypedItemRefBase categoryRef, ModelComplexType removedItem)
        {
            var categoryDefinition = model.GetModelItemsByName<ModelComplexType>(categoryRef.Name, categoryRef.Namespace).FirstOrDefault();

            if (categoryDefinition != null && removedItem != null)
            {
                #region remove the removed item's references from the category

                foreach (var reference in categoryDefinition.References
                    .OfType<TypeRef>()
                    .Where(reference => reference.IsInheritedFrom(removedItem.BaseType.Name, removedItem.BaseType.Namespace))
                    .Where(reference => reference.Name.Equals(removedItem.Name, StringComparison.OrdinalIgnoreCase) && reference.Namespace.Equals(removedItem.Namespace, StringComparison.OrdinalIgnoreCase))
                    .ToList())
                {
                    categoryDefinition.References.Remove(reference);
                }
                #endregion
            }
        }

        /// <summary>
        /// Removes the item and its owned parts in one changeset: a SmartObject's SmartObjectData,
        /// ServiceObject and association references, or a Workflow's Process references. The parts
        /// are collected into a set first, so each is removed once. References that resolve to no
        /// complex type are skipped.
        /// </summary>
        private static void RecurseAndRemoveItems(SourceCode.ComponentModel.Model model, ModelComplexType ct)
        {
            var typeRefsToRemove = new HashSet<TypeRef>();
            using (var changeSet = model.CreateChangeset(string.Format(Resources.RemoveItemChangesetDescription, ct.Name, ct.Namespace)))
            {
                if (ct.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
                {
                    foreach (var reference in ct.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("SmartObjectData", "urn:SourceCode/SmartObjects") || x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects") || x.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects")))
                    {
                        typeRefsToRemove.Add(reference);
                    }
                }
                if (ct.IsInheritedFrom("Workflow", "urn:SourceCode/Workflow"))
                {
                    foreach (var reference in ct.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("Process", "urn:SourceCode/Workflow")))
                    {
                        typeRefsToRemove.Add(reference);
                    }
                }

                foreach (var typeRef in typeRefsToRemove)
                {
                    var complexType = model.GetItem(GetItemOptions.Create(typeRef)).Result as ModelComplexType;
                    if (complexType != null)
                    {
                        model.Members.Remove(complexType);
                    }
                }
                model.Members.Remove(ct);
                changeSet.Commit();
            }
        }

        /// <summary>
        /// A category is empty when none of its TypeRef references still resolves to a model item
        /// by name and namespace. An empty category's parent is found, the category is removed in
        /// its own changeset, and the parent is then checked the same way. For Finance\Reports,
        /// once Reports is removed its entry in Finance no longer resolves, so Finance goes too
        /// unless it holds other live items.
        /// </summary>
        private static void RemoveEmptyParentCategories(SourceCode.ComponentModel.Model model, TypedItemRefBase categoryRef)
        {
            var categoryDefinition = model.GetModelItemsByName<ModelComplexType>(categoryRef.Name, categoryRef.Namespace).FirstOrDefault();

            bool remove = true;

            foreach (TypeRef reference in categoryDefinition.References.OfType<TypeRef>())
            {
                var items = model.GetModelItemsByName<ModelComplexType>(reference.Name, reference.Namespace);

                if (items.Any())
                {
                    remove = false;
                    break;
                }
            }

            if (remove)
            {
                //Figure out if there are any more parent directories and remove them
                var options = QueryItemOptions.Create(categoryDefinition.GetReference(), QueryItemSelectionMode.ItemsUsingCurrentItem);
                // categoryRef is reassigned to the parent before the category is removed, so the
                // parent is still reachable through the category's users.
                categoryRef = model.FindItems(options).Result.Where(x => x.IsInheritedFrom("Category", "urn:SourceCode/Category")).FirstOrDefault();

                using (var changeset = model.CreateChangeset(string.Format(Resources.RemoveItemChangesetDescription, categoryDefinition.Name, categoryDefinition.Namespace)))
                {
                    model.Members.Remove(categoryDefinition);
                    changeset.Commit();
                }

                if (categoryRef != null)
                {
                    //Recursive call to remove all items above that are empty
                    RemoveEmptyParentCategories(model, categoryRef);
                }
            }
        }

        /// <summary>
        /// Computes the CanRemove column. An instance wraps one item and its model, and
        /// CanThisItemBeRemoved combines the instance's checks.
        /// </summary>
        public class DetermineWhetherComplexCanBeRemoved
        {
            private ModelComplexType Item { get; }
            private SourceCode.ComponentModel.Model Model { get; }

            /// <summary>
            /// Only Reference-flagged items can be removed. A list complex type qualifies when
            /// every required, non-category item using it is a one-to-many association with this
            /// item on the many side. Any other item qualifies when no required, non-category item
            /// uses it. A referenced SharePoint list type used only as the many side of one
            /// association is removable, but not one that a view also requires.
            /// </summary>
            public static bool CanThisItemBeRemoved(ModelComplexType item)
            {
                var determine = new DetermineWhetherComplexCanBeRemoved(item);
                bool canBeRemoved;

                // The list-type check and the model queries are evaluated again in each branch;
                // nothing is cached between them.
                if (!determine.TheItemIsAListComplexType() && item.Flags.Contains(ComplexTypeFlags.Reference) && !determine.TheItemIsReferenced())
                {
                    canBeRemoved = true;
                }
                else if (determine.TheItemIsAListComplexType() && item.Flags.Contains(ComplexTypeFlags.Reference) && !determine.TheItemNotJustReferencedInTheManySideOfA1toManyAssociation())
                {
                    canBeRemoved = true;
                }
                else
                {
                    canBeRemoved = false;
                }
                return canBeRemoved;
            }

            private DetermineWhetherComplexCanBeRemoved(ModelComplexType item)
            {
                Item = item;
                Model = item.Model;
            }

            /// <summary>
            /// A list complex type has exactly one Service Instance reference whose base type name
            /// is the SharePoint service, compared ignoring case. Two such references make the item
            /// count as not a list.
            /// </summary>
            private bool TheItemIsAListComplexType()
            {
                return Item.References.OfType<TypeRef>()
                        .Where(typeRef => typeRef.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
                        .Where(serviceInstanceRef => serviceInstanceRef.BaseType.Name.Equals("SourceCode.SmartObjects.Services.SharePoint.SharePointService", StringComparison.OrdinalIgnoreCase)).Count() == 1;
            }

            /// <summary>
            /// Any required user that is not a Category counts, so categories alone never block
            /// removal.
            /// </summary>
            private bool TheItemIsReferenced()
            {
                return Model.FindItems((QueryItemOptions.Create(Item.GetReference(), QueryItemSelectionMode.ItemsUsingCurrentItem)))
                     .Result.OfType<TypeRef>()
                     .Where(typeRef => typeRef.Required)
                     .Where(typeRef => !typeRef.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                     .Any();
            }

            private bool TheItemNotJustReferencedInTheManySideOfA1toManyAssociation()
            {
                return Model.FindItems((QueryItemOptions.Create(Item.GetReference(), QueryItemSelectionMode.ItemsUsingCurrentItem)))
                     .Result.OfType<TypeRef>()
                     .Where(typeRef => typeRef.Required)
                     .Where(typeRef => !typeRef.IsInheritedFrom("Category", "urn:SourceCode/Category"))
                     .Where(typeRef => !TheItemIsTheManySideOfTheAssociation(typeRef))
                    .Any();
            }

            /// <summary>
            /// True only for a one-to-many association whose many-side target has this item's name
            /// and namespace.
            /// </summary>
            private bool TheItemIsTheManySideOfTheAssociation(TypeRef reference)
            {
                if (reference.IsInheritedFrom("SmartObject Association", "urn:SourceCode/SmartObjects") && ThisIsA1toMAssociation(reference) && NameAndNameSpaceEqual(Item, TheManySideOfThe1toManyAssociation(reference)))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Compares name and namespace ignoring case, so items that differ only in letter case
            /// count as the same.
            /// </summary>
            private bool NameAndNameSpaceEqual(ITypedItem itemA, ITypedItem itemB)
            {
                return itemA.Name.Equals(itemB.Name, StringComparison.OrdinalIgnoreCase) && itemA.Namespace.Equals(itemB.Namespace, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Reads the many side by position in the association's references: index 1 when there
            /// are two references and index 2 when there are four. Any other count gives null.
            /// </summary>
            private TypeRef TheManySideOfThe1toManyAssociation(TypeRef association)
            {
                var wholeAssociation = (ModelComplexType)Model.GetItem(GetItemOptions.Create(association)).Result;

                TypeRef many = null;

                switch (wholeAssociation.References.Count)
                {
                    case 2:
                        many = (TypeRef)((PropertyRef)wholeAssociation.References[1]).Target;

                        break;
                    case 4:
                        many = (TypeRef)((PropertyRef)wholeAssociation.References[2]).Target;
                        break;
                }

                return many;
            }

            /// <summary>
            /// True when the association has a property named AssociationType whose value is
            /// OneToMany, both compared ignoring case.
            /// </summary>
            private bool ThisIsA1toMAssociation(TypeRef associationRef)
            {
                return ((ModelComplexType)Model.GetItem(GetItemOptions.Create(associationRef)).Result).Members.OfType<SourceCode.ComponentModel.Property>()
                         .Where(property => property.Name.Equals("AssociationType", StringComparison.OrdinalIgnoreCase))
                         .Where(property => ((string)(((ValueRef)property.Value).Value)).Equals("OneToMany", StringComparison.OrdinalIgnoreCase)).Any();
            }
        }

        public struct OneToManyReference
        {
            public TypeRef One { get; }
            public TypeRef Many { get; }

            public OneToManyReference(TypeRef one, TypeRef many)
            {
                One = one;
                Many = many;
            }

        }
    }
}
