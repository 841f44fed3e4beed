/*
 * Exposes SharePoint sites as typed items, turning sites fetched through the imported data service
 * into type references and complex types and turning a site complex type back into a site object.
 * FindTypeReferences and GetSPSitesForMapping produce lists of site TypeRefs, while GetComplexType
 * builds one full ComplexType through ToComplexType and AddProperties. ToObject reverses that
 * work, using the server reference and the properties written by ToComplexType. Every site
 * namespace is built the same way, from the Items root plus the server URL, so references made by
 * one method can be matched by the others.
 */
namespace SourceCode.Runtime.Services.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Logging;
    using SourceCode.Runtime.Services.SharePoint.Interfaces;
    using SourceCode.Runtime.Services.SharePoint.Objects;
    using SourceCode.Runtime.Services.Extensibility;
    using SourceCode.Text.RegularExpressions;

    /// <summary>
    /// The HandlesType attributes declare which type name and namespaces this runtime service is
    /// registered to answer for.
    /// </summary>
    [RuntimeServiceExport]
    [HandlesType("Site", "urn:SourceCode/SharePoint")]
    [HandlesType("urn:SourceCode/SharePoint/Items")]
    public class SPSiteServiceRuntimeService : SharePointRuntimeService
    {
        /// <summary>
        /// MEF fills this field on composition, which is what the parameterless constructor relies
        /// on; the other constructor sets it directly.
        /// </summary>
        [Import(typeof(ISPDataService))]
        internal ISPDataService SPDataService;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SPSiteServiceRuntimeService() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="spDataService">An SPDataService contract instance.</param>
        /// <param name="queryContext">An IQueryContext interface instance.</param>
        /// <param name="logger">An ILogger interface instance.</param>
        /// <param name="sessionName">The session name.</param>
        public SPSiteServiceRuntimeService(ISPDataService spDataService, IQueryContext queryContext, ILogger logger, string sessionName)
            : base(spDataService, queryContext, logger, sessionName)
        {
            // These checks run only after the base constructor has already received the same
            // arguments; sessionName is not checked.
            if (spDataService == null)
                throw new ArgumentException("spDataService");
            if (queryContext == null)
                throw new ArgumentException("queryContext");
            if (logger == null)
                throw new ArgumentException("logger");
            this.SPDataService = spDataService;
        }

        /// <summary>
        /// Gets the dynamic types, also known as Template Types or Type Templates.
        /// </summary>
        /// <param name="options">The request options.</param>
        /// <returns>The list of dynamic types.</returns>
        public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
        {
            // The cast requires the queried item to be a TypeRef; any other item type throws
            // InvalidCastException here.
            var baseTypeRef = (TypeRef)options.Item;
            var result = new List<TypeRef>();

            // The Wildcard.Create calls inside this block run under the context opened here, which
            // matches case-insensitively and with path matching.
            using (Wildcard.OpenContext(WildcardOptions.IgnoreCase | WildcardOptions.PathMatching))
            {
                var queryFormalNamespace = FormalNamespace.Parse(baseTypeRef.Namespace);

                // This is the 'Site' object type
                TypeRef typeRef = null;
                // ExtractObjects fills typeRef and returns a map, read below by the keys
                // RootNamespace, TargetName and ServerURL.
                var preFixPropsMap = Helper.ExtractObjects(baseTypeRef, out typeRef);
                var nameSpace = preFixPropsMap["RootNamespace"];
                // The requested name is the wildcard pattern and "Site" is the text tested, so a
                // request named "S*" or "site" matches, while "Web" returns null.
                var nameMatch1 = Wildcard.Create(typeRef.Name).IsMatch("Site");
                if (!nameMatch1)
                    return null;

                // This is the 'Site' namespace root
                var nameMatch2 = Wildcard.Create(nameSpace).IsMatch("urn:SourceCode/SharePoint/Items");
                if (!nameMatch2)
                    return null;

                // This is the 'Site' namespace remainder
                var nameMatch3 = Wildcard.Create(typeRef.Namespace).IsMatch("urn:SourceCode/SharePoint");
                // The first two matches already returned early when false, so at this point only
                // the namespace match decides.
                if (nameMatch1 && nameMatch3 && nameMatch2)
                {
                    var targetName = preFixPropsMap["TargetName"];
                    var serverURL = preFixPropsMap["ServerURL"];
                    // Without a server URL no sites are fetched and the method falls through to
                    // return null rather than an empty list.
                    if (!string.IsNullOrEmpty(serverURL))
                    {
                        // targetName is passed on to the data service together with the server,
                        // and each site it returns becomes one TypeRef through ToTypeRef.
                        var filteredSites = this.SPDataService.GetSharePointSites(targetName, serverURL);
                        var results = new List<TypeRef>();
                        filteredSites.ToList().ForEach(filteredSite =>
                        {
                            results.Add(this.ToTypeRef(filteredSite));
                        });
                        return results;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the sites that don't have object mapping yet with their server.
        /// </summary>
        /// <param name="serverURL">The server URL.</param>
        /// <param name="rootWebURL">The root web URL.</param>
        /// <returns>The list of the sites' type ref.</returns>
        public IEnumerable<TypeRef> GetSPSitesForMapping(string serverURL, string rootWebURL)
        {
            // Because the server URL is the same for the whole call, the set in effect removes
            // duplicate relative URLs: two settings both at "/sites/a" yield a single TypeRef.
            HashSet<Tuple<string, string>> sitesFound = new HashSet<Tuple<string, string>>();

            // Check the server URL is valid.
            var SPServer = this.SPDataService.GetSPServer(serverURL);
            var sitesSettings = this.SPDataService.GetK2IntegratedSiteSettings(serverURL);
            // Only settings whose root site URL equals rootWebURL, ignoring case, are kept.
            foreach (var filteredSetting in sitesSettings
                .Where(x => string.Equals(x.Value.RootSiteURL, rootWebURL, StringComparison.OrdinalIgnoreCase))
                .Select(y => y.Value))
            {
                if (sitesFound.Add(new Tuple<string, string>(filteredSetting.SiteRelativeUrl, serverURL)))
                {
                    // The namespace takes the same form as GetParentNamespace, the Items root plus
                    // the server URL, so these refs line up with those from ToTypeRef.
                    var siteNamespace = new FormalNamespace("urn:SourceCode/SharePoint/Items", serverURL);
                    yield return new TypeRef(filteredSetting.SiteRelativeUrl, siteNamespace.ToString(), Helper.BaseTypes.SiteItemTypeBase);
                }
            }
        }

        /// <summary>
        /// Converts the ISPSite contract to TypeRef.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <returns>The TypeRef object.</returns>
        public TypeRef ToTypeRef(ISPSite site)
        {
            // The site's relative path becomes the type name and its server URL goes into the
            // namespace.
            var siteNamespace = this.GetParentNamespace(site);
            var siteTypeRef = new TypeRef(site.RelativePath, siteNamespace.ToString(), Helper.BaseTypes.SiteItemTypeBase);
            return siteTypeRef;
        }

        /// <summary>
        /// Gets the complex type.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>The complex type object.</returns>
        public override GetItemResult GetComplexType(GetItemOptions options)
        {
            var baseTypeRef = (TypeRef)options.Item;

            // This is the 'Site' object type
            TypeRef typeRef = null;
            var preFixPropsMap = Helper.ExtractObjects(baseTypeRef, out typeRef);
            var nameSpace = preFixPropsMap["RootNamespace"];
            // Unlike FindTypeReferences, this wildcard is created with no wildcard context open.
            var nameMatch1 = Wildcard.Create(typeRef.Name).IsMatch("Site");
            if (!nameMatch1)
                return null;

            // This is the 'Site' namespace remainder
            var baseTypeMatch1 = baseTypeRef.BaseType == null;
            var baseTypeMatch2 = baseTypeRef.BaseType.IsInheritedFrom("Site", "urn:SourceCode/SharePoint");
            // The root namespace comparison ignores case; when it or the base type check fails, an
            // empty GetItemResult is returned, not null.
            if (nameSpace.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase) && (baseTypeMatch1 || baseTypeMatch2))
            {
                var targetName = preFixPropsMap["TargetName"];
                var serverURL = preFixPropsMap["ServerURL"];
                if (!string.IsNullOrEmpty(serverURL))
                {
                    // This needs the imported data service to also implement ISPCSOMDataService;
                    // otherwise the cast throws InvalidCastException.
                    var filteredSite = ((ISPCSOMDataService)this.SPDataService).GetSharePointSite(targetName, serverURL);
                    if (filteredSite != null)
                    {
                        return new GetItemResult(this.ToComplexType(filteredSite, options));
                    }
                }
            }
            return new GetItemResult();
        }

        /// <summary>
        /// Converts the ISPSite contract to ComplexType.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="options">The options.</param>
        /// <returns>The complex type object.</returns>
        public ComplexType ToComplexType(ISPSite site, GetItemOptions options)
        {
            var siteListNamespace = this.GetParentNamespace(site);
            var siteComplexType = new ComplexType(site.RelativePath, siteListNamespace.ToString(), Helper.BaseTypes.SiteItemTypeBase);

            // Properties are added only on request, yet ToObject reads them back by name, so a
            // type built without this flag converts back only if it has no members at all.
            if (options.Contains(GetOptionFlags.IncludeProperties))
            {
                var siteNamespace = Helper.GetPropertyNamespace(options);
                this.AddProperties(siteComplexType, site, siteNamespace);
            }

            // This server reference is what ToObject later searches for by its server base type;
            // without IncludeDependencies ToObject finds no server and returns null.
            if (options.Contains(GetOptionFlags.IncludeDependencies))
            {
                var serverTypeRef = new TypeRef(site.Server.URL, "urn:SourceCode/SharePoint/Items", Helper.BaseTypes.ServerItemTypeBase);
                siteComplexType.References.Add(serverTypeRef);
            }

            siteComplexType.DisplayName = site.Title;
            // Clearing the ReadOnly flag leaves every other flag bit as it was.
            siteComplexType.Flags &= ~ComplexTypeFlags.ReadOnly;
            return siteComplexType;
        }

        /// <summary>
        /// Adds the properties to the last corresponding object.
        /// </summary>
        /// <param name="siteComplexType">The complex type container.</param>
        /// <param name="site">The site object.</param>
        /// <param name="propertyNamespace">The namespace.</param>
        private void AddProperties(ComplexType siteComplexType, ISPSite site, FormalNamespace propertyNamespace)
        {
            // All seven properties share one namespace and are Read and Create; Id is the only one
            // passed true as the final argument.
            var idProperty = new Property("Id", propertyNamespace.ToString(), new TypeRef(DataType.Guid), AssignableModifiers.Read | AssignableModifiers.Create, new ValueRef(site.Id), true);
            siteComplexType.Members.Add(idProperty);

            var relativePathProperty = new Property("RelativePath", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Read | AssignableModifiers.Create, new ValueRef(site.RelativePath), false);
            siteComplexType.Members.Add(relativePathProperty);

            var relativeURLProperty = new Property("RelativeURL", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Read | AssignableModifiers.Create, new ValueRef(site.RelativeURL), false);
            siteComplexType.Members.Add(relativeURLProperty);

            var rootWebURLProperty = new Property("RootWebURL", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Read | AssignableModifiers.Create, new ValueRef(site.RootWebURL), false);
            siteComplexType.Members.Add(rootWebURLProperty);

            var titleProperty = new Property("Title", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Read | AssignableModifiers.Create, new ValueRef(site.Title), false);
            siteComplexType.Members.Add(titleProperty);

            var urlProperty = new Property("URL", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Read | AssignableModifiers.Create, new ValueRef(site.URL), false);
            siteComplexType.Members.Add(urlProperty);

            var urlTypeProperty = new Property("URLType", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Read | AssignableModifiers.Create, new ValueRef(site.URLType), false);
            siteComplexType.Members.Add(urlTypeProperty);
        }

        /// <summary>
        /// Converts the ComplexType to object.
        /// </summary>
        /// <param name="siteComplexType">The site complex type.</param>
        /// <param name="context">The query context.</param>
        /// <param name="deploymentResult">The deployment result.</param>
        /// <returns>The SharePoint site object.</returns>
        public static ISPSite ToObject(ComplexType siteComplexType, IQueryContext context, DeploymentResult deploymentResult)
        {
            // spSite stays null unless every step below succeeds, so any early exit or an empty
            // member list returns null.
            ISPSite spSite = null;
            // With a deploymentResult given, each failure is recorded in its Message and null is
            // returned; with none, the exception is thrown instead.
            if (siteComplexType == null)
            {
                var nullTypeException = new ArgumentNullException(string.Format(Resources.exception_argument_null, "ComplexType", "siteComplexType"));
                if (deploymentResult != null)
                {
                    deploymentResult.Message = nullTypeException.Message;
                    deploymentResult = new DeploymentResult(DeploymentResultStatus.Failed);
                    return null;
                }
                throw nullTypeException;
            }
            if (siteComplexType.Members == null)
            {
                var nullMembersException = new ArgumentNullException(string.Format(Resources.exception_argument_property_null, "ComplexType", "siteComplexType", "Members"));
                if (deploymentResult != null)
                {
                    deploymentResult.Message = nullMembersException.Message;
                    deploymentResult = new DeploymentResult(DeploymentResultStatus.Failed);
                    return null;
                }
                throw nullMembersException;
            }

            // If it had no members, it shouldn't be serialized, so no need to parse it.
            if (siteComplexType.Members.Any())
            {
                // Each reference is cast to TypeRef, and the first whose base type inherits from
                // the server item base is taken; if there is none, the method returns null without
                // recording a message.
                var serverRef = (TypeRef)siteComplexType.References.Where(x => ((TypeRef)x).BaseType.IsInheritedFrom(Helper.BaseTypes.ServerItemTypeBase.Name, Helper.BaseTypes.ServerItemTypeBase.Namespace)).FirstOrDefault();
                if (serverRef == null)
                    return null;

                var _getOptions = GetItemOptions.Create(serverRef);
                // The query context resolves the server reference into its full complex type,
                // which SPServerRuntimeService.ToObject then converts.
                var server = (ComplexType)context.GetItem(_getOptions).Result;
                if (server == null)
                {
                    var missingServerException = new NullReferenceException(string.Format(Resources.exception_cannot_find_reference_member, "Server", "Site"));
                    if (deploymentResult != null)
                    {
                        deploymentResult.Message = missingServerException.Message;
                        deploymentResult = new DeploymentResult(DeploymentResultStatus.Failed);
                        return null;
                    }
                    throw missingServerException;
                }
                var spServer = SPServerRuntimeService.ToObject(server, context, deploymentResult);
                if (spServer != null)
                {
                    spSite = new SPSite();
                    // The namespace of the first member is used for every lookup below, which
                    // holds because AddProperties writes all site properties under a single
                    // namespace.
                    var propertyNamespace = siteComplexType.Members[0].Namespace;
                    spSite.Server = spServer;
                    // new Guid throws FormatException when the stored Id text is not a valid GUID.
                    spSite.Id = new Guid(siteComplexType.GetMember<Property>("Id", propertyNamespace).GetValue());
                    spSite.Title = siteComplexType.GetMember<Property>("Title", propertyNamespace).GetValue();
                    spSite.RelativePath = siteComplexType.GetMember<Property>("RelativePath", propertyNamespace).GetValue();
                    spSite.RootWebURL = siteComplexType.GetMember<Property>("RootWebURL", propertyNamespace).GetValue();
                    spSite.URL = siteComplexType.GetMember<Property>("URL", propertyNamespace).GetValue();
                    spSite.URLType = siteComplexType.GetMember<Property>("URLType", propertyNamespace).GetValue();
                }
            }
            return spSite;
        }

        /// <summary>
        /// Gets the parent namespace.
        /// </summary>
        /// <param name="site">The site object.</param>
        /// <returns>The formal namespace of that object.</returns>
        private FormalNamespace GetParentNamespace(ISPSite site)
        {
            // Sites on the same server share this namespace, for example every site on one server
            // URL gets the Items root combined with that same URL.
            return new FormalNamespace("urn:SourceCode/SharePoint/Items", site.Server.URL);
        }
    }
}
