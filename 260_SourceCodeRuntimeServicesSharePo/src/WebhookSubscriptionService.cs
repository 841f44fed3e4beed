/*
 * Exposes SharePoint list webhook subscriptions as typed items and deploys them.
 * FindTypeReferences and GetComplexType both fetch a list's subscriptions through SPDataService
 * from a server URL, site URL and list title pulled out of the requested type reference. Each
 * subscription is named by its SubscriptionId under a namespace built by GetParentNamespace.
 * Deploy runs the reverse path: ToObject turns a complex type back into a subscription by
 * resolving its ListSetting reference and the "Web Service URL" environment field. The hosted
 * event processor then updates the list's subscription, or creates one if the update reports
 * false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.Runtime.Services.SharePoint.Objects;
using SourceCode.SmartObjects.Client;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Runtime.Services.SharePoint
{
    /// <summary>
    /// Registered for the WebhookSubscription base type and for anything under the SharePoint Items
    /// namespace, so requests for individual subscription items are routed here too.
    /// </summary>
    [RuntimeServiceExport]
    [HandlesType("WebhookSubscription", "urn:SourceCode/SharePoint", HandlesTypeFlags.All)]
    [HandlesType("urn:SourceCode/SharePoint/Items")]
    public class WebhookSubscriptionService : SharePointRuntimeService
    {
        /// <summary>
        /// Filled by composition import when the parameterless constructor is used; the other
        /// constructor assigns it directly.
        /// </summary>
        [Import(typeof(ISPDataService))]
        internal ISPDataService SPDataService;

        /// <summary>
        /// Only Deploy reads this, to look up the hosted event processor service by name.
        /// </summary>
        [Import(typeof(IServiceMarshalling))]
        IServiceMarshalling _serviceMarshalling;

        public WebhookSubscriptionService() : base() { }

        public WebhookSubscriptionService(ISPDataService spDataService, IQueryContext queryContext, SourceCode.Logging.ILogger logger, string sessionName)
            : base(spDataService, queryContext, logger, sessionName)
        {
            // Sets the field explicitly so the data service is usable when the object is built
            // without composition.
            SPDataService = spDataService;
        }

        /// <summary>
        /// Return WebhookSubscriptions
        /// </summary>
        public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
        {
            // Only type references are handled; any other item kind ends in the
            // ArgumentNullException below.
            var itemRef = options.Item as TypeRef;
            if (itemRef == null) throw new ArgumentNullException("itemRef");

            TypeRef rootRef;
            var oo = Helper.ExtractObjects(itemRef, out rootRef);

            string listTitle = oo["ListTitle"];
            string listId = oo["TargetName"];
            string siteUrl = oo["SiteURL"];
            string serverUrl = oo["ServerURL"];

            // With no server or site URL, or no list title, the sequence is empty rather than an
            // error.
            if (!string.IsNullOrEmpty(serverUrl) && !string.IsNullOrEmpty(siteUrl))
            {
                if (string.IsNullOrEmpty(listTitle))
                    yield break;

                FormalNamespace.Parse(itemRef.Namespace);
                // A request without a base type is treated as asking for WebhookSubscription in
                // the SharePoint namespace.
                TypeRef typeRef = itemRef.BaseType ?? new TypeRef("WebhookSubscription", "urn:SourceCode/SharePoint");

                // The requested name and namespace are used as wildcard patterns against the fixed
                // type, so a request pattern of "*" still matches.
                if (Wildcard.Create(typeRef.Namespace).IsMatch("urn:SourceCode/SharePoint") &&
                    Wildcard.Create(typeRef.Name).IsMatch("WebhookSubscription"))
                {
                    // Server and site URLs are joined with no separator, so the site URL must
                    // carry its own leading slash.
                    var webhookSubscriions = SPDataService.GetWebhookSubscriptions(serverUrl + siteUrl, listTitle);
                    foreach (var webhookSubscriion in webhookSubscriions)
                        yield return ToTypeRef(webhookSubscriion);
                }
            }
        }

        public override IEnumerable<TypedItemRefBase> FindProperties(QueryItemOptions options)
        {
            var propertyRef = (PropertyRef)options.Item;

            ISPWebhookSubscription webhookSubscription;

            // Only a ListId property lookup is answered here; every other property, or a list with
            // no subscription, falls back to the base implementation.
            if (propertyRef.Name.Equals("ListId"))
            {
                // The ListId value must be a GUID string, or the Guid constructor throws.
                var listid = new Guid(propertyRef.GetValueRefFromReference().Value.ToString());
                webhookSubscription = SPDataService.GetWebhookSubscription(listid);
            }
            else
            {
                return base.FindProperties(options);
            }

            if (webhookSubscription == null)
                return base.FindProperties(options);

            var typeRef = ToTypeRef(webhookSubscription);

            var _properties = new List<TypedItemRefBase>();
            // The single returned property carries the subscription's id, with its namespace
            // derived from the subscription type's own namespace and name.
            _properties.Add(new PropertyRef(typeRef, "SubscriptionId", Helper.GetPropertyNamespace(typeRef.Namespace, typeRef.Name).ToString(), new TypeRef(DataType.Guid), new ValueRef(webhookSubscription.SubscriptionId)));
            return _properties;
        }

        public TypeRef ToTypeRef(ISPWebhookSubscription webhookSubscription)
        {
            if (webhookSubscription == null)
                throw new ArgumentNullException(nameof(webhookSubscription));

            var parentNamespace = GetParentNamespace(webhookSubscription);

            // The subscription GUID becomes the type name, so two subscriptions differ only by id
            // under the same list namespace.
            var typeRef = new TypeRef(webhookSubscription.SubscriptionId.ToString(), parentNamespace.ToString(), Helper.BaseTypes.WebhookSubscriptionItemTypeBase);
            return typeRef;
        }

        public override GetItemResult GetComplexType(GetItemOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            TypeRef rootRef;
            var oo = Helper.ExtractObjects((TypeRef)options.Item, out rootRef);

            string rootNamespace = oo["RootNamespace"];
            bool isRootOrParent = true;
            // A missing root reference is accepted as a list-setting request; otherwise the root
            // must inherit from WebhookSubscription.
            var isListSetting = rootRef is null;
            if (!isListSetting)
                isRootOrParent = rootRef.IsInheritedFrom("WebhookSubscription", "urn:SourceCode/SharePoint");

            // The root namespace is compared case-insensitively; a mismatch yields an empty result
            // instead of an exception.
            if (!rootNamespace.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase) ||
                (!isListSetting && !isRootOrParent))
                return new GetItemResult();

            string subscriptionid = oo["TargetName"];
            string listTitle = oo["ListTitle"];

            string siteUrl = oo["SiteURL"];
            string serverUrl = oo["ServerURL"];

            // Fetches every subscription of the list and scans them, since the request names a
            // subscription id rather than a list.
            var webhookSubscriptions = SPDataService.GetWebhookSubscriptions(serverUrl + siteUrl, listTitle);

            foreach (var webhookSubscription in webhookSubscriptions)
            {
                // GUID strings are compared ignoring case, and the first match wins.
                if (webhookSubscription.SubscriptionId.ToString().Equals(subscriptionid, StringComparison.OrdinalIgnoreCase))
                {
                    return new GetItemResult(ToComplexType(webhookSubscription, options));
                }
            }
            return new GetItemResult();
        }

        private TypedItemBase ToComplexType(ISPWebhookSubscription webhookSubscription, GetItemOptions options)
        {
            var wsParentNamespace = GetParentNamespace(webhookSubscription);
            var wsComplexType = new ComplexType(webhookSubscription.SubscriptionId.ToString(), wsParentNamespace.ToString(), Helper.BaseTypes.WebhookSubscriptionItemTypeBase);

            // Members and references are added only when the caller asked for them, so a plain
            // lookup returns just the named type.
            if (options.Contains(GetOptionFlags.Members))
            {
                var propertyNamespace = Helper.GetPropertyNamespace(options);

                var idProperty = new Property("SubscriptionId", propertyNamespace.ToString(), new TypeRef(DataType.Guid),
                    AssignableModifiers.Visible | AssignableModifiers.Content,
                    new ValueRef(webhookSubscription.SubscriptionId), true);

                wsComplexType.Members.Add(idProperty);
            }

            if (options.Contains(GetOptionFlags.References))
            {
                var listTitle = webhookSubscription.ListTitle;
                var siteHost = Helper.GetSiteHost(webhookSubscription.SiteUrl);
                var siteRelativeURL = Helper.GetSiteRelativeURL(webhookSubscription.SiteUrl);

                // Builds the same Items/host/relative-URL/list-title namespace as
                // GetParentNamespace, so the reference points at that list's ListSetting type.
                var listParentNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", siteHost).ToString(), siteRelativeURL).ToString(), listTitle);
                var listSettingItemTypeRef = new TypeRef("ListSetting", listParentNamespace.ToString(), Helper.BaseTypes.ListSettingItemTypeBase);
                wsComplexType.References.Add(listSettingItemTypeRef);
            }
            wsComplexType.DisplayName = string.Format("WebhookSubscription for List {0}", webhookSubscription.ListTitle);
            // Marks the subscription as a root type, the kind GetComplexType accepts through its
            // inheritance check.
            wsComplexType.Flags |= ComplexTypeFlags.Root;
            return wsComplexType;
        }

        internal static ISPWebhookSubscription ToObject(ComplexType webhookSubscriptionCT, IQueryContext context, IDeploymentContext deploymentContext)
        {
            ISPWebhookSubscription webhookSubscription = null;

            if (webhookSubscriptionCT == null)
            {
                var ex = new ArgumentNullException(string.Format(Resources.exception_argument_null, "ComplexType", "webhookSubscriptionCT"));

                // Argument problems throw only when no deployment result exists yet; otherwise
                // they are recorded as a failed result and null is returned.
                if (deploymentContext.Result == null)
                    throw ex;
                else
                    deploymentContext.Result = new DeploymentResult(DeploymentResultStatus.Failed) { Message = ex.Message };

                return null;
            }
            if (context == null) throw new ArgumentNullException(nameof(context));

            if (webhookSubscriptionCT.Members == null)
            {
                var ex = new ArgumentNullException(string.Format(Resources.exception_argument_property_null, "ComplexType", "webhookSubscriptionCT", "Members"));

                if (deploymentContext.Result == null)
                    throw ex;
                else
                    deploymentContext.Result = new DeploymentResult(DeploymentResultStatus.Failed) { Message = ex.Message };

                return null;
            }

            // With an empty member list nothing is built and null is returned, which makes Deploy
            // return without setting a result.
            if (webhookSubscriptionCT.Members.Any())
            {
                // Picks the first reference whose base type inherits from the ListSetting base;
                // each reference is cast to TypeRef for the test.
                var listSettingTypeRef = (TypeRef)(webhookSubscriptionCT.References.FirstOrDefault(x => ((TypeRef)x).BaseType.IsInheritedFrom(Helper.BaseTypes.ListSettingItemTypeBase.Name, Helper.BaseTypes.ListSettingItemTypeBase.Namespace)));

                // No ListSetting reference means there is no list to subscribe to, so null is
                // returned with no result recorded.
                if (listSettingTypeRef is null)
                    return null;

                var getlistsettingoption = GetItemOptions.Create(listSettingTypeRef);
                // Loads the full ListSetting complex type through the query context so it can be
                // converted into a list object.
                var listSettingsComplexType = (ComplexType)context.GetItem(getlistsettingoption).Result;
                if (listSettingsComplexType == null)
                {
                    var ex = new NullReferenceException(string.Format(Resources.exception_cannot_find_reference_member, "List", "ListSetting"));
                    if (deploymentContext.Result == null)
                        throw ex;
                    else
                        deploymentContext.Result = new DeploymentResult(DeploymentResultStatus.Failed) { Message = ex.Message };
                    return null;
                }

                var list = ListSettingsRuntimeService.ToObject(listSettingsComplexType, context, deploymentContext.Result);
                if (list == null) return null;

                string webservicenotificationurl = string.Empty;
                ComplexType generalEnv = null;
                // Prefers the named environment field; if it is absent, the general environment
                // item returned through the out parameter supplies the FieldValue.
                var webservicenotificationfield = Helper.SearchForEnvironmentField(context, "Web Service URL", out generalEnv);
                if (!(webservicenotificationfield is null))
                    webservicenotificationurl = webservicenotificationfield.GetMember<Property>("FieldValue", null).GetValue();
                else if (!(generalEnv is null))
                    webservicenotificationurl = generalEnv.GetMember<Property>("FieldValue", null).GetValue();

                // A missing URL throws, and Deploy's general catch turns that into a failed
                // deployment result.
                if (string.IsNullOrEmpty(webservicenotificationurl))
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.warning_unable_to_find_environmentField, "Web Service URL"));

                // Because the relative path starts with a slash, combining it keeps only the
                // scheme, host and port of the environment URL and replaces its whole path.
                var webservicenotificationurluri = new Uri(webservicenotificationurl);
                var notifyurl = new Uri("/SP15EventService/api/spwebhook", UriKind.Relative);
                var webserviceHostUri = new Uri(webservicenotificationurluri, notifyurl);
                var finalNotificationUrl = webserviceHostUri.AbsoluteUri;

                webhookSubscription = new WebhookSubscription()
                {
                    SubscriptionId = new Guid(webhookSubscriptionCT.GetMember<Property>("SubscriptionId", webhookSubscriptionCT.Members[0].Namespace).GetValue()),
                    ListId = list.ListID,
                    SiteUrl = list.SiteURL,
                    NotificationUrl = finalNotificationUrl
                };
            }
            return webhookSubscription;
        }

        public override void Deploy(IDeploymentContext context)
        {
            // The deployment context is expected to also be a model context holding the
            // subscription complex type.
            var wsct = (ComplexType)((IModelContext)context).Item;
            try
            {
                var webhookSubscription = ToObject(wsct, QueryContext, context);
                // A null subscription means either ToObject already recorded a failure or there
                // was nothing to deploy.
                if (webhookSubscription == null)
                    return;

                var eventProcessor = (IEventProcessor)_serviceMarshalling.GetHostedService("SourceCode.Hosting.Server.Services.EventProcessor");

                // Updating is tried first; only when it returns false is a new subscription
                // created with the site and notification URLs.
                if (!eventProcessor.UpdateListSubscription(webhookSubscription.ListId))
                    eventProcessor.CreateListSubscription(webhookSubscription.ListId, webhookSubscription.SiteUrl, webhookSubscription.NotificationUrl);

                context.Result = new DeploymentResult(DeploymentResultStatus.Success);
            }
            catch (SourceCode.SmartObjects.Client.SmartObjectException ex)
            {
                // A non-empty message from the helper is logged and reported as a failure; an
                // empty one rethrows the original exception.
                var retCheckSOEx = Helper.HandleSmartObjectException(ex);
                if (!string.IsNullOrEmpty(retCheckSOEx))
                {
                    _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", retCheckSOEx);
                    context.Result = new DeploymentResult(DeploymentResultStatus.Failed, retCheckSOEx, ex);
                }
                else
                    throw;
            }
            catch (Exception ex)
            {
                // Every other exception, including those from ToObject and the event processor,
                // becomes a failed result instead of propagating.
                context.Result = new DeploymentResult(DeploymentResultStatus.Failed, ex.Message, ex);
            }
        }

        public override Stream Alter(IDeploymentContext context)
        {
            throw new NotImplementedException();
        }

        public override ComplexType Parse(Stream definition, TypeRef baseType)
        {
            throw new NotImplementedException();
        }

        internal FormalNamespace GetParentNamespace(ISPWebhookSubscription webhookSubscription)
        {
            var listTitle = webhookSubscription.ListTitle;
            var siteHost = Helper.GetSiteHost(webhookSubscription.SiteUrl);
            var siteRelativeURL = Helper.GetSiteRelativeURL(webhookSubscription.SiteUrl);
            // Nests three namespaces so the result reads as Items, then site host, then
            // site-relative URL, then list title.
            var parentNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", siteHost).ToString(), siteRelativeURL).ToString(), listTitle);
            return parentNamespace;
        }
    }
}
