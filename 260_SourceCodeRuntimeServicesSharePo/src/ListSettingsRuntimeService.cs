/*
 * Exposes stored SharePoint list settings to the host model as typed items and writes edited items
 * back. Queries resolve a type reference or a complex type from a namespace made of server, site
 * and list title, then ToComplexType builds the item's properties, form URLs and references from
 * the data service and the query context. On deploy the complex type is turned back into an
 * ISPListSetting by ToObject, corrected in a model changeset by Alter, saved, and its form URLs
 * pushed to the list. Validate checks the category and the list of a setting before deployment.
 * SPDataService and the base class's QueryContext are shared by every path.
 */
namespace SourceCode.Runtime.Services.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using Extensibility;
    using Hosting.Server.Interfaces;
    using SmartObjects.Client;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Design;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Logging;
    using SourceCode.Runtime.Services.SharePoint.Data;
    using SourceCode.Runtime.Services.SharePoint.Interfaces;
    using SourceCode.Runtime.Services.SharePoint.Objects;
    using SourceCode.Text.RegularExpressions;
    using SourceCode.Deployment.Management;
    using Newtonsoft.Json.Linq;
    using SourceCode.Forms.Utilities;
    using Property = SourceCode.ComponentModel.Property;
    using System.Configuration;
    using System.IO;

    /// <summary>
    /// The host routes the "ListSetting" type and the items namespace to this service;
    /// FindTypeReferences and GetComplexType check these same names again before doing any work.
    /// </summary>
    [RuntimeServiceExport]
    [Extensibility.HandlesType("ListSetting", "urn:SourceCode/SharePoint", HandlesTypeFlags.AllowChildTypes | HandlesTypeFlags.Complex | HandlesTypeFlags.CheckDerivedConstraint)]
    [Extensibility.HandlesType("urn:SourceCode/SharePoint/Items")]
    public class ListSettingsRuntimeService : SharePointRuntimeService, ISupportValidation
    {
        /// <summary>
        /// Filled by composition or by the test constructor. Some paths cast it to DataService or
        /// ISPDBDataService, so those paths depend on the injected object also being of those
        /// types.
        /// </summary>
        [Import(typeof(ISPDataService))]
        internal ISPDataService SPDataService;

        /// <summary>
        /// Used only to read the "Webhooks" feature status, through null-conditional calls, so when
        /// nothing is imported the webhook references are simply left out.
        /// </summary>
        [Import(typeof(IServiceMarshalling))]
        private IServiceMarshalling _serviceMarshalling;

        /// <summary>
        /// Used by the base classes to identify the class name for logging purposes.
        /// </summary>
        private static readonly string ExecutingClass = typeof(ListSettingsRuntimeService).FullName;

        #region Constructors

        /// <summary>
        /// Used by composition, which fills SPDataService and _serviceMarshalling through the
        /// Import attributes after construction.
        /// </summary>
        public ListSettingsRuntimeService()
        {
        }

        /// <summary>
        /// Referenced by unit tests
        /// </summary>
        public ListSettingsRuntimeService(ISPDataService spDataService, IQueryContext queryContext, ILogger logger, string sessionName)
            : base(spDataService, queryContext, logger, sessionName)
        {
            // The base constructor has already received these arguments when the checks run;
            // sessionName is passed through without a check.
            if (spDataService is null)
                throw new ArgumentException("spDataService");

            if (queryContext is null)
                throw new ArgumentException("queryContext");

            if (logger is null)
                throw new ArgumentException("logger");

            // Set by hand here, because without composition the Import attribute never fills the
            // field.
            SPDataService = spDataService;
        }

        #endregion

        #region Find Methods

        /// <summary>
        /// Finds the type references for this instance.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>The list of type references.</returns>
        public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
        {
            // A null options throws at once; every other mismatch in this method produces an empty
            // list instead of an exception.
            if (options is null)
            {
                throw new ArgumentNullException("options");
            }

            // The queried item must be a TypeRef; any other item kind makes this cast throw
            // InvalidCastException.
            TypeRef typeRef = (TypeRef)options.Item;
            string site = string.Empty;
            string serverURL = string.Empty;
            string listTitle = string.Empty;
            string rootNamespace = string.Empty;

            // Let's loop over the metadata objects and check for a match
            using (Wildcard.OpenContext(WildcardOptions.Culture | WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase | WildcardOptions.Compiled))
            {
                // Inside this context the query's own name and namespace are turned into
                // case-insensitive, culture-invariant patterns and matched against the fixed
                // strings. A query name of "List*" or "*" therefore matches "ListSetting", and a
                // name of "Other" does not.
                TypeRef parentTypeReference;

                // Extract objects from the namespace
                Dictionary<string, string> idList = Helper.ExtractObjects(typeRef, out parentTypeReference);

                // Which values do we have to match on?
                rootNamespace = idList["RootNamespace"];

                // Both start true, so when the query has no parent type reference only the root
                // namespace decides whether this service answers.
                bool parentTypeReferenceMatches = true;
                bool parentTypeReferenceMatchesForServerPath = true;

                if (parentTypeReference != null)
                {
                    // Each pattern from the query's parent type is tested against the literal type
                    // name and namespace that this service handles.
                    parentTypeReferenceMatches = Wildcard.Create(parentTypeReference.Name).IsMatch("ListSetting");
                    parentTypeReferenceMatchesForServerPath = Wildcard.Create(parentTypeReference.Namespace).IsMatch("urn:SourceCode/SharePoint");
                }

                // Returning an empty list rather than throwing lets a query for an unrelated type
                // pass through this service without effect.
                if (!Wildcard.Create(rootNamespace).IsMatch("urn:SourceCode/SharePoint/Items") || !parentTypeReferenceMatches || !parentTypeReferenceMatchesForServerPath)
                {
                    return new List<TypeRef>();
                }

                // The three parts come out of the nested namespace produced by
                // GetParentNamespaceInternal: server URL, site path and list title.
                listTitle = idList["ListTitle"];
                site = idList["SiteURL"];
                serverURL = idList["ServerURL"];

                // All three parts are required; a query that names only a server or a site gets an
                // empty result and does not enumerate every setting.
                if (string.IsNullOrEmpty(listTitle) || string.IsNullOrEmpty(site) || string.IsNullOrEmpty(serverURL))
                    return new List<TypedItemRefBase>();

                IEnumerable<ISPListSetting> result = null;
                // The same two flags are passed as in GetComplexType, so both query paths read
                // settings from the data service in the same way.
                result = SPDataService.GetSharePointListSettings(listTitle, site, serverURL, true, true);
                var list = new List<TypeRef>();

                // Each setting becomes a TypeRef named "ListSetting", so the results all share one
                // name and differ only by namespace.
                result.ToList().ForEach(fiteredlistSetting =>
                {
                    list.Add(ToTypeRef(fiteredlistSetting, options));
                });

                return list;
            }
        }

        /// <summary>
        /// Converts the given list setting to a runtime item.
        /// </summary>
        /// <param name="listSetting">The SharePointList.</param>
        /// <param name="options">The options.</param>
        /// <returns>the item.</returns>
        public TypeRef ToTypeRef(ISPListSetting listSetting, QueryItemOptions options)
        {
            // Both arguments are required; options is only checked here and is not used to build
            // the reference.
            if (listSetting is null)
            {
                throw new ArgumentNullException("listSetting");
            }

            if (options is null)
            {
                throw new ArgumentNullException("options");
            }

            // The namespace nests the server URL, then the site's relative path, then the list
            // title under the items root namespace, which is the same form FindTypeReferences and
            // GetComplexType take apart again.
            var srcNamespace = GetParentNamespace(listSetting);
            return new TypeRef("ListSetting", srcNamespace.ToString(), Helper.BaseTypes.ListSettingItemTypeBase);
        }

        /// <summary>
        /// Finds the properties, depending on the options.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>Returns the matching property references.</returns>
        public override IEnumerable<TypedItemRefBase> FindProperties(QueryItemOptions options)
        {
            // Only a reference to the "CategoryID" property gets special handling: it is answered
            // by finding the setting that owns that category. Every other property goes to the
            // base class.
            PropertyRef propRef = (PropertyRef)options.Item;
            QueryItemOptions.CreateInclude(propRef.FindParentTargetOfType<TypeRef>(), QueryItemOptionFlags.Include | QueryItemOptionFlags.Property | QueryItemOptionFlags.PropertyRef | options.IncludeFlags);

            if (propRef.Name.Equals("CategoryID", StringComparison.OrdinalIgnoreCase))
            {
                ISPListSetting listSetting = new ListSetting();
                // The category number is read from the value in the property reference; int.Parse
                // throws if the value is not a whole number.
                listSetting.CategoryID = int.Parse(((PropertyRef)propRef).GetValueRefFromReference().Value.ToString());
                // The lookup key combines the property name and its value.
                // FindListSettingForUniqueProperties is a DataService member, so this path depends
                // on the injected service being that class.
                var uniqueProperyKey = Helper.GenerateKeyForUniquePropery("CategoryID", listSetting.CategoryID.ToString());
                ISPListSetting uniqueListSetting = (SPDataService as DataService).FindListSettingForUniqueProperties(listSetting, uniqueProperyKey);
                if (uniqueListSetting != null)
                {
                    var tRef = ToTypeRef(uniqueListSetting, options);
                    // The owning setting is built with properties only. ToComplexType returns null
                    // when no form URLs can be found, and in that case this method returns null
                    // too.
                    ComplexType listSettingComplexType = ToComplexType(uniqueListSetting, GetItemOptions.CreateInclude(tRef, GetOptionFlags.Property));
                    if (listSettingComplexType == null)
                    {
                        return null;
                    }

                    // Takes the first member that is a property named CategoryID, compared
                    // case-insensitively, so the reference returned points at the property on the
                    // owning setting's type.
                    var prop = listSettingComplexType.Members.Where(x => x.Name.Equals("CategoryID", StringComparison.OrdinalIgnoreCase) && x.ItemType == ItemTypes.Property).Cast<Property>().FirstOrDefault();
                    if (prop != null)
                    {
                        return new List<TypedItemRefBase>() { prop.GetReference() };
                    }
                }

                // No owner, or no such property on it, gives null here and not an empty list.
                return null;
            }
            return base.FindProperties(options);
        }

        #endregion

        #region GetComplexType Methods

        /// <summary>
        /// Gets the complex type.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>Returns the instance as <see cref="ComplexType"/>.</returns>
        public override GetItemResult GetComplexType(GetItemOptions options)
        {
            // Unlike FindTypeReferences, this path compares names exactly and uses no wildcards;
            // any mismatch returns an empty GetItemResult.
            if (options is null)
            {
                throw new ArgumentNullException("options");
            }

            TypeRef parentTypeReference;

            // Extract the object names
            Dictionary<string, string> idList = Helper.ExtractObjects((TypeRef)options.Item, out parentTypeReference);
            // The root namespace is compared below by ordinal, case-insensitive equality; a
            // pattern such as "*" does not match here.
            string rootNamespace = idList["RootNamespace"];

            bool parentTypeReferenceMatches = true;
            if (parentTypeReference != null)
            {
                // The parent type passes when it is "ListSetting" in the SharePoint namespace or
                // inherits from it, so derived types are accepted, as the HandlesType flags allow.
                parentTypeReferenceMatches = parentTypeReference.IsInheritedFrom("ListSetting", "urn:SourceCode/SharePoint");
            }

            // A missing parent type counts as a match; the root namespace must still equal the
            // items namespace.
            bool bothTypeReferenceMatch = (parentTypeReference == null || parentTypeReferenceMatches) && rootNamespace.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase);
            if (bothTypeReferenceMatch)
            {
                string listTitle = idList["ListTitle"];
                string site = idList["SiteURL"];
                string serverURL = idList["ServerURL"];
                // If any of list title, site or server is empty, the method falls through to an
                // empty result without calling the data service.
                if (!string.IsNullOrEmpty(listTitle) && !string.IsNullOrEmpty(site) && !string.IsNullOrEmpty(serverURL))
                {
                    // A single setting is read here; a null result also ends in the empty
                    // GetItemResult below.
                    ISPListSetting result = SPDataService.GetSharePointListSetting(listTitle, site, serverURL, true, true);
                    if (result != null)
                    {
                        // ToComplexType can return null when no form URLs are found, and that null
                        // is wrapped as the item of the result.
                        return new GetItemResult(ToComplexType(result, options));
                    }
                }
            }
            return new GetItemResult();
        }

        /// <summary>
        /// Adds the properties to the Complex Type
        /// </summary>
        /// <param name="listSettingComplexType">The list setting complex type.</param>
        /// <param name="listformURLs">The listform I ds.</param>
        private void AddFormProperties(ComplexType listSettingComplexType, ListFormUrls listformURLs)
        {
            // The "FormProperty" child namespace is built the same way in AlterListFormURLs, which
            // finds these properties by it during deploy, so both places have to compute it
            // identically.
            FormalNamespaceAtom formPropertyAtom = new FormalNamespaceAtom("FormProperty");
            string formPropertyNamespace = new FormalNamespace(Helper.GetPropertyNamespace(listSettingComplexType.Namespace, listSettingComplexType.Name), formPropertyAtom).ToString();

            // Each form URL becomes a property only when it is non-empty and its form exists. The
            // names NewForm, EditForm and DisplayForm are the ones
            // AlterListFormURLsbyFormPropertyRef looks for.
            if (!string.IsNullOrEmpty(listformURLs.NewFormURL))
            {
                Property startFormNameProperty = CreateFormProperty(listformURLs.NewFormURL, "NewForm", formPropertyNamespace);
                if (startFormNameProperty != null)
                {
                    listSettingComplexType.Members.Add(startFormNameProperty);
                }
            }

            if (!string.IsNullOrEmpty(listformURLs.EditFormURL))
            {
                Property editFormNameProperty = CreateFormProperty(listformURLs.EditFormURL, "EditForm", formPropertyNamespace);
                if (editFormNameProperty != null)
                {
                    listSettingComplexType.Members.Add(editFormNameProperty);
                }
            }

            if (!string.IsNullOrEmpty(listformURLs.DisplayFormURL))
            {
                Property displayFormNameProperty = CreateFormProperty(listformURLs.DisplayFormURL, "DisplayForm", formPropertyNamespace);
                if (displayFormNameProperty != null)
                {
                    listSettingComplexType.Members.Add(displayFormNameProperty);
                }
            }
        }

        /// <summary>
        /// Turns a form URL into a property that refers to the form it names, or returns null when
        /// no such form exists.
        /// </summary>
        private Property CreateFormProperty(string formUrl, string propertyName, string propertyNamespace)
        {
            TypeRef formTypeRef = new TypeRef("Form", "urn:SourceCode/SmartForms");
            // new Uri throws UriFormatException for a relative or malformed URL. The form name is
            // taken from the vanity-decoded last path segment; Uri.Segments keeps a trailing slash
            // on that segment when the URL has one.
            var url = new Uri(formUrl);
            TypeRef formTypedItemRef = new TypeRef(UrlHelper.VanityDecode(url.Segments[url.Segments.Length - 1]), "urn:SourceCode/SmartForms/Form", formTypeRef);

            // The form is looked up through the query context, and the property is created only
            // when at least one item is found, so references to deleted forms are never added.
            if (base.QueryContext.FindItems(QueryItemOptions.Create(formTypedItemRef)).Result.Any())
            {
                // The property holds no value of its own; the link to the form is carried by the
                // reference added to it.
                Property property = new Property(propertyName, propertyNamespace, new TypeRef(DataType.String), AssignableModifiers.Readable | AssignableModifiers.Assignable, null, false);
                property.Scope = MemberScope.Instance;
                property.References.Add(formTypedItemRef);
                return property;
            }
            return null;
        }

        /// <summary>
        /// Converts the list setting in to runtime type representation
        /// </summary>
        /// <param name="listSetting">The ISPListSetting</param>
        /// <param name="options">Resolution options.</param>
        /// <returns>A complex type which represents the SharePointList item.</returns>
        public ComplexType ToComplexType(ISPListSetting listSetting, GetItemOptions options)
        {
            // Both arguments are required; options decides below whether properties, references or
            // both are built.
            if (listSetting is null)
            {
                throw new ArgumentNullException("listSetting");
            }

            if (options is null)
            {
                throw new ArgumentNullException("options");
            }

            var srcNamespace = GetParentNamespace(listSetting);
            // Gets the same name and namespace as ToTypeRef, so the type and the reference to it
            // describe the same setting.
            ComplexType listSettingComplexType = new ComplexType("ListSetting", srcNamespace.ToString(), Helper.BaseTypes.ListSettingItemTypeBase);

            ListFormUrls listformURLs = null;
            // Form URLs are read back from SharePoint when neither a start nor a display form URL
            // is stored on the setting; in every other case the stored URLs are used as they are,
            // even if some are empty.
            if (string.IsNullOrEmpty(listSetting.StartFormURL) && string.IsNullOrEmpty(listSetting.DisplayFormURL))
            {
                // The URLs are read from the list in SharePoint by site URL and list id. The
                // result must be a ListFormUrls, or the cast throws.
                listformURLs = (ListFormUrls)SPDataService.GetSharePointListFormURLs(listSetting.List.Site.URL, listSetting.List.Id, string.Empty);
            }
            else
            {
                listformURLs = new ListFormUrls();
                listformURLs.NewFormURL = listSetting.StartFormURL;
                listformURLs.DisplayFormURL = listSetting.DisplayFormURL;
                listformURLs.EditFormURL = listSetting.EditFormURL;
            }

            // Without form URLs no type is produced at all; GetComplexType then wraps null and
            // FindProperties returns null.
            if (listformURLs is null)
            {
                return null;
            }

            ComplexType firstNonEmptyEnvField = null;
            // The runtime URL environment field is looked up before the flag checks because both
            // the property branch and the reference branch use it. The out value is the first
            // non-empty field, used as a fallback when the named field is not found.
            ComplexType field = Helper.SearchForEnvironmentField(QueryContext, "SmartForms Runtime URL", out firstNonEmptyEnvField);

            // This call will already set the field URL's with the environmentField value
            if (options.Contains(GetOptionFlags.Property))
            {
                // Every plain property shares this namespace. SetListSettingValues later reads all
                // of them through the namespace of Members[0], so AddProperties must run first and
                // add Id as the first member.
                FormalNamespace propertyNamespace = Helper.GetPropertyNamespace(listSettingComplexType.Namespace, listSettingComplexType.Name);

                // Add non restricted ListSetting properties
                this.AddProperties(listSettingComplexType, listSetting, propertyNamespace);

                // Rewrites listformURLs in place with the environment field value, so the
                // reference branch below sees the rewritten URLs only when properties were also
                // requested. It throws when no environment field exists.
                SetListFormProperties(
                    listSettingComplexType,
                    listSetting,
                    propertyNamespace,
                    listformURLs,
                    firstNonEmptyEnvField,
                    field);
            }

            // Eligable references
            if (options.Contains(GetOptionFlags.Reference))
            {
                // The server namespace, then the site namespace below it, follow the same nesting
                // as GetParentNamespaceInternal without the list title level.
                FormalNamespace keyReferenceNamespace = new FormalNamespace("urn:SourceCode/SharePoint/Items", listSetting.List.Site.Server.URL);
                FormalNamespace serverNamespace = new FormalNamespace(keyReferenceNamespace.ToString(), listSetting.List.Site.RelativePath);

                // The server reference is named by the server URL itself and placed directly in
                // the items root namespace.
                TypeRef serverTypeRef = new TypeRef(listSetting.List.Site.Server.URL, "urn:SourceCode/SharePoint/Items", Helper.BaseTypes.ServerItemTypeBase);
                listSettingComplexType.References.Add(serverTypeRef);

                // The site reference takes the site's RelativeURL as its name, while the namespace
                // levels above use RelativePath.
                TypeRef siteTypeRef = new TypeRef(listSetting.List.Site.RelativeURL, keyReferenceNamespace.ToString(), Helper.BaseTypes.SiteItemTypeBase);
                listSettingComplexType.References.Add(siteTypeRef);

                // Add a reference to the list that is linked to this ListSetting
                TypeRef listTypeRef = new TypeRef(listSetting.List.Title, serverNamespace.ToString(), Helper.BaseTypes.ListItemTypeBase);
                // ToObject later finds the list again by looking for the reference whose base type
                // inherits from ListItemTypeBase, so this reference is what makes deploy work.
                listSettingComplexType.References.Add(listTypeRef);

                // check if category exists and create the reference.
                if (listSetting.CategoryID != null)
                {
                    // Searches every category ("*") for one whose Id property equals the setting's
                    // category, and adds the first match. A category that no longer exists adds no
                    // reference and raises no error.
                    var categoryTypedItem = new TypeRef("*", "urn:SourceCode/Categories");
                    var categoryprops = new PropertyRef(categoryTypedItem, "Id", new TypeRef(DataType.Int), new ValueRef((int)listSetting.CategoryID));
                    var category = base.QueryContext.FindItems(QueryItemOptions.Create(categoryprops)).Result.FirstOrDefault();
                    if (category != null)
                    {
                        listSettingComplexType.References.Add(category);
                    }
                }

                // now that we have the namespace we can create workflow references
                FormalNamespace listSettingsNamespace = new FormalNamespace(listTypeRef.Namespace, listTypeRef.Name);

                // Add in all the workflow setting <-> references
                IEnumerable<TypeRef> wfSettings = ((ISPDBDataService)SPDataService).FindWorkflowSettingReferences(listSetting.Id, listSettingsNamespace);
                // The references come from a cast to ISPDBDataService. Each one is marked Required
                // only when WorkflowExistsOnServer finds the workflow, so references to workflows
                // that are missing on the server stay optional.
                foreach (TypeRef wfSetting in wfSettings)
                {
                    wfSetting.Required = WorkflowExistsOnServer(wfSetting.Name);
                    listSettingComplexType.References.Add(wfSetting);
                }

                // We have 4 cases which we need to check
                // A) The Form Url is not filled in
                // B) The Form Url is filled in and is environmentSetting based
                // C) The Form Url is filled in and has conditional based environmentSettings
                // D) The Form Url is filled in but is not environmentSetting based

                if (!string.IsNullOrEmpty(listformURLs.EnvFieldUrlPart))
                {
                    // A URL that contains an environment field part gets a reference to that
                    // field: the named field first, then the first non-empty one. With neither,
                    // this is logged and thrown, as SetListFormProperties already does when
                    // properties are requested.
                    if (field != null)
                    {
                        listSettingComplexType.References.Add(field.GetReference());
                    }
                    else if (firstNonEmptyEnvField != null)
                    {
                        listSettingComplexType.References.Add(firstNonEmptyEnvField.GetReference());
                    }
                    else
                    {
                        // The log source takes the form "assembly:class:method", using
                        // ExecutingAssembly from the base class and ExecutingClass from this
                        // class.
                        string method = MethodBase.GetCurrentMethod().Name;
                        string source = string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}:{1}:{2}",
                            ExecutingAssembly,
                            ExecutingClass,
                            method);
                        string message = string.Format(
                            CultureInfo.InvariantCulture,
                            Resources.warning_unable_to_find_environmentField,
                            "SmartForms Runtime URL");
                        _logger.LogErrorMessage(source, message);
                        // The exception stops the type from being built, so the caller gets no
                        // partial type without its environment reference.
                        throw new Exception(message);
                    }
                }

                // Form properties are added only on the reference branch, so a type fetched with
                // properties alone has no FormProperty members, and deploy then falls back to
                // AlterListFormURLsBackwardCompatible.
                this.AddFormProperties(listSettingComplexType, listformURLs);

                // The comparison with true treats a missing marshalling service, a missing
                // configuration context or a null status as the feature being off.
                if (_serviceMarshalling?.GetConfigurationManagerContext()?.GetFeatureStatus("Webhooks") == true)
                {
                    // Subscriptions are fetched by the full site URL, made of the server URL
                    // followed by the relative path, and by the list title. Each one is then
                    // resolved to a model item through its ListId, and subscriptions that do not
                    // resolve are skipped.
                    foreach (ISPWebhookSubscription subscription in SPDataService.GetWebhookSubscriptions(listSetting.List.Site.Server.URL + listSetting.List.Site.RelativePath, listSetting.List.Title))
                    {
                        TypeRef webhookBaseType = new TypeRef("WebhookSubscription", "urn:SourceCode/SharePoint", null);
                        var webhookListIdRef = new PropertyRef(new TypeRef("*", "urn:SourceCode/SharePoint/Items", webhookBaseType), "ListId", new TypeRef(DataType.Guid), new ValueRef(subscription.ListId));
                        var webhookReference = base.QueryContext.FindItems(QueryItemOptions.Create(webhookListIdRef)).Result.FirstOrDefault();
                        if (webhookReference != null)
                        {
                            listSettingComplexType.References.Add(webhookReference);
                        }
                    }
                }
            }

            // For a list titled "Tasks" this gives "List (Tasks)", whichever options were
            // requested.
            listSettingComplexType.DisplayName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", "List", listSetting.List.Title);
            // The flag is combined with OR, so any flags already set on the type are kept.
            listSettingComplexType.Flags |= ComplexTypeFlags.IsDynamic;
            return listSettingComplexType;
        }

        /// <summary>
        /// Get the List setting Properties and add to ComplexType
        /// </summary>
        /// <param name="listSettingComplexType">The complex type.</param>
        /// <param name="listSetting">Setting on the list.</param>
        /// <param name="propertyNamespace">The property namespace.</param>
        private void AddProperties(ComplexType listSettingComplexType, ISPListSetting listSetting, FormalNamespace propertyNamespace)
        {
            // Id must stay the first member added, because SetListSettingValues takes the
            // namespace of Members[0] for every lookup. Id and ListID are readable only; every
            // later property is also assignable.
            Property idProperty = new Property(
                "Id",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Guid),
                AssignableModifiers.Readable,
                new ValueRef(listSetting.Id),
                true);
            listSettingComplexType.Members.Add(idProperty);

            Property listIDProperty = new Property(
                "ListID",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Guid),
                AssignableModifiers.Readable,
                new ValueRef(listSetting.ListID),
                true);
            listSettingComplexType.Members.Add(listIDProperty);

            // Each nullable flag of the setting maps to false when it is null and to its own value
            // otherwise; the initial true is always overwritten. The same pattern repeats for
            // every boolean property below.
            bool createSmartObjects = true;
            if (listSetting.CreateSmartObjects is null)
            {
                createSmartObjects = false;
            }
            else
            {
                createSmartObjects = (bool)listSetting.CreateSmartObjects;
            }

            Property createSmartObjectsProperty = new Property(
                "CreateSmartObjects",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(createSmartObjects),
                false);
            listSettingComplexType.Members.Add(createSmartObjectsProperty);

            bool createForms = true;
            if (listSetting.CreateForms is null)
            {
                createForms = false;
            }
            else
            {
                createForms = (bool)listSetting.CreateForms;
            }

            Property createFormsProperty = new Property(
                "CreateForms",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(createForms),
                false);
            listSettingComplexType.Members.Add(createFormsProperty);

            bool createWorkflows = true;
            if (listSetting.CreateWorkflows is null)
            {
                createWorkflows = false;
            }
            else
            {
                createWorkflows = (bool)listSetting.CreateWorkflows;
            }

            Property createWorkflowsProperty = new Property(
                "CreateWorkflows",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(createWorkflows),
                false);
            listSettingComplexType.Members.Add(createWorkflowsProperty);

            bool createEditForm = true;
            if (listSetting.CreateEditForm is null)
            {
                createEditForm = false;
            }
            else
            {
                createEditForm = (bool)listSetting.CreateEditForm;
            }

            Property createEditFormProperty = new Property(
                "CreateEditForm",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(createEditForm),
                false);
            listSettingComplexType.Members.Add(createEditFormProperty);

            bool createDisplayForm = true;
            if (listSetting.CreateDisplayForm is null)
            {
                createDisplayForm = false;
            }
            else
            {
                createDisplayForm = (bool)listSetting.CreateDisplayForm;
            }

            Property createDisplayFormProperty = new Property(
                "CreateDisplayForm",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(createDisplayForm),
                false);
            listSettingComplexType.Members.Add(createDisplayFormProperty);

            bool createNewForm = true;
            if (listSetting.CreateStartForm is null)
            {
                createNewForm = false;
            }
            else
            {
                createNewForm = (bool)listSetting.CreateStartForm;
            }

            Property createStartFormProperty = new Property(
                "CreateStartForm",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(createNewForm),
                false);
            listSettingComplexType.Members.Add(createStartFormProperty);

            bool formSubmitted = true;
            if (listSetting.FormSubmitted is null)
            {
                formSubmitted = false;
            }
            else
            {
                formSubmitted = (bool)listSetting.FormSubmitted;
            }

            Property formSubmittedProperty = new Property(
                "FormSubmitted",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(formSubmitted),
                false);
            listSettingComplexType.Members.Add(formSubmittedProperty);

            bool eventOccurred = true;
            if (listSetting.EventOccurred is null)
            {
                eventOccurred = false;
            }
            else
            {
                eventOccurred = (bool)listSetting.EventOccurred;
            }

            Property eventOccurredProperty = new Property(
                "EventOccurred",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(eventOccurred),
                false);
            listSettingComplexType.Members.Add(eventOccurredProperty);

            // These text values come from the linked list and its site, not from the setting, so
            // ListSetting must have its List and Site loaded or this throws.
            Property siteRootwebUrlProperty = new Property(
                "ListSiteRootwebUrl",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Text),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listSetting.List.Site.RootWebURL),
                false);
            listSettingComplexType.Members.Add(siteRootwebUrlProperty);

            Property listEntityTypeNameProperty = new Property(
                "ListEntityTypeName",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Text),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listSetting.List.EntityTypeName),
                false);
            listSettingComplexType.Members.Add(listEntityTypeNameProperty);

            Property listRelativeUrlProperty = new Property(
                "ListRelativeUrl",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Text),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listSetting.List.RelativeURL),
                false);
            listSettingComplexType.Members.Add(listRelativeUrlProperty);

            // Manual has the same null-to-false mapping as the flags above, written with a false
            // default instead.
            bool manual = false;
            if (listSetting.Manual != null)
            {
                manual = (bool)listSetting.Manual;
            }

            Property manualProperty = new Property(
                "Manual",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(manual),
                false);
            listSettingComplexType.Members.Add(manualProperty);

            bool isDocumentLibrary = true;
            if (listSetting.IsDocumentLibrary is null)
            {
                isDocumentLibrary = false;
            }
            else
            {
                isDocumentLibrary = (bool)listSetting.IsDocumentLibrary;
            }

            Property isDocLibraryProperty = new Property(
                "IsDocumentLibrary",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Boolean),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(isDocumentLibrary),
                false);
            listSettingComplexType.Members.Add(isDocLibraryProperty);

            // A setting with no category gets -1, and ToObject later parses it back to -1.
            // Validate reports only 0 as a missing category.
            int categoryID = -1;
            if (listSetting.CategoryID != null)
            {
                int.TryParse(listSetting.CategoryID.ToString(), out categoryID);
            }

            Property categoryIDProperty = new Property(
                "CategoryID",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Int),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(categoryID),
                false);
            listSettingComplexType.Members.Add(categoryIDProperty);

            // Reading .Value requires FormResetVersion to be set; a null value throws
            // InvalidOperationException here.
            Property formResetVersionProperty = new Property(
                "FormResetVersion",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Int),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listSetting.FormResetVersion.Value),
                false);
            listSettingComplexType.Members.Add(formResetVersionProperty);

            // FormForSubmit is exposed as a Guid, and SetListSettingValues parses it back with new
            // Guid.
            Property formForSubmitProperty = new Property(
                "FormForSubmit",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Guid),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listSetting.FormForSubmit),
                false);
            listSettingComplexType.Members.Add(formForSubmitProperty);

            Property siteUrlProperty = new Property(
                "SiteURL",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Text),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listSetting.SiteURL),
                false);
            listSettingComplexType.Members.Add(siteUrlProperty);

            Property listDisplayNameProperty = new Property(
                "ListDisplayName",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Text),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listSetting.ListDisplayName),
                false);
            listSettingComplexType.Members.Add(listDisplayNameProperty);

            Property smartObjectNameProperty = new Property(
                "SmartObjectName",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Text),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listSetting.SmartObjectName),
                false);
            listSettingComplexType.Members.Add(smartObjectNameProperty);
        }

        /// <summary>
        /// Replaces the environment part of the form URLs with the current environment field value,
        /// preferring the named field and then the first non-empty one, and adds the results as
        /// StartFormURL, EditFormURL and DisplayFormURL. These three names are read back by
        /// SetListSettingValues.
        /// </summary>
        private void SetListFormProperties(
            ComplexType listSettingComplexType,
            ISPListSetting listSetting,
            FormalNamespace propertyNamespace,
            ListFormUrls listformURLs,
            ComplexType firstNonEmptyEnvField,
            ComplexType field)
        {
            // Store the URTs for the forms
            if (field != null)
            {
                var envFieldValue = field.GetMember<Property>("FieldValue").GetValue();
                ListFormUrls.UpdateFormUrlsWithTargetFieldValue(listformURLs, envFieldValue.ToString());
            }
            else if (firstNonEmptyEnvField != null)
            {
                var envFieldValue = firstNonEmptyEnvField.GetMember<Property>("FieldValue").GetValue();
                ListFormUrls.UpdateFormUrlsWithTargetFieldValue(listformURLs, envFieldValue.ToString());
            }
            else
            {
                // With no environment field at all, building properties fails with a logged
                // exception instead of exposing URLs that cannot be resolved.
                string method = MethodBase.GetCurrentMethod().Name;
                string source = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}:{1}:{2}",
                    ExecutingAssembly,
                    ExecutingClass,
                    method);
                string message = string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.warning_unable_to_find_environmentField,
                    "SmartForms Runtime URL");
                _logger.LogErrorMessage(source, message);
                throw new Exception(message);
            }

            // The stored StartFormURL and the NewFormURL of ListFormUrls are the same value under
            // two names; DeployListFormURLs and AlterListFormURLs map it back the same way.
            Property startFormNameProperty = new Property(
                "StartFormURL",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Text),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listformURLs.NewFormURL),
                false);
            listSettingComplexType.Members.Add(startFormNameProperty);

            Property editFormNameProperty = new Property(
                "EditFormURL",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Text),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listformURLs.EditFormURL),
                false);
            listSettingComplexType.Members.Add(editFormNameProperty);

            Property displayFormNameProperty = new Property(
                "DisplayFormURL",
                propertyNamespace.ToString(),
                new TypeRef(DataType.Text),
                AssignableModifiers.Readable | AssignableModifiers.Assignable,
                new ValueRef(listformURLs.DisplayFormURL),
                false);
            listSettingComplexType.Members.Add(displayFormNameProperty);
        }

        #endregion

        #region Deploy Methods

        /// <summary>
        /// Deploys the service-backed component.
        /// </summary>
        /// <param name="context">The deployment context.</param>
        public override void Deploy(IDeploymentContext context)
        {
            // Clear the cache when something is changed in any ListSetting
            SPDataService.ClearCache();

            // The cache is cleared before this check, so even a call with a null context clears
            // it.
            if (context is null)
            {
                throw new ArgumentNullException("context");
            }

            try
            {
                // The deployed item must be a ComplexType, or the cast throws; that exception is
                // caught below and becomes an Error result.
                var listSettingComplexType = (ComplexType)context.Item;
                // Returns null when the type has no members, no list reference or a list that
                // cannot be converted; that case is turned into an Error result below.
                ISPListSetting listSetting = ToObject(listSettingComplexType, QueryContext, context.Result);

                if (listSetting != null)
                {
                    // The default form name comes from the model's "DefaultPage" property, as
                    // resolved by GetDefaultFormName.
                    listSetting.DefaultFormName = GetDefaultFormName(context);
                    // Alter must run before the save: it fills SiteURL, ListDisplayName, ListID
                    // and the recomputed form URLs on the setting, and writes corrections back
                    // into the complex type.
                    Alter(context, listSetting, listSettingComplexType);
                    SPDataService.AddUpdateListSetting(listSetting);
                    // After the setting is stored, the same three form URLs are written to the
                    // list itself through the data service.
                    this.DeployListFormURLs(listSetting);

                    // Update Server, Site and List properties after deploy
                    var rootWeb = listSettingComplexType.GetMember<Property>("ListSiteRootwebUrl");
                    // The model value is refreshed from listSetting.List.Site.RootWebURL after
                    // saving, in a changeset of its own; a type without this property is left
                    // unchanged.
                    if (rootWeb != null)
                    {
                        using (var cs = context.Model.CreateChangeset("Update ListSiteRootwebUrl after deployment"))
                        {
                            rootWeb.Value = new ValueRef(listSetting.List.Site.RootWebURL);
                            cs.Commit();
                        }
                    }
                    context.Result = new DeploymentResult(DeploymentResultStatus.Success);
                }
                else
                {
                    // A null conversion is reported through the result, not thrown, so the
                    // deployment sees an Error status with an argument-null message.
                    ArgumentNullException exception = new ArgumentNullException(string.Format(Resources.exception_argument_null, "ComplexType", "listSettingComplexType"));
                    context.Result = new DeploymentResult(DeploymentResultStatus.Error, exception.Message, exception);
                }
            }
            catch (SmartObjectException ex)
            {
                // The helper turns the exception into a user message; an empty message means it
                // was not handled, and the exception is rethrown with its stack trace kept.
                string errorMessage = Helper.HandleSmartObjectException(ex);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", errorMessage);
                    context.Result = new DeploymentResult(DeploymentResultStatus.Error, errorMessage, ex);
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Every other failure inside the try, including a failed save, becomes an Error
                // result, so Deploy itself only throws for a null context, a failed cache clear or
                // an unhandled SmartObjectException.
                context.Result = new DeploymentResult(DeploymentResultStatus.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// Deploys a list item.
        /// </summary>
        /// <param name="listSetting">the ISPList</param>
        /// <exception cref="System.ArgumentNullException">Argument null exception is thrown when ISPList is null.</exception>
        private void DeployListFormURLs(ISPListSetting listSetting)
        {
            if (listSetting is null)
            {
                throw new ArgumentNullException("listSetting");
            }

            // The site URL and list id tell the data service which list to update; the three URLs
            // are the ones Alter has just recomputed.
            ListFormUrls listformURLs = new ListFormUrls()
            {
                SiteURL = listSetting.List.Site.URL,
                ListId = listSetting.List.Id,
                NewFormURL = listSetting.StartFormURL,
                EditFormURL = listSetting.EditFormURL,
                DisplayFormURL = listSetting.DisplayFormURL
            };

            // Use methods in Data Service to save listform URLs
            SPDataService.SaveSharePointListFormURLs(listformURLs);
        }

        /// <summary>
        /// Alter the service-backed component.
        /// </summary>
        /// <param name="context">The deployment context.</param>
        /// <param name="listSetting">The list setting.</param>
        /// <param name="listSettingCT">The list setting complex type.</param>
        /// <exception cref="ArgumentNullException">argumentNullexception.</exception>
        private void Alter(IDeploymentContext context, ISPListSetting listSetting, ComplexType listSettingCT)
        {
            // Requires the complex type to belong to a model, because all of its edits go through
            // a changeset of that model.
            if (listSetting is null)
            {
                throw new ArgumentNullException(nameof(listSetting));
            }

            if (listSettingCT.Model is null)
            {
                throw new ArgumentNullException("listSettingCT.Model");
            }

            // The property corrections and the form URL updates share one changeset, which is
            // committed only after AlterListFormURLs returns.
            using (IModelChangeset changeset = listSettingCT.Model.CreateChangeset("Update ListSetting Properties"))
            {
                // Set ListSetting Properties
                listSetting.SiteURL = listSetting.List.Site.URL;
                // The setting's own SiteURL, display name and list id are always taken from the
                // linked list, whatever the complex type held.
                listSetting.ListDisplayName = listSetting.List.Title;
                listSetting.ListID = listSetting.List.Id;

                // GetMember must find SiteURL, or the next line throws. An empty model value is
                // left empty; a different value, compared case-insensitively, is replaced with the
                // list's site URL.
                Property siteURL = listSettingCT.GetMember<Property>("SiteURL");

                if (!string.IsNullOrEmpty(siteURL.GetValue()))
                {
                    if (!siteURL.GetValue().Equals(listSetting.List.Site.URL, StringComparison.OrdinalIgnoreCase))
                    {
                        siteURL.Value = new ValueRef(listSetting.SiteURL);
                    }
                }

                Property listId = listSettingCT.GetMember<Property>("ListID");

                // A null ListID is left alone; otherwise Guid.Parse requires a GUID string, and
                // the model value is replaced only when it differs from the list's id.
                if (listId.Value != null)
                {
                    if (!Guid.Parse(listId.GetValue()).Equals(listSetting.ListID))
                    {
                        listId.Value = new ValueRef(listSetting.ListID);
                    }
                }
                // Update the form urls
                AlterListFormURLs(context, listSetting, listSettingCT);
                // The commit applies the model edits; the setting object itself was already
                // changed directly above.
                changeset.Commit();
            }
        }
        //Check if a name in the ComplexType has changed and return the new name
        private string GetFormNameChanges(ComplexType form, string urlValue)
        {
            // Looks for a pending change to a form's Name whose old value equals the form name in
            // the URL, and returns the new name. For example, a URL whose last segment decodes to
            // "Tasks Edit" and a rename from "Tasks Edit" to "Tasks Modify" returns "Tasks
            // Modify". A relative URL or no match returns an empty string.
            foreach (var change in form.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")))
            {
                if (Uri.TryCreate(urlValue, UriKind.Absolute, out var url))
                {
                    if (UrlHelper.VanityDecode(url.Segments[url.Segments.Length - 1]).Equals(change.OldValue.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return change.NewValue.ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Update the form URLs.
        /// </summary>
        /// <param name="context">The deployment context.</param>
        /// <param name="listSetting">The list setting.</param>
        /// <param name="listSettingCT">the listSetting complex type.</param>
        /// <returns>returns ListFormUrls</returns>
        private ListFormUrls AlterListFormURLsBackwardCompatible(IDeploymentContext context, ISPListSetting listSetting, ComplexType listSettingCT)
        {
            // Used when the type has no FormProperty members. It works out form names from the
            // type's references to forms, taking names that start with New, Edit or Display as
            // they are, and treating any other name as a renamed form.
            var formReferences = listSettingCT.References.OfType<TypeRef>().Where(r => r.BaseType.IsInheritedFrom("Form", "urn:SourceCode/SmartForms"));
            string newFormName = string.Empty;
            string editFormName = string.Empty;
            string displayFormName = string.Empty;
            if (formReferences != null && formReferences.Any())
            {
                Property startFormNameProp = listSettingCT.GetMember<Property>("StartFormURL");
                Property editFormNameProp = listSettingCT.GetMember<Property>("EditFormURL");
                Property displayFormNameProp = listSettingCT.GetMember<Property>("DisplayFormURL");

                // References are processed in order, and a later reference overwrites a name that
                // an earlier one assigned. In the renamed branch all three names are reassigned,
                // an empty string being used when no rename matches that URL.
                foreach (TypeRef formReference in formReferences)
                {
                    // The form reference name gets updated when a rename on the form gets deployed
                    if (formReference.Name.StartsWith("New"))
                    {
                        newFormName = formReference.Name;
                    }
                    else if (formReference.Name.StartsWith("Edit"))
                    {
                        editFormName = formReference.Name;
                    }
                    else if (formReference.Name.StartsWith("Display"))
                    {
                        displayFormName = formReference.Name;
                    }
                    // If the form has been renamed
                    else
                    {
                        // The model is used as a query context to load the form with its changes,
                        // so GetFormNameChanges can see pending renames. A result that is not a
                        // ComplexType is skipped.
                        var formComplexType = ((IQueryContext)context.Model).GetItem(GetItemOptions.CreateInclude(formReference,
                                                                                                        GetOptionFlags.Meta |
                                                                                                        GetOptionFlags.Property |
                                                                                                        GetOptionFlags.PropertyRef |
                                                                                                        GetOptionFlags.Reference)).Result as ComplexType;
                        if (formComplexType != null)
                        {
                            if (startFormNameProp != null)
                            {
                                newFormName = GetFormNameChanges(formComplexType, startFormNameProp.GetValue());
                            }

                            if (editFormNameProp != null)
                            {
                                editFormName = GetFormNameChanges(formComplexType, editFormNameProp.GetValue());
                            }

                            if (displayFormNameProp != null)
                            {
                                displayFormName = GetFormNameChanges(formComplexType, displayFormNameProp.GetValue());
                            }
                        }
                    }
                }
            }

            // Pairs the resolved names with the URLs stored on the setting;
            // UpdateFormUrlsWithTargetFieldValue combines them with the environment URL
            // afterwards.
            return new ListFormUrls()
            {
                NewFormName = newFormName,
                EditFormName = editFormName,
                DisplayFormName = displayFormName,
                NewFormURL = listSetting.StartFormURL,
                EditFormURL = listSetting.EditFormURL,
                DisplayFormURL = listSetting.DisplayFormURL
            };
        }

        /// <summary>
        /// Update the from URLs.
        /// </summary>
        /// <param name="listSetting">The list setting.</param>
        /// <param name="listSettingCT">The list setting complex type.</param>
        /// <param name="formProperties">The list setting form properties.</param>
        /// <returns>returns ListFormUrls</returns>
        private ListFormUrls AlterListFormURLsbyFormPropertyRef(ISPListSetting listSetting, ComplexType listSettingCT, IEnumerable<Property> formProperties)
        {
            // Reads the form names from the NewForm, EditForm and DisplayForm properties that
            // AddFormProperties created. For each property the first reference in the form
            // namespace, compared by exact ordinal equality, gives the name; a property without
            // one leaves that name empty.
            string newFormName = string.Empty;
            string editFormName = string.Empty;
            string displayFormName = string.Empty;
            if (formProperties != null)
            {
                foreach (Property formProperty in formProperties)
                {
                    if (formProperty.Name.Equals("NewForm", StringComparison.OrdinalIgnoreCase))
                    {
                        var formRef = formProperty.References.OfType<TypeRef>().Where(x => x.Namespace.Equals("urn:SourceCode/SmartForms/Form")).FirstOrDefault();
                        if (formRef != null)
                            newFormName = formRef.Name;
                    }
                    else if (formProperty.Name.Equals("EditForm", StringComparison.OrdinalIgnoreCase))
                    {
                        var formRef = formProperty.References.OfType<TypeRef>().Where(x => x.Namespace.Equals("urn:SourceCode/SmartForms/Form")).FirstOrDefault();
                        if (formRef != null)
                            editFormName = formRef.Name;
                    }
                    else if (formProperty.Name.Equals("DisplayForm", StringComparison.OrdinalIgnoreCase))
                    {
                        var formRef = formProperty.References.OfType<TypeRef>().Where(x => x.Namespace.Equals("urn:SourceCode/SmartForms/Form")).FirstOrDefault();
                        if (formRef != null)
                            displayFormName = formRef.Name;
                    }
                }
            }

            return new ListFormUrls()
            {
                NewFormName = newFormName,
                EditFormName = editFormName,
                DisplayFormName = displayFormName,
                NewFormURL = listSetting.StartFormURL,
                EditFormURL = listSetting.EditFormURL,
                DisplayFormURL = listSetting.DisplayFormURL
            };
        }

        /// <summary>
        /// Update the form urls.
        /// </summary>
        /// <param name="context">The deployment context.</param>
        /// <param name="listSetting">The list setting</param>
        /// <param name="listSettingCT">The list setting complex type</param>
        private void AlterListFormURLs(IDeploymentContext context, ISPListSetting listSetting, ComplexType listSettingCT)
        {
            // The environment URL is resolved in this order: the environment field the designer
            // selected on the type, then the named runtime URL field, then the first non-empty
            // field.
            string envFieldUrl = string.Empty;
            // Environment Reference has been selected in the designer
            var envRef = listSettingCT.References.FindItems<MemberRefBase>(x => x.Namespace.Equals("urn:SourceCode/EnvironmentSettings/Fields")).FirstOrDefault();
            ValueRef newPropertyValue = null;
            if (envRef != null)
            {
                newPropertyValue = Helper.SearchForEnvironmentFieldValue(QueryContext, envRef.Name, "SmartForms Runtime URL");
            }

            // Both a missing lookup and a lookup that returns no value fall back to the general
            // search.
            if (newPropertyValue is null || newPropertyValue.Value is null)
            {
                ComplexType firstNonEmptyEnvField = null;
                ComplexType field = Helper.SearchForEnvironmentField(QueryContext, "SmartForms Runtime URL", out firstNonEmptyEnvField);
                if (field != null)
                {
                    envFieldUrl = field.GetMember<Property>("FieldValue").GetValue();
                }
                else if (firstNonEmptyEnvField != null)
                {
                    envFieldUrl = firstNonEmptyEnvField.GetMember<Property>("FieldValue").GetValue();
                }
            }
            else
            {
                envFieldUrl = newPropertyValue.Value.ToString();
            }

            // With no environment URL only an error is logged and the setting's URLs stay as they
            // are; unlike ToComplexType, deploy does not fail here.
            if (!string.IsNullOrEmpty(envFieldUrl))
            {
                // Check for the property references
                FormalNamespaceAtom formPropertyAtom = new FormalNamespaceAtom("FormProperty");
                // This namespace is built the same way as in AddFormProperties, so finding
                // properties in it means the type was built together with its form references.
                FormalNamespace formPropertyNamespace = Helper.GetPropertyNamespace(listSettingCT.Namespace, listSettingCT.Name);
                string propertyNameSpace = new FormalNamespace(formPropertyNamespace, formPropertyAtom).ToString();
                var formProperties = listSettingCT.Members.OfType<Property>().Where(r => r.Namespace.Equals(propertyNameSpace, StringComparison.OrdinalIgnoreCase));
                ListFormUrls listformUrls;
                if (formProperties.Any())
                {
                    listformUrls = AlterListFormURLsbyFormPropertyRef(listSetting, listSettingCT, formProperties);
                }
                else
                {
                    listformUrls = AlterListFormURLsBackwardCompatible(context, listSetting, listSettingCT);
                }

                // The resolved form names and the environment URL are merged into the URLs, which
                // are then copied onto the setting; NewFormURL goes back into StartFormURL.
                ListFormUrls.UpdateFormUrlsWithTargetFieldValue(listformUrls, envFieldUrl);
                listSetting.DisplayFormURL = listformUrls.DisplayFormURL;
                listSetting.EditFormURL = listformUrls.EditFormURL;
                listSetting.StartFormURL = listformUrls.NewFormURL;
            }
            else
            {
                // The log source is built as "assembly:class:method", the same way as in
                // ToComplexType.
                string method = MethodBase.GetCurrentMethod().Name;
                string source = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}:{1}:{2}",
                    ExecutingAssembly,
                    ExecutingClass,
                    method);
                _logger.LogErrorMessage(source, string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.warning_unable_to_find_environmentField,
                    "SmartForms Runtime 1 SSL"));
            }
        }

        /// <summary>
        /// Converts the complex type into a ListSetting, but does not save it to the database.
        /// The <paramref name="deploymentResult"/> parameter can optionally be passed in to obtain error information.
        /// </summary>
        /// <param name="listSettingComplexType">The list setting complex type.</param>
        /// <param name="context">The query context, used to retrieve references.</param>
        /// <param name="deploymentResult">The deployment result to update in case of an error.</param>
        /// <returns>The converted ListSetting.</returns>
        public static ISPListSetting ToObject(ComplexType listSettingComplexType, IQueryContext context, DeploymentResult deploymentResult = null)
        {
            // A null context always throws. The other failures throw only when no deploymentResult
            // is passed and otherwise return null. A type with an empty member list also returns
            // null.
            ISPListSetting listSetting = null;

            if (listSettingComplexType is null)
            {
                ArgumentNullException exception = new ArgumentNullException(string.Format(Resources.exception_argument_null, "ComplexType", "listSettingComplexType"));
                if (deploymentResult is null)
                {
                    throw exception;
                }

                deploymentResult = new DeploymentResult(DeploymentResultStatus.Error) { Message = exception.Message };
                return null;
            }

            if (context is null)
            {
                throw new ArgumentNullException("context");
            }

            if (listSettingComplexType.Members is null)
            {
                ArgumentNullException exception = new ArgumentNullException(string.Format(Resources.exception_argument_property_null, "ComplexType", "listSettingComplexType", "Members"));
                if (deploymentResult is null)
                {
                    throw exception;
                }

                deploymentResult = new DeploymentResult(DeploymentResultStatus.Error) { Message = exception.Message };
                return null;
            }

            if (listSettingComplexType.Members.Any())
            {
                // Cast requires every reference to be a TypeRef. The list is found as the first
                // reference whose base type inherits from the list item base type, which is the
                // reference ToComplexType adds.
                TypeRef list = listSettingComplexType.References.Cast<TypeRef>().FirstOrDefault(x => x.BaseType.IsInheritedFrom(Helper.BaseTypes.ListItemTypeBase.Name, Helper.BaseTypes.ListItemTypeBase.Namespace));

                if (list is null)
                {
                    return null;
                }

                GetItemOptions options = GetItemOptions.Create(list);
                // The list is loaded with default options through the query context; a result that
                // is not a ComplexType makes this cast throw.
                ComplexType listComplexType = (ComplexType)context.GetItem(options).Result;

                if (listComplexType is null)
                {
                    NullReferenceException exception = new NullReferenceException(string.Format(Resources.exception_cannot_find_reference_member, "List", "ListSetting"));
                    if (deploymentResult is null)
                    {
                        throw exception;
                    }

                    deploymentResult = new DeploymentResult(DeploymentResultStatus.Error) { Message = exception.Message };
                    return null;
                }

                // The list conversion is delegated to the list service, which receives the same
                // deploymentResult.
                ISPList spList = SPListServiceRuntimeService.ToObject(listComplexType, context, deploymentResult);

                if (spList is null)
                {
                    return null;
                }

                // Runs only once the linked list has been converted, because the new setting keeps
                // that list as its List.
                listSetting = SetListSettingValues(listSettingComplexType, spList);
            }
            return listSetting;
        }

        /// <summary>
        /// Sets the list setting values.
        /// </summary>
        /// <param name="listSettingComplexType">The list setting complex type.</param>
        /// <param name="list">The SPList object that the new listsetting will derive from.</param>
        /// <returns>The listsetting.</returns>
        private static ISPListSetting SetListSettingValues(ComplexType listSettingComplexType, ISPList list)
        {
            // Every value is read by name from the namespace of Members[0], the shared property
            // namespace when Id comes first. Each property must exist and parse, or this throws.
            // bool.Parse accepts "True" or "False" in any case, and CategoryID "-1" gives -1 for a
            // setting without category.
            ListSetting listSetting = new ListSetting();
            // FormProperty members live in a different namespace and are not read here; they are
            // only used by AlterListFormURLs.
            string ns = listSettingComplexType.Members[0].Namespace;

            // Set the relation to the giving SPList.
            listSetting.List = list;

            // Set the Setting name
            listSetting.Name = listSettingComplexType.Name;

            // Set the General Properties of the ListSetting
            listSetting.Id = new Guid(listSettingComplexType.GetMember<Property>("Id", ns).GetValue());
            listSetting.ListID = new Guid(listSettingComplexType.GetMember<Property>("ListID", ns).GetValue());
            // A value that is not a whole number, including an empty string, makes int.Parse
            // throw, and Deploy turns that into an Error result.
            listSetting.CategoryID = int.Parse(listSettingComplexType.GetMember<Property>("CategoryID", ns).GetValue());
            listSetting.CreateDisplayForm = bool.Parse(listSettingComplexType.GetMember<Property>("CreateDisplayForm", ns).GetValue());
            listSetting.CreateEditForm = bool.Parse(listSettingComplexType.GetMember<Property>("CreateEditForm", ns).GetValue());
            listSetting.CreateForms = bool.Parse(listSettingComplexType.GetMember<Property>("CreateForms", ns).GetValue());
            listSetting.CreateSmartObjects = bool.Parse(listSettingComplexType.GetMember<Property>("CreateSmartObjects", ns).GetValue());
            listSetting.CreateStartForm = bool.Parse(listSettingComplexType.GetMember<Property>("CreateStartForm", ns).GetValue());
            listSetting.CreateWorkflows = bool.Parse(listSettingComplexType.GetMember<Property>("CreateWorkflows", ns).GetValue());
            listSetting.EventOccurred = bool.Parse(listSettingComplexType.GetMember<Property>("EventOccurred", ns).GetValue());
            listSetting.DisplayFormURL = listSettingComplexType.GetMember<Property>("DisplayFormURL", ns).GetValue();
            listSetting.EditFormURL = listSettingComplexType.GetMember<Property>("EditFormURL", ns).GetValue();
            listSetting.FormForSubmit = new Guid(listSettingComplexType.GetMember<Property>("FormForSubmit", ns).GetValue());
            listSetting.FormResetVersion = int.Parse(listSettingComplexType.GetMember<Property>("FormResetVersion", ns).GetValue());
            listSetting.FormSubmitted = bool.Parse(listSettingComplexType.GetMember<Property>("FormSubmitted", ns).GetValue());
            listSetting.IsDocumentLibrary = bool.Parse(listSettingComplexType.GetMember<Property>("IsDocumentLibrary", ns).GetValue());
            listSetting.ListDisplayName = listSettingComplexType.GetMember<Property>("ListDisplayName", ns).GetValue();
            listSetting.Manual = bool.Parse(listSettingComplexType.GetMember<Property>("Manual", ns).GetValue());
            listSetting.SiteURL = listSettingComplexType.GetMember<Property>("SiteURL", ns).GetValue();
            listSetting.SmartObjectName = listSettingComplexType.GetMember<Property>("SmartObjectName", ns).GetValue();
            // The three URL properties are the ones SetListFormProperties wrote, so they hold URLs
            // already rewritten with the environment value, which Alter recomputes later in
            // deploy.
            listSetting.StartFormURL = listSettingComplexType.GetMember<Property>("StartFormURL", ns).GetValue();

            return listSetting;
        }

        /// <summary>
        /// Returns Parent Namespace name
        /// </summary>
        /// <param name="listSetting">ISPListSetting.</param>
        /// <returns>the parent namespace</returns>
        private static FormalNamespace GetParentNamespace(ISPListSetting listSetting)
        {
            // The server URL, the site's relative path and the list title give the three nested
            // namespace levels used by every reference to this setting.
            var serverURL = listSetting.List.Site.Server.URL;
            var siteURL = listSetting.List.Site.RelativePath;
            var listTitle = listSetting.List.Title;
            return GetParentNamespaceInternal(serverURL, siteURL, listTitle);
        }

        /// <summary>
        /// Returns parent namespace for list setting
        /// </summary>
        /// <param name="serverURL">server url</param>
        /// <param name="siteURL">relative site url</param>
        /// <param name="listTitle">list title</param>
        /// <returns></returns>
        public static FormalNamespace GetParentNamespace(string serverURL, string siteURL, string listTitle)
        {
            // Lets callers that hold only the raw strings build the same namespace that ToTypeRef
            // and ToComplexType use.
            return GetParentNamespaceInternal(serverURL, siteURL, listTitle);
        }

        private static FormalNamespace GetParentNamespaceInternal(string serverURL, string siteURL, string listTitle)
        {
            // With server S, site path P and title T, the result nests S, then P, then T under the
            // items root namespace. FindTypeReferences and GetComplexType read these parts back
            // through Helper.ExtractObjects.
            var itemsNamespace = new FormalNamespace("urn:SourceCode/SharePoint/Items", serverURL);
            var siteNamespace = new FormalNamespace(itemsNamespace.ToString(), siteURL);
            return new FormalNamespace(siteNamespace.ToString(), listTitle);
        }

        private static string GetDefaultFormName(IDeploymentContext context)
        {
            string defaultFormName = string.Empty;
            // The model stores the default page as an element id in text form; only a value that
            // parses as a uint is looked up.
            string defaultFormElementID = context.Model.ModelProperties["DefaultPage"];
            uint elementID = 0;
            if (uint.TryParse(defaultFormElementID, out elementID))
            {
                // A value such as "42" resolves to model item 42 and returns its name; text that
                // does not parse, or an id with no matching item, returns an empty string.
                ComplexType form = context.Model.GetModelItem<ComplexType>(elementID);
                if (form != null)
                {
                    defaultFormName = form.Name;
                }
            }
            return defaultFormName;
        }

        #endregion

        #region Validate

        /// <summary>
        /// Validates the model item
        /// </summary>
        /// <param name="context">Validation context</param>
        public void Validate(IValidationContext context)
        {
            // Null input or a non-complex item is skipped silently and adds no validation result.
            if (context is null || context.Item is null)
                return;

            if (!(context.Item is ComplexType))
                return;

            var listsettingct = (ComplexType)context.Item;
            var categoryIDProperty = listsettingct.GetMember<Property>("CategoryID");
            var listIDProperty = listsettingct.GetMember<Property>("ListID");

            // A type with no CategoryID property gets one error and no further checks, including
            // the list check.
            if (categoryIDProperty is null)
            {
                context.Results.Add(new ValidationResult(context.Item, new InvalidOperationException(Resources.NoCategoryIDFound)));
                return;
            }

            // Only a value held as a ValueRef is checked; any other value form passes without
            // results.
            if (categoryIDProperty != null && categoryIDProperty.Value != null && categoryIDProperty.Value is ValueRef)
            {
                int catID = int.Parse(((ValueRef)categoryIDProperty.Value).Value.ToString());
                // The site URL is split into its host and relative URL, which are the two forms
                // the data service calls below need.
                var siteUrl = listsettingct.GetMember<Property>("SiteURL").GetValue();
                string site = Helper.GetSiteHost(siteUrl);
                string relativeURL = Helper.GetSiteRelativeURL(siteUrl);

                try
                {
                    // A category of 0 counts as missing and stops here, so in that case the list's
                    // existence is not checked.
                    if (catID == 0)
                        context.Results.Add(new ValidationResult(context.Item, new InvalidOperationException(Resources.NoCategoryIDFound)));
                    else
                    {
                        // Reads every setting ("*") on the site and keeps those with the same
                        // positive category.
                        var duplicateListSettings = SPDataService.GetSharePointListSettings("*", relativeURL, site, false, false).Where(x => x.CategoryID.Equals(catID) && (x.CategoryID > 0) && x.CategoryID != null);

                        // One match passes, since it can be the setting itself; two or more are
                        // reported as a duplicate category.
                        if (duplicateListSettings.Count() > 1)
                            context.Results.Add(new ValidationResult(context.Item, new InvalidOperationException(Resources.DuplicateListSettingCategory)));

                        // Check toValidate that the list is on the server and in SharePoint
                        ISPList spList = SPDataService.GetListById(new Guid(listIDProperty.GetValue()), site, relativeURL);
                        // The list is looked up by the id in ListID; a list missing from
                        // SharePoint becomes a warning result naming the setting, the id and the
                        // site.
                        if (spList == null)
                        {
                            string exceptionString = string.Format(Resources.warning_unable_to_validate_ListSettingList, listsettingct.DisplayName, new Guid(listIDProperty.GetValue()), siteUrl);
                            context.Results.Add(new ValidationResult(context.Item, new InvalidOperationException(exceptionString)));
                        }
                    }
                }
                catch (SmartObjectException ex)
                {
                    // Note the ex.Message will show the technical error on server not in DB.
                    string errorMessage = Helper.HandleSmartObjectException(ex, true, false);
                    // An empty message drops the exception silently; otherwise line breaks are
                    // removed so the message fits on a single line.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = errorMessage.Replace(Environment.NewLine, string.Empty);
                        context.Results.Add(new ValidationResult(context.Item, new InvalidOperationException(errorMessage)));
                    }
                }
            }
        }

        #endregion
    }
}
