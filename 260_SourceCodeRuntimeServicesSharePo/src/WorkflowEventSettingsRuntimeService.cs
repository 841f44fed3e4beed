/*
 * Exposes SharePoint workflow event settings as typed items: it finds references to them, builds
 * their complex types, and deploys edited types back through ISPDataService. FindTypeReferences
 * and GetComplexType both split the incoming TypeRef with Helper.ExtractObjects, check the root
 * namespace and base type, and need five non-empty parts before querying SharePoint. Results
 * become TypeRef or ComplexType values whose namespace comes from GetParentNamespaceInternal.
 * ToComplexType can also add properties and references to the parent workflow setting, event
 * receivers and conditional start rule. Deploy runs the reverse path: ToObject rebuilds the
 * setting from the complex type and its workflow setting reference, and the data service then
 * saves it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using SourceCode.Runtime.Services.SharePoint.Objects;
using SourceCode.Text.RegularExpressions;


namespace SourceCode.Runtime.Services.SharePoint
{
    /// <summary>
    /// The handled type and namespaces declared here are the same literals that FindTypeReferences
    /// and GetComplexType test against the incoming item.
    /// </summary>
    [RuntimeServiceExport]
    [HandlesType("WorkflowEvent", "urn:SourceCode/SharePoint", HandlesTypeFlags.Get | HandlesTypeFlags.FindRefs |
                 HandlesTypeFlags.Deploy)]
    [HandlesType("urn:SourceCode/SharePoint/Items")]
    public class WorkflowEventSettingsRuntimeService : SharePointRuntimeService
    {
        /// <summary>
        /// Filled by composition when the parameterless constructor is used, or assigned by the
        /// other constructor; every query and the deploy write go through it.
        /// </summary>
        [Import(typeof(ISPDataService))]
        internal ISPDataService SPDataService;

        #region Constructors

        /// <summary>
        /// Leaves SPDataService to the [Import] composition, so the service cannot be used until
        /// composition has run.
        /// </summary>
        public WorkflowEventSettingsRuntimeService()
        {
        }

        /// <summary>
        /// The base constructor receives the arguments before these checks run. sessionName is
        /// passed on unchecked.
        /// </summary>
        public WorkflowEventSettingsRuntimeService(ISPDataService spDataService, IQueryContext queryContext,
            ILogger logger, string sessionName)
            : base(spDataService, queryContext, logger, sessionName)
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

            SPDataService = spDataService;
        }

        #endregion

        #region FindTypeReferences

        public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
        {
            TypeRef typeRef = (TypeRef) options.Item;
            // Every wildcard created in this block uses the options opened here, and they end when
            // the using block is left.
            using (Wildcard.OpenContext((WildcardOptions)1561))
            {
                TypeRef baseType;
                // The dictionary holds the parts encoded in the item's namespace, and baseType is
                // whatever base type the reference carries (null when it has none).
                Dictionary<string, string> dictionary = Helper.ExtractObjects(typeRef, out baseType);
                string rootNamespace = dictionary["RootNamespace"];
                // Both flags start true, so a reference without a base type is judged by its root
                // namespace alone.
                bool flag = true;
                bool nameMatch = true;
                if (baseType != null)
                {
                    // The requested values act as patterns matched against the fixed names, so a
                    // wildcard base type name or namespace in the query can still select
                    // WorkflowEvent.
                    nameMatch = Wildcard.Create(baseType.Name).IsMatch("WorkflowEvent");
                    flag = Wildcard.Create(baseType.Namespace).IsMatch("urn:SourceCode/SharePoint");
                }

                if (Wildcard.Create(rootNamespace).IsMatch("urn:SourceCode/SharePoint/Items") && nameMatch && flag)
                {
                    string targetName = dictionary["TargetName"];
                    string workflowSettingName = dictionary["WorkflowSettingName"];
                    string listTitle = dictionary["ListTitle"];
                    string siteURL = dictionary["SiteURL"];
                    string serverURL = dictionary["ServerURL"];
                    // All five parts must be non-empty. If any is missing, control falls through
                    // to the empty list at the end instead of querying SharePoint.
                    if (!(string.IsNullOrEmpty(targetName) | string.IsNullOrEmpty(workflowSettingName)) &&
                        !(string.IsNullOrEmpty(listTitle) | string.IsNullOrEmpty(siteURL)) &&
                        !string.IsNullOrEmpty(serverURL))
                    {
                        // Each setting returned by the data service becomes one TypeRef, so an
                        // empty result gives an empty list.
                        IEnumerable<ISPWorkflowEventSetting> eventReceivers = SPDataService.GetWorkflowEventSettings(
                            serverURL, siteURL, listTitle, workflowSettingName, targetName);
                        List<TypeRef> list2 = new List<TypeRef>();
                        eventReceivers.ToList()
                            .ForEach((ISPWorkflowEventSetting filteredWorkflowSetting) =>
                            {
                                list2.Add(ToTypeRef(filteredWorkflowSetting, options));
                            });
                        return list2;
                    }
                }
            }

            // Returned for a root namespace or base type that doesn't match and for incomplete
            // parts, so callers never receive null.
            return new List<TypeRef>();
        }

        /// <summary>
        /// TypRef object from specified Workflow object
        /// </summary>
        /// <param name="workflowEventSetting">workflow event setting object</param>
        /// <param name="options">query options</param>
        /// <returns>TypeRef object</returns>
        public TypeRef ToTypeRef(ISPWorkflowEventSetting workflowEventSetting, QueryItemOptions options)
        {
            // The reference's namespace is derived only from the setting's server, site path, list
            // title and workflow name, so it matches the namespace that ToComplexType gives the
            // same setting.
            FormalNamespace formalNamespace = GetParentNamespace(workflowEventSetting);
            TypeRef typeRef = new TypeRef(workflowEventSetting.Name, $"{formalNamespace}",
                Helper.BaseTypes.WorkflowEventSettingItemTypeBase);
            return typeRef;
        }

        #endregion

        #region GetComplexType

        public override GetItemResult GetComplexType(GetItemOptions options)
        {
            TypeRef typeRef = (TypeRef) options.Item;
           
            // Uses the same extraction as FindTypeReferences, but the root namespace below is
            // compared exactly (ignoring case), not as a wildcard.
            Dictionary<string, string> dictionary = Helper.ExtractObjects(typeRef, out TypeRef baseType);
            string rootNamespace = dictionary["RootNamespace"];
            var isExtendedWEvent = true;
            var baseTypeIsNull = baseType == null;

            if (!baseTypeIsNull)
            {
               // A base type must inherit from WorkflowEvent in the SharePoint namespace. When no
               // base type is given, the namespace check alone decides.
               isExtendedWEvent = baseType.IsInheritedFrom("WorkflowEvent", "urn:SourceCode/SharePoint");
            }

            if (rootNamespace.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase) && (baseTypeIsNull | isExtendedWEvent))
            {
                string targetName = dictionary["TargetName"];
                string workflowSettingName = dictionary["WorkflowSettingName"];
                string listTitle = dictionary["ListTitle"];
                string siteURL = dictionary["SiteURL"];
                string serverURL = dictionary["ServerURL"];


                if (!(string.IsNullOrEmpty(targetName) | string.IsNullOrEmpty(workflowSettingName)) &&
                    !(string.IsNullOrEmpty(listTitle) | string.IsNullOrEmpty(siteURL)) &&
                    !string.IsNullOrEmpty(serverURL))
                {
                    // A single lookup by all five parts. When nothing is found, control reaches
                    // the empty GetItemResult instead of throwing.
                    ISPWorkflowEventSetting workflowEventSetting =
                        SPDataService.GetWorkflowEventSetting(serverURL, siteURL, listTitle,
                            workflowSettingName, targetName);
                    if (workflowEventSetting != null)
                    {
                        // serverURL is passed on so that AddProperties can decide whether to
                        // expose IsWebhookEvent.
                        return new GetItemResult((TypedItemBase)ToComplexType(workflowEventSetting, options, serverURL));
                    }
                }
            }

            return new GetItemResult();
        }

        /// <summary>
        /// Returns Complex Type object for specified WorkflowEventSetting object
        /// </summary>
        /// <param name="workflowEventSetting">WorkflowSetting object</param>
        /// <param name="options">GetItemOptions object instance</param>
        /// <param name="serverURL">for usage within the properties method for webhook</param>
        /// <returns>ComplexType object</returns>
        public ComplexType ToComplexType(ISPWorkflowEventSetting workflowEventSetting, GetItemOptions options, string serverURL = "")
        {
            FormalNamespace formalNamespaceItem = GetParentNamespace(workflowEventSetting);
            ComplexType complexType = new ComplexType(workflowEventSetting.Name, $"{formalNamespaceItem}",
                Helper.BaseTypes.WorkflowEventSettingItemTypeBase);

            // Properties are built only when the options ask for them, so a bare request gives
            // just the name, namespace and base type.
            if (options.Contains(GetOptionFlags.Properties))
            {
                FormalNamespace propertyNamespace = Helper.GetPropertyNamespace(options);
                AddProperties(complexType, workflowEventSetting, propertyNamespace, serverURL);
            }

            if (options.Contains(GetOptionFlags.DefaultReferences))
            {
                // Builds Items → server URL → site relative path, the shared prefix of the
                // workflow setting and event receiver references below.
                FormalNamespace targetNameSpace = new FormalNamespace(
                    $"{new FormalNamespace("urn:SourceCode/SharePoint/Items", workflowEventSetting.WorkflowSetting.List.Site.Server.URL)}",
                    workflowEventSetting.WorkflowSetting.List.Site.RelativePath);
                // The list title with the WFSetting atom mirrors the inner part of
                // GetParentNamespaceInternal, so this reference points at the parent workflow
                // setting.
                FormalNamespace formalNamespace = new FormalNamespace($"{targetNameSpace}",
                    $"{workflowEventSetting.WorkflowSetting.List.Title}", new FormalNamespaceAtom("WFSetting"));
                TypeRef workflowSettingRef = new TypeRef(workflowEventSetting.WorkflowSetting.WorkflowName,
                    $"{formalNamespace}", Helper.BaseTypes.WorkflowSettingItemTypeBase);
                complexType.References.Add(workflowSettingRef);

                var url = workflowEventSetting.WorkflowSetting.SiteURL;
                // The site URL counts as SharePoint Online when it contains either host suffix.
                // For example, a webhook setting on a sharepoint.com site skips the event receiver
                // references.
                var isSPOnline = url.Contains("sharepoint.com") || url.Contains("sharepoint.us") ? true : false;
                
                if (!(workflowEventSetting.IsWebhookEvent && isSPOnline))
                {
                    // Only receivers whose names begin with the prefix from
                    // SPEventReceiversRuntimeService are listed, through a trailing "*" filter.
                    string eventReceiverPrefix = SPEventReceiversRuntimeService.GetEventReceiverPrefix();
                    string filter = string.Format(CultureInfo.InvariantCulture, "{0}*", eventReceiverPrefix);
                    foreach (ISPEventReceiver spEventReceiver in SPDataService.GetEventReceivers(filter,
                        workflowEventSetting.WorkflowSetting.List.Title,
                        workflowEventSetting.WorkflowSetting.List.Site.Server.URL,
                        workflowEventSetting.WorkflowSetting.List.Site.RelativePath))
                    {
                        // Event receivers sit directly under the list, without the WFSetting atom.
                        formalNamespace = new FormalNamespace($"{targetNameSpace}",
                            $"{workflowEventSetting.WorkflowSetting.List.Title}");
                        TypeRef eventRecevierRef = new TypeRef(spEventReceiver.Name, $"{formalNamespace}",
                            Helper.BaseTypes.EventReceiverItemTypeBase);
                        complexType.References.Add(eventRecevierRef);
                    }
                }

                // The CSR reference is added only when a rule exists. It is named under this
                // setting's own namespace and name with the ConditionalStartRule atom.
                if (workflowEventSetting.ConditionalStartRule != null)
                {
                    FormalNamespace csrNamespace = new FormalNamespace($"{formalNamespaceItem}",
                        $"{workflowEventSetting.Name}", new FormalNamespaceAtom("ConditionalStartRule"));
                    TypeRef conditionalStartRef = new TypeRef("CSR", $"{csrNamespace}",
                        Helper.BaseTypes.ConditionalStartRuleItemTypeBase);
                    complexType.References.Add(conditionalStartRef);
                }
            }

            // For example, a workflow named Approve gives the display name "WFEventSetting for
            // Approve", whatever the setting's own name is.
            complexType.DisplayName = string.Format(CultureInfo.InvariantCulture, "{0} for {1}",
                "WFEventSetting", workflowEventSetting.WorkflowSetting.WorkflowName);
            // The returned type is always flagged read-only.
            complexType.Flags |= ComplexTypeFlags.Readonly;

            return complexType;
        }

        /// <summary>
        /// Add a list of standard properties
        /// </summary>
        /// <param name="workflowEventSettingComplexType">WorkflowSetting ComplexType object that properties will be added to</param>
        /// <param name="workflowEventSetting">WorkflowSetting object from which properties are to be extracted</param>
        /// <param name="propertyNamespace">Namespace of properties</param>
        private void AddProperties(ComplexType workflowEventSettingComplexType,
            ISPWorkflowEventSetting workflowEventSetting, FormalNamespace propertyNamespace, string serverURL = "")
        {
            // The only required property. The workflow setting Id is given as a text value while
            // the declared type is GUID.
            Property workflowSettingId = new Property("WorkflowSettingID", $"{propertyNamespace}",
                new TypeRef(DataType.GUID), AssignableModifiers.IsRequired | AssignableModifiers.ReadOnly,
                new ValueRef(DataType.Text, workflowEventSetting.WorkflowSetting.Id), false);
            workflowEventSettingComplexType.Members.Add(workflowSettingId);

            Property listSettingId = new Property("ListSettingId", $"{propertyNamespace}",
                new TypeRef(DataType.GUID), AssignableModifiers.ReadOnly,
                new ValueRef(workflowEventSetting.ListSettingId), true);
            workflowEventSettingComplexType.Members.Add(listSettingId);

            Property eventType = new Property("EventType", $"{propertyNamespace}",
                new TypeRef(DataType.Number), AssignableModifiers.ReadOnly,
                new ValueRef(workflowEventSetting.EventType), true);
            workflowEventSettingComplexType.Members.Add(eventType);

            // Added only for webhook events when the passed serverURL contains a SharePoint Online
            // host. Because serverURL defaults to empty, callers that leave it out never get this
            // property.
            if (workflowEventSetting.IsWebhookEvent && (serverURL.Contains("sharepoint.com") || serverURL.Contains("sharepoint.us")))
            {
                Property isWebhookEvent = new Property("IsWebhookEvent", $"{propertyNamespace}",
                    new TypeRef(DataType.TrueFalse), AssignableModifiers.ReadOnly,
                    new ValueRef(workflowEventSetting.IsWebhookEvent), true);
                workflowEventSettingComplexType.Members.Add(isWebhookEvent);
            }
        }


        #endregion

        #region Deploy

        public override void Deploy(IDeploymentContext context)
        {
            // The data service cache is cleared before the item is converted and saved.
            SPDataService.ClearCache();

            ComplexType complexType = (ComplexType)context.Item;
            try
            {
                // A null result (no members, no workflow setting reference or an unresolved
                // workflow setting) falls through to the Failed result below.
                ISPWorkflowEventSetting workflowEventSetting = ToObject(complexType, QueryContext, context);
                if (workflowEventSetting != null)
                {
                    SPDataService.AddUpdateWorkflowEventSettings(workflowEventSetting);
                    context.Result = new DeploymentResult(DeploymentResultStatus.Succeeded);
                }
                else
                {
                    context.Result = new DeploymentResult(DeploymentResultStatus.Failed)
                    { Message = string.Format(Resources.exception_cannot_get_deployment_item,
                            complexType.Name) };
                }
            }
            catch (SourceCode.SmartObjects.Client.SmartObjectException exception)
            {
                // The helper turns the SmartObject error into a message. An empty message means it
                // isn't recognised.
                var errorMessage =  Helper.HandleSmartObjectException(exception);

               
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    this._logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", errorMessage);
                    context.Result =  new DeploymentResult(DeploymentResultStatus.Failed, errorMessage, exception);
                }
                else
                {
                    // Rethrows with the original stack. An exception thrown inside a catch clause
                    // is not caught by the general catch below, so it leaves Deploy.
                    throw;  
                }
            }
            catch (Exception exception)
            {
                // Any other failure, such as a missing or non-numeric EventType or malformed rule
                // XML in ToObject, is recorded as Failed instead of being thrown.
                context.Result = new DeploymentResult(DeploymentResultStatus.Failed, exception.Message, exception);
            }
        }

        /// <summary>
        /// Returns WorkflowSetting object for specified Complex Type object
        /// </summary>
        /// <param name="workflowEventSettingComplexType">TypedItemBase object</param>
        /// <param name="context">QueryContext object instance</param>
        /// <param name="deploymentContext"></param>
        /// <returns>ISPWorkflowSetting object</returns>
        public static ISPWorkflowEventSetting ToObject(ComplexType workflowEventSettingComplexType,
            IQueryContext context, IDeploymentContext deploymentContext)
        {
            ISPWorkflowEventSetting workflowEventSetting = null;

            // In this check and the ones below, a failure is written into deploymentContext.Result
            // and null returned only when a result already exists. Otherwise the exception is
            // thrown.
            if (workflowEventSettingComplexType == null)
            {
                ArgumentNullException exception = new ArgumentNullException(string.Format(Resources.exception_argument_null,
                    "ComplexType", "workflowEventSettingComplexType"));

                if (deploymentContext.Result != null)
                {
                    deploymentContext.Result = new DeploymentResult(DeploymentResultStatus.Failed)
                    { Message = exception.Message };
                    return null;
                }

                throw exception;
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (workflowEventSettingComplexType.Members == null)
            {
                ArgumentNullException exception = new ArgumentNullException(string.Format(
                    Resources.exception_argument_property_null, "ComplexType", "workflowEventSettingComplexType",
                    "Members"));

                if (deploymentContext.Result != null)
                {
                    deploymentContext.Result = new DeploymentResult(DeploymentResultStatus.Failed)
                    { Message = exception.Message };
                    return null;
                }

                throw exception;
            }

            // A type with no members returns null, and Deploy then reports it as not found.
            if (workflowEventSettingComplexType.Members.Any())
            {
                // Picks the first reference whose base type inherits from the workflow setting
                // base type. A type without one yields null.
                TypeRef workflowSettingRef = (TypeRef)
                    workflowEventSettingComplexType.References.FirstOrDefault(x =>
                        ((TypeRef)x).BaseType.IsInheritedFrom(
                            Helper.BaseTypes.WorkflowSettingItemTypeBase.Name,
                            Helper.BaseTypes.WorkflowSettingItemTypeBase.Namespace));
                if (workflowSettingRef == null)
                {
                    return null;
                }

                GetItemOptions getItemOptions =
                    GetItemOptions.Create(workflowSettingRef);

                // Resolves the parent workflow setting through the deployment model so that it can
                // be converted to its own object.
                ComplexType workflowSettingComplexType =
                    (ComplexType)deploymentContext.Model.GetItem(getItemOptions).Result;
                if (workflowSettingComplexType == null)
                {
                    NullReferenceException exception = new NullReferenceException(string.Format(
                        Resources.exception_cannot_find_reference_member, "WorkflowSetting",
                        "WorkflowEvent"));

                    if (deploymentContext.Result != null)
                    {
                        deploymentContext.Result = new DeploymentResult(DeploymentResultStatus.Failed)
                        { Message = exception.Message };
                        return null;
                    }

                    throw exception;
                }

                // Receives deploymentContext.Result instead of the deployment context. A null
                // result makes this method return null as well.
                ISPWorkflowSetting workflowSetting = WorkflowSettingsRuntimeService.ToObject(workflowSettingComplexType,
                    context,
                    deploymentContext.Result);
                
                if (workflowSetting == null)
                {
                    return null;
                }

                workflowEventSetting = new WorkflowEventSetting();
                // Every property lookup below uses the namespace of the first member, so all
                // properties are expected to share it.
                string propertyNamespace = ((TypedItemBase)workflowEventSettingComplexType.Members[0]).Namespace;

                workflowEventSetting.WorkflowSetting = workflowSetting;
                workflowEventSetting.Name = workflowEventSettingComplexType.Name;
                // Both Ids are copied from the resolved workflow setting, not read from this
                // type's own WorkflowSettingID or ListSettingId properties.
                workflowEventSetting.WorkflowSettingId = workflowSetting.Id;
                workflowEventSetting.ListSettingId = workflowSetting.ListSettingId;


                // An optional property. A missing, empty or whitespace value leaves
                // ConditionalStartRule unset, and anything else must parse as XML.
                string conditionalStartRule = workflowEventSettingComplexType.GetMember<Property>("ConditionalStartRule", propertyNamespace)?.GetValue();
                if (!string.IsNullOrWhiteSpace(conditionalStartRule))
                {
                    XElement csr = XElement.Parse(conditionalStartRule);
                    workflowEventSetting.ConditionalStartRule = SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules.ConditionalStartRule.Parse(csr);
                }

                // Required. A missing property throws NullReferenceException and a non-numeric
                // value throws FormatException, and Deploy turns both into a Failed result.
                workflowEventSetting.EventType =
                    int.Parse(workflowEventSettingComplexType.GetMember<Property>("EventType", propertyNamespace).GetValue());

                // An optional property. If it is missing or can't be parsed, TryParse leaves the
                // value false, so the event is treated as non-webhook.
                var isWebhookInString = workflowEventSettingComplexType.GetMember<Property>("IsWebhookEvent", propertyNamespace)?.GetValue();
                var isWebhookInBool = false;

                if (isWebhookInString != null)
                {
                    bool.TryParse(isWebhookInString.ToString(), out isWebhookInBool);
                }

                workflowEventSetting.IsWebhookEvent = isWebhookInBool;
            }

            return workflowEventSetting;
        }

        /// <summary>
        /// Builds the same namespace from plain strings, for callers that only have the parts.
        /// siteURL takes the site's relative path, as the private overload passes.
        /// </summary>
        public static FormalNamespace GetParentNamespace(string serverName, string siteURL,
            string listTitle,
            string workflowSettingName)
        {
            return GetParentNamespaceInternal(serverName, siteURL, listTitle, workflowSettingName);
        }

        private static FormalNamespace GetParentNamespace(ISPWorkflowEventSetting workflowEventSetting)
        {
            // Takes every part from the parent workflow setting chain. The site's relative path
            // fills the siteURL parameter.
            string serverURL = workflowEventSetting.WorkflowSetting.List.Site.Server.URL;
            string relativePath = workflowEventSetting.WorkflowSetting.List.Site.RelativePath;
            string listTitle = workflowEventSetting.WorkflowSetting.List.Title;
            return GetParentNamespaceInternal(serverURL, relativePath, listTitle,
                workflowEventSetting.WorkflowSetting.WorkflowName);
        }

        private static FormalNamespace GetParentNamespaceInternal(string serverName, string siteURL,
            string listTitle,
            string workflowSettingName)
        {
            // Nests Items → server → site → list with the WFSetting atom. For server S, site /hr,
            // list Tasks and workflow Approve, this is the Tasks workflow settings namespace under
            // S and /hr.
            FormalNamespace targetNameSpace = new FormalNamespace(
                $"{new FormalNamespace($"{new FormalNamespace("urn:SourceCode/SharePoint/Items", serverName)}", siteURL)}",
                listTitle, new FormalNamespaceAtom("WFSetting"));
            // Adds the workflow setting name with the WFEventSetting atom, giving the namespace
            // under which the event setting itself is named (Approve in the example above).
            return new FormalNamespace($"{targetNameSpace}", workflowSettingName,
                new FormalNamespaceAtom("WFEventSetting"));
        }

        #endregion
    }
}
