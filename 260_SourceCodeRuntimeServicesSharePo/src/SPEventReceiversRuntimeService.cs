/*
 * Exposes SharePoint list event receivers as typed items and deploys them back to SharePoint.
 * FindTypeReferences and GetComplexType unpack the requested type reference with
 * Helper.ExtractObjects, check it against the SharePoint items namespace, then ask SPDataService
 * for the receivers of one list. ToTypeRef and ToComplexType name each receiver inside a server,
 * site and list namespace chain. Deploy reverses the mapping: ToObject finds the parent list
 * through the query context, and SetEventReceiverValues reads back the properties that
 * AddProperties writes. For this reason the property names and their shared namespace must stay
 * the same on both sides.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.Runtime.Services.SharePoint.Objects;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.Text.RegularExpressions;
using IDeploymentContext = SourceCode.ComponentModel.Services.IDeploymentContext;

namespace SourceCode.Runtime.Services.SharePoint
{
    using System.ComponentModel.Composition;

    /// <summary>
    /// The type name and namespaces declared here are checked again inside FindTypeReferences and
    /// GetComplexType, so a change to one must be matched in the other.
    /// </summary>
    [RuntimeServiceExport]
    [HandlesType("EventReceiver", "urn:SourceCode/SharePoint", HandlesTypeFlags.Type | HandlesTypeFlags.Source | HandlesTypeFlags.References | HandlesTypeFlags.TypeSpecification)]
    [HandlesType("urn:SourceCode/SharePoint/Items")]
    public class SPEventReceiversRuntimeService : SharePointRuntimeService
    {
        #region Imports and ctors

        /// <summary>
        /// Filled by composition when the parameterless constructor is used; the other constructor
        /// assigns it directly. Every lookup, cache clear and registration in this class goes
        /// through this field.
        /// </summary>
        [Import(typeof(ISPDataService))]
        internal ISPDataService SPDataService;

        /// <summary>
        /// Leaves SPDataService to the Import, so the service can only be used after composition
        /// has run.
        /// </summary>
        public SPEventReceiversRuntimeService()
            : base()
        {
        }

        /// <summary>
        /// The base constructor receives the arguments before these checks run. sessionName is not
        /// validated, and the three null checks throw ArgumentException rather than
        /// ArgumentNullException.
        /// </summary>
        public SPEventReceiversRuntimeService(ISPDataService spDataService, IQueryContext queryContext, ILogger logger, string sessionName) :
            base(spDataService, queryContext, logger, sessionName)
        {
            if (spDataService == null)
            {
                throw new ArgumentException("spDataService");
            }
            if (queryContext == null)
            {
                throw new ArgumentException("queryContext");
            }
            if (logger == null)
            {
                throw new ArgumentException("logger");
            }
            // Methods in this class read this field rather than anything kept by the base, so the
            // explicit assignment is required.
            SPDataService = spDataService;
        }

        #endregion

        #region Find Item Type References
        /// <summary>
        /// Lists one TypeRef for each event receiver on a single list. An empty list is returned
        /// when the request is outside the SharePoint items namespace, names a different base type,
        /// or lacks the list title, site URL or server URL.
        /// </summary>
        public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            var refItem = (TypeRef)options.Item;
            // Wildcard.Create treats the requested value as the pattern and the fixed string as
            // the input. Because of that, a request for "*" or "event*" still matches
            // "EventReceiver": matching ignores case, but Anchored requires the whole string to
            // match.
            using (Wildcard.OpenContext(WildcardOptions.IgnoreCase | WildcardOptions.Compiled | WildcardOptions.Singleline | WildcardOptions.CultureInvariant | WildcardOptions.Anchored))
            {
                var objects = Helper.ExtractObjects(refItem, out var baseType);
                string rootNamespace = objects["RootNamespace"];

                // Both flags start as true, so a request without a base type is filtered only by
                // its root namespace.
                var refName = true;
                var refNamespace = true;

                if (baseType != null)
                {
                    refName = Wildcard.Create(baseType.Name).IsMatch("EventReceiver");
                    refNamespace = Wildcard.Create(baseType.Namespace).IsMatch("urn:SourceCode/SharePoint");
                }

                if (!Wildcard.Create(rootNamespace).IsMatch("urn:SourceCode/SharePoint/Items") || !refNamespace || !refName)
                {
                    return new List<TypeRef>();
                }

                string listTitle = objects["ListTitle"];
                string targetName = objects["TargetName"];
                string siteUrl = objects["SiteURL"];
                string serverUrl = objects["ServerURL"];

                // targetName is not checked here, unlike in GetComplexType; it is passed on as it
                // stands, even when null or empty.
                if (string.IsNullOrEmpty(listTitle) || string.IsNullOrEmpty(siteUrl) || string.IsNullOrEmpty(serverUrl))
                {
                    return new List<TypedItemRefBase>();
                }

                var allEvents = SPDataService.GetEventReceivers(targetName, listTitle, serverUrl, siteUrl);
                var finalResult = new List<TypeRef>();

                // Each receiver goes through ToTypeRef, so every returned reference lives in that
                // receiver's list namespace.
                allEvents.ToList().ForEach(filteredEvent => finalResult.Add(ToTypeRef(filteredEvent)));

                return finalResult;
            }
        }

        #endregion

        #region Find Item

        /// <summary>
        /// Builds the lightweight reference used in search results. Its name and namespace must
        /// match those that ToComplexType produces for the same receiver, and both use
        /// GetParentNamespace.
        /// </summary>
        public TypeRef ToTypeRef(ISPEventReceiver eventReceiver)
        {
            if (eventReceiver == null)
            {
                throw new ArgumentNullException("eventReceiver");
            }

            FormalNamespace parentNamespace = this.GetParentNamespace(eventReceiver);
            return new TypeRef(eventReceiver.Name, parentNamespace.ToString(), Helper.BaseTypes.EventReceiverItemTypeBase);
        }

        #endregion

        #region GetComplexType

        /// <summary>
        /// Gets the event receiver complex type described by the options.
        /// </summary>
        /// <param name="options">Parameter is not allowed to be null.</param>
        /// <returns>GetItemResult.</returns>
        public override GetItemResult GetComplexType(GetItemOptions options)
        {
            // The root namespace is compared exactly here, ignoring case, where FindTypeReferences
            // matches wildcards. The base type is tested with IsInheritedFrom, so subtypes of
            // EventReceiver are accepted.
            if (options == null)
                throw new ArgumentNullException("options");

            var objects = Helper.ExtractObjects((TypeRef)options.Item, out var baseType);
            string rootNamespace = objects["RootNamespace"];

            var typeNameIsEventReceiver = true;

            if (baseType != null)
            {
                typeNameIsEventReceiver = baseType.IsInheritedFrom("EventReceiver", "urn:SourceCode/SharePoint");
            }

            if (!rootNamespace.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase) ||
                (baseType != null && !typeNameIsEventReceiver))
            {
                return new GetItemResult();
            }

            string targetName = objects["TargetName"];
            string listTitle = objects["ListTitle"];
            string siteUrl = objects["SiteURL"];
            string serverUrl = objects["ServerURL"];

            // All four parts are required because a single receiver is fetched by its target name.
            // A missing part yields an empty result instead of an exception.
            if (string.IsNullOrEmpty(listTitle) || string.IsNullOrEmpty(siteUrl) || string.IsNullOrEmpty(serverUrl) ||
                string.IsNullOrEmpty(targetName))
            {
                return new GetItemResult();
            }

            var spEventReceiver = this.SPDataService.GetEventReceiver(targetName, listTitle, serverUrl, siteUrl);

            // An unknown receiver also yields an empty GetItemResult, so callers cannot tell "not
            // found" apart from "not applicable".
            return spEventReceiver != null ? new GetItemResult(this.ToComplexType(spEventReceiver, options)) : new GetItemResult();
        }

        /// <summary>
        /// Name, namespace, display name and the External flag are always set. Members are added
        /// only when GetMembers is requested, and references only when GetRefs is requested.
        /// </summary>
        public ComplexType ToComplexType(ISPEventReceiver eventReceiver, GetItemOptions options)
        {
            if (eventReceiver == null)
            {
                throw new ArgumentNullException("eventReceiver");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            FormalNamespace parentNamespace = this.GetParentNamespace(eventReceiver);
            ComplexType eventReceiverComplexType = new ComplexType(eventReceiver.Name, parentNamespace.ToString(), Helper.BaseTypes.EventReceiverItemTypeBase);

            if (options.Contains(GetOptionFlags.GetMembers))
            {
                FormalNamespace propertyNamespace = Helper.GetPropertyNamespace(options);
                this.AddProperties(eventReceiverComplexType, eventReceiver, propertyNamespace);
            }

            if (options.Contains(GetOptionFlags.GetRefs))
            {
                // The reference namespaces stop at site level, one level above GetParentNamespace.
                // The list therefore appears as an item named by its title inside the site
                // namespace, while the receiver itself sits one level deeper, under that title.
                string serverUrl = eventReceiver.List.Site.Server.URL;
                string site = eventReceiver.List.Site.RelativePath;
                string list = eventReceiver.List.Title;
                FormalNamespace serverNamespace = new FormalNamespace("urn:SourceCode/SharePoint/Items", serverUrl);
                FormalNamespace siteNamespace = new FormalNamespace(serverNamespace.ToString(), site);
                string listPropsNs = siteNamespace.ToString();

                // ToObject looks for this list reference by its base type during deployment.
                // Without it, ToObject returns null and the receiver cannot be rebuilt.
                TypeRef listRef = new TypeRef(list, listPropsNs, Helper.BaseTypes.ListItemTypeBase);
                eventReceiverComplexType.References.Add(listRef);

                TypeRef serverRef = new TypeRef(serverUrl, "urn:SourceCode/SharePoint/Items", Helper.BaseTypes.ServerItemTypeBase);
                eventReceiverComplexType.References.Add(serverRef);

                TypeRef listSiteRef = new TypeRef(site, serverNamespace.ToString(), Helper.BaseTypes.SiteItemTypeBase);
                eventReceiverComplexType.References.Add(listSiteRef);

                // The numeric EventType is turned into the same name that GetEventReceiverName
                // produces. Workflow event settings on this list are then matched by that name.
                string eventReceiverName = GetEventReceiverName(eventReceiver.EventType);
                IEnumerable<ISPWorkflowEventSetting> settings = this.SPDataService.GetWorkflowEventSettings(serverUrl, site, list, "*", eventReceiverName);
                foreach (ISPWorkflowEventSetting setting in settings)
                {
                    // Each setting is referenced in the namespace that
                    // WorkflowEventSettingsRuntimeService builds from server, site, list and the
                    // setting's workflow name, so the reference points where that service
                    // publishes it.
                    FormalNamespace workflowEventSettingNamespace =
                        WorkflowEventSettingsRuntimeService.GetParentNamespace(serverUrl, site, list,
                            setting.WorkflowSetting.WorkflowName);
                    TypeRef workflowEventSettingRef = new TypeRef(setting.Name, workflowEventSettingNamespace.ToString(), Helper.BaseTypes.WorkflowEventSettingItemTypeBase);
                    eventReceiverComplexType.References.Add(workflowEventSettingRef);
                }

                // add the environment field reference if it exists in the context
                var envFieldWebServiceUrlRef = new TypeRef(
                    "Web Service URL",
                    "urn:SourceCode/EnvironmentSettings/Fields",
                    new TypeRef("Web Service URL", "urn:SourceCode/EnvironmentSettings"));

                // The environment field is looked up through the query context, and only the first
                // match is added. When no field exists, the type simply carries no such reference.
                var getOptions =
                    QueryItemOptions.Create(envFieldWebServiceUrlRef);

                var environmenFieldRef = 
                    this.QueryContext.FindItems(getOptions).Result.Cast<TypeRef>()
                    .FirstOrDefault();

                if (environmenFieldRef != null)
                {
                    eventReceiverComplexType.References.Add(environmenFieldRef);
                }
            }

            eventReceiverComplexType.DisplayName = eventReceiver.Name;
            eventReceiverComplexType.Flags |= ComplexTypeFlags.External;
            return eventReceiverComplexType;
        }

        /// <summary>
        /// Writes seven readable properties, all in the same namespace. Only EventReceiverURL is
        /// optional. SetEventReceiverValues reads back six of them by these exact names, taking the
        /// namespace from the first member added, so renaming or reordering here breaks deployment.
        /// </summary>
        private void AddProperties(ComplexType eventReceiverComplexType, ISPEventReceiver eventReceiver, FormalNamespace propertyNamespace)
        {
            Property idProperty = new Property("Id", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Readable, new ValueRef(eventReceiver.Id), true);
            eventReceiverComplexType.Members.Add(idProperty);

            Property urlProperty = new Property("EventReceiverURL", propertyNamespace.ToString(), new TypeRef(DataType.LongText), (AssignableModifiers.Optional | AssignableModifiers.Readable), new ValueRef(eventReceiver.EventReceiverURL));
            eventReceiverComplexType.Members.Add(urlProperty);

            Property hostIdProperty = new Property("HostId", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Readable, new ValueRef(eventReceiver.HostId));
            eventReceiverComplexType.Members.Add(hostIdProperty);

            Property sequenceNumberProperty = new Property("SequenceNumber", propertyNamespace.ToString(), new TypeRef(DataType.Number), AssignableModifiers.Readable, new ValueRef(eventReceiver.SequenceNumber));
            eventReceiverComplexType.Members.Add(sequenceNumberProperty);

            Property synchronizationProperty = new Property("Synchronization", propertyNamespace.ToString(), new TypeRef(DataType.LongText), AssignableModifiers.Readable, new ValueRef(eventReceiver.Synchronization));
            eventReceiverComplexType.Members.Add(synchronizationProperty);

            Property eventTypeProperty = new Property("EventType", propertyNamespace.ToString(), new TypeRef(DataType.Number), AssignableModifiers.Readable, new ValueRef(eventReceiver.EventType));
            eventReceiverComplexType.Members.Add(eventTypeProperty);

            Property siteIdProperty = new Property("SiteId", propertyNamespace.ToString(), new TypeRef(DataType.Text), AssignableModifiers.Readable, new ValueRef(eventReceiver.SiteId));
            eventReceiverComplexType.Members.Add(siteIdProperty);
        }

        #endregion
        #region Deploy

        /// <summary>
        /// Cached data-service results are dropped before ToObject reads the list and environment
        /// field for this deployment.
        /// </summary>
        public override void Deploy(IDeploymentContext context)
        {
            SPDataService.ClearCache();

            var eventReceiverComplexType = (ComplexType)context.Item;                       

            try
            {
                ISPEventReceiver eventReceiverObject = ToObject(eventReceiverComplexType, this.QueryContext, context);

                // Registration happens only after a full conversion; any exception from ToObject
                // or from registration skips the Success result.
                SPDataService.RegisterSharePointListEventReceiver(eventReceiverObject);
                context.Result = new DeploymentResult(DeploymentResultStatus.Success);
            }
            catch (SmartObjectException ex)
            {
                // A SmartObjectException that Helper can turn into a message is logged and
                // reported as an Error result. One with no message is rethrown unchanged. Any
                // other exception becomes an Error result without logging.
                string message = Helper.HandleSmartObjectException(ex);
                if (!string.IsNullOrEmpty(message))
                {
                    _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", message);
                    context.Result = new DeploymentResult(DeploymentResultStatus.Error, message, ex);
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                context.Result = new DeploymentResult(DeploymentResultStatus.Error, ex.Message, ex);
            }

        }

        /// <summary>
        /// Rebuilds an event receiver from its complex type. When the type or its Members is null,
        /// the error is thrown if deploymentContext has no Result yet; otherwise that Result is
        /// replaced with an Error and null is returned. An empty member collection returns null
        /// with no error.
        /// </summary>
        public static ISPEventReceiver ToObject(ComplexType eventReceiverComplexType, IQueryContext context, IDeploymentContext deploymentContext)
        {
            ISPEventReceiver eventReceiverResult = null;

            if (eventReceiverComplexType == null)
            {
                var exception = new ArgumentNullException(string.Format(Resources.exception_argument_null, @"ComplexType", "eventReceiverComplexType"));

                if (deploymentContext.Result == null)
                {
                    throw exception;
                }
                else
                {
                    deploymentContext.Result = new DeploymentResult(DeploymentResultStatus.Error) { Message = exception.Message };
                    return null;
                }
            }

            if (eventReceiverComplexType.Members == null)
            {
                var exception = new ArgumentNullException(string.Format(Resources.exception_argument_property_null, "ComplexType", @"eventReceiverComplexType", "Members"));

                if (deploymentContext.Result == null)
                {
                    throw exception;
                }
                else
                {
                    deploymentContext.Result = new DeploymentResult(DeploymentResultStatus.Error) { Message = exception.Message };
                    return null;
                }
            }

            if (eventReceiverComplexType.Members.Any())
            {
                // The parent list is found by base type among the references, and the first match
                // wins.
                TypeRef listTypeRef = (TypeRef)eventReceiverComplexType.References.FirstOrDefault(x =>
                    (((TypeRef)x).BaseType.IsInheritedFrom(Helper.BaseTypes.ListItemTypeBase.Name, Helper.BaseTypes.ListItemTypeBase.Namespace)));

                // this should never happen because the eventReceiver is dependent of a list parent, 
                // if this happens it means the model needs to be fixed
                if (listTypeRef == null)
                {
                    return null;
                }

                GetItemOptions getOptionsList = GetItemOptions.Create(listTypeRef);

                // The list's full complex type is loaded through the query context and converted
                // by SPListServiceRuntimeService.ToObject, which receives the current deployment
                // result.
                ComplexType listComplexType = (ComplexType)context.GetItem(getOptionsList).Result;

                if (listComplexType == null)
                {
                    var exception = new NullReferenceException(string.Format(Resources.exception_cannot_find_reference_member, "List", "EventReceiver"));

                    if (deploymentContext.Result == null)
                    {
                        throw exception;
                    }
                    else
                    {
                        deploymentContext.Result = new DeploymentResult(DeploymentResultStatus.Error) { Message = exception.Message };
                        return null;
                    }
                }

                ISPList list = SPListServiceRuntimeService.ToObject(listComplexType, context, deploymentContext.Result);

                // List should always be not null. Because the eventReceiver model get all it's info and sets it as dependency to the List (parent)
                if (list == null)
                {
                    return null;
                }

                // Only reached when members exist, a list reference exists, and both list lookups
                // succeeded.
                eventReceiverResult = SetEventReceiverValues(eventReceiverComplexType, list, context);
            }

            return eventReceiverResult;
        }

        /// <summary>
        /// Copies values from the complex type onto a new SPEventReceiver. Id, HostId and SiteId
        /// must parse as Guids, and SequenceNumber and EventType must parse as shorts (-32768 to
        /// 32767). Parse failures propagate, and Deploy reports them through its general catch as
        /// an Error result.
        /// </summary>
        private static ISPEventReceiver SetEventReceiverValues(ComplexType eventReceiverComplexType, ISPList list, IQueryContext queryContext)
        {
            if (eventReceiverComplexType == null)
            {
                throw new ArgumentNullException("eventReceiverComplexType");
            }
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            // Assumes every property shares the first member's namespace, which holds for types
            // built by AddProperties.
            var propertyNamespace = eventReceiverComplexType.Members[0].Namespace;

            var eventReceiver = new SPEventReceiver
            {
                List = list,
                Name = eventReceiverComplexType.Name,
                Id = new Guid(eventReceiverComplexType.GetMember<Property>("Id", propertyNamespace).GetValue()),
            };

            // search for Web Service URL environment field to get the Event Reciever URL
            string webServiceUrl = string.Empty;
            ComplexType listGuidEnvField;
            // The field returned directly is preferred. The one returned through the out parameter
            // is used only when the first is null.
            ComplexType environmentFieldComplexType = Helper.SearchForEnvironmentField(queryContext, "Web Service URL", out listGuidEnvField);

            if (environmentFieldComplexType != null)
            {
                webServiceUrl = environmentFieldComplexType.GetMember<Property>("FieldValue").GetValue();
            } 
            else if (listGuidEnvField != null)
            {
                webServiceUrl = listGuidEnvField.GetMember<Property>("FieldValue").GetValue();
            }

            // A missing or empty value stops deployment with a plain Exception, which Deploy turns
            // into an Error result.
            if (string.IsNullOrEmpty(webServiceUrl))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.warning_unable_to_find_environmentField, "Web Service URL"));
            }

            // new Uri throws when the configured value is not an absolute URI.
            Uri webServiceBaseUri = new Uri(webServiceUrl);
            Uri eventReceiverRelativePath = new Uri("/SP15EventService/RemoteEventService.svc", UriKind.Relative);
            // The relative path begins with a slash, so it replaces any path in the web service
            // URL. Only the scheme, host and port of the configured value survive; a base that
            // ends in a folder still resolves straight to
            // /SP15EventService/RemoteEventService.svc.
            Uri eventReceiverFullPath = new Uri(webServiceBaseUri, eventReceiverRelativePath);

            // The URL stored on the complex type is ignored; the endpoint is always recomputed
            // from the environment field.
            eventReceiver.EventReceiverURL = eventReceiverFullPath.AbsoluteUri;
            eventReceiver.HostId = new Guid(eventReceiverComplexType.GetMember<Property>("HostId", propertyNamespace).GetValue());
            eventReceiver.SequenceNumber = short.Parse(eventReceiverComplexType.GetMember<Property>("SequenceNumber", propertyNamespace).GetValue());
            eventReceiver.SiteId = new Guid(eventReceiverComplexType.GetMember<Property>("SiteId", propertyNamespace).GetValue());
            eventReceiver.Synchronization = eventReceiverComplexType.GetMember<Property>("Synchronization", propertyNamespace).GetValue();
            eventReceiver.EventType = short.Parse(eventReceiverComplexType.GetMember<Property>("EventType", propertyNamespace).GetValue());

            return eventReceiver;
        }

        /// <summary>
        /// Nests the namespaces as items root, then server URL, then site relative path, then list
        /// title. ToTypeRef and ToComplexType both use this, so a receiver's reference and its full
        /// type share one namespace.
        /// </summary>
        private FormalNamespace GetParentNamespace(ISPEventReceiver eventReceiver)
        {
            var serverUrl = eventReceiver.List.Site.Server.URL;
            var site = eventReceiver.List.Site.RelativePath;
            var list = eventReceiver.List.Title;

            FormalNamespace serverNamespace = new FormalNamespace("urn:SourceCode/SharePoint/Items", serverUrl);
            FormalNamespace siteNamespace = new FormalNamespace(serverNamespace.ToString(), site);
            FormalNamespace listNamespace = new FormalNamespace(siteNamespace.ToString(), list);

            return listNamespace;
        }

        /// <summary>
        /// Gets the SharePoint equivalent eventReceiver name prefix, using 0 as the base unit
        /// </summary>
        /// <returns>The prefix of the eventReceiver name.</returns>
        public static string GetEventReceiverPrefix()
        {
            // Builds the name for event type 0 and removes every "0" character. For example, a
            // name "X0" becomes "X". The result is only the true prefix if the prefix itself
            // contains no zero.
            return GetEventReceiverName(0).Replace("0", string.Empty);
        }

        /// <summary>
        /// Kept in one place so that ToComplexType and GetEventReceiverPrefix derive names the same
        /// way Helper does for remote event receivers.
        /// </summary>
        public static string GetEventReceiverName(int eventType)
        {
            return Helper.GetRemoteEventReceiverName(eventType);
        }

        #endregion 
    }
}
