/*
 * Exposes SmartObject, service, service instance and related types to a runtime hosting layer.
 * OnInitialize must run first: it sets up the data layer, then fills the root namespace list and
 * the base type dictionary that the other members read. Find, get, definition, deploy and package
 * requests are each passed to the deployment item that Factory creates for the request's namespace
 * or type. Method and property lookups instead fetch the parent type through QueryContext and
 * match the member by name. Cache expiry and annotation calls go straight to the data layer and to
 * the imported member annotations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security.Principal;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Logging.Configuration;
using SourceCode.Runtime.Services.Deployment;
using SourceCode.Runtime.Services.Deployment.DeploymentItems;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// The namespace attributes list the same seven namespaces that PopulateNamespaces puts in
    /// _rootNamespaces. The name-plus-namespace attributes list the seven fixed base type names it
    /// adds to _baseTypes.
    /// </summary>
    [RuntimeServiceExport]
    [HandlesType("urn:SourceCode/SmartObjects/Association")]
    [HandlesType("urn:SourceCode/SmartObjects/SmartObject")]
    [HandlesType("urn:SourceCode/SmartObjects/SmartObjectData")]
    [HandlesType("urn:SourceCode/SmartObjects/ServiceInstance")]
    [HandlesType("urn:SourceCode/SmartObjects/Service")]
    [HandlesType("urn:SourceCode/SmartObjects/SmartObjectDataRow")]
    [HandlesType("urn:SourceCode/SmartObjects/ServiceObject")]
    [HandlesType("SmartObject", "urn:SourceCode/SmartObjects", HandlesTypeFlags.All)]
    [HandlesType("SmartObject Association", "urn:SourceCode/SmartObjects", HandlesTypeFlags.All)]
    [HandlesType("SmartObjectData", "urn:SourceCode/SmartObjects", "SmartObject Data", HandlesTypeFlags.All)]
    [HandlesType("Service Instance", "urn:SourceCode/SmartObjects", HandlesTypeFlags.All)]
    [HandlesType("Service", "urn:SourceCode/SmartObjects")]
    [HandlesType("ServiceObject", "urn:SourceCode/SmartObjects", "Service Object", HandlesTypeFlags.All)]
    [HandlesType("SmartObjectDataRow", "urn:SourceCode/SmartObjects")]
    public class RuntimeService : RuntimeServiceBase, ISupportSearchOptions, ISupportCacheExpiry, ISupportPackaging
    {
        /// <summary>
        /// These display names are applied in PopulateNamespaces; the HandlesType attributes above
        /// repeat the same text as literals, so both places must change together.
        /// </summary>
        internal const string ServiceObjectTypeDisplayName = "Service Object";
        internal const string SmartObjectDataTypeDisplayName = "SmartObject Data";

        /// <summary>
        /// Stays null until OnInitialize calls PopulateNamespaces, and is built only once after
        /// that.
        /// </summary>
        private List<string> _rootNamespaces;
        /// <summary>
        /// Keyed by type name. It is seeded with seven fixed types plus one entry per data-layer
        /// service, and GetServiceInstanceBaseTypeOfService adds entries later on demand.
        /// </summary>
        private Dictionary<string, ComplexType> _baseTypes;
        /// <summary>
        /// Set in OnInitialize only when both marshalling imports are present; otherwise it stays
        /// null unless assigned through Logger.
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// The two marshalling imports are used only to build the logger in OnInitialize.
        /// </summary>
        [Import(typeof(IServerMarshaling))]
        private IServerMarshaling _serverMarshalling;

        [Import(typeof(IServiceMarshalling))]
        private IServiceMarshalling _serviceMarshalling;

        /// <summary>
        /// May be left null by composition; SmartObjectAnnotations substitutes an empty sequence so
        /// the annotation calls never see null.
        /// </summary>
        [MemberAnnotationImportMany(typeof(RuntimeService))]
        private IEnumerable<IMemberAnnotation> _memberAnnotations;

        /// <summary>
        /// Filled by composition or by the data-layer constructor. OnInitialize calls Initialize on
        /// it, so it must be set before then.
        /// </summary>
        [Import(typeof(IDataService))]
        private IDataService _serverLayer;

        public RuntimeService()
        {
        }

        /// <summary>
        /// Supplies the data layer directly rather than through the IDataService import.
        /// </summary>
        public RuntimeService(IDataService dataLayer)
        {
            this._serverLayer = dataLayer;
        }

        public Logger Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        public IDataService ServerLayer
        {
            get { return _serverLayer; }
        }

        public IEnumerable<IMemberAnnotation> SmartObjectAnnotations
        {
            get { return _memberAnnotations ?? Enumerable.Empty<IMemberAnnotation>(); }
        }

        public override IEnumerable<ComplexType> GetBaseTypes()
        {
            // Returns a new list each call, so callers cannot change the dictionary through it. It
            // requires OnInitialize to have run, because _baseTypes is null before that.
            return _baseTypes.Values.ToList();
        }

        /// <summary>
        /// Each collection is built only while it is still null, so a second call keeps the
        /// existing contents and does not re-read the services.
        /// </summary>
        private void PopulateNamespaces()
        {
            // Service baseTypes.
            if (_baseTypes == null)
            {
                _baseTypes = new Dictionary<string, ComplexType>();

                // SmartObject.
                _baseTypes.Add("SmartObject", new ComplexType("SmartObject", "urn:SourceCode/SmartObjects") { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.IsPublic | ComplexTypeFlags.System });
                _baseTypes.Add("SmartObject Association", new ComplexType("SmartObject Association", "urn:SourceCode/SmartObjects") { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.IsPublic | ComplexTypeFlags.System });
                _baseTypes.Add("SmartObjectData", new ComplexType("SmartObjectData", "urn:SourceCode/SmartObjects") { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.IsPublic | ComplexTypeFlags.System, DisplayName = SmartObjectDataTypeDisplayName });
                // Unlike the other fixed types, SmartObjectDataRow here and Service below are not
                // flagged Abstract.
                _baseTypes.Add("SmartObjectDataRow", new ComplexType("SmartObjectDataRow", "urn:SourceCode/SmartObjects") { Flags = ComplexTypeFlags.IsPublic | ComplexTypeFlags.System });
                _baseTypes.Add("ServiceObject", new ComplexType("ServiceObject", "urn:SourceCode/SmartObjects") { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.IsPublic | ComplexTypeFlags.System, DisplayName = ServiceObjectTypeDisplayName });

                // Service Instance.
                _baseTypes.Add("Service Instance", new ComplexType("Service Instance", "urn:SourceCode/SmartObjects") { Flags = ComplexTypeFlags.Abstract | ComplexTypeFlags.IsPublic | ComplexTypeFlags.System });

                // Service.
                _baseTypes.Add("Service", new ComplexType("Service", "urn:SourceCode/SmartObjects") { Flags = ComplexTypeFlags.IsPublic | ComplexTypeFlags.System });

                // First level services.
                foreach (var serviceType in this.ServerLayer.GetServices())
                {
                    // Each data-layer service becomes a type in the
                    // urn:SourceCode/SmartObjects/Service namespace, derived from Service Instance
                    // and carrying the service's display name. For example, a service named X
                    // yields type X with base type Service Instance.
                    var complexBaseType = new ComplexType(serviceType.Name, "urn:SourceCode/SmartObjects/Service", new TypeRef("Service Instance", "urn:SourceCode/SmartObjects")) { Flags = ComplexTypeFlags.IsLocal | ComplexTypeFlags.IsPublic | ComplexTypeFlags.System, DisplayName = serviceType.DisplayName };
                    var serviceComplexType = complexBaseType as ComplexType;
                    if (serviceComplexType != null)
                    {
                        // The flag set above never includes Abstract, so this clear has no
                        // effect on the value built here.
                        serviceComplexType.Flags &= ~ComplexTypeFlags.Abstract;

                        // If two services share a name, the first one is kept. A service whose
                        // name equals a fixed key, such as "Service", is skipped as well.
                        if (!_baseTypes.ContainsKey(serviceType.Name))
                        {
                            _baseTypes.Add(serviceType.Name, serviceComplexType);
                        }
                    }
                }
            }

            if (_rootNamespaces == null)
            {
                _rootNamespaces = new List<string>();

                // Smart(Object).
                _rootNamespaces.Add("urn:SourceCode/SmartObjects/Association");
                _rootNamespaces.Add("urn:SourceCode/SmartObjects/SmartObject");
                _rootNamespaces.Add("urn:SourceCode/SmartObjects/SmartObjectData");

                // Service.
                _rootNamespaces.Add("urn:SourceCode/SmartObjects/ServiceInstance");
                _rootNamespaces.Add("urn:SourceCode/SmartObjects/Service");
                _rootNamespaces.Add("urn:SourceCode/SmartObjects/SmartObjectDataRow");
                _rootNamespaces.Add("urn:SourceCode/SmartObjects/ServiceObject");
            }
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, and returns null before
        /// initialization.
        /// </summary>
        public List<string> GetRootNamespaces()
        {
            return this._rootNamespaces;
        }

        /// <summary>
        /// Forces System on or off on every deploy, so a type's system flag comes only from the
        /// model's IDeployOptions; a missing option or DeployAsSystem false clears it even if it
        /// was set before.
        /// </summary>
        public override void Deploy(IDeploymentContext context)
        {
            // The cast requires the context item to be a ComplexType; any other item throws
            // InvalidCastException.
            var itemToDeploy = (ComplexType)context.Item;
            var rootDeploy = itemToDeploy.Model.GetService<IDeployOptions>();
            if (rootDeploy != null && rootDeploy.DeployAsSystem)
            {
                itemToDeploy.Flags |= ComplexTypeFlags.System;
            }
            else
            {
                itemToDeploy.Flags &= ~ComplexTypeFlags.System;
            }

            // Impersonating the zero token runs the definition read and the deployment under the
            // process's own identity, not the caller's, until the block ends.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            using (Stream sr = itemToDeploy.Definition.OpenRead())
            {
                // Rewinds the stream so the deployment item reads the definition from its first
                // byte.
                sr.Seek(0, SeekOrigin.Begin);
                var deploymentItem = Factory.CreateDeploymentItem(this, FormalNamespace.Parse(itemToDeploy.Namespace));

                // Whatever the namespace's deployment item returns becomes the deployment result.
                context.Result = deploymentItem.DeployItem(QueryContext, sr, itemToDeploy);
            }
        }

        public override FindItemsResult FindItems(QueryItemOptions options)
        {
            // Only two selection modes produce results. Every other mode, and any item type
            // besides method, property or type under MatchingCurrentItem, ends in an empty result.
            switch (options.SelectionMode)
            {
                case QueryItemSelectionMode.ItemsUsingCurrentItem:

                    // The Find helpers are iterators, so no deployment item is created or queried
                    // until the result is enumerated.
                    return new FindItemsResult(FindItemsUsingCurrentItem(options));

                case QueryItemSelectionMode.MatchingCurrentItem:

                    var itemType = options.Item.ItemType;

                    switch (itemType)
                    {
                        case ItemTypes.MethodReference:
                            return new FindItemsResult(FindMethods(options));

                        case ItemTypes.PropertyReference:
                            return new FindItemsResult(FindProperties(options));

                        case ItemTypes.TypeReference:
                            return new FindItemsResult(FindComplexTypes(options));
                    }

                    break;
            }

            return new FindItemsResult(Enumerable.Empty<TypedItemRefBase>());
        }

        public override GetItemResult GetItem(GetItemOptions options)
        {
            // Unsupported item types give null here, whereas FindItems gives an empty result.
            switch (options.Item.ItemType)
            {
                case ItemTypes.PropertyReference:

                    return GetProperty(options);

                case ItemTypes.MethodReference:

                    return GetMethod(options);

                case ItemTypes.TypeReference:

                    return GetComplexType(options);

                default:
                    return null;
            }
        }

        public override Stream GetItemDefinition(MemberRefBase memberRef)
        {
            // Only type references have a definition stream; method and property references get
            // null.
            if (memberRef.ItemType == ItemTypes.TypeReference)
            {
                var typeRef = (TypeRef)memberRef;
                var ns = FormalNamespace.Parse(typeRef.Namespace);
                var ds = Factory.CreateDeploymentItem(this, ns);
                return ds.GetItemDefinition(typeRef);
            }
            else
            {
                return null;
            }
        }

        public override ItemVersions GetItemVersions(MemberRefBase memberRef)
        {
            return base.GetItemVersions(memberRef);
        }

        protected override void OnInitialize()
        {
            // Both marshalling services are needed to build the logger; if either is missing, no
            // logger is created and initialization goes on.
            if (_serverMarshalling != null && _serviceMarshalling != null)
            {
                _logger = new Logger(_serverMarshalling, _serviceMarshalling);
            }

            // Must come before PopulateNamespaces, which reads GetServices from this data layer.
            this._serverLayer.Initialize();

            PopulateNamespaces();

            // The base initialization runs only after the namespaces and base types exist.
            base.OnInitialize();
        }

        private IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options)
        {
            var typeRef = (TypeRef)options.Item;
            var deploymentItems = Factory.CreateDeploymentItems(this, typeRef);
            foreach (var deploymentItem in deploymentItems)
            {
                // Yields the matches from every deployment item for the type, one item after
                // another.
                var refs = deploymentItem.Find(typeRef);
                foreach (var memberRef in refs)
                {
                    yield return memberRef;
                }
            }
        }

        private IEnumerable<TypedItemRefBase> FindMethods(QueryItemOptions options)
        {
            var methodRef = (MethodRef)options.Item;
            // Deployment items are chosen from the method's parent type, but each one receives the
            // full query options.
            var typeRef = methodRef.FindParentTargetOfType<TypeRef>();

            var deploymentItems = Factory.CreateDeploymentItems(this, typeRef);
            foreach (var deploymentItem in deploymentItems)
            {
                var memberRefs = deploymentItem.FindMethods(options);
                foreach (var memberRef in memberRefs)
                {
                    yield return memberRef;
                }
            }
        }

        private IEnumerable<TypedItemRefBase> FindProperties(QueryItemOptions options)
        {
            var propertyRef = (PropertyRef)options.Item;
            var typeRef = propertyRef.FindParentTargetOfType<TypeRef>();

            var value = propertyRef.Value.GetValueRefFromReference();
            // itemValue is null when the property has no value reference or the reference holds no
            // value. Null also fails the Guid test below.
            var itemValue = value != null && value.Value != null ? value.Value : null;

            var deploymentItems = Factory.CreateDeploymentItems(this, typeRef);
            foreach (var deploymentItem in deploymentItems)
            {
                // A property named Guid (in any case) whose value is a Guid takes a direct-lookup
                // path instead of a search.
                if (string.Compare(propertyRef.Name, "Guid", true) == 0 && itemValue is Guid)
                {
                    // GUID is a key property for SmartObjects, therefore also serviceInstances.
                    PropertyRef guidPropertyRef = null;

                    // Service instance items also receive the parent type to resolve the GUID;
                    // other items resolve it from the GUID alone.
                    if (deploymentItem is ServiceInstanceDeploymentItem)
                    {
                        guidPropertyRef = deploymentItem.GetPropertyRef((Guid)itemValue, typeRef);
                    }
                    else
                    {
                        guidPropertyRef = deploymentItem.GetPropertyRef((Guid)itemValue);
                    }

                    // Whether or not a reference is found, the loop stops here. Only the first
                    // deployment item is ever consulted for a GUID lookup: with three items, a
                    // miss on the first yields nothing.
                    if (guidPropertyRef != null)
                    {
                        yield return guidPropertyRef;
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    var memberRefs = deploymentItem.FindProperties(options);
                    foreach (var memberRef in memberRefs)
                    {
                        yield return memberRef;
                    }
                }
            }
        }

        private IEnumerable<TypedItemRefBase> FindItemsUsingCurrentItem(QueryItemOptions options)
        {
            var typeRef = (TypeRef)options.Item;
            // Only types derived from Service Instance are searched; any other type yields an
            // empty sequence.
            if (typeRef.IsInheritedFrom("Service Instance", "urn:SourceCode/SmartObjects"))
            {
                var deploymentItems = Factory.CreateDeploymentItems(this, typeRef);
                foreach (var deploymentItem in deploymentItems)
                {
                    var memberRefs = deploymentItem.FindUsingCurrentItem(typeRef);
                    foreach (var memberRef in memberRefs)
                    {
                        yield return memberRef;
                    }
                }
            }
        }

        private GetItemResult GetComplexType(GetItemOptions options)
        {
            var typeRef = (TypeRef)options.Item;
            var ns = FormalNamespace.Parse(typeRef.Namespace);
            // The namespace alone selects the deployment item that resolves the type.
            var ds = Factory.CreateDeploymentItem(this, ns);

            return new GetItemResult(ds.GetItem(options));
        }

        private GetItemResult GetMethod(GetItemOptions options)
        {
            var methodRef = (MethodRef)options.Item;
            var parent = methodRef.FindParentTargetOfType<TypeRef>();
            // Loads the parent type with its methods through QueryContext, then picks the member
            // locally.
            var getItemResult = QueryContext
                .GetItem(GetItemOptions.CreateInclude(parent, GetOptionFlags.Methods))
                .Result as ComplexType;

            if (getItemResult == null)
            {
                // When the parent type cannot be loaded, an empty result is returned rather than
                // null.
                return new GetItemResult();
            }
            else
            {
                // Matches by name ignoring case and takes the first match, so overloads beyond the
                // first are never returned. No match gives a result holding null.
                var method = getItemResult
                    .Members
                    .Where(m => m is Method && string.Compare(m.Name, methodRef.Name, true) == 0)
                    .Select(m => m as Method)
                    .FirstOrDefault();

                return new GetItemResult(method);
            }
        }

        private GetItemResult GetProperty(GetItemOptions options)
        {
            var propertyRef = (PropertyRef)options.Item;
            var propertyParent = propertyRef.FindParentTargetOfType<TypeRef>();
            var getItemResult = QueryContext
                .GetItem(GetItemOptions.CreateInclude(propertyParent, GetOptionFlags.Properties))
                .Result as ComplexType;

            if (getItemResult == null)
            {
                return new GetItemResult();
            }

            // A return type of Object in urn:SourceCode/ComponentModel counts as unknown, and then
            // only the name is matched. Otherwise the return type's namespace must match too,
            // though its type name is not compared. For example, a reference Name with return type
            // Text in urn:X matches a property name of type Number in urn:X.
            bool propertyReturnTypeIsUnknown = string.Equals(propertyRef.ReturnType.Name, "Object", StringComparison.OrdinalIgnoreCase) && string.Equals(propertyRef.ReturnType.Namespace, "urn:SourceCode/ComponentModel", StringComparison.OrdinalIgnoreCase);

            var property = getItemResult
                .Members
                .OfType<Property>()
                .Where(p => string.Equals(p.Name, propertyRef.Name, StringComparison.OrdinalIgnoreCase) && (propertyReturnTypeIsUnknown || string.Equals(p.ReturnType.Namespace, propertyRef.ReturnType.Namespace, StringComparison.OrdinalIgnoreCase)))
                .Select(p => p)
                .FirstOrDefault();

            return new GetItemResult(property);
        }

        internal TypeRef GetBaseTypeService(Service service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            // Throws KeyNotFoundException if the service's name is not a key. Unlike
            // GetServiceInstanceBaseTypeOfService, it never searches for the service.
            return (TypeRef)_baseTypes[service.Name];
        }

        internal ComplexType GetServiceInstanceBaseTypeOfService(string serviceName)
        {
            // Known names are answered from the dictionary. Unknown ones trigger a FindItems
            // search for a type of that name in the Service namespace, taking its first hit.
            if (_baseTypes.ContainsKey(serviceName))
            {
                return _baseTypes[serviceName];
            }
            else
            {
                var refItem = this.FindItems(QueryItemOptions.CreateInclude(new TypeRef(serviceName, "urn:SourceCode/SmartObjects/Service"), QueryItemOptionFlags.None)).Result.FirstOrDefault();

                if (refItem == null)
                {
                    // A name that the search cannot resolve ends in InvalidOperationException
                    // instead of a null return.
                    throw new InvalidOperationException(string.Format(Resources.ServiceTypeNotFoundException, serviceName));
                }

                // Built with the same base type and flags as the services added in
                // PopulateNamespaces, but with no DisplayName.
                var typedItem = new ComplexType(refItem.Name, "urn:SourceCode/SmartObjects/Service", new TypeRef("Service Instance", "urn:SourceCode/SmartObjects"))
                {
                    Flags = ComplexTypeFlags.IsLocal | ComplexTypeFlags.IsPublic | ComplexTypeFlags.System
                };

                // Keyed by the found item's name, not by serviceName. If that name differs from
                // serviceName and is already a key, Add throws ArgumentException.
                _baseTypes.Add(refItem.Name, typedItem);

                return _baseTypes[refItem.Name];
            }
        }

        public DeploymentResults DeployingSmartObjectAnnotations(MemberItemBase memberItemBase)
        {
            // With no imported annotations, this and the two calls below work on an empty
            // sequence.
            return SmartObjectAnnotations.Deploying(memberItemBase, this.QueryContext);
        }

        public DeploymentResults DeployedSmartObjectAnnotations(MemberItemBase memberItemBase)
        {
            return SmartObjectAnnotations.Deployed(memberItemBase, this.QueryContext);
        }

        public void AnnotateSmartObjectAnnotations(MemberItemBase smartObjectComplexType, GetItemOptions getItemOptions)
        {
            SmartObjectAnnotations.Annotate(smartObjectComplexType, this.QueryContext, getItemOptions);
        }

        /// <summary>
        /// None is always returned, whatever the query.
        /// </summary>
        public SearchOptions SearchOptions
        {
            // This property always returns None.
            get { return SearchOptions.None; }
        }

        public void ExpireAll()
        {
            // The whole cache lives in the data layer; this service keeps no cache of its own to
            // clear.
            this._serverLayer.ExpireAllCache();
        }

        public void ExpireItem(ITypedItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Only SmartObject-derived items with a non-empty name expire anything. Other items,
            // and nameless ones, are ignored without error.
            if (item.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"))
            {
                if (!string.IsNullOrEmpty(item.Name))
                {
                    this._serverLayer.ExpireCacheForSmartObjectName(item.Name);
                }
            }
        }

        public void Package(IPackageContext context)
        {
            var packageItem = context.Options.Item;
            var ns = FormalNamespace.Parse(packageItem.Namespace);
            // Packaging, like definition lookup and deployment, is handed to the deployment item
            // chosen by the item's namespace.
            var deploymentItem = Factory.CreateDeploymentItem(this, ns);
            deploymentItem.Package(context);
        }
    }
}
