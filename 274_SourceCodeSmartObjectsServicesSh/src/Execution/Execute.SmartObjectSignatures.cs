/*
 * Serves integration requests that open a named deployment session and either refresh generated
 * service objects for a SharePoint list or compare a source structure against a target. Each
 * public entry point reads its inputs from the first service object's properties, with the session
 * name in "k2_Int_Result". It then opens a PackageDeploymentManager connection with
 * ConnectionString, opens that session with DisconnectOnClose set, and hands the work to a helper.
 * Results come back as DataTables with invariant culture. Signature comparison turns members into
 * Signature lists through GetSignatures and removes target matches from the source with a comparer
 * that ignores names. GetResolvedFields builds "n=…, ns=…" keys from the session's comparison
 * results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using Newtonsoft.Json.Linq;

    using SourceCode.ComponentModel;
    using SourceCode.Data.SmartObjectClient;
    using SourceCode.Deployment.Management;
    using SourceCode.ComponentModel.Services;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Comparers;
    using SourceCode.SharePoint15.Client.Extensions;

    using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions;

    using SourceCode.HostClientAPI;

    using Method = SourceCode.ComponentModel.Method;
    using Property = SourceCode.ComponentModel.Property;

    public partial class Execute
    {
        /// <summary>
        /// Reads the site, list and session inputs and finds or generates service objects for that
        /// list in the named session. It then runs AutoResolve against the root site and returns a
        /// one-row table holding whether objects were found. The casts to String throw
        /// InvalidCastException if a property value is not a string.
        /// </summary>
        public DataTable RefreshGeneratedServiceObject(ServiceInstance service)
        {
            // Input parameters
            String deploymentSessionName = (String)service.ServiceObjects[0].Properties["k2_Int_Result"].Value;
            // The nested usings dispose in reverse order: the session first, then the connection,
            // then the manager, including when an exception leaves the block early.
            using (var pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    pdm.Connection.Open(ConnectionString);

                    using (ClientSession session = pdm.OpenSession(deploymentSessionName))
                    {
                        // Set before any other work on the session, so the setting is in place
                        // whichever way the block exits.
                        session.DisconnectOnClose = true;

                        String siteURL = (String)service.ServiceObjects[0].Properties["SiteURL"].Value;
                        String siteName = (String)service.ServiceObjects[0].Properties["SiteName"].Value;
                        String listName = (String)service.ServiceObjects[0].Properties["ListName"].Value;
                        String listId = (String)service.ServiceObjects[0].Properties["ListID"].Value;

                        // The returned state carries RootSiteUrl, which AutoResolve needs further
                        // down; FindOrGenerateServiceObjects works from the same state.
                        LoadStateData loadStateData = GetLoadStateData(siteURL, siteName, listName, listId, session);

                        // Verify the objects were deployed and that we can find them after they are there
                        Boolean hasObjects = FindOrGenerateServiceObjects(loadStateData, session);

                        // Needed because we need to load the latest version from the cache
                        // This is another possible source of issues later on since for example for the contenttype property will not be refreshed
                        session.ClearCache();
                        // Runs only after the cache is cleared, so resolution works against items
                        // that are loaded again rather than cached copies.
                        AutoResolve(loadStateData.RootSiteUrl, session);

                        using (DataTable resultTable = new DataTable("Results"))
                        {
                            resultTable.Locale = CultureInfo.InvariantCulture;
                            // A column added by name alone has string type, so the Boolean is
                            // stored as the text "True" or "False".
                            resultTable.Columns.Add("Complete");
                            DataRow resultRow = resultTable.NewRow();
                            resultRow["Complete"] = hasObjects;
                            resultTable.Rows.Add(resultRow);
                            return resultTable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares a source type with a target item through the session-level CompareLists
        /// overload. It returns one row per missing field, or a single row without a field name
        /// when none are missing. It returns null when the session cannot be opened or the result
        /// has no MissingFields.
        /// </summary>
        public DataTable CompareLists(ServiceInstance service)
        {
            if (service == null) throw new ArgumentNullException("service");
            // Only the session property is checked here; a missing ComplexTypeId, TargetItemName
            // or TargetItemNamespace property, or a null value, fails with NullReferenceException
            // on the lines below.
            if (service.ServiceObjects[0].Properties["k2_Int_Result"] == null) throw new ArgumentNullException("SessionName");

            string sessionName = service.ServiceObjects[0].Properties["k2_Int_Result"].Value.ToString();
            string complexTypeId = service.ServiceObjects[0].Properties["ComplexTypeId"].Value.ToString();
            string targetItemName = service.ServiceObjects[0].Properties["TargetItemName"].Value.ToString();
            string targetItemNamespace = service.ServiceObjects[0].Properties["TargetItemNamespace"].Value.ToString();

            // Convert.ToUInt32 throws FormatException for non-numeric text and OverflowException
            // for negative values or values above 4294967295; "42" becomes 42.
            var sourceId = Convert.ToUInt32(complexTypeId);

            using (var pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    pdm.Connection.Open(this.ConnectionString);
                    // IncludeSessionCacheItems is passed here, unlike CompareSmartObjectSignature,
                    // which opens its session with default options.
                    using (var clientSession = pdm.OpenSession(sessionName, OpenSessionOptions.IncludeSessionCacheItems))
                    {
                        if (clientSession != null)
                        {
                            // All work on the session, including the comparison, runs while
                            // holding a lock on the session object itself.
                            lock (clientSession)
                            {
                                clientSession.DisconnectOnClose = true;
                                CompareListResult result = CompareLists(clientSession, sourceId, targetItemName, targetItemNamespace);

                                if (result.MissingFields != null)
                                {
                                    using (var dt = new DataTable())
                                    {
                                        dt.Locale = CultureInfo.InvariantCulture;
                                        dt.Columns.Add("k2_Int_Result");
                                        dt.Columns.Add("FieldName");
                                        dt.Columns.Add("DefaultContentTypeMatch");
                                        dt.Columns.Add("ListWarning");

                                        DataRow row = null;
                                        // Every row repeats the session name and the same two
                                        // overall flags; only FieldName changes from row to row.
                                        foreach (var field in result.MissingFields)
                                        {
                                            row = dt.NewRow();
                                            row["k2_Int_Result"] = sessionName;
                                            row["FieldName"] = field;
                                            row["DefaultContentTypeMatch"] = result.DefaultContentTypeMatch;
                                            row["ListWarning"] = result.ListWarning;
                                            dt.Rows.Add(row);
                                        }

                                        // With an empty MissingFields the loop adds nothing, so
                                        // this placeholder row is added instead. Its k2_Int_Result
                                        // and FieldName cells stay null, but the caller still
                                        // receives DefaultContentTypeMatch and ListWarning.
                                        if (result.MissingFields.Count() == 0)
                                        {
                                            row = dt.NewRow();
                                            row["DefaultContentTypeMatch"] = result.DefaultContentTypeMatch;
                                            row["ListWarning"] = result.ListWarning;
                                            dt.Rows.Add(row);
                                        }

                                        return dt;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached when OpenSession returns null or the comparison gives null MissingFields;
            // callers must handle a null table.
            return null;
        }

        /// <summary>
        /// Compares the unique name i.e. targetName and targetNamespace with the keys of resolved fields/lookup and 
        /// adds the matches to the given HashSet
        /// </summary>
        /// <param name="resultHash">resolvedFieldsHash</param>
        /// <param name="listReference">list internal name</param>
        /// <returns>returns resultHash with the matching targetName and targetNamespace added</returns>
        private HashSet<string> GetResolvedFields(ClientSession session, HashSet<string> resultHash,
            TypeRef listReference)
        {
            // Context type under which the list's own TypeRef is nested for the lookup below.
            var listNS = new TypeRef("List", "urn:SourceCode/SharePoint");
            var list = (ComplexType) session.GetItem(
                    GetItemOptions.Create(new TypeRef(listReference.Name, listReference.Namespace, listNS)))
                .Result;
            // Only comparisons against targets with the CALRELIO prefix and with a member or
            // reference type as source are kept; Distinct removes repeated entries.
            var sessionComparisons = session.ComparisonResults.Where(r =>
                (r.Source is Property || r.Source is Method || r.Source is InputTypeReference 
                    || r.Source is ResultTypeReference || r.Source is MetaDataTypeReference || r.Source is EntityList) &&
                r.Target.Prefix.Equals("CALRELIO", StringComparison.OrdinalIgnoreCase)).Distinct();

            // Keeps only references whose Name matches one of two fixed identifiers, compared
            // case-insensitively, and whose namespace is exactly urn:SourceCode/SharePoint (an
            // ordinal, case-sensitive match).
            var listReferences = (list.References).OfType<TypeRef>().Where(x => (
                (x.Name.Equals("ea9f165b-6047-4681-82b2-b2f461c98ae4", StringComparison.OrdinalIgnoreCase)
                 || x.Name.Equals("14fc11de-8c24-42be-b95c-705cc55d4421", StringComparison.OrdinalIgnoreCase))
                && x.Namespace.Equals("urn:SourceCode/SharePoint"))
            );

            foreach (var field in listReferences)
            {
                // The query is lazy and runs again for each reference. It keeps comparisons whose
                // target namespace, ignoring case, equals the FormalNamespace built from the
                // reference's namespace and the loaded list's name.
                var fieldComparisons = sessionComparisons.Where(p =>
                (new FormalNamespace($"{field.Namespace}", $"{list.Name}", new FormalNamespaceAtom[0]))
                    .ToString()
                    .Equals(p.Target.Namespace, StringComparison.OrdinalIgnoreCase));

                foreach (var fieldref in fieldComparisons)
                {
                    // This check uses the list reference's name rather than the loaded list's
                    // name. The first comparison that passes adds its key and ends the loop, so
                    // each reference adds at most one key.
                    if (new FormalNamespace(field.Namespace, listReference.Name, new FormalNamespaceAtom[0])
                        .ToString()
                        .Equals(fieldref.Target.Namespace, StringComparison.OrdinalIgnoreCase))
                    {
                        // HashSet.Add ignores a key already present, so repeated matches across
                        // references do not duplicate entries.
                        resultHash.Add(this.GenerateUniqueName(fieldref.Target.Name, fieldref.Target.Namespace));
                        break;
                    }
                }
            }

            // The same set the caller passed in is returned, now holding the added keys.
            return resultHash;
        }

        private string GenerateUniqueName(string targetName, string targetNamespace)
        {
            // Target name "Title" and namespace "urn:x" give "n=Title, ns=urn:x"; keys are only
            // comparable if every producer uses this exact format.
            return $"n={targetName}, ns={targetNamespace}";
        }

        /// <summary>
        /// Reads the same inputs as CompareLists, but throws InvalidOperationException when the
        /// session does not exist instead of returning null. The signature table is built by
        /// CompareSmartObjectSignatures.
        /// </summary>
        public DataTable CompareSmartObjectSignature(ServiceInstance service)
        {
            if (service == null) throw new ArgumentNullException("service");
            if (service.ServiceObjects[0].Properties["k2_Int_Result"] == null) throw new ArgumentNullException("SessionName");

            var sessionName = service.ServiceObjects[0].Properties["k2_Int_Result"].Value.ToString();
            var complexTypeId = service.ServiceObjects[0].Properties["ComplexTypeId"].Value.ToString();
            var targetItemName = service.ServiceObjects[0].Properties["TargetItemName"].Value.ToString();
            var targetItemNamespace = service.ServiceObjects[0].Properties["TargetItemNamespace"].Value.ToString();

            var sourceId = Convert.ToUInt32(complexTypeId);

            using (var pdm = new PackageDeploymentManager())
            {
                using (pdm.CreateConnection())
                {
                    pdm.Connection.Open(ConnectionString);

                    using (var session = pdm.OpenSession(sessionName, default(OpenSessionOptions)))
                    {
                        if (session == null)
                            throw new InvalidOperationException(Properties.Resources.SessionDoesNotExistError);

                        session.DisconnectOnClose = true;

                        return CompareSmartObjectSignatures(session, sourceId, targetItemName, targetItemNamespace);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-row table listing source properties and methods that have no matching
        /// signature in the target. Each list is serialized as a JSON object string.
        /// </summary>
        private DataTable CompareSmartObjectSignatures(ClientSession session, uint inputSourceId, string inputTargetName, string inputTargetNamespace)
        {
            var targetProperties = new List<Signature>();
            var targetMethods = new List<Signature>();

            // The cast with as gives null when the item is not a ComplexType, which sends the code
            // down the no-source path below.
            var sourceCT = session.Model.GetModelItem<ITypedItem>(inputSourceId) as ComplexType;

            // Both the source and the target contexts must exist. The source one will always exist...
            var targetNamespace = new TypeRef("SmartObject", "urn:SourceCode/SmartObjects");
            var targetTypeReference = new TypeRef(inputTargetName, inputTargetNamespace, targetNamespace);

            // Expire the item first in the cache to ensure that we have the latest version in the cache.
            session.ExpireItemCache(targetTypeReference);

            // ... but the target one might not and in that case that's what we need to deploy
            var targetCT =
                (ComplexType)
                session.GetItem(GetItemOptions.CreateInclude(targetTypeReference,
                    GetOptionFlags.Description | GetOptionFlags.Property | GetOptionFlags.Method |
                    GetOptionFlags.Parameter))
                    .Result;
            // These defaults are what gets reported when the comparison block below does not run.
            IEnumerable<Signature> missingProperties = sourceCT != null ? GetSignatures(sourceCT.Members.OfType<Property>()) : new List<Signature>();
            IEnumerable<Signature> missingMethods = sourceCT != null ? GetSignatures(sourceCT.Members.OfType<Method>()) : new List<Signature>();

            // If either the source or the target type cannot be found, the missing lists keep
            // their initial values: every source member, or nothing when the source is absent.
            if (targetCT != null && sourceCT != null)
            {
                var sourcePropertyCTs = sourceCT.Members
                          .OfType<Property>();

                var sourcePropertyMemberNames = GetSignatures(sourcePropertyCTs);

                var targetPropertyCTs = targetCT.Members
                        .OfType<Property>();

                targetProperties = GetSignatures(targetPropertyCTs);

                // Except keeps source signatures with no equal in the target under the
                // name-ignoring comparer, and it also drops duplicates among the source
                // signatures. For example, source A:Text and B:Number against target A:Text leaves
                // B.
                missingProperties = sourcePropertyMemberNames.Except(targetProperties, SmartObjectSignatureComparerWithoutName.SignatureComparer);


                var sourceMethodCTs = sourceCT.Members
                           .OfType<Method>();

                var sourceMethodMemberNames = GetSignatures(sourceMethodCTs);

                var targetMethodCTs = targetCT.Members
                        .OfType<Method>();

                targetMethods = GetSignatures(targetMethodCTs);

                // Methods are reduced the same way; their signatures carry no type, so the
                // comparer decides equality from the remaining fields.
                missingMethods = sourceMethodMemberNames.Except(targetMethods, SmartObjectSignatureComparerWithoutName.SignatureComparer);
            }

            using (var dt = new DataTable())
            {
                dt.Locale = CultureInfo.InvariantCulture;
                dt.Columns.Add("k2_Int_Result");
                dt.Columns.Add("MissingProperties");
                dt.Columns.Add("MissingMethods");

                // Exactly one row is produced, even when both missing lists are empty.
                var row = dt.NewRow();
                row["k2_Int_Result"] = session.Name;
                var propertyRoot = new JObject();
                var methodRoot = new JObject();
                var jarrayprops = new JArray();
                var jarraymethods = new JArray();

                foreach (Signature sig in missingProperties)
                {
                    // Signatures without a usable name are left out of the output, though they
                    // still took part in the comparison.
                    if (sig == null || string.IsNullOrWhiteSpace(sig.Name))
                        continue;

                    // Each signature is serialized to its own JSON string and added as a string
                    // token, so the array holds escaped JSON text rather than nested objects.
                    jarrayprops.Add(Newtonsoft.Json.JsonConvert.SerializeObject(sig));
                }

                propertyRoot.Add("MissingProperties", jarrayprops);
                // Stores the wrapper object as indented JSON text, such as {"MissingProperties":
                // ["{…}"]} or an empty array when nothing is missing.
                row["MissingProperties"] = propertyRoot.ToString();

                foreach (Signature sig in missingMethods)
                {
                    if (sig == null || string.IsNullOrWhiteSpace(sig.Name))
                        continue;

                    jarraymethods.Add(Newtonsoft.Json.JsonConvert.SerializeObject(sig));
                }

                methodRoot.Add("MissingMethods", jarraymethods);
                row["MissingMethods"] = methodRoot.ToString();

                dt.Rows.Add(row);

                return dt;
            }
        }

        /// <summary>
        /// Returns true only when neither source methods nor source properties are missing from the
        /// target, using the same name-ignoring comparer as the table-producing overload.
        /// </summary>
        private static bool CompareSmartObjectSignatures(ComplexType sourceCT, ComplexType targetCT)
        {
            IEnumerable<Signature> missingProperties = null;
            IEnumerable<Signature> missingMethods = null;

            if (targetCT != null && sourceCT != null)
            {
                var sourcePropertyCTs = sourceCT.Members
                          .OfType<Property>();

                var sourcePropertyMemberNames = GetSignatures(sourcePropertyCTs);

                var targetPropertyCTs = targetCT.Members
                        .OfType<Property>();

                var targetPropertyMemberNames = GetSignatures(targetPropertyCTs);

                missingProperties = sourcePropertyMemberNames.Except(targetPropertyMemberNames, SmartObjectSignatureComparerWithoutName.SignatureComparer);


                var sourceMethodCTs = sourceCT.Members
                           .OfType<Method>();

                var sourceMethodMemberNames = GetSignatures(sourceMethodCTs);

                var targetMethodCTs = targetCT.Members
                        .OfType<Method>();

                var targetMethodMemberNames = GetSignatures(targetMethodCTs);

                missingMethods = sourceMethodMemberNames.Except(targetMethodMemberNames, SmartObjectSignatureComparerWithoutName.SignatureComparer);                
            }

            if (missingMethods.Any()) // If neither are missing from target, they're the same.
                return false;

            if (missingProperties.Any())
                return false;

            return true;
        }

        /// <summary>
        /// Turns members into Signatures in input order. A Property keeps its name, display name
        /// and return type text; a Method keeps name and display name only; any other member type
        /// is skipped.
        /// </summary>
        private static List<Signature> GetSignatures(IEnumerable<MemberItemBase> items)
        {
            var result = new List<Signature>();

            foreach(var item in items)
            {
                Signature sig = null;

                if (item is Property)
                {
                    sig = new Signature(item.Name, item.DisplayName, (item as Property).ReturnType.ToString(), SignatureType.Property);
                }
                else if(item is Method)
                {
                    sig = new Signature(item.Name, item.DisplayName, SignatureType.Method);
                }

                if (sig != null) result.Add(sig);
            }

            return result;
        }
    }
}
