/*
 * Compares a SharePoint list carried in a deployment package with a list on the target server, and
 * runs the automatic conflict resolution and service object generation steps of a package
 * deployment. CompareLists resolves the package list setting and service object from the session
 * model, loads the target list and its service object through session.GetItem, and reports the
 * content type match, a warning flag and the fields that the package has but the target lacks.
 * AutoResolve compares configuration items, environment fields and themes and hands each non-null
 * comparison to an overload, then raises every comparison exception at once.
 * FindOrGenerateServiceObjects delegates the list SmartObject work to the shared _execute
 * instance.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SharePoint.Common;
    using SharePoint.Common.Command;
    using SharePoint.Common.Constants;
    using SharePoint.Common.Contracts;
    using SharePoint.Common.Managers;
    using SharePoint.Common.Serializers;
    using SharePoint.Common.Utilities;
    using SourceCode.Clients.Security.OAuth;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Deployment.Common;
    using SourceCode.Deployment.Management;
    using SourceCode.EnvironmentSettings.Client;
    using SourceCode.EventBus.Client;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Management.Logic;
    using SourceCode.Framework.Files;
    using SourceCode.Hosting.Common;
    using SourceCode.HostServerInterfaces;
    using SourceCode.SecurityManagementAPI;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SharePoint15.Common;
    using SourceCode.SmartObjects.Management;
    using SourceCode.SmartObjects.Services.Management;
    using SourceCode.SmartObjects.Services.Management.Configuration;
    using SourceCode.SmartObjects.Services.Management.Serialization;
    using SourceCode.SmartObjects.Services.SharePoint.Content;
    using SourceCode.SmartObjects.Services.SharePoint.Content.Available;
    using SourceCode.SmartObjects.Services.SharePoint.Content.SPDocumentSets;
    using SourceCode.SmartObjects.Services.SharePoint.Content.SPLibraries;
    using SourceCode.SmartObjects.Services.SharePoint.Content.SPLibraries.Contracts;
    using SourceCode.SmartObjects.Services.SharePoint.Content.SPLists;
    using SourceCode.SmartObjects.Services.SharePoint.Content.SPLists.Configurations;
    using SourceCode.SmartObjects.Services.SharePoint.Content.SPLists.Contracts;
    using SourceCode.SmartObjects.Services.SharePoint.Content.SPSites;
    using SourceCode.SmartObjects.Services.SharePoint.Content.SPWebs;
    using SourceCode.SmartObjects.Services.SharePoint.Contracts;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Activation;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Comparers;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Configuration;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Constants;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Execution;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Logging;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Security;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.SharePoint;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.SharePoint.Constants;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.SharePoint.Utilities;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Util;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Workflow;
    using SourceCode.SmartObjects.Services.SharePoint15.Common;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Authoring.ManagementServices;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Security.Principal;

    /// <summary>
    /// Class Execute.
    /// </summary>
    public partial class Execute
    {
        /// <summary>
        /// Builds the comparison in a fixed order: package list setting, package service object,
        /// target list, target service object, content type check, then missing fields. If the
        /// target list is not found, the result comes back with none of its properties set.
        /// </summary>
        private CompareListResult CompareLists(ClientSession session, uint inputSourceId, string inputTargetName, string inputTargetNamespace)
        {
            var compareListResult = new CompareListResult();
            // Both maps are keyed by the field object name taken from each SharePoint internal
            // name property reference, with case ignored; the first reference seen for a key is
            // kept.
            var refToBeAddedToTarget = new Dictionary<string, MemberRefBase>(StringComparer.OrdinalIgnoreCase);
            var refToBeRemovedFromTarget = new Dictionary<string, MemberRefBase>(StringComparer.OrdinalIgnoreCase);
            var refNamesToPassToUI = new List<string>();
            ComplexType packageListSetting = null;
            ComplexType packageServiceObject = null;
            var inputType = session.Model.GetModelItem<ITypedItem>(inputSourceId);

            // The loop has no break, so when several list settings reference the input type, the
            // last match in model order is used.
            var packageListSettings = session.Model.OfType<SourceCode.ComponentModel.ComplexType>().Where(x =>
            x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint")).ToList();
            foreach (var packageListSetting1 in packageListSettings)
            {
                var refTypes = packageListSetting1.References.OfType<SourceCode.ComponentModel.TypeRef>().ToList();
                if (refTypes.Any(x => x.Name.Equals(inputType.Name, StringComparison.OrdinalIgnoreCase) && x.Namespace.Equals(inputType.Namespace, StringComparison.OrdinalIgnoreCase)))
                {
                    packageListSetting = packageListSetting1;
                }
            }

            string packageListName = inputType.Name;
            string packageSiteUrl = string.Empty;
            string packageEntityTypeName = string.Empty;
            string packageListUrl = string.Empty;
            // Without a matching list setting, the site URL, entity type name and relative URL
            // stay empty, so the package service object lookup below is skipped.
            if (packageListSetting != null)
            {
                packageSiteUrl = packageListSetting.GetMember<Property>("ListSiteRootwebUrl").GetValue();
                packageEntityTypeName = packageListSetting.GetMember<Property>("ListEntityTypeName").GetValue();
                packageListUrl = packageListSetting.GetMember<Property>("ListRelativeUrl").GetValue();
            }
            if (!string.IsNullOrEmpty(packageListName) && !string.IsNullOrEmpty(packageSiteUrl) && !string.IsNullOrEmpty(packageEntityTypeName) && !string.IsNullOrEmpty(packageListUrl))
            {
                // The system name is derived from site URL, list name, relative URL and entity
                // type name, and the package service object is then found by a case-insensitive
                // name match against it.
                var serviceObjectSystemName = ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(packageSiteUrl, packageListName, packageListUrl, packageEntityTypeName);
                packageServiceObject = session.Model.OfType<ComplexType>().Where(so =>
            so.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects") && so.Name.IsEqual(serviceObjectSystemName, StringComparer.OrdinalIgnoreCase)).FirstOrDefault();
            }

            ComplexType targetServiceObject = null;
            var listTypeRef = new TypeRef("List", "urn:SourceCode/SharePoint");
            // The target list is requested by the given name and namespace, typed as a SharePoint
            // List.
            var List = (ComplexType)session.GetItem(GetItemOptions.Create(new TypeRef(inputTargetName, inputTargetNamespace, listTypeRef))).Result;
            if (List != null)
            {
                var listName = List.Name;
                var listSiteUrl = List.GetMember<Property>("ListSiteRootwebUrl").GetValue();
                var listEntityTypeName = List.GetMember<Property>("ListEntityTypeName").GetValue();
                var listUrl = List.GetMember<Property>("ListRelativeUrl").GetValue();

                if (!string.IsNullOrEmpty(listName) && !string.IsNullOrEmpty(listSiteUrl) && !string.IsNullOrEmpty(listEntityTypeName) && !string.IsNullOrEmpty(listUrl))
                {
                    var serviceTypeRef = new TypeRef("ServiceObject", "urn:SourceCode/SmartObjects");
                    // The target service object lives in a namespace built from the service
                    // instance name for the list's site URL. It is fetched with direct and
                    // inherited references so that its References collection can be scanned for
                    // field references below.
                    var serviceInstanceId = ServiceInstanceArtifactNaming.GenerateInstanceSystemName(listSiteUrl);
                    var serviceObjectSystemName = ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(listSiteUrl, listName, listUrl, listEntityTypeName);
                    var serviceNamespace = new FormalNamespace("urn:SourceCode/SmartObjects/ServiceObject", serviceInstanceId);
                    var serviceTypeRef1 = new TypeRef(serviceObjectSystemName, serviceNamespace.ToString(), new TypeRef("ServiceObject", "urn:SourceCode/SmartObjects"));
                    targetServiceObject = (ComplexType)session.GetItem(GetItemOptions.CreateInclude(serviceTypeRef1, GetOptionFlags.IncludeRefsDirect | GetOptionFlags.IncludeRefsInherited)).Result;

                }
                var contentTypeRefProperty = SourceCode.ComponentModel.Extensions.GetMember<Property>(List, "DefaultContentTypeId");

                // Except is deferred, so this sequence is built while both maps are still empty
                // but is only evaluated when enumerated after the loops below fill them. The
                // result holds package field references with no counterpart in the target service
                // object, as decided by the supplied comparer.
                var missing1 = Enumerable.Except(refToBeAddedToTarget, refToBeRemovedFromTarget, Comparers.DictionaryKeyComparer.keyComparer);

                bool defaultContentTypeMatch = false;
                bool listWarning = false;

                if (packageListSetting != null)
                {
                    var packageBaseTemplate = packageListSetting.GetMember<Property>("IsDocumentLibrary");

                    if (packageBaseTemplate != null && contentTypeRefProperty != null)
                    {
                        // The prefix chosen here follows the package's IsDocumentLibrary flag:
                        // "0x0101" when it is true and "0x0100" when it is false. bool.Parse
                        // throws if the stored value is not a boolean string.
                        var actualBaseTemplate = "0x0101";

                        if (!bool.Parse(packageBaseTemplate.GetValue()))
                        {
                            actualBaseTemplate = "0x0100";
                        }

                        var defaultContentTypeItem = contentTypeRefProperty.GetValue();
                        // Only defaults that start with one of the two prefixes are checked
                        // against the package. For example, with IsDocumentLibrary "False" the
                        // expected prefix is "0x0100", so a target default "0x0101..." gives a
                        // mismatch. A default starting with any other prefix counts as a match.
                        if (defaultContentTypeItem.StartsWith("0x0100") || defaultContentTypeItem.StartsWith("0x0101"))
                        {
                            if (defaultContentTypeItem.StartsWith(actualBaseTemplate))
                            {
                                defaultContentTypeMatch = true;
                            }
                            else
                            {
                                defaultContentTypeMatch = false;
                            }
                        }
                        else
                        {
                            defaultContentTypeMatch = true;
                        }
                    }
                }
                else
                {
                    // With no package list setting there is nothing to compare against, so the
                    // content type is treated as matching and the list is flagged with a warning.
                    defaultContentTypeMatch = true;
                    listWarning = true;
                }


                compareListResult.DefaultContentTypeMatch = defaultContentTypeMatch.ToString();
                compareListResult.ListWarning = listWarning.ToString();

                if (packageServiceObject != null)
                {
                    // Only property references named by SharePointInternalNamePropertyName are
                    // collected; their namespace is parsed and its object name becomes the key.
                    var packagePropertyRefs = packageServiceObject.References.OfType<PropertyRef>().Where(x => x.Name.Equals(SharePointInternalNamePropertyName));

                    foreach (var packagePropertyRef in packagePropertyRefs)
                    {
                        var packagePropertyRefFormalNamespace = FormalNamespace.Parse(packagePropertyRef.Namespace);

                        if (!refToBeAddedToTarget.ContainsKey(packagePropertyRefFormalNamespace.ObjectName))
                        {
                            refToBeAddedToTarget.Add(packagePropertyRefFormalNamespace.ObjectName, packagePropertyRef);
                        }
                    }
                }
                else
                {
                    // Only the local flag changes here; compareListResult.ListWarning is written
                    // again once the target service object has been checked.
                    listWarning = true;
                }

                // The target side fills the second map the same way, and a missing target service
                // object also raises the warning.
                if (targetServiceObject != null)
                {
                    var plugInPropertyRefs = targetServiceObject.References.OfType<PropertyRef>().Where(x => x.Name.Equals(SharePointInternalNamePropertyName));

                    foreach (var packagePropertyRef in plugInPropertyRefs)
                    {
                        var packagePropertyRefFormalNamespace = FormalNamespace.Parse(packagePropertyRef.Namespace);

                        if (!refToBeRemovedFromTarget.ContainsKey(packagePropertyRefFormalNamespace.ObjectName))
                        {
                            refToBeRemovedFromTarget.Add(packagePropertyRefFormalNamespace.ObjectName, packagePropertyRef);
                        }
                    }
                }
                else
                {
                    listWarning = true;
                }

                compareListResult.ListWarning = listWarning.ToString();

                var missing = missing1;
                // foreach takes the sequence held by missing1 when the loop starts, so reassigning
                // missing1 inside the body does not change which references are visited. Each
                // found field adds one more Except around the previous result.
                foreach (var missingRef in missing1)
                {
                    var entityName = missingRef.Key;
                    var nspace = new FormalNamespace(List.Namespace, List.Name);
                    var fieldTypeRef = new TypeRef(entityName, nspace.ToString(), new TypeRef("Field", "urn:SourceCode/SharePoint"));
                    // The cache entry is expired so that the field lookup reads the current target
                    // list and not a cached result.
                    session.ExpireItemCache(fieldTypeRef);
                    var fieldItem = session.GetItem(GetItemOptions.Create(fieldTypeRef)).Result;
                    if (fieldItem != null)
                    {
                        // A reference whose field already exists on the target list is dropped
                        // from the missing set. For example, package {A, B, C} against target
                        // service object {A} gives {B, C}; if field C exists on the list, only B
                        // remains.
                        missing = Enumerable.Except(missing1, new Dictionary<string, MemberRefBase>(StringComparer.OrdinalIgnoreCase)
                        { { missingRef.Key, missingRef.Value } });
                        missing1 = missing;
                    }
                }

                // ToList forces the whole chain of deferred Except calls to run once, giving the
                // names sent back in MissingFields.
                missing.ToList().ForEach(x =>
                {
                    refNamesToPassToUI.Add(x.Key);
                });


                compareListResult.MissingFields = refNamesToPassToUI;
            }

            return compareListResult;
        }
        /// <summary>
        /// The scan of package service objects ends early at the first one that references a list
        /// or list setting and names a service instance. The list SmartObject call below runs
        /// whether or not such an object is found.
        /// </summary>
        private static bool FindOrGenerateServiceObjects(LoadStateData packageData, SourceCode.Deployment.Management.Session session)
        {
            // get all service objects referenced by the input list settings
            foreach (var packageSO in ((SourceCode.ComponentModel.IModelItemContainer)session.Model).Members.OfType<SourceCode.ComponentModel.ComplexType>().Where(x =>
                    x.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects")))
            {
                if (packageSO.References.OfType<SourceCode.ComponentModel.TypeRef>().Where(x =>
                    x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint") || x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")).Any())
                {
                    var listSettingRef = packageSO.References.OfType<SourceCode.ComponentModel.TypeRef>().Where(x =>
                    x.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint") || x.IsInheritedFrom("List", "urn:SourceCode/SharePoint")).FirstOrDefault();

                    var serviceInstanceRef = packageSO.References.OfType<SourceCode.ComponentModel.TypeRef>().FirstOrDefault(x =>
                        x.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"));

                    if (!string.IsNullOrEmpty(serviceInstanceRef?.Name))
                    {
                        break;
                    }
                }
            }

            // The list is identified by the site URL and list ID from the load state. The method
            // returns true whenever this call returns, so a failure shows up only as an exception
            // thrown from the call.
            _execute.ManageSharePointListSmartObject(packageData.SiteUrl, packageData.ListID, "List/Library", true, true);

            return true;
        }

        /// <summary>
        /// Runs automatic resolution over every package configuration item and every environment
        /// field or theme reference, then fails once with all collected comparison errors.
        /// </summary>
        private static void AutoResolve(string rootSiteUrl, SourceCode.Deployment.Management.Session session)
        {
            // The root site's name is derived from its generated display name and is passed to
            // each resolution call.
            var rootSireDisplayName = ServiceInstanceArtifactNaming.GenerateInstanceDisplayName(rootSiteUrl);
            var rootSiteUrlName = ServiceInstanceArtifactNaming.GetNameFromDisplay(rootSireDisplayName);
            // Only configuration types that are not mutable are compared here.
            var configSettings = ((SourceCode.ComponentModel.IModelItemContainer)session.Model).Members.OfType<ComplexType>().Where(x => x.Flags.Contains(ComplexTypeFlags.Configuration) && !x.Flags.Contains(ComplexTypeFlags.Mutable));

            foreach (var packageItem in configSettings)
            {
                var compareResult = session.Compare(packageItem);
                if (compareResult != null)
                {
                    // Comparisons that return null are skipped; the others are resolved by the
                    // four-argument overload using the root site name.
                    AutoResolve(session, compareResult, packageItem, rootSiteUrlName);
                }
            }

            // Environment setting fields and SmartForms themes are compared and resolved the same
            // way as the configuration items.
            foreach (var item in session.Model.OfType<SourceCode.ComponentModel.TypedItemRefBase>().Where(x => x.IsInheritedFrom("Field", "urn:SourceCode/EnvironmentSettings")
            || x.IsInheritedFrom("Theme", "urn:SourceCode/SmartForms")))
            {
                var compareResult = session.Compare(item);
                if (compareResult != null)
                {
                    AutoResolve(session, compareResult, item, rootSiteUrlName);
                }
            }

            // This reads every comparison result the session holds, not only the ones produced in
            // this call, and keeps those that carry an exception.
            var exceptions = session.ComparisonResults.Where(result => result.Exception != null).ToList();

            if (exceptions.Any())
            {
                // The messages are joined into one exception, each followed by a space; for
                // example "X" and "Y" give "X Y ".
                throw new Exception(exceptions.Aggregate(string.Empty, (agg, result) => $"{agg}{result.Exception.Message} "));
            }
        }

    }
}
