/*
 * Implements the Checklist service object for a deployment service: DescribeSchema declares its
 * properties and methods, and Execute parses a method name and dispatches it to a static handler.
 * GetList and Get open a package deployment session by the SessionName property, read the
 * session's model and comparison results, and fill a DataTable that becomes
 * broker.ServicePackage.ResultTable. GetList builds its rows in up to three passes (service
 * instance items, abstract types, then other deployable types), and the outcome of the first pass
 * decides whether the last one runs. A row's resolved state comes from the comparison status, the
 * chosen conflict resolution, the sides the item allows and, for items that other items use,
 * GetReferenceResolvedState, which only ever turns the resolved flag from true to false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.ComponentModel;
using Packager = SourceCode.Deployment.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.ComponentModel.Design;
using SourceCode.SmartObjects.Services.Deployment.Helpers;
using SourceCode.Deployment.Management;
using AssociationType = SourceCode.ComponentModel.AssociationType;

namespace SourceCode.SmartObjects.Services.Deployment
{
    internal partial class Checklist
    {
        #region Fields
        /// <summary>
        /// Used as the service object's name and service type in DescribeSchema, as the key GetList
        /// and Get use to read property values from the broker, and in the error text for
        /// unsupported methods.
        /// </summary>
        public const string Name = "Checklist";
        public const string SmartObjectType = Name;
        private const string SmartBoxServiceType = "SourceCode.SmartObjects.Services.SmartBox.SBService";
        private const string SharePointServiceType = "SourceCode.SmartObjects.Services.SharePoint.SharePointService";
        private const string SharePointInternalNamePropertyName = "InternalName";
        #endregion Fields

        #region Methods

        /// <summary>
        /// Describe service schema.
        /// </summary>
        /// <param name="serviceInstance">The service object containing all the models without methods.</param>
        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            // The builder declares all properties first, then one method block per
            // ChecklistMethods value, each closed by EndMethod; the input and return names reuse
            // the property names declared above. SessionName is an input of every method because
            // the handlers open the deployment session by that value, and ComplexTypeId is the
            // numeric id Get looks up. FindItemsUsedBy and FindItemsUsing each also take two extra
            // text parameters, described by resource strings, that are separate from the
            // properties.
            var checklist = new ServiceObjectBuilder<ChecklistMethods>(Checklist.Name)
                .WithServiceType(Checklist.Name)
                .WithProperty("SessionName", SoType.Text)
                .WithProperty("ComplexTypeId", SoType.Number)
                .WithProperty("DisplayName")
                .WithProperty("ItemName")
                .WithProperty("ItemNamespace")
                .WithProperty("ItemBaseDisplayName")
                .WithProperty("ItemBaseTypeName")
                .WithProperty("ItemBaseTypeNamespace")
                .WithProperty("ItemImagePath")
                .WithProperty("MessageTypeImagePath")
                .WithProperty("Message")
                .WithProperty("HasTarget", SoType.YesNo)
                .WithProperty("UseTarget", SoType.YesNo)
                .WithProperty("AllowUseSource", SoType.YesNo)
                .WithProperty("AllowUseTarget", SoType.YesNo)
                .WithProperty("Resolved", SoType.YesNo)
                .WithProperty("SourceItemName")
                .WithProperty("SourceItemNamespace")
                .WithProperty("ExistingItemDisplayName")
                .WithProperty("ExistingItemName")
                .WithProperty("ExistingItemNamespace")
                .WithProperty("Inputs")
                .WithProperty("ConfigureUrl")
                .WithProperty("IsExcluded", SoType.YesNo)
                .WithProperty("DefaultFormName")
                .WithProperty("DefaultFormDisplayName")
                .WithProperty("IsSystem", SoType.YesNo)
                .WithProperty("TargetItemImagePath")
                .WithMethodBuilder(ChecklistMethods.GetList, MethodType.List)
                .WithInput(true, "SessionName")
                .WithInput(false, "ItemBaseTypeName")
                .WithInput(false, "ItemBaseTypeNamespace")
                .WithReturn(_allReturnProperties)
                .EndMethod()
                .WithMethodBuilder(ChecklistMethods.Get, MethodType.Read)
                .WithInput(true, "SessionName")
                .WithInput(true, "ComplexTypeId")
                .WithReturn(_allReturnProperties)
                .EndMethod()
                .WithMethodBuilder(ChecklistMethods.GetDefaultForm, MethodType.Read)
                .WithInput(true, "SessionName")
                .WithReturn("DefaultFormName", "DefaultFormDisplayName")
                .EndMethod()
                .WithMethodBuilder(ChecklistMethods.UseExisting, MethodType.Execute)
                .WithInput(true, "SessionName")
                .WithInput(false, "ComplexTypeId")
                .WithInput(true, "SourceItemName")
                .WithInput(true, "SourceItemNamespace")
                .WithInput(true, "ExistingItemName")
                .WithInput(true, "ExistingItemNamespace")
                .WithReturn("ComplexTypeId")
                .EndMethod()
                .WithMethodBuilder(ChecklistMethods.Exclude, MethodType.Execute)
                .WithInput(true, "SessionName")
                .WithInput(false, "ComplexTypeId")
                .WithInput(true, "SourceItemName")
                .WithInput(true, "SourceItemNamespace")
                .WithReturn("ComplexTypeId")
                .EndMethod()
                .WithMethodBuilder(ChecklistMethods.ResolveMultiple, MethodType.Execute)
                .WithInput(true, "SessionName")
                .WithInput(true, "Inputs")
                .EndMethod()
                .WithMethodBuilder(ChecklistMethods.UseSource, MethodType.Execute)
                .WithInput(true, "SessionName")
                .WithInput(true, "ComplexTypeId")
                .WithInput(true, "SourceItemName")
                .WithInput(true, "SourceItemNamespace")
                .WithReturn("ComplexTypeId")
                .EndMethod()
                .WithMethodBuilder(ChecklistMethods.GetItemsToResolve, MethodType.List)
                .WithInput(true, "SessionName")
                .WithInput(false, "ItemBaseTypeName")
                .WithInput(false, "ItemBaseTypeNamespace")
                .WithReturn(_allReturnProperties)
                .EndMethod()
                .WithMethodBuilder(ChecklistMethods.FindItemsUsedBy, MethodType.List)
                .WithInput(true, "SessionName")
                .WithInput(false, "ItemName")
                .WithInput(false, "ItemNamespace")
                .WithInput(false, "ItemBaseTypeName")
                .WithInput(false, "ItemBaseTypeNamespace")
                .WithParameter("FindItemsUsedByFilterBaseTypeName", SoType.Text, false, ComplexTypeResources.ParamFindItemsUsedByFilterBaseTypeName)
                .WithParameter("FindItemsUsedByFilterBaseTypeNamespace", SoType.Text, false, ComplexTypeResources.ParamFindItemsUsedByFilterBaseTypeNamespace)
                .WithReturn(_allReturnProperties)
                .EndMethod()
                .WithMethodBuilder(ChecklistMethods.FindItemsUsing, MethodType.List)
                .WithInput(true, "SessionName")
                .WithInput(false, "ItemName")
                .WithInput(false, "ItemNamespace")
                .WithInput(false, "ItemBaseTypeName")
                .WithInput(false, "ItemBaseTypeNamespace")
                .WithParameter("FindItemsUsingFilterBaseTypeName", SoType.Text, false, ComplexTypeResources.ParamFindItemsUsingFilterBaseTypeName)
                .WithParameter("FindItemsUsingFilterBaseTypeNamespace", SoType.Text, false, ComplexTypeResources.ParamFindItemsUsingFilterBaseTypeNamespace)
                .WithReturn(_allReturnProperties)
                .EndMethod();

            // Update version
            checklist.Service.Version = string.Empty;
            // Add the Checklist service object
            serviceInstance.ServiceObjects.Create(checklist.Service);
        }

        /// <summary>
        /// Entry point for each call: method is the method name as text and must parse to a
        /// ChecklistMethods value, otherwise NotImplementedException is thrown with the Checklist
        /// name and the given text. This Enum.TryParse overload is case-sensitive, so "getlist"
        /// fails while "GetList" succeeds.
        /// </summary>
        public static void Execute(DeploymentService broker, string method)
        {
            ChecklistMethods checklistMethod;
            // A numeric string such as "99" also parses, even when no member has that value; that
            // value matches no case below and the call returns without doing anything.
            if (!Enum.TryParse(method, out checklistMethod))
            {
                throw new NotImplementedException(string.Format(Resources.MethodNotSupportedError, Name, method));
            }

            // Each case forwards the broker to the handler of the same name; GetList and Get, for
            // example, read their inputs from the broker's service object and write their output
            // to broker.ServicePackage.ResultTable.
            switch (checklistMethod)
            {
                case ChecklistMethods.GetList:
                    Checklist.GetList(broker);
                    break;
                case ChecklistMethods.Get:
                    Checklist.Get(broker);
                    break;
                case ChecklistMethods.GetDefaultForm:
                    Checklist.GetDefaultForm(broker);
                    break;
                case ChecklistMethods.UseSource:
                    Checklist.UseSource(broker);
                    break;
                case ChecklistMethods.UseExisting:
                    Checklist.UseExisting(broker);
                    break;
                case ChecklistMethods.Exclude:
                    Checklist.Exclude(broker);
                    break;
                case ChecklistMethods.ResolveMultiple:
                    Checklist.ResolveMultiple(broker);
                    break;
                case ChecklistMethods.GetItemsToResolve:
                    Checklist.GetItemsToResolve(broker);
                    break;
                case ChecklistMethods.FindItemsUsedBy:
                    Checklist.FindItemsUsedBy(broker);
                    break;
                case ChecklistMethods.FindItemsUsing:
                    Checklist.FindItemsUsing(broker);
                    break;
            }
        }

        /// <summary>
        /// Gets all the SmartObjects, Service Objects in the package for the current environment.
        /// </summary>
        /// <param name="broker">The deployment service instance.</param>
        private static void GetList(DeploymentService broker)
        {
            ChecklistMethods.GetList.ToString();
            var parameters = broker.Service.ServiceObjects[Name].Methods;
            // A null SessionName value throws NullReferenceException on ToString, before any
            // session is opened.
            var sessionName = broker.Service.ServiceObjects[Name].Properties["SessionName"].Value.ToString();

            // Columns are created before any pass runs because every pass adds rows by position
            // into this one column set.
            var dataTable = new DataTable();
            Checklist.CreateDataTableColumns(dataTable);

            // A using statement skips Dispose when the resource is null, so a null session reaches
            // the check below instead of failing in the using itself; session and manager are
            // disposed in reverse order when the block ends or throws.
            using (var packageDeploymentManager = broker.GetManagerInstance())
            using (var clientSession = packageDeploymentManager.OpenSession(sessionName, OpenSessionOptions.All))
            {
                // A null session becomes InvalidOperationException before any of its properties is
                // read.
                if (clientSession == null)
                {
                    throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                }

                // Set before any work so it is already in effect when the using block disposes the
                // session, including when a later pass throws.
                clientSession.DisconnectOnClose = true;

                var packageInError = false;
                // The package counts as in error when ComparisonResults.HasConflictsOf reports a
                // conflict for ValidationResultType.Error with ConflictResolution.Error; this flag
                // switches on the resolved-state checks in the passes below.
                if (clientSession.ComparisonResults.HasConflictsOf(ValidationResultType.Error, ConflictResolution.Error))
                {
                    packageInError = true;
                }

                // Service instance rows come first; the return value is true only when the package
                // is in error and at least one of those rows is unresolved.
                var serviceInstanceInformationObtained = Checklist.GetServiceInstanceResults(clientSession, packageInError, dataTable);
                // Abstract types are listed on every call, whatever the error state.
                Checklist.GetAbstractItemsResults(clientSession, dataTable);

                // The remaining deployable types are listed only when the package is in error and
                // no service instance row was unresolved. Example: packageInError true with every
                // service instance resolved makes the first pass return false, so this pass runs
                // and adds only unresolved deployable items; one unresolved service instance skips
                // it, leaving just service instance and abstract rows.
                if (packageInError && !serviceInstanceInformationObtained)
                {
                    Checklist.GetDeployableItemsResults(clientSession, packageInError, dataTable);
                }
            }

            // Assigned only after the session block finishes; an exception in any pass leaves
            // ResultTable untouched.
            broker.ServicePackage.ResultTable = dataTable;
        }

        /// <summary>
        /// Adds one row per abstract complex type in the session model, resolved or not. Each
        /// abstract member must have a comparison result whose Source equals it: FirstOrDefault
        /// returns null otherwise, and reading Source throws.
        /// </summary>
        private static void GetAbstractItemsResults(ClientSession clientSession, DataTable dataTable)
        {
            // Tuple equality compares its items, so comparison results sharing Name and Namespace
            // produce a single row, from whichever comes first. Example: two results for ("Order",
            // "urn:a") give one row even when their ids differ.
            var processedItems = new HashSet<Tuple<string, string>>();
            foreach (var comparisonResult in clientSession.Model.Members.OfType<SourceCode.ComponentModel.ComplexType>().Where(t => t.Flags.Contains(ComplexTypeFlags.Abstract)).Select(t => clientSession.ComparisonResults.FirstOrDefault(r => r.Source.Equals(t))))
            {
                if (!processedItems.Add(new Tuple<string, string>(comparisonResult.Source.Name, comparisonResult.Source.Namespace)))
                {
                    continue;
                }

                string itemBaseTypeName;
                string itemBaseTypeNamespace;
                string itemName;
                string itemImagePath;
                string itemBaseDisplayName;
                string itemNamespace;
                string displayName;
                bool isSystem;
                ExtractSourceInformation(clientSession, comparisonResult.Source, out displayName, out itemName, out itemNamespace, out itemImagePath, out itemBaseTypeName, out itemBaseTypeNamespace, out itemBaseDisplayName, out isSystem);
                // string.Equals here is ordinal and case-sensitive, so only an exact "Service
                // Instance" item name or base display name is skipped.
                if (itemName.Equals("Service Instance") || itemBaseDisplayName.Equals("Service Instance"))
                {
                    continue;
                }

                var source = comparisonResult.Source;
                var message = ComplexTypeResources.OKStatus;
                var resolved = true;

                var allowUseSource = true;
                var allowUseTarget = true;
                // These two flags feed the second unresolved case below.
                DetermineAllowUseStates(source, out allowUseSource, out allowUseTarget);

                // An item is unresolved in two ways: it is Invalid and still resolved as Error, or
                // the chosen resolution uses a side the item does not allow. Example: Resolution
                // Target with allowUseTarget false sets resolved to false and replaces the OK
                // status with the comparison message; Resolution Source with both flags true stays
                // resolved. Here the comparison's own message is shown, not the missing-reference
                // text GetReferenceResolvedState builds.
                if (comparisonResult.Status == ComparisonResultStatus.Invalid && comparisonResult.Resolution == ConflictResolution.Error)
                {
                    resolved = false;
                    message = comparisonResult.Message;
                }
                else if (((comparisonResult.Resolution == ConflictResolution.Source || comparisonResult.Resolution == ConflictResolution.Error) && !allowUseSource) ||
                        (comparisonResult.Resolution == ConflictResolution.Target && !allowUseTarget))
                {
                    resolved = false;
                    message = comparisonResult.Message;
                }

                // The Ready or Error image follows the resolved flag.
                var messageTypeImagePath = ImagePath.GetMessageTypePath(resolved ? ValidationResultType.Ready : ValidationResultType.Error);

                string targetItemName;
                string targetItemNamespace;
                string targetItemImagePath;
                string targetItemBaseDisplayName;
                bool hasTarget;
                ExtractTargetInformation(clientSession, comparisonResult.Target, out targetItemName, out targetItemNamespace, out targetItemImagePath, out hasTarget, out targetItemBaseDisplayName);

                // The values passed to Rows.Add below are positional and must follow the column
                // order set by CreateDataTableColumns; HasTarget comes from whether a target
                // exists, UseTarget from Resolution being Target, and both allow columns are
                // written as true. A configure URL is built only for a non-null source, otherwise
                // the column gets an empty string.
                var configureUrl = string.Empty;
                if (source != null)
                {
                    configureUrl = ComplexType.GetConfigureUrl(source, clientSession.Name);
                }

                // Add record
                dataTable.Rows.Add(
                    clientSession.Name,
                    source.Id,
                    displayName,
                    itemName,
                    itemNamespace,
                    itemBaseDisplayName,
                    itemBaseTypeName,
                    itemBaseTypeNamespace,
                    itemImagePath,
                    messageTypeImagePath,
                    message,
                    comparisonResult.Target != null,
                    comparisonResult.Resolution == ConflictResolution.Target,
                    true,
                    true,
                    resolved, // If any of the comparison results have an error then all the objects need to be resolved
                    targetItemName,
                    targetItemNamespace,
                    targetItemImagePath,
                    configureUrl,
                    comparisonResult.Status == ComparisonResultStatus.Excluded,
                    isSystem,
                    targetItemBaseDisplayName
                );
            }
        }

        /// <summary>
        /// Lists non-abstract, non-system complex types that need attention; GetList calls it only
        /// when the package is in error. A row is added only when GetReferenceResolvedState turns
        /// resolved to false; with packageInError false nothing would change it and no rows would
        /// be added.
        /// </summary>
        private static void GetDeployableItemsResults(ClientSession clientSession, bool packageInError, DataTable dataTable)
        {
            var processedItems = new HashSet<Tuple<string, string>>();
            // Abstract and system types are left out, as are results whose status is
            // Irrelevant. As above,
            // every member must have a matching comparison result or this throws.
            foreach (var comparisonResult in clientSession.Model.Members.OfType<SourceCode.ComponentModel.ComplexType>().Where(t => !t.Flags.Contains(ComplexTypeFlags.Abstract) && !t.Flags.Contains(ComplexTypeFlags.System))
                                                   .Select(t => clientSession.ComparisonResults.FirstOrDefault(r => r.Source.Equals(t)))
                                                   .Where(x => x.Status != ComparisonResultStatus.Irrelevant ))
            {
                // Each pass keeps its own set, so this de-duplication by Name and Namespace does
                // not reach across passes.
                if (!processedItems.Add(new Tuple<string, string>(comparisonResult.Source.Name, comparisonResult.Source.Namespace)))
                {
                    continue;
                }

                string itemBaseTypeName;
                string itemBaseTypeNamespace;
                string itemName;
                string itemImagePath;
                string itemBaseDisplayName;
                string itemNamespace;
                string displayName;
                bool isSystem;
                ExtractSourceInformation(clientSession, comparisonResult.Source, out displayName, out itemName, out itemNamespace, out itemImagePath, out itemBaseTypeName, out itemBaseTypeNamespace, out itemBaseDisplayName, out isSystem);
                if (itemName.Equals("Service Instance") || itemBaseDisplayName.Equals("Service Instance"))
                {
                    continue;
                }

                var source = comparisonResult.Source;
                var message = ComplexTypeResources.OKStatus;
                var resolved = true;

                // GetReferenceResolvedState checks this item, the sides it allows and any
                // unassociated type references directly beneath it, starting from resolved true
                // and the OK status.
                if (packageInError)
                {
                    GetReferenceResolvedState(clientSession, comparisonResult, ref message, ref resolved);
                }

                // Only add records for items we need to resolve
                if (resolved == false)
                {
                    // resolved is false inside this branch, so the Error image is always chosen
                    // here.
                    var messageTypeImagePath = ImagePath.GetMessageTypePath(resolved ? ValidationResultType.Ready : ValidationResultType.Error);

                    string targetItemName;
                    string targetItemNamespace;
                    string targetItemImagePath;
                    string targetItemBaseDisplayName;
                    bool hasTarget;
                    ExtractTargetInformation(clientSession, comparisonResult.Target, out targetItemName, out targetItemNamespace, out targetItemImagePath, out hasTarget, out targetItemBaseDisplayName);

                    // Rows from all three passes share one layout, so a change to the column order
                    // must be made in each Rows.Add call.
                    var configureUrl = string.Empty;
                    if (source != null)
                    {
                        configureUrl = ComplexType.GetConfigureUrl(source, clientSession.Name);
                    }

                    // Add record
                    dataTable.Rows.Add(
                        clientSession.Name,
                        source.Id,
                        displayName,
                        itemName,
                        itemNamespace,
                        itemBaseDisplayName,
                        itemBaseTypeName,
                        itemBaseTypeNamespace,
                        itemImagePath,
                        messageTypeImagePath,
                        message,
                        comparisonResult.Target != null,
                        comparisonResult.Resolution == ConflictResolution.Target,
                        true,
                        true,
                        resolved, // If any of the comparison results have an error then all the objects need to be resolved
                        targetItemName,
                        targetItemNamespace,
                        targetItemImagePath,
                        configureUrl,
                        comparisonResult.Status == ComparisonResultStatus.Excluded,
                        isSystem,
                        targetItemBaseDisplayName
                    );
                }
            }
        }

        /// <summary>
        /// Adds a row for each comparison result whose source inherits from the "Service Instance"
        /// type in the SmartObjects namespace, and returns whether any such row was unresolved. A
        /// TypeRef source qualifies only when it is associated; a ComplexType source qualifies only
        /// when it is neither excluded nor resolved to the target; sources of any other kind are
        /// dropped by the second where clause.
        /// </summary>
        private static bool GetServiceInstanceResults(ClientSession clientSession, bool packageInError, DataTable dataTable)
        {
            // Stays false unless packageInError is true, because resolved is only checked inside
            // that branch.
            var serviceInstanceInformationObtained = false;
            var processedItems = new HashSet<Tuple<string, string>>();
            foreach (var comparisonResult in from x in clientSession.ComparisonResults
                                             where x.Source.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects")
                                             where (x.Source is TypeRef && ((TypeRef)x.Source).Association != AssociationType.Unassociated) || (x.Source is SourceCode.ComponentModel.ComplexType && x.Status != ComparisonResultStatus.Excluded && x.Resolution != ConflictResolution.Target)
                                             select x)
            {
                if (!processedItems.Add(new Tuple<string, string>(comparisonResult.Source.Name, comparisonResult.Source.Namespace)))
                {
                    continue;
                }

                string itemBaseTypeName;
                string itemBaseTypeNamespace;
                string itemName;
                string itemImagePath;
                string itemBaseDisplayName;
                string itemNamespace;
                string displayName;
                bool isSystem;
                ExtractSourceInformation(clientSession, comparisonResult.Source, out displayName, out itemName, out itemNamespace, out itemImagePath, out itemBaseTypeName, out itemBaseTypeNamespace, out itemBaseDisplayName, out isSystem);
                if (itemName.Equals("Service Instance") || itemBaseDisplayName.Equals("Service Instance"))
                {
                    continue;
                }

                var source = comparisonResult.Source;
                var message = ComplexTypeResources.OKStatus;
                var resolved = true;

                // GetServiceInstanceResolvedState checks the item itself and then every
                // SmartObject or ServiceObject that references it, so a service instance shows as
                // unresolved when one of the objects using it has a problem.
                if (packageInError)
                {
                    GetServiceInstanceResolvedState(clientSession, comparisonResult, ref message, ref resolved);
                    // Set once and never cleared, so a single unresolved service instance makes
                    // the method return true; every row is still added, resolved or not.
                    if (!serviceInstanceInformationObtained && !resolved)
                    {
                        serviceInstanceInformationObtained = true;
                    }
                }

                var messageTypeImagePath = ImagePath.GetMessageTypePath(resolved ? ValidationResultType.Ready : ValidationResultType.Error);

                string targetItemName;
                string targetItemNamespace;
                string targetItemImagePath;
                string targetItemBaseDisplayName;
                bool hasTarget;
                ExtractTargetInformation(clientSession, comparisonResult.Target, out targetItemName, out targetItemNamespace, out targetItemImagePath, out hasTarget, out targetItemBaseDisplayName);

                var configureUrl = string.Empty;
                if (source != null)
                {
                    configureUrl = ComplexType.GetConfigureUrl(source, clientSession.Name);
                }

                // Add record
                dataTable.Rows.Add(
                    clientSession.Name,
                    source.Id,
                    displayName,
                    itemName,
                    itemNamespace,
                    itemBaseDisplayName,
                    itemBaseTypeName,
                    itemBaseTypeNamespace,
                    itemImagePath,
                    messageTypeImagePath,
                    message,
                    comparisonResult.Target != null,
                    comparisonResult.Resolution == ConflictResolution.Target,
                    true,
                    true,
                    resolved, // If any of the comparison results have an error then all the objects need to be resolved
                    targetItemName,
                    targetItemNamespace,
                    targetItemImagePath,
                    configureUrl,
                    comparisonResult.Status == ComparisonResultStatus.Excluded,
                    isSystem,
                    targetItemBaseDisplayName
                );
            }

            return serviceInstanceInformationObtained;
        }

        /// <summary>
        /// If the item is Invalid with Error resolution it is unresolved with its own message, and
        /// referencing objects are not checked. Otherwise each item reference found for it is taken
        /// up to its root complex type, and roots inheriting from SmartObject or ServiceObject are
        /// checked by GetReferenceResolvedState through their comparison results looked up by id.
        /// </summary>
        private static void GetServiceInstanceResolvedState(ClientSession clientSession, ComparisonResult comparisonResult, ref string message, ref bool resolved)
        {
            if (comparisonResult.Status == ComparisonResultStatus.Invalid && comparisonResult.Resolution == ConflictResolution.Error)
            {
                resolved = false;
                message = comparisonResult.Message;
                return;
            }

            // References are found by the service instance's name and namespace, not by its id.
            var smartObjectReferences = ((Model)clientSession.Model).GetItemReferences(comparisonResult.Source.Name, comparisonResult.Source.Namespace);
            var smartObjectOwners = smartObjectReferences.Select(x => x.GetRootParentOfType<SourceCode.ComponentModel.ComplexType>()).Where(x => x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") || x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"));
            // message and resolved are passed on by ref, so results accumulate: once a referencing
            // object sets resolved to false it stays false, and message holds the text from the
            // last check that produced one.
            foreach (var smartObject in smartObjectOwners)
            {
                GetReferenceResolvedState(clientSession, clientSession.ComparisonResults[smartObject.Id], ref message, ref resolved);
            }
        }

        /// <summary>
        /// Checks one comparison result and its direct missing references, only ever setting
        /// resolved to false, never back to true. message is replaced only when a problem text was
        /// built, so a caller's earlier message survives when this check passes.
        /// </summary>
        private static void GetReferenceResolvedState(ClientSession clientSession, ComparisonResult comparisonResult, ref string message, ref bool resolved)
        {
            // Handle the reference that owns the model first
            var source = comparisonResult.Source;
            // Collects the missing-reference text for this call; it stays empty when nothing is
            // wrong.
            var referenceMessage = string.Empty;

            var allowUseSource = true;
            var allowUseTarget = true;
            DetermineAllowUseStates(source, out allowUseSource, out allowUseTarget);

            // Same two unresolved cases as in the abstract pass, but the message names the owner
            // and the source through the MissingReferenceValidation format instead of using the
            // comparison's own text.
            if (comparisonResult.Status == ComparisonResultStatus.Invalid && comparisonResult.Resolution == ConflictResolution.Error)
            {
                resolved = false;
                referenceMessage = string.Format(Resources.MissingReferenceValidation, comparisonResult.SourceOwner.Name, comparisonResult.Source.Name);
            }
            else if (((comparisonResult.Resolution == ConflictResolution.Source || comparisonResult.Resolution == ConflictResolution.Error) && !allowUseSource) ||
                (comparisonResult.Resolution == ConflictResolution.Target && !allowUseTarget))
            {
                resolved = false;
                referenceMessage = string.Format(Resources.MissingReferenceValidation, comparisonResult.SourceOwner.Name, comparisonResult.Source.Name);
            }
            else
            {
                // The rule is applied to both sides: an unassociated TypeRef directly under
                // this item, on either the target side or the source side. In this condition &&
                // binds tighter than ||, so each side is checked on its own.
                foreach (var comparisonResultMissingReference in clientSession.ComparisonResults.Where(r => r.Target is TypeRef && ((TypeRef)r.Target).Association == AssociationType.Unassociated && r.Target.ParentItem == comparisonResult.Source || r.Source is TypeRef && ((TypeRef)r.Source).Association == AssociationType.Unassociated && r.Source.ParentItem == comparisonResult.Source))
                {
                    // Only missing references that are Invalid and still resolved as Error count;
                    // each appends its formatted text to referenceMessage with no separator, so
                    // two such references give both texts run together.
                    if (comparisonResultMissingReference.Status == ComparisonResultStatus.Invalid && comparisonResultMissingReference.Resolution == ConflictResolution.Error)
                    {
                        resolved = false;
                        referenceMessage += string.Format(Resources.MissingReferenceValidation, comparisonResultMissingReference.SourceOwner.Name, comparisonResultMissingReference.Source.Name);
                    }
                }
            }

            // An empty text leaves the caller's message as it was, such as the OK status or the
            // text from an earlier reference check.
            if (!string.IsNullOrEmpty(referenceMessage))
            {
                message = referenceMessage;
            }
        }

        /// <summary>
        /// Gets a single checklist item.
        /// </summary>
        /// <param name="broker">The deployment service instance.</param>
        private static void Get(DeploymentService broker)
        {
            ChecklistMethods.Get.ToString();
            var parameters = broker.Service.ServiceObjects[Name].Methods;
            var serviceObject = broker.Service.ServiceObjects[Name];
            var sessionName = serviceObject.Properties["SessionName"].Value.ToString();
            // Convert.ToUInt32 throws FormatException for non-numeric text and OverflowException
            // for a negative value or one above UInt32.MaxValue, so a bad id fails before any
            // session is opened.
            var complexTypeId = Convert.ToUInt32(serviceObject.Properties["ComplexTypeId"].Value.ToString());

            var dataTable = new DataTable();
            Checklist.CreateDataTableColumns(dataTable);

            using (var packageDeploymentManager = broker.GetManagerInstance())
            using (var clientSession = packageDeploymentManager.OpenSession(sessionName, OpenSessionOptions.All))
            {
                // Same session handling as GetList: a null session throws, and the session is set
                // to disconnect when disposed.
                if (clientSession == null)
                {
                    throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                }

                clientSession.DisconnectOnClose = true;

                // The id must name an item in the session model; an unknown id raises
                // ArgumentException with the id in its message.
                var complexType = clientSession.Model.GetModelItem<ITypedItem>(complexTypeId);
                if (complexType == null)
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.ItemNotFound, complexTypeId));
                }

                var itemBaseTypeName = string.Empty;
                var itemBaseTypeNamespace = string.Empty;
                var itemName = string.Empty;
                var itemImagePath = string.Empty;
                var itemBaseDisplayName = string.Empty;
                var itemNamespace = string.Empty;
                var displayName = string.Empty;
                var hasTarget = false;

                var targetItemName = string.Empty;
                var targetItemNamespace = string.Empty;
                var targetItemImagePath = string.Empty;
                var targetItemBaseDisplayName = string.Empty;

                var message = string.Empty;
                var isSystem = false;

                // The comparison result is looked up by the same id; a null result skips the block
                // below, and the returned table has columns but no rows.
                var comparisonResult = clientSession.ComparisonResults[complexTypeId];
                if (comparisonResult != null)
                {
                    ExtractSourceInformation(clientSession, comparisonResult.Source, out displayName, out itemName, out itemNamespace, out itemImagePath, out itemBaseTypeName, out itemBaseTypeNamespace, out itemBaseDisplayName, out isSystem);

                    ExtractTargetInformation(clientSession, comparisonResult.Target, out targetItemName, out targetItemNamespace, out targetItemImagePath, out hasTarget, out targetItemBaseDisplayName);

                    // canUseSource is true when a target exists and fills the position that
                    // HasTarget fills in the list rows.
                    var canUseSource = comparisonResult.Target != null;
                    var useTarget = comparisonResult.Resolution == ConflictResolution.Target;

                    if (!string.IsNullOrEmpty(comparisonResult.Message))
                    {
                        message = comparisonResult.Message.ToString();
                    }

                    var allowUseSource = true;
                    var allowUseTarget = true;
                    // Unlike the list passes, the row below carries this item's own allow flags
                    // instead of constant true values.
                    DetermineAllowUseStates(comparisonResult.Source, out allowUseSource, out allowUseTarget);

                    var resolved = true;
                    // valSecLabel starts at ValidationSection.Direct and is passed by ref together
                    // with resolved.
                    var valSecLabel = ValidationSection.Direct;
                    // itemsResolved is a static member, so it is cleared right before
                    // GetItemResolved to keep entries from an earlier request out of this check.
                    itemsResolved.Clear();
                    // comparisonResult is passed in both of the first two result positions.
                    // message is an out argument, so the value GetItemResolved assigns replaces
                    // the comparison text read above.
                    GetItemResolved(clientSession, comparisonResult, comparisonResult, out message, ref resolved, ref valSecLabel);
                    var messageTypeImagePath = ImagePath.GetMessageTypePath(resolved ? ValidationResultType.Ready : ValidationResultType.Error);

                    // Add record
                    dataTable.Rows.Add(
                        sessionName,
                        complexType.Id,
                        displayName,
                        itemName,
                        itemNamespace,
                        itemBaseDisplayName,
                        itemBaseTypeName,
                        itemBaseTypeNamespace,
                        itemImagePath,
                        messageTypeImagePath,
                        message,
                        canUseSource,
                        useTarget,
                        allowUseSource,
                        allowUseTarget,
                        resolved, // If any of the comparison results have an error then all the objects need to be resolved
                        targetItemName,
                        targetItemNamespace,
                        targetItemImagePath,
                        ComplexType.GetConfigureUrl(complexType, sessionName),
                        comparisonResult.Status == ComparisonResultStatus.Excluded,
                        isSystem);
                }
            }

            // As in GetList, the table is published only after the session has been disposed; an
            // exception above leaves ResultTable unchanged.
            broker.ServicePackage.ResultTable = dataTable;
        }
        #endregion Methods
    }
}
