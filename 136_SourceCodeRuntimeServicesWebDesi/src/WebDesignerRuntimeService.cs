/*
 * Deploys web-designed workflow processes and answers host queries about deployed ones. Deploy
 * loads the item's XML definition, fills a shared old-to-new value map from the model's change
 * history, lets change visitors and a resolver rewrite renamed objects, then runs a fixed series
 * of helpers that rewrite names, GUIDs and references in the XML, often inside XML held as element
 * text. The result is saved through the data access layer, and the returned ID is written back
 * into the model. Lookups rebuild types, properties and definition streams from the latest
 * deployed XML in that layer. Most helpers read the shared map, so LoadModelChanges must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.HostClientAPI;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.IO;
using SourceCode.Logging;
using SourceCode.Runtime.Administration.Core;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Runtime.Services.WebDesigner.Extensions;
using SourceCode.Text.RegularExpressions;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Management;

namespace SourceCode.Runtime.Services.WebDesigner
{
    /// <summary>
    /// The export attribute lets the host discover this class as a runtime service. The HandlesType
    /// attributes declare the web workflow namespace and the Workflow and Process type declarations
    /// it claims. The second one carries the DerivedTypes flag.
    /// </summary>
    [RuntimeServiceExport]
    [HandlesType("urn:SourceCode/WebWorkflows")]
    [HandlesType("Workflow", "urn:SourceCode/Workflow", "Process", "urn:SourceCode/Workflow", HandlesTypeFlags.DerivedTypes)]
    public class WebDesignerRuntimeService : RuntimeServiceBase, ISupportDefinition, ISupportDeployment, ISupportValidation, ISupportVersioning, IDisposable
    {
        /// <summary>
        /// Used twice in SaveSmartObjectAnnotations: as the type name a linked-object member must
        /// inherit from, and as the scope passed when each SmartObject GUID is linked.
        /// </summary>
        private const string FormsScope = "SmartForms";
        /// <summary>
        /// Type-field marker found in a template's first part. ApplyChangesToParameterSettings
        /// compares it without case and, on a match, leaves the ninth template part unchanged.
        /// </summary>
        private const string SmartObjectItemDynamic = "SmartObjectItemDynamic";

        #region Private Members

        /// <summary>
        /// Source name for every message written through LogMessage. It is also the prefix of
        /// message text, for example in the process-not-found error built in WebProcessComplexType.
        /// </summary>
        private const string SERVER_TYPE = "SourceCode.WebDesigner.Runtime.Management.WebDesignerManagementServer";

        private const string workflow_SERVER_TYPE = "SourceCode.Workflow.Runtime.Management.WorkflowManagementHostServer";

        /// <summary>
        /// Passed as the include flags of each GetItem&lt;T&gt; lookup that RenameObject makes for
        /// the current and pre-rename items.
        /// </summary>
        private const GetOptionFlags CachedItemFlags = (GetOptionFlags)123;

        /// <summary>
        /// Filled by composition through the Import attribute, not by either constructor.
        /// LogMessage checks it for null before use.
        /// </summary>
        [Import(typeof(ILogger))]
        private ILogger _logger;

        /// <summary>
        /// Also imported by composition. OnInitialize takes the security manager context from it.
        /// Deploy takes from it the current session owner's FQN, which is passed to SaveProcess.
        /// </summary>
        [Import(typeof(IServerMarshaling))]
        private IServerMarshaling _serverMarshaling;

        /// <summary>
        /// Taken from the marshaling service on first initialization and cleared in Dispose.
        /// </summary>
        private ISecurityManager _securityManager;

        /// <summary>
        /// Builds a connection string back to this machine on each read. The host is the local DNS
        /// host name, the port comes from the Port application setting, and the connection uses
        /// integrated authentication as a primary login. SaveSmartObjectAnnotations opens its
        /// management connection with it.
        /// </summary>
        private string LoopbackConnectionString
        {
            get
            {
                SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder cSB = new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder();
                cSB.Host = Dns.GetHostName();
                // TryParse fails for a missing setting (null), for non-numeric text and for a
                // negative number, and each of these falls back to the fixed default below. For
                // example, Port set to 7000 gives 7000, while Port set to -1 gives the default.
                if (uint.TryParse(System.Configuration.ConfigurationManager.AppSettings["Port"], out uint port))
                    cSB.Port = port;
                else
                    cSB.Port = 5555u;
                cSB.Integrated = true;
                cSB.IsPrimaryLogin = true;
                cSB.Authenticate = true;
                return cSB.ConnectionString;
            }
        }

        /// <summary>
        /// Old-to-new value map shared by most rewriting helpers. LoadModelChanges refills it at
        /// the start of each Deploy. TryGetLatestModelChangeValue follows chains through it, and
        /// the rule, secondary-reference and Forms template code read its entries directly. Keys
        /// compare without case. ThreadStatic gives each thread its own value of the field.
        /// </summary>
        [ThreadStatic]
        private Dictionary<string, string> _allModelChanges = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private HashSet<string> _smartFormsVisited = new HashSet<string>();

        /// <summary>
        /// The base WorkflowManagement type that is assigned onto the type.
        /// </summary>
        private TypeRef baseTypeRef = new TypeRef("Workflow",
            "urn:SourceCode/Workflow",
            new TypeRef("Process",
                "urn:SourceCode/Workflow", null));

        /// <summary>
        /// The base WorkflowManagement type that is assigned as the template reference type.
        /// </summary>
        private static readonly TypeRef WorkflowSettingItemTypeBase = new TypeRef("WorkflowSetting", "urn:SourceCode/SharePoint", null);

        /// <summary>
        /// Persistence behind the service. Deploy saves through it, and the query and definition
        /// methods read the latest deployed process XML, names and IDs from it. A constructor sets
        /// it and Dispose clears it.
        /// </summary>
        private IWebDesignerDataService _dataAccessLayer;
        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates a new WebDesigner Runtime Service instance
        /// </summary>
        public WebDesignerRuntimeService()
        {
            // Builds the default data layer; the other constructor lets a caller supply any
            // IWebDesignerDataService instead.
            _dataAccessLayer = new WebDesignerDataAccessLayer();
        }

        /// <summary>
        /// Instantiates a new WebDesigner Runtime Service instance with specified dependencies for injection
        /// </summary>
        /// <param name="dataAccessLayer">The data access layer to use</param>
        public WebDesignerRuntimeService(IWebDesignerDataService dataAccessLayer)
        {
            // Rejecting null here means every method that reads the layer can rely on it until
            // Dispose clears it.
            if (dataAccessLayer == null)
                throw new ArgumentNullException("dataAccessLayer");

            _dataAccessLayer = dataAccessLayer;
        }
        #endregion

        #region RuntimeServicesBase Override
        protected override void OnInitialize()
        {
            // The security manager is fetched only when not already set, so a second
            // initialization keeps the first one. It is fetched before the base initialization
            // runs.
            if (_securityManager == null)
                _securityManager = _serverMarshaling.GetSecurityManagerContext();

            base.OnInitialize();
        }
        #endregion

        #region IProvideDeploymentForItem Members
        /// <exception cref="ArgumentNullException"></exception>
        public override void Deploy(IDeploymentContext context)
        {
            // A null context throws before the try block, so it is the one failure Deploy reports
            // by exception. Every later error is caught below and reported as a Failure deployment
            // result.
            if (context == null)
                throw new ArgumentNullException("context");

            try
            {
                // The deployed item must be a ComplexType. Any other item type fails this cast and
                // ends as a Failure result through the catch block.
                ComplexType ct = (ComplexType)context.Item;
                // Impersonate with IntPtr.Zero reverts to the process identity, so reading the
                // definition, saving the process and writing the ID all run under that identity.
                // Disposing the context restores the caller's identity when the block ends.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    using (Stream stream = ct.Definition.OpenRead())
                    {
                        //reset the stream position
                        stream.Seek(0, SeekOrigin.Begin);

                        XDocument xmlWebProcess = null;
                        // The whole definition is parsed into one in-memory document. Every step
                        // below edits this same tree, and only the final ToString passed to
                        // SaveProcess serializes it.
                        using (var reader = new XmlTextReader(stream))
                        {
                            xmlWebProcess = XDocument.Load(reader);
                        }

                        // The item's first reference names the type that holds the model changes,
                        // and ctRef is that type found by name and namespace. It feeds
                        // ApplyChanges, the second item-reference pass, the process data field
                        // values and the IPC server lookup.
                        TypeRef typeRef = ct.References[0] as TypeRef;
                        ComplexType ctRef = ct.Model.GetModelItemsByName<ComplexType>(typeRef.Name, typeRef.Namespace).FirstOrDefault();

                        //Load Model changes one time, prior to apply changes from both storing graphical view changes and resolving itemreferences
                        LoadModelChanges(ct.Model);

                        // Collects the renames and other changes seen on ctRef into a change list,
                        // has the resolver rewrite the XML with them, and stores the view's short
                        // name.
                        ApplyChanges(ctRef, xmlWebProcess);

                        // ItemReferencesResolved is a static flag on the resolver type. When it is
                        // false, item references are rewritten here. The change maps come from
                        // visiting the ItemReferences members when ct has one. Otherwise the
                        // shared map is used, provided the XML contains an itemReferences element
                        // anywhere.
                        if (!ChangesResolver.ItemReferencesResolved)
                        {
                            var item = ct.GetMember<ComplexType>("ItemReferences");
                            if (item != null)
                            {
                                // The first pass uses changes recorded on ct's own ItemReferences
                                // member, and the second pass below uses those on ctRef's member.
                                // Both edit the same document, so the second pass sees names
                                // already replaced by the first.
                                ApplyItemReferenceChangesFromCT(xmlWebProcess, item, ct);

                                var refItem = ctRef.GetMember<ComplexType>("ItemReferences");
                                if (refItem != null)
                                {
                                    ApplyItemReferenceChangesFromCT(xmlWebProcess, refItem, ct);
                                }
                            }
                            else if (xmlWebProcess.Descendants("itemReferences").Any())
                            {
                                // Without an ItemReferences member no visitor map can be built, so
                                // the shared model map loaded above is used instead.
                                ApplyItemReferenceChangesFromModel(xmlWebProcess, ct.Model, ct);
                            }
                        }

                        // These steps run in this fixed order on the same document. Settings come
                        // first and also rewrite rule identifiers. The later steps cover context
                        // and ribbon parameters, action and parameter settings, data field values
                        // and the IPC server, and the category step resets category values last.
                        ApplyChangesToSettings(xmlWebProcess, ct.Model, ct);
                        ApplyChangesToContextParameters(xmlWebProcess, ct.Model);
                        ApplyChangesToRibbonBarParameters(xmlWebProcess, ct.Model);
                        ApplyChangesToActionSettings(xmlWebProcess, ct.Model);
                        ApplyChangesToParameterSettings(xmlWebProcess, ct.Model);
                        // Data field values come from ctRef's members, not from ct, so the saved
                        // values are the ones held on the referenced type.
                        ApplyChangesToProcessDataFields(xmlWebProcess, ctRef, ct.Model);
                        QueryEnvironmentFieldChangesForIPC(ctRef, xmlWebProcess);
                        ClearCategoryDetails(xmlWebProcess);

                        // Saves the rewritten XML under the item's name, together with the owner's
                        // FQN, the fixed texts -1 and Deployed, and the view's ContextType text.
                        // If WebWorkflowView/ContextType is absent, XPathSelectElement returns
                        // null and the Value read throws, which the catch turns into a Failure.
                        long result = _dataAccessLayer.SaveProcess(ct.Name, "-1", _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN, "Deployed", xmlWebProcess.Root.XPathSelectElement("WebWorkflowView/ContextType").Value, xmlWebProcess.ToString());

                        // A returned -1 counts as a failed save. The result becomes Failure with a
                        // resource message, and neither the linking nor the ID update below runs.
                        if (result == -1)
                            context.Result = new DeploymentResult(DeploymentResultStatus.Failure, Resources.newIDNullException);
                        else
                        {
                            // On success the linked objects are registered first and the new ID is
                            // written after that. An exception in the linking step reaches the
                            // catch below, which reports Failure even though SaveProcess has
                            // already returned an ID.
                            SaveSmartObjectAnnotations(ct, context);
                            // The ID write happens inside a changeset whose description is
                            // formatted from the item name; the changeset is committed before it
                            // is disposed. The ID property of ct's own type reference is fetched,
                            // and its value is set to the saved ID as a long.
                            using (IModelChangeset c = ct.Model.GetRequiredService<IChangesetManagerService>().Create(string.Format(Resources.UpdateIDChange, ct.Name)))
                            {
                                ((Property)ct.Model.GetItem(GetItemOptions.Create(new PropertyRef((TypeRef)(RefBase)ct.GetReference(), "ID", new
                                    TypeRef(DataType.Int))))
                                .Result).Value = new ValueRef(DataType.Long, result);
                                c.Commit();
                            }
                            context.Result = new DeploymentResult(DeploymentResultStatus.Success);
                        }
                    }
            }
            catch(Exception ex)
            {
                // Logs only the message text, then records the message and the exception on the
                // result. Deploy returns normally in every caught case.
                _logger.LogErrorMessage("WebDesigner.DeployItem", ex.Message);
                context.Result = new DeploymentResult(DeploymentResultStatus.Failure, ex.Message, ex);
            }
        }

        /// <summary>
        /// Rewrites each item reference's object name by following the shared map, then passes the
        /// same model to the activity, settings and folio rewriters. A null model throws before any
        /// change. Example: a reference whose objectName is OldList, with OldList mapped to
        /// NewList, ends with objectName NewList.
        /// </summary>
        private void ApplyItemReferenceChangesFromModel(XDocument xmlWebProcess, Model model, ComplexType ct)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            try
            {
                // Process/itemReferences must exist directly under the root, although the caller
                // only checked for an itemReferences element anywhere in the document.
                foreach (XElement itemReference in xmlWebProcess.Element("Process").Element("itemReferences").Elements("itemReference"))
                {
                    // References without the settings/method/objectName chain are skipped
                    // untouched, for example those whose settings element is empty.
                    if (itemReference.Element("settings") != null && 
                        itemReference.Element("settings").Element("method") != null && 
                        itemReference.Element("settings").Element("method").Element("objectName") != null)
                    {
                        string type = itemReference.Attribute("type").Value;
                        string oldItemReferenceName = itemReference.Element("settings").Element("method").Element("objectName").Value;
                        string newItemReferenceName = null;

                        //Items References have to be resolved from the old name to the new name.
                        //This can only be done via the Changeset change history.
                        if (TryGetLatestModelChangeValue(oldItemReferenceName, out newItemReferenceName))
                        {
                            // The log message reads the element before the assignment below, so it
                            // records the old name next to the new one.
                            _logger.LogDebugMessage($"Item References: ItemReference ObjectName: {itemReference.Element("settings").Element("method").Element("objectName").Value} changed  to: {newItemReferenceName}", "ApplyItemReferenceChangesFromModel");
                            itemReference.Element("settings").Element("method").Element("objectName").Value = newItemReferenceName;
                        }
                    }
                }

                // These helpers read the shared map, either through TryGetLatestModelChangeValue
                // or by iterating it directly.
                ApplyItemReferenceChangesToActivities(xmlWebProcess, model, ct);
                ApplyItemReferenceChangesToSettings(xmlWebProcess, model);
                ApplyFolioAndDataBindingChanges(xmlWebProcess, model);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Does the same rewrite as the model-based variant, but object names follow a map built by
        /// visiting item alone, so only changes recorded under that member count. The activity and
        /// settings helpers still read the shared map through item.Model. The folio step receives
        /// item so it can build its own visitor map.
        /// </summary>
        private void ApplyItemReferenceChangesFromCT(XDocument xmlWebProcess, ComplexType item, ComplexType ct)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            try
            {
                // Built once and reused for every reference in the loop. Keys compare without
                // case, as in the shared map.
                Dictionary<string, string> changes = GetVisitorChanges(item);

                foreach (XElement itemReference in xmlWebProcess.Element("Process").Element("itemReferences").Elements("itemReference"))
                {
                    if (itemReference.Element("settings") != null &&
                        itemReference.Element("settings").Element("method") != null &&
                        itemReference.Element("settings").Element("method").Element("objectName") != null)
                    {
                        string type = itemReference.Attribute("type").Value;
                        string oldItemReferenceName = itemReference.Element("settings").Element("method").Element("objectName").Value;
                        string newItemReferenceName = null;

                        //Items References have to be resolved from the old name to the new name.
                        //This can only be done via the Changeset change history.
                        if (TryGetLatestChangeValue(oldItemReferenceName, changes, out newItemReferenceName))
                            itemReference.Element("settings").Element("method").Element("objectName").Value = newItemReferenceName;
                    }
                }

                ApplyItemReferenceChangesToActivities(xmlWebProcess, item.Model, ct);
                ApplyItemReferenceChangesToSettings(xmlWebProcess, item.Model);
                ApplyFolioAndDataBindingChanges(xmlWebProcess, item);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void ApplyItemReferenceChangesToActivities(XDocument xmlWebProcess, Model model, ComplexType ct)
        {
            try 
            {
                // The Elements calls below run on this sequence of all activities, so each query
                // gathers matching children across every activity at once.
                IEnumerable<XElement> activities = xmlWebProcess
                    .Element("Process")
                    .Elements("Activities").
                    Elements("Activity");

                // The form sections are walked only when at least one activity carries
                // FormPluginData. The email, destination and property steps further down run in
                // every case.
                if (activities.Any(m => m.Elements("FormPluginData").Any()))
                {
                    //Apply on activity FormPluginData then TaskItem then Parameters
                    foreach (XElement task in activities.Elements("FormPluginData").Elements("TaskItem").Elements("Parameters"))
                    {
                        // Each TaskItem/Parameters group has its ParameterValue expressions
                        // rewritten in place.
                        ApplyChangesToActivityParameters(task, model);
                    }

                    //Apply on activity FormPluginData then FormSettings then ItemReference
                    IEnumerable<XElement> formsettings = activities.Elements("FormPluginData").Elements("FormSettings");
                    if (formsettings.Any())
                    {
                        {
                            // ItemReference holds expression XML as element text. It is parsed,
                            // rewritten and stored back as escaped text. Text that is not
                            // well-formed XML is left as it was.
                            foreach (var item in formsettings.Elements("ItemReference"))
                            {
                                if (TryParseXElement(item.Value, out XElement result))
                                {
                                    ApplyChangesToNestedExpressions(result, model);
                                    item.Value = result.ToString();
                                }
                            }
                        }

                        foreach (XElement FormSettings in formsettings)
                        {
                            // After its embedded item references, each FormSettings element is
                            // also passed whole. That rewrites its Form entries, its
                            // SecondaryItemRef elements and its State ids.
                            ApplyChangesToFormSettings(FormSettings, model);
                        }
                    }

                    //Apply on activity FormPluginData then RuleSettings
                    foreach (XElement ruleSettings in activities.Elements("FormPluginData").Elements("RuleSettings"))
                    {
                        ApplyChangesToRules(ruleSettings, model);
                    }

                    //Apply on activity FormPluginData then DataBindingsSettings
                    foreach (XElement bindingSettings in activities.Elements("FormPluginData").Elements("DataBindingsSettings"))
                    {
                        // Only the first ReferenceField under each binding section is rewritten.
                        // Its text is expression XML that goes through the template rewriter and
                        // is written back.
                        if (bindingSettings.Descendants("ReferenceField").Any())
                        {
                            XElement rfElement = bindingSettings.Descendants("ReferenceField").First();

                            if (TryParseXElement(rfElement.Value, out XElement rfExpressionXml))
                            {
                                ApplyChangesToParameterSettings(rfExpressionXml, model);
                                rfElement.Value = rfExpressionXml.ToString();
                            }
                        }
                    }
                }

                //Apply on activity ClientEmail then Email then Attachments then Expression
                foreach (XElement attachment in activities.Elements("ClientEmail").Elements("Email").Elements("Attachments"))
                {
                    XElement expressionElement = attachment.Element("Expression");
                    if (expressionElement != null)
                    {
                        ApplyChangesToNestedExpressions(expressionElement, model);
                    }
                }

                //Apply on activity ClientEmail then Email then Message then Expression
                foreach (XElement message in activities.Elements("ClientEmail").Elements("Email").Elements("Message"))
                {
                    XElement expressionElement = message.Element("Expression");
                    if (expressionElement != null)
                    {
                        ApplyChangesToNestedExpressions(expressionElement, model);
                    }
                }

                //Apply on activity Destinations then DesitnationSet then Destination
                IEnumerable<XElement> destinations = activities.Elements("Destinations");
                if (destinations.Any())
                {
                    // Each Destination's InitData is rewritten; the helper leaves destinations
                    // without one alone.
                    foreach (XElement destination in destinations.Elements("DestinationSet").Elements("Destination"))
                    {
                        ApplyChangesToActivityDestinations(destination);
                    }
                }

                // Event item properties are handled last, after all the section-specific rewrites
                // above.
                ApplyChangesToActivityProperties(xmlWebProcess, model);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Rewrites a destination's pipe-separated InitData. The second entry follows the shared
        /// map. A SmartObject with the resulting name is then looked up, and if one exists the
        /// first entry becomes its guid property as text. Example: 'x|OldSO|y' with OldSO mapped to
        /// NewSO becomes 'x|NewSO|y'; if NewSO is found, its GUID then replaces x.
        /// </summary>
        private void ApplyChangesToActivityDestinations(XElement destination)
        {
            string xpath = "ContextTemplatePlugin/InitData";

            if (destination.XPathSelectElement(xpath) != null)
            {
                // StringSplitOptions.None keeps empty entries, so positions stay fixed and the
                // rejoin below restores the same layout. For example, 'a||b' stays three entries.
                string[] data = destination.Element("ContextTemplatePlugin").Element("InitData").Value.ToString().Split(new[] { "|" }, StringSplitOptions.None);

                // InitData with no pipe has one entry and is not changed.
                if(data.Length > 1)
                {
                    string newValue = null;
                    if (TryGetLatestModelChangeValue(data[1], out newValue))
                        if (newValue != null)
                            data[1] = newValue;

                    //This adds support for the new destination of type "status" that has the Guid in the 2nd position rather than the 6th.
                    //So query the smartobject and get the id. If this fails it is a destination of type "group"
                    var so = base.QueryContext.GetItem(GetItemOptions.Create(new TypeRef(data[1], "urn:SourceCode/SmartObjects/SmartObject"))).Result as ComplexType;
                    // The result is null when the query finds no complex type for that name, and
                    // then only the rename above is kept. When one is found, it must have a member
                    // named guid, in any case, holding a Guid, or the cast throws.
                    if (so != null)
                    {
                        data[0] = ((Guid)((ValueRef)((Property)so.Members.First(m => m.Name.Equals("guid", StringComparison.OrdinalIgnoreCase))).Value).Value).ToString();
                    }

                    // Rejoining with the same separator leaves every entry except the first two
                    // exactly as read.
                    destination.Element("ContextTemplatePlugin").Element("InitData").Value = string.Join("|", data);
                }
            }
        }

        /// <summary>
        /// Rewrites event item properties, drawn from three sources: nested properties, top-level
        /// properties without nested ones, and SmartObject inputs. If a property's Value holds an
        /// Expression element, that expression is rewritten. Otherwise known property names have
        /// their value followed through the shared map, encoded expression markup in the value is
        /// decoded and rewritten, and the property's own name is looked up last.
        /// </summary>
        private void ApplyChangesToActivityProperties(XDocument xmlWebProcess, Model model)
        {
            //Apply on properties in activity EventItemProperties
            string xpath = "Process/Activities/Activity/Event/EventItemProperties/Property/Property";
            IEnumerable<XElement> elements = xmlWebProcess.XPathSelectElements(xpath);

            string xpath2 = "Process/Activities/Activity/Event/EventItemProperties/Property";
            // The filter keeps a parent property out of the list when it has nested properties.
            // Each property is therefore visited either itself or through its children, not both.
            IEnumerable<XElement> elements2 = xmlWebProcess.XPathSelectElements(xpath2).Where(x => x.Element("Property") == null);

            IEnumerable<XElement> allElements = elements.Concat(elements2);

            //Apply on properties in EventItemProperties/Input
            string xpath3 = "Process/Activities/Activity/Event/EventItemProperties/SmartObject/Inputs/Input";
            IEnumerable<XElement> elements3 = xmlWebProcess.XPathSelectElements(xpath3);
            IEnumerable<XElement> allElements2 = allElements.Concat(elements3);

            // Shared out variable for all lookups below; each TryGetLatestModelChangeValue call
            // overwrites it.
            string value = null;

            foreach (XElement prop in allElements2)
            {
                XElement propValue = prop.Element("Value");

                if (propValue != null)
                {
                    XElement expressionElement = propValue.Element("Expression");

                    if (expressionElement != null)
                    {
                        // The property is passed so that the grid-input prefix rename in
                        // ApplyChangesToNestedExpressions can change its Name.
                        ApplyChangesToNestedExpressions(expressionElement, model, prop);
                    }
                    else
                    {
                        if(prop.Element("Name") != null)
                        {
                            if (prop.Element("Name").Value.Equals("lblSiteUrl", StringComparison.OrdinalIgnoreCase))
                            {
                                string url = prop.Element("Value").Value;
                                if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                                {
                                    if (TryGetLatestModelChangeValue(url, out value))
                                        if (value != null)
                                            prop.Element("Value").Value = value;
                                }
                            }

                            if (prop.Element("Name").Value.Equals("SiteUrl", StringComparison.OrdinalIgnoreCase))
                            {
                                string url = prop.Element("Value").Value;
                                if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                                {
                                    if (TryGetLatestModelChangeValue(url, out value))
                                        if (value != null)
                                            prop.Element("Value").Value = value;
                                }
                            }

                            // Service instance, SmartObject and destination names get the same
                            // chain lookup, with no format check.
                            if (prop.Element("Name").Value.Equals("ServiceInstanceName", StringComparison.OrdinalIgnoreCase))
                            {
                                string serviceInstance = prop.Element("Value").Value;
                                if (TryGetLatestModelChangeValue(serviceInstance, out value))
                                    if (value != null)
                                        prop.Element("Value").Value = value;
                            }

                            if (prop.Element("Name").Value.Equals("ddcServiceInstances", StringComparison.OrdinalIgnoreCase))
                            {
                                string serviceInstance = prop.Element("Value").Value;
                                if (TryGetLatestModelChangeValue(serviceInstance, out value))
                                    if (value != null)
                                        prop.Element("Value").Value = value;
                            }

                            if (prop.Element("Name").Value.Equals("ddcSmartObjectName", StringComparison.OrdinalIgnoreCase))
                            {
                                string soName = prop.Element("Value").Value;
                                if (TryGetLatestModelChangeValue(soName, out value))
                                    if (value != null)
                                        prop.Element("Value").Value = value;
                            }

                            if (prop.Element("Name").Value.Equals("ddcDestSmartObjectName", StringComparison.OrdinalIgnoreCase))
                            {
                                string soName = prop.Element("Value").Value;
                                if (TryGetLatestModelChangeValue(soName, out value))
                                    if (value != null)
                                        prop.Element("Value").Value = value;
                            }

                            if (prop.Element("Name").Value.Equals("ddcDestServiceInstances", StringComparison.OrdinalIgnoreCase))
                            {
                                string serviceInstance = prop.Element("Value").Value;
                                if (TryGetLatestModelChangeValue(serviceInstance, out value))
                                    if (value != null)
                                        prop.Element("Value").Value = value;
                            }

                            if (prop.Element("Name").Value.Equals("spSmartObject", StringComparison.OrdinalIgnoreCase))
                            {
                                string soName = prop.Element("Value").Value;
                                if (TryGetLatestModelChangeValue(soName, out value))
                                    if (value != null)
                                        prop.Element("Value").Value = value;
                            }

                            // ToString gives the Value element's own markup. HtmlDecode turns
                            // encoded text such as '&lt;Expression&gt;' back into tags, so the
                            // reparsed Value can expose an Expression child. When it does, the
                            // rewritten expression is stored as the value's text. A value that the
                            // name checks above already rewrote is parsed again here.
                            if (TryParseXElement(WebUtility.HtmlDecode(propValue.ToString()), out XElement result))
                            {
                                XElement exprElement = result.Element("Expression");
                                if (exprElement != null)
                                {
                                    ApplyChangesToNestedExpressions(exprElement, model);
                                    prop.Element("Value").Value = exprElement.ToString();
                                }
                            }

                            // The name is renamed last, so the comparisons above always test the
                            // original name. An empty name is skipped.
                            if (!string.IsNullOrEmpty(prop.Element("Name").Value))
                            {
                                string nameOfProperty = prop.Element("Name").Value;
                                if (TryGetLatestModelChangeValue(nameOfProperty, out value))
                                    if (value != null)
                                        prop.Element("Name").Value = value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites every ParameterValue/Expression under each Parameter in place; parameters
        /// without one are skipped.
        /// </summary>
        private void ApplyChangesToActivityParameters(XElement activityParameter, Model model)
        {
            try
            {
                foreach (var parameter in activityParameter.Elements("Parameter"))
                {
                    var valueExpression = parameter.Elements("ParameterValue").Elements("Expression");

                    foreach (var expression in valueExpression)
                    {
                        ApplyChangesToNestedExpressions(expression, model);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Recursive rewriter for one expression element. SOFilters input values that hold
        /// expression XML as text are parsed, rewritten and stored back. When there are none,
        /// Default and Text children holding item lists are rewritten instead. Inline function
        /// parameter expressions and UserData expressions then recurse in place, ExpressionField
        /// templates go through the template rewriter, and a passed grid-input property may be
        /// renamed.
        /// </summary>
        private void ApplyChangesToNestedExpressions(XElement propertyValue, Model model, XElement property = null)
        {
            string xpath = "ExpressionField/TemplatePluginData/ContextTemplatePlugin/UserData/SOFilters/Inputs/Input/Value";
            IEnumerable<XElement> matchingElements = propertyValue.XPathSelectElements(xpath);
            string lookupKey = null;

            // The Default and Text branch runs only when no SOFilters input value was found. An
            // expression that has both gets only its filter inputs rewritten.
            if (matchingElements.FirstOrDefault() != null)
            {
                foreach (var item in matchingElements)
                {
                    var expressionValue = item.Value;
                    // Parse throws on text that is not well-formed XML, and the exception reaches
                    // the caller, unlike the TryParseXElement calls further down.
                    var exprsElement = XElement.Parse(expressionValue);

                    ApplyChangesToNestedExpressions(exprsElement, model);
                    item.Value = exprsElement.ToString();
                }
            }
            else
            {
                string xpathSmartWizards = "Default";
                foreach (var item in propertyValue.XPathSelectElements(xpathSmartWizards))
                {
                    // Empty text is skipped before any parse attempt. Text that does not parse is
                    // left as it was.
                    if (!string.IsNullOrEmpty(item.Value) && TryParseXElement(item.Value, out XElement result))
                    {
                        ApplyChangesToSmartWizardExpressions(result, model);
                        item.Value = result.ToString();
                    }
                }

                xpathSmartWizards = "Text";
                foreach (var item in propertyValue.XPathSelectElements(xpathSmartWizards))
                {
                    if (!string.IsNullOrEmpty(item.Value) && TryParseXElement(item.Value, out XElement result))
                    {
                        ApplyChangesToSmartWizardExpressions(result, model);
                        item.Value = result.ToString();
                    }
                }
            }

            string xpath2 = "ExpressionField/TemplatePluginData/ContextTemplatePlugin/UserData/InlineFunction/Parameters/Parameter/Value/Expression";
            IEnumerable<XElement> matchingElements2 = propertyValue.XPathSelectElements(xpath2);

            // These matches are child elements, not text, so the recursion edits them in place.
            foreach (var item in matchingElements2)
            {
                ApplyChangesToNestedExpressions(item, model);
            }

            string xpath3 = "ExpressionField/TemplatePluginData/ContextTemplatePlugin/UserData/Expression";
            IEnumerable<XElement> matchingElements3 = propertyValue.XPathSelectElements(xpath3);

            foreach (var item in matchingElements3)
            {
                ApplyChangesToNestedExpressions(item, model);
            }

            // Template rewriting runs only when this element has at least one direct
            // ExpressionField child.
            if(propertyValue.XPathSelectElements("ExpressionField").Count() != 0)
                ApplyChangesToParameterSettings(propertyValue, model);

            // For a property named with one of the two grid-input prefixes, the part after the
            // prefix is followed through the shared map and the prefix is put back. Example:
            // 'gridInputs_OldField', with OldField mapped to NewField, becomes
            // 'gridInputs_NewField'. A remainder of Title is never looked up.
            if(property != null && property.Element("Name") != null)
            {
                string updatedPropName = string.Empty;
                if (property.Element("Name").Value.StartsWith("gridInputsUpdate_"))
                {
                    updatedPropName = "gridInputsUpdate_";
                }
                else if (property.Element("Name").Value.StartsWith("gridInputs_"))
                {
                    updatedPropName = "gridInputs_";
                }

                if (!string.IsNullOrEmpty(updatedPropName))
                {
                    // Replace removes every occurrence of the prefix in the name, not only the
                    // leading one.
                    string sfField = property.Element("Name").Value.Replace(updatedPropName, "");
                    if (sfField != "Title")
                        if (TryGetLatestModelChangeValue(sfField, out lookupKey))
                            if (lookupKey != null)
                                property.Element("Name").Value = updatedPropName + lookupKey;
                }
            }
        }

        /// <summary>
        /// Rewrites the expression XML held as text in Settings/FormSettings/ItemReference. Element
        /// returns only the first match, so only the first FormSettings and its first ItemReference
        /// are handled. An absent Settings element throws to the caller.
        /// </summary>
        private void ApplyItemReferenceChangesToSettings(XDocument xmlWebProcess, Model model)
        {
            try
            {
                XElement Settings = xmlWebProcess.Element("Process").Element("WebWorkflowView").Element("Settings");

                if (Settings.Elements("FormSettings").Any())
                {
                    XElement ffItemRef = Settings.Element("FormSettings").Element("ItemReference");
                    // Text that does not parse as XML is left unchanged.
                    if (ffItemRef != null && TryParseXElement(ffItemRef.Value, out XElement result))
                    {
                        ApplyChangesToNestedExpressions(result, model);
                        ffItemRef.Value = result.ToString();
                    }
                }
            }
            catch 
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the view's Project to the folder part of the item name, rewrites the view's form
        /// settings and secondary reference, then rewrites rule identifiers across the whole
        /// document.
        /// </summary>
        private void ApplyChangesToSettings(XDocument xmlWebProcess, Model model, ComplexType ct)
        {
            try
            {
                XElement wwView = xmlWebProcess.Element("Process").Element("WebWorkflowView");

                if (wwView != null)
                {
                    if(!string.IsNullOrEmpty(wwView.Element("Project").Value) && !string.IsNullOrEmpty(ct.Name))
                    {
                        // Keeps the text before the first backslash, so 'Sales\Approval' gives
                        // 'Sales'. For a name with no backslash, IndexOf returns -1 and Substring
                        // throws, which Deploy reports as a Failure.
                        wwView.Element("Project").Value = ct.Name.Substring(0, ct.Name.IndexOf('\\'));
                    }

                    // FormSettings and SecondaryItemRef are read directly under Settings. Either
                    // may be absent, but Settings itself must exist.
                    XElement settingsEle = wwView.Element("Settings").Element("FormSettings");
                    if (settingsEle != null)
                    {
                        ApplyChangesToFormSettings(settingsEle, model);
                    }

                    XElement spItemRef = wwView.Element("Settings").Element("SecondaryItemRef");
                    if (spItemRef != null)
                    {
                        ApplyChangesToSecondaryItemRef(spItemRef, model);
                    }
                }

                // Runs whether or not the view had form settings. ApplyChangesToRules itself
                // chooses between the view-level and activity-level rule sections.
                ApplyChangesToRules(xmlWebProcess, model);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Rewrites one FormSettings element. Each Form child's text is expression XML that is
        /// parsed, rewritten and stored back; then the SecondaryItemRef children and State ids are
        /// updated. A Form whose text is not well-formed XML makes XElement.Parse throw to the
        /// caller.
        /// </summary>
        private void ApplyChangesToFormSettings(XElement formSettingsElement, Model model)
        {
            try
            {
                IEnumerable<XElement> frmSettings = formSettingsElement.Elements("Form");
                if (frmSettings != null)
                {
                    foreach (XElement formSettingssItem in frmSettings)
                    {
                        XElement result = XElement.Parse(formSettingssItem.Value);
                        ApplyChangesToNestedExpressions(result, model);

                        formSettingssItem.Value = result.ToString();
                    }
                }

                IEnumerable<XElement> sfSettings = formSettingsElement.Elements("SecondaryItemRef");
                if(sfSettings != null)
                {
                    foreach(XElement spItemRef in sfSettings)
                    {
                        ApplyChangesToSecondaryItemRef(spItemRef, model);
                    }
                }

                if(formSettingsElement != null)
                {
                    ApplyChangesToSate(formSettingsElement, model);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Picks one of two rule layouts. When Settings has FormSettings, only
        /// Settings/RuleSettings is rewritten; otherwise every activity's
        /// FormPluginData/RuleSettings is. A single call never handles both.
        /// </summary>
        private void ApplyChangesToRules(XDocument xmlWebProcess, Model model)
        {
            try
            {
                XElement view = xmlWebProcess.Element("Process").Element("WebWorkflowView");
                XElement formsSettings = view.Element("Settings");

                //Forms Integration
                if (formsSettings.Elements("FormSettings").Any())
                {
                    //Apply on Settings/RuleSettings
                    XElement settingsRules = formsSettings.Element("RuleSettings");

                    if (settingsRules != null)
                    {
                        ApplyChangesToRules(settingsRules, model);
                    }
                }
                else //Workflow(SharePoint or SmartObject)
                {
                    //Apply on Activity/FormPluginData/RuleSettings
                    IEnumerable<XElement> activities = xmlWebProcess.Element("Process").Element("Activities").Elements("Activity");

                    foreach (XElement element in activities)
                    {
                        foreach (XElement ruleSettings in element.Elements("FormPluginData").Elements("RuleSettings"))
                        {
                            ApplyChangesToRules(ruleSettings, model);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Rewrites each non-blank CtxParams element of the view. Blank ones are skipped, and an
        /// absent view changes nothing.
        /// </summary>
        private void ApplyChangesToContextParameters(XDocument xmlWebProcess, Model model)
        {
            try
            {
                XElement view = xmlWebProcess.Element("Process").Element("WebWorkflowView");

                if (view != null)
                {
                    IEnumerable<XElement> contextParaElements = view.Elements("CtxParams");
                    foreach (XElement contextParameter in contextParaElements)
                    {
                        if (!string.IsNullOrWhiteSpace(contextParameter.Value))
                            ApplyChangesToContextParameters(contextParameter, model);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same walk as the context parameters, over RibbonBarParams.
        /// </summary>
        private void ApplyChangesToRibbonBarParameters(XDocument xmlWebProcess, Model model)
        {
            try
            {
                XElement view = xmlWebProcess.Element("Process").Element("WebWorkflowView");

                if (view != null)
                {
                    IEnumerable<XElement> ribbonBarParaElements = view.Elements("RibbonBarParams");
                    foreach (XElement ribonBarParameter in ribbonBarParaElements)
                    {
                        if (!string.IsNullOrWhiteSpace(ribonBarParameter.Value))
                            ApplyChangesToRibbonBarParameters(ribonBarParameter, model);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Copies current values from the referenced type into the process data fields. For each
        /// DataField with a non-empty name attribute and a Value child, the same-named property on
        /// complexType is resolved and its value text written in. Example: a field named Amount
        /// whose property resolves to 42 gets the Value text 42. An unresolved or null value leaves
        /// the field as it was.
        /// </summary>
        private void ApplyChangesToProcessDataFields(System.Xml.Linq.XDocument xmlWebProcess, ComplexType complexType, Model model)
        {
            XElement processElement = xmlWebProcess.Element("Process").Element("ProcessData");

            if (processElement != null)
            {
                IEnumerable<XElement> processDataFields = processElement.Elements("DataField");
                foreach (XElement dataField in processDataFields)
                {
                    string dataFieldFromXml = string.Empty;
                    if (dataField.Attribute("name") != null)
                    {
                        dataFieldFromXml = dataField.Attribute("name").Value;
                    }
                    if (!string.IsNullOrEmpty(dataFieldFromXml) && dataField.Element("Value") != null)
                    {
                        ValueRef valueRef = complexType.GetMember<Property>(dataField.Attribute("name").Value, null).Value.GetValueRefFromReference();
                        if (valueRef != null)
                        {
                            if (valueRef.Value != null)
                            {
                                dataField.Element("Value").Value = valueRef.Value.ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites parameter expressions under each activity's
        /// FormPluginData/ParametersSettings/Parameters. A Parameter with neither a Name nor a
        /// Value child holds the expression XML as its own text; otherwise the expression XML is
        /// the text of its Value child. Either way it is parsed, rewritten and stored back as text.
        /// </summary>
        private void ApplyChangesToParameterSettings(XDocument xmlWebProcess, Model model)
        {
            XElement ProcessXml = xmlWebProcess.Element("Process");

            if (ProcessXml != null)
            {
                XElement Activity = ProcessXml.Element("Activities");

                if (Activity != null)
                {
                   foreach (XElement ActivityItem in Activity.Elements("Activity"))
                    {
                        XElement FormPluginData = ActivityItem.Element("FormPluginData");

                        if (FormPluginData != null)
                        {
                            XElement ParametersSettings = FormPluginData.Element("ParametersSettings");

                            if (ParametersSettings != null)
                            {
                                IEnumerable<XElement> parameterElement = ParametersSettings.Element("Parameters").Elements("Parameter");

                                if (parameterElement != null)
                                {
                                    foreach (XElement parameter in parameterElement)
                                    {
                                        XElement name = parameter.Element("Name");
                                        XElement valueEle = parameter.Element("Value");

                                        if(name == null && valueEle == null)
                                        {
                                            XElement expressionXml = XElement.Parse(parameter.Value);
                                            ApplyChangesToNestedExpressions(expressionXml, model);
                                            parameter.Value = expressionXml.ToString();
                                        }
                                        else
                                        {
                                            XElement exprsElement = XElement.Parse(valueEle.Value);

                                            ApplyChangesToNestedExpressions(exprsElement, model);
                                            valueEle.Value = exprsElement.ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks each activity's ActionSettings and passes every RuleSettings element under it to
        /// the element-level rule rewriter.
        /// </summary>
        private void ApplyChangesToActionSettings(XDocument xmlWebProcess, Model model)
        {
            foreach (XElement ActivityItem in xmlWebProcess.Element("Process").Element("Activities").Elements("Activity"))
            {
                XElement FormPluginData = ActivityItem.Element("FormPluginData");

                if (FormPluginData != null)
                {
                    XElement ActionSettings = FormPluginData.Element("ActionSettings");

                    if (ActionSettings != null)
                    {
                        XElement ActionSettingsValue = ActionSettings.Element("Value");
                        if(ActionSettingsValue != null)
                        {
                            XElement expressionXml;
                            if (TryParseXElement(ActionSettingsValue.Value, out expressionXml))
                            {
                                ApplyChangesToNestedExpressions(expressionXml, model);
                            }
                        }

                        foreach (XElement ruleSettings in ActionSettings.Elements("RuleSettings"))
                        {
                            ApplyChangesToRules(ruleSettings, model);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces rule, action, condition and handler identifiers that appear as keys in the
        /// shared map. The identifiers are read once. Each map entry with a non-null value is then
        /// compared with them without case, and a match is replaced with that entry's value
        /// directly, without following chains. Example: with A mapped to B and B mapped to C, a
        /// rule id A becomes B, because later entries still compare with the captured A.
        /// </summary>
        private void ApplyChangesToRules(XElement rules, Model model)
        {
            try
            {
                // Without a SelectedRule nothing changes, even when ActionId or the enabled lists
                // are present.
                XElement selectedRule = rules.Element("SelectedRule");

                if (selectedRule != null)
                {
                    string ruleId = selectedRule.Element("Rule").Attribute("id") != null ? selectedRule.Element("Rule").Attribute("id").Value.ToString() : null;
                    string ruleDefinitionGuid = selectedRule.Element("Rule").Attribute("definitionGuid") != null ? selectedRule.Element("Rule").Attribute("definitionGuid").Value.ToString() : null;
                    string ruleSourceID = selectedRule.Element("Rule").Element("SourceID") != null ? selectedRule.Element("Rule").Element("SourceID").Value.ToString() : null;
                    string ruleInstanceGuid = selectedRule.Element("Rule").Element("InstanceGuid") != null ? selectedRule.Element("Rule").Element("InstanceGuid").Value.ToString() : null;

                    string actionId = rules.Element("ActionId") != null ? rules.Element("ActionId").Value.ToString() : null;
                    string conditionId = rules.Element("ConditionId") != null ? rules.Element("ConditionId").Value.ToString() : null;
                    string handlerGuid = rules.Element("HandlerGuid") != null ? rules.Element("HandlerGuid").Value.ToString() : null;
                    string previousActionGuid = rules.Element("PreviousActionGuid") != null ? rules.Element("PreviousActionGuid").Value.ToString() : null;

                    // These queries are lazy, so every pass over the map reads the enabled and
                    // disabled ids as earlier passes left them. The single values captured above,
                    // by contrast, stay fixed.
                    IEnumerable<string> enabledRuleIds = rules.Elements("Enabled").Elements("Id").Select(x => x.Value);
                    IEnumerable<string> disabledRuleIds = rules.Elements("Disabled").Elements("Id").Select(x => x.Value);

                    // Entries whose value is null are skipped. LoadModelChanges stores a null new
                    // value as empty text rather than null.
                    IEnumerable<KeyValuePair<string, string>> allModelChanges = _allModelChanges.Where(itm => itm.Value != null);

                    foreach (var model_change_item in allModelChanges)
                    {
                        var oldValGuid = model_change_item.Key;
                        var newValGuid = model_change_item.Value;

                        var oldValGuidStr = oldValGuid.ToString();
                        var newValGuidStr = newValGuid;

                        if (!string.IsNullOrWhiteSpace(ruleId) && oldValGuidStr.Equals(ruleId, StringComparison.OrdinalIgnoreCase))
                        {
                            selectedRule.Element("Rule").Attribute("id").Value = newValGuidStr;
                        }

                        if (!string.IsNullOrWhiteSpace(ruleDefinitionGuid) && oldValGuidStr.Equals(ruleDefinitionGuid, StringComparison.OrdinalIgnoreCase))
                        {
                            selectedRule.Element("Rule").Attribute("definitionGuid").Value = newValGuidStr;
                        }

                        if (!string.IsNullOrWhiteSpace(ruleSourceID) && oldValGuidStr.Equals(ruleSourceID, StringComparison.OrdinalIgnoreCase))
                        {
                            selectedRule.Element("Rule").Element("SourceID").Value = newValGuidStr;
                        }

                        if (!string.IsNullOrWhiteSpace(ruleInstanceGuid) && oldValGuidStr.Equals(ruleInstanceGuid, StringComparison.OrdinalIgnoreCase))
                        {
                            selectedRule.Element("Rule").Element("InstanceGuid").Value = newValGuidStr;
                        }

                        if (!string.IsNullOrWhiteSpace(actionId) && oldValGuidStr.Equals(actionId, StringComparison.OrdinalIgnoreCase))
                        {
                            rules.Element("ActionId").Value = newValGuidStr;
                        }

                        if (!string.IsNullOrWhiteSpace(conditionId) && oldValGuidStr.Equals(conditionId, StringComparison.OrdinalIgnoreCase))
                        {
                            rules.Element("ConditionId").Value = newValGuidStr;
                        }

                        if (!string.IsNullOrWhiteSpace(handlerGuid) && oldValGuidStr.Equals(handlerGuid, StringComparison.OrdinalIgnoreCase))
                        {
                            rules.Element("HandlerGuid").Value = newValGuidStr;
                        }

                        if (!string.IsNullOrWhiteSpace(previousActionGuid) && oldValGuidStr.Equals(previousActionGuid, StringComparison.OrdinalIgnoreCase))
                        {
                            rules.Element("PreviousActionGuid").Value = newValGuidStr;
                        }

                        foreach (string oldID in enabledRuleIds)
                        {
                            if (!string.IsNullOrWhiteSpace(oldID) && oldValGuidStr.Equals(oldID, StringComparison.OrdinalIgnoreCase))
                            {
                                // Replaces the first Id whose text equals this one exactly. When
                                // the same id appears twice, the lazy list yields it again, and
                                // the next search finds the second element because the first now
                                // holds the new value.
                                rules.Elements("Enabled").Elements("Id").Where(x => x.Value.Equals(oldID)).First().Value = newValGuidStr;
                            }
                        }

                        foreach (string oldID in disabledRuleIds)
                        {
                            if (!string.IsNullOrWhiteSpace(oldID) && oldValGuidStr.Equals(oldID, StringComparison.OrdinalIgnoreCase))
                            {
                                rules.Elements("Disabled").Elements("Id").Where(x => x.Value.Equals(oldID)).First().Value = newValGuidStr;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Follows each non-blank State id through the shared map and writes the end of the chain
        /// back. States without an id are skipped.
        /// </summary>
        private void ApplyChangesToSate(XElement rules, Model model)
        {
            try
            {
                IEnumerable<XElement> states = rules.Elements("State");

                string keyView = null;

                foreach (XElement state in states)
                {
                    if (state.Attribute("id") != null)
                    {
                        string oldView = state.Attribute("id").Value;

                        if (!string.IsNullOrWhiteSpace(oldView) && TryGetLatestModelChangeValue(oldView, out keyView))
                        {
                            if (keyView != null)
                                state.Attribute("id").Value = keyView;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up each pipe-separated entry of every FormsForms element in the shared map. When
        /// an entry is found, the element's whole text is replaced by the mapped value.
        /// </summary>
        private void ApplyChangesToContextParameters(XElement contextParameter, Model model)
        {
            try
            {
                IEnumerable<XElement> formsFormElements = contextParameter.Elements("FormsForms");
                string keyForm = null;

                foreach (XElement element in formsFormElements)
                {
                    // StringSplitOptions.None keeps empty entries, and an empty entry is looked up
                    // like any other.
                    string[] formFormEntries = element.Value.ToString().Split(new[] { "|" }, StringSplitOptions.None);
                    foreach (string formEntry in formFormEntries)
                    {
                        if (TryGetLatestModelChangeValue(formEntry, out keyForm))
                        {
                            //row contains form guid, replace with new guid
                            element.Value = keyForm;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same lookup as the context-parameter version, run over FormsForms under a ribbon bar
        /// parameter, with a null check on the mapped value.
        /// </summary>
        private void ApplyChangesToRibbonBarParameters(XElement ribonBarParameter, Model model)
        {
            try
            {
                IEnumerable<XElement> formsFormElements = ribonBarParameter.Elements("FormsForms");

                foreach (XElement element in formsFormElements)
                {
                    string[] formFormEntries = element.Value.ToString().Split(new[] { "|" }, StringSplitOptions.None);
                    foreach (string formEntry in formFormEntries)
                    {
                        string keyForm;
                        if (TryGetLatestModelChangeValue(formEntry, out keyForm))
                        {
                            //row contains form guid, replace with new guid
                            if(keyForm != null)
                                element.Value = keyForm;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rewrites the pipe-separated Template of each ExpressionField, together with related
        /// names. The part count selects the layout: 8 or 9, 14, or 3 parts, each with its own
        /// positions to look up in the shared map; other counts skip that step. Part 0 holds
        /// '~'-separated sub-fields. The TemplateName lookup and the InitData rewrite at the end
        /// run for every count.
        /// </summary>
        private void ApplyChangesToParameterSettings(XElement expressionElement, Model model)
        {
            try
            {
                if (expressionElement != null)
                {
                    IEnumerable<XElement> expressionFieldEles = expressionElement.Elements("ExpressionField");
                    string keyName = null;

                    foreach (var expression in expressionFieldEles)
                    {
                        bool hasCommentSectionAttached = false;
                        bool hasReferenceField = false;

                        //Check for any applied comments
                        var CommentSection = expression.Element("Template").FirstNode;

                        // A template whose first node is CDATA is written back as CDATA below, so
                        // the stored form of the template is kept.
                        if (CommentSection.NodeType == System.Xml.XmlNodeType.CDATA)
                        {
                            hasCommentSectionAttached = true;
                        }

                        // RemoveEmptyEntries drops empty segments, so the counts include only
                        // non-empty parts and any rejoin below loses the gaps. For example, 'a||b'
                        // is read as two parts and written back as 'a|b'.
                        var templateArray = expression.Element("Template").Value.ToString().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                        // For 8 or 9 parts, every sub-field of part 0 that parses as a GUID is
                        // looked up, then part 1. For 9 parts, part 8 is also looked up unless the
                        // type field is the dynamic marker.
                        if (templateArray.Count() == 8 || templateArray.Count() == 9)
                        {
                            var dataItem = templateArray[0].Split(new[] { "~" }, StringSplitOptions.RemoveEmptyEntries);

                            string typeFields = "Empty";

                            // The type field is the second sub-field when there are at least
                            // three. Otherwise it stays Empty, which never equals the dynamic
                            // marker, so part 8 is then looked up.
                            if (dataItem.Count() > 2)
                            {
                                typeFields = dataItem[1];
                            }

                            for (int i = 0; i < dataItem.Count(); i++)
                            {
                                Guid result = Guid.Empty;
                                // The lookup uses the parsed GUID's default form, lower case
                                // without braces. Map keys compare without case, so an upper-case
                                // GUID in the template still matches a lower-case key.
                                if (Guid.TryParse(dataItem[i], out result))
                                {
                                    if (TryGetLatestModelChangeValue(result.ToString(), out keyName))
                                        if (keyName != null)
                                            dataItem[i] = keyName;
                                }
                            }

                            //guid of the strongly-typed field within the SmartObject that the text box is mapped to
                            templateArray[0] = string.Join("~", dataItem);

                            //guid of SmartObject
                            if (TryGetLatestModelChangeValue(templateArray[1], out keyName))
                                templateArray[1] = keyName;

                            if (templateArray.Count() == 9 && !string.Equals(typeFields, SmartObjectItemDynamic, StringComparison.OrdinalIgnoreCase))
                            {

                                //used only in smartobject view
                                if (TryGetLatestModelChangeValue(templateArray[8], out keyName))
                                    templateArray[8] = keyName;
                            }

                            if (hasCommentSectionAttached)
                            {
                                //Perform a CDATA replacement with comments
                                string newTemplateValue = string.Join("|", templateArray);
                                // ReplaceNodes swaps the element's whole content for one CDATA
                                // node holding the rejoined template.
                                expression.Element("Template").ReplaceNodes(new XCData(newTemplateValue));
                            }
                            else
                            {
                                //Perform a normal value replacement
                                expression.Element("Template").Value = string.Join("|", templateArray);
                            }
                        }

                        // For 14 parts, the third and fourth sub-fields of part 0 are looked up
                        // unless part 0 ends with the ReferenceField sub-field. Parts 1, 8 and 11
                        // follow, and then every part that parses as a GUID. A ReferenceField
                        // template sets the flag that skips the TemplateName step below.
                        if (templateArray.Count() == 14)
                        {
                            //Parse Template~Fields~{0}~{1}~{2}~{3}~False~Text~~Text~Text~{4}~0~0~{5}
                            var dataItem = templateArray[0].Split(new[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
                            if (!dataItem.Last().Equals("ReferenceField"))
                            {
                                if (TryGetLatestModelChangeValue(dataItem[2], out keyName))
                                    if (keyName != null)
                                        dataItem[2] = keyName;

                                if (TryGetLatestModelChangeValue(dataItem[3], out keyName))
                                    if (keyName != null)
                                        dataItem[3] = keyName;

                                templateArray[0] = string.Join("~", dataItem);

                            }
                            else
                            {
                                hasReferenceField = true;
                            }

                            if (TryGetLatestModelChangeValue(templateArray[1], out keyName))
                            {
                                if (keyName != null)
                                {
                                    templateArray[1] = keyName;
                                }
                            }


                            if (TryGetLatestModelChangeValue(templateArray[8], out keyName))
                                if (keyName != null)
                                    templateArray[8] = keyName;

                            //SmartObject Service Instance
                            if (TryGetLatestModelChangeValue(templateArray[11], out keyName))
                                templateArray[11] = keyName;

                            // This pass reaches only parts that still parse as GUIDs, so a part
                            // already replaced by a name above is not looked up again.
                            for (int i = 0; i < templateArray.Count(); i++)
                            {
                                Guid result = Guid.Empty;
                                if (Guid.TryParse(templateArray[i], out result))
                                {
                                    if (TryGetLatestModelChangeValue(result.ToString(), out keyName))
                                        templateArray[i] = keyName;
                                }
                            }

                            if (hasCommentSectionAttached)
                            {
                                //Perform a CDATA replacement with comments
                                string newTemplateValue = string.Join("|", templateArray);
                                expression.Element("Template").ReplaceNodes(new XCData(newTemplateValue));
                            }
                            else
                            {
                                //Perform a normal value replacement
                                expression.Element("Template").Value = string.Join("|", templateArray);
                            }
                        }

                        // For 3 parts, the third and fourth sub-fields of part 0 and parts 1 and 2
                        // are looked up.
                        if (templateArray.Count() == 3)
                        {
                            var dataItem = templateArray[0].Split(new[] { "~" }, StringSplitOptions.RemoveEmptyEntries);

                            if (TryGetLatestModelChangeValue(dataItem[2], out keyName))
                                if (keyName != null)
                                    dataItem[2] = keyName;

                            if (TryGetLatestModelChangeValue(dataItem[3], out keyName))
                                if (keyName != null)
                                    dataItem[3] = keyName;

                            templateArray[0] = string.Join("~", dataItem);

                            if (TryGetLatestModelChangeValue(templateArray[1], out keyName))
                                if (keyName != null)
                                    templateArray[1] = keyName;

                            if (TryGetLatestModelChangeValue(templateArray[2], out keyName))
                                templateArray[2] = keyName;

                            if (hasCommentSectionAttached)
                            {
                                //Perform a CDATA replacement with comments
                                string newTemplateValue = string.Join("|", templateArray);
                                expression.Element("Template").ReplaceNodes(new XCData(newTemplateValue));
                            }
                            else
                            {
                                //Perform a normal value replacement
                                expression.Element("Template").Value = string.Join("|", templateArray);
                            }
                        }

                        //Process Lookup Title Guid values
                        if (!hasReferenceField)
                        {
                            // When the template name is in the map, the new name is written to
                            // TemplateName, keeping CDATA if it had it, and to the third sub-field
                            // of part 0, and the template is stored again. This uses the array as
                            // the steps above left it.
                            string sfFieldName = expression.Element("TemplateName").Value;
                            if (TryGetLatestModelChangeValue(sfFieldName, out keyName))
                            {
                                if (keyName != null)
                                {
                                    if (expression.Element("TemplateName").FirstNode.NodeType == System.Xml.XmlNodeType.CDATA)
                                    {
                                        expression.Element("TemplateName").ReplaceNodes(new XCData(keyName));
                                    }
                                    else
                                    {
                                        expression.Element("TemplateName").Value = keyName;
                                    }

                                    var dataItem = templateArray[0].Split(new[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
                                    dataItem[2] = keyName;
                                    templateArray[0] = string.Join("~", dataItem);

                                    //Perform either a CDATA replacement with comments or a normal value replacement
                                    if (hasCommentSectionAttached)
                                    {
                                        string newTemplateValue = string.Join("|", templateArray);
                                        expression.Element("Template").ReplaceNodes(new XCData(newTemplateValue));
                                    }
                                    else
                                    {
                                        expression.Element("Template").Value = string.Join("|", templateArray);
                                    }
                                }
                            }
                        }

                        //ServiceProvider Form's Title
                        string FormSettingPath = @"TemplatePluginData/ContextTemplatePlugin/InitData";
                        // Form-setting InitData under the field: the first entry is looked up when
                        // it parses as a GUID, and the second entry is looked up in any case. The
                        // parts are then rejoined without the empty ones.
                        if (expression.XPathSelectElement(FormSettingPath) != null)
                        {
                            var DataItem = expression.Element("TemplatePluginData").Element("ContextTemplatePlugin").Element("InitData").Value.ToString().Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                            if (DataItem.Count() > 0)
                            {
                                Guid result = Guid.Empty;
                                if (Guid.TryParse(DataItem[0], out result))
                                {
                                    if (TryGetLatestModelChangeValue(result.ToString(), out keyName))
                                        DataItem[0] = keyName;
                                }

                                if (TryGetLatestModelChangeValue(DataItem[1], out keyName))
                                    if (keyName != null)
                                        DataItem[1] = keyName;

                                expression.Element("TemplatePluginData").Element("ContextTemplatePlugin").Element("InitData").Value = string.Join("|", DataItem);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rewrites the text of every Id under each Item child through the shared map. A null
        /// element changes nothing.
        /// </summary>
        private void ApplyChangesToSmartWizardExpressions(XElement expressionElement, Model model)
        {
            if (expressionElement != null)
            {
                string keyName = null;
                IEnumerable<XElement> items = expressionElement.Elements("Item");

                foreach (var item in items)
                {
                    IEnumerable<XElement> itemIdElements = item.Elements("Id");

                    foreach (var element in itemIdElements)
                    {
                        string expressionValue = element.Value;
                        if (TryGetLatestModelChangeValue(expressionValue, out keyName))
                        {
                            if (keyName != null)
                            {
                                element.Value = keyName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the SmartObject block of a secondary item reference. For each shared map entry,
        /// eleven name, display-name and id fields are read again, and any that equals the entry's
        /// key without case gets the entry's value. A field changed by one entry can therefore be
        /// matched by a later one. Association targets are then followed through the full change
        /// chain.
        /// </summary>
        private void ApplyChangesToSecondaryItemRef(XElement SecondaryItemRefElement, Model model)
        {
            try
            {
                if (SecondaryItemRefElement != null)
                {
                    string keyA = null;
                    string vlaueA = null;
                    XElement smartobject = SecondaryItemRefElement.Element("SmartObject");

                    if(smartobject != null)
                    {
                        //All elements are using the _allModelChanges dictionary which only contains changes to the model.
                        foreach (var v in _allModelChanges)
                        {
                            // Read inside the loop, so each entry sees the values earlier entries
                            // wrote. Dictionary enumeration order is unspecified, so how far a
                            // chain of entries advances depends on that order.
                            var soName = smartobject.Element("SmartObjectName") != null ? smartobject.Element("SmartObjectName").Value : null;
                            var soParentName = smartobject.Element("SmartObjectParentName") != null ? smartobject.Element("SmartObjectParentName").Value : null;
                            var soDisplayName = smartobject.Element("SmartObjectDisplayName") != null ? smartobject.Element("SmartObjectDisplayName").Value : null;
                            var soID = smartobject.Element("SmartObjectID") != null ? smartobject.Element("SmartObjectID").Value : null;
                            var soSourceId = smartobject.Element("SmartObjectSourceID") != null ? smartobject.Element("SmartObjectSourceID").Value : null;
                            var viewName = smartobject.Element("ViewName") != null ? smartobject.Element("ViewName").Value : null;
                            var viewDName = smartobject.Element("ViewDisplayName") != null ? smartobject.Element("ViewDisplayName").Value : null;
                            var viewID = smartobject.Element("ViewID") != null ? smartobject.Element("ViewID").Value : null;
                            var instanceId = smartobject.Element("InstanceID") != null ? smartobject.Element("InstanceID").Value : null;
                            var itemRefName = smartobject.Element("ItemReferenceName") != null ? smartobject.Element("ItemReferenceName").Value : null;
                            var itemRefDName = smartobject.Element("ItemReferenceDisplayName") != null ? smartobject.Element("ItemReferenceDisplayName").Value : null;

                            keyA = v.Key;
                            vlaueA = v.Value;

                            // Entries with a null key or value are skipped.
                            if (keyA != null && vlaueA != null)
                            {
                                if (!string.IsNullOrEmpty(soName) && keyA.Equals(soName, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("SmartObjectName").Value = vlaueA;
                                }


                                if (!string.IsNullOrEmpty(soParentName) && keyA.Equals(soParentName, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("SmartObjectParentName").Value = vlaueA;
                                }

                                if (!string.IsNullOrEmpty(soDisplayName) && keyA.Equals(soDisplayName, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("SmartObjectDisplayName").Value = vlaueA;
                                }

                                if (!string.IsNullOrEmpty(soID) && keyA.Equals(soID, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("SmartObjectID").Value = vlaueA;
                                }

                                if (!string.IsNullOrEmpty(soSourceId) && keyA.Equals(soSourceId, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("SmartObjectSourceID").Value = vlaueA;
                                }

                                if (!string.IsNullOrEmpty(viewName) && keyA.Equals(viewName, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("ViewName").Value = vlaueA;
                                }

                                if (!string.IsNullOrEmpty(viewDName) && keyA.Equals(viewDName, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("ViewDisplayName").Value = vlaueA;
                                }

                                if (!string.IsNullOrEmpty(viewID) && keyA.Equals(viewID, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("ViewID").Value = vlaueA;
                                }

                                if (!string.IsNullOrEmpty(instanceId) && keyA.Equals(instanceId, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("InstanceID").Value = vlaueA;
                                }

                                if (!string.IsNullOrEmpty(itemRefName) && keyA.Equals(itemRefName, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("ItemReferenceName").Value = vlaueA;
                                }

                                if (!string.IsNullOrEmpty(itemRefDName) && keyA.Equals(itemRefDName, StringComparison.OrdinalIgnoreCase))
                                {
                                    smartobject.Element("ItemReferenceDisplayName").Value = vlaueA;
                                }

                            }
                        }

                        //Update the association property targets
                        XElement soAssProps = smartobject.Element("SmartObjectAssProps");
                        // Association property targets use the chain lookup, so each target is
                        // replaced with the end of its chain rather than moved one step.
                        if(soAssProps != null)
                        {
                            foreach(XElement ap in soAssProps.Elements("SmartObjectAssProp"))
                            {
                                var target = ap.Element("Target");

                                if (target != null && !string.IsNullOrWhiteSpace(target.Value))
                                {
                                    if (TryGetLatestModelChangeValue(target.Value, out vlaueA) && vlaueA != null)
                                    {
                                        target.Value = vlaueA;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rewrites expression XML held as text in the view's Folio and in every Value under
        /// DataBindingsSettings. Template names follow the visitor map when a ComplexType is given
        /// and the shared map otherwise. For Forms templates, several parts are compared with the
        /// shared map's keys and replaced, and part 1 is rebuilt from the new value and part 5.
        /// Each element is then stored back as serialized text.
        /// </summary>
        private void ApplyFolioAndDataBindingChanges(XDocument xmlWebProcess, ITypedItem item)
        {
            try
            {
                Dictionary<string, string> changes = _allModelChanges;

                if (item is ComplexType)
                    changes = GetVisitorChanges((ComplexType)item);

                XElement Settings = xmlWebProcess.Element("Process").Element("WebWorkflowView").Element("Settings");
                var elements = new List<XElement>();

                // Get any Folio element
                XElement folio = Settings.Element("Folio"); ;
                if (folio != null)
                {
                    elements.Add(folio);
                }

                // Get any DataBinding ReferenceField Values element
                if (Settings.Element("DataBindingsSettings") != null)
                {
                    // Descendants finds Value elements at any depth in the binding settings, and
                    // each is expected to hold expression XML as text. Parse throws on any value
                    // that does not.
                    foreach (var db in Settings.Element("DataBindingsSettings").Descendants("Value"))
                    {
                        if(db != null)
                            elements.Add(db);
                    }
                }

                foreach(XElement element in elements)
                {
                    XElement parsedElement = XElement.Parse(element.Value);
                    var expressionFields = parsedElement.Elements("ExpressionField");

                    if (expressionFields == null || expressionFields.Count() == 0)
                        return;

                    foreach (XElement templateElement in expressionFields)
                    {
                        string templateText = templateElement.Element("Text").Value;
                        string templateName;
                        // When the name is in the chosen map, the end of its chain is written to
                        // TemplateName. Otherwise the out value is the unchanged name.
                        if (TryGetLatestChangeValue(templateElement.Element("TemplateName").Value, changes, out templateName))
                        {
                            templateElement.Element("TemplateName").Value = templateName;
                        }
                        string templateStr = templateElement.Element("Template").Value;
                        // StringSplitOptions.None keeps empty parts, so positions such as 2, 5 and
                        // 7 refer to fixed places in the template.
                        string[] templateArray = templateStr.Split(new[] { "|" }, StringSplitOptions.None);

                        if (templateArray.Any())
                        {
                            var firstElement = templateArray[0];
                            var tfs = firstElement.Split(new[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
                            var typefields = tfs[1];

                            if (typefields.Equals(SmartObjectItemDynamic, StringComparison.OrdinalIgnoreCase))
                            {
                                var property = changes.OfType<PropertyChangeInstruction>().Where(x => x.OldValue != null && x.OldValue.ToString().Equals(templateArray[1], StringComparison.OrdinalIgnoreCase));
                                foreach (var prop in property.Take(1))
                                {
                                    List<string> tfsNew = new List<string>(tfs);
                                    if(tfs.Count() == 4)
                                    {
                                        tfsNew.Add(Guid.Empty.ToString());
                                    }
                                    if (templateName != null)
                                    {
                                        tfsNew[2] = templateName;
                                    }
                                    templateArray[0] = string.Join("~", tfsNew.ToArray());
                                    templateArray[1] = prop.NewValue.ToString();
                                }
                            }
                            else if (typefields.Equals("Forms", StringComparison.OrdinalIgnoreCase))
                            {
                                // For Forms templates, each shared map entry is compared directly
                                // with parts 2, 3, 4, 6 and 7; all but part 2 are tested only when
                                // the template has that many parts. A match on part 2 also
                                // rebuilds part 1. Example: part 2 OldForm mapped to NewForm, with
                                // part 5 Main, gives part 1 'NewForm - Main'.
                                foreach (var c in _allModelChanges)
                                {
                                    var key = c.Key;
                                    var value = c.Value;

                                    if (key.Equals(templateArray[2], StringComparison.OrdinalIgnoreCase))
                                    {
                                        templateArray[2] = value;
                                        templateArray[1] = value + " - " + templateArray[5];
                                    }

                                    if (templateArray.Length > 3 && key.Equals(templateArray[3], StringComparison.OrdinalIgnoreCase))
                                    {
                                        templateArray[3] = value;
                                    }

                                    if (templateArray.Length > 7 && key.Equals(templateArray[7], StringComparison.OrdinalIgnoreCase))
                                    {
                                        templateArray[7] = value;
                                    }

                                    if (templateArray.Length > 4 && key.Equals(templateArray[4], StringComparison.OrdinalIgnoreCase))
                                    {
                                        templateArray[4] = value;
                                    }

                                    if (templateArray.Length > 6 && key.Equals(templateArray[6], StringComparison.OrdinalIgnoreCase))
                                    {
                                        templateArray[6] = value;
                                    }
                                }

                                // Part 0 is rebuilt from sub-fields split with RemoveEmptyEntries,
                                // so empty sub-fields are dropped: 'a~~b' becomes 'a~b'.
                                templateArray[0] = string.Join("~", tfs);
                            }

                            // The template is written back as CDATA when it was CDATA before, and
                            // as plain text otherwise.
                            if (templateElement.Element("Template").FirstNode.NodeType == System.Xml.XmlNodeType.CDATA)
                            {
                                templateElement.Element("Template").ReplaceNodes(new XCData(string.Join("|", templateArray)));
                            }
                            else
                            {
                                templateElement.Element("Template").Value = string.Join("|", templateArray.ToArray());
                            }
                        }
                    }

                    element.Value = parsedElement.ToString();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Any parse failure, including null input, returns false with a null result. Callers use
        /// it where element text may not hold XML.
        /// </summary>
        private static bool TryParseXElement(string xmlString, out XElement result)
        {
            try
            {
                result = XElement.Parse(xmlString);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Builds an old-to-new map from the property changes a visitor finds under item. Values
        /// are converted with ToString, and entries with a null old value are skipped. A later
        /// change with the same old text replaces an earlier one.
        /// </summary>
        private Dictionary<string, string> GetVisitorChanges(ComplexType item)
        {
            ChangesVisitor visitor = new ChangesVisitor();
            visitor.Begin(item, -1);

            Dictionary<string, string> changes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in visitor.Changes.OfType<PropertyChangeInstruction>())
            {
                if (c.OldValue != null)
                    changes[ToString(c.OldValue)] = ToString(c.NewValue);
            }

            return changes;
        }

        /// <summary>
        /// Fills the shared old→new map afresh from the model's changeset history, once for each
        /// deployment. Keys are the text of each old value and compare without case. A later change
        /// with the same old text overwrites an earlier one. Changes whose old value is null are
        /// skipped, so a newly set property never becomes a key.
        /// </summary>
        private void LoadModelChanges(Model model)
        {
            // The map is emptied first, so an earlier deployment's changes never reach this model.
            _allModelChanges.Clear();

            // Only property change instructions from the changeset service enter the map; other
            // change kinds are ignored.
            foreach (var item in model.GetService<IChangesetManagerService>().OfType<PropertyChangeInstruction>())
            {
                if (item.OldValue != null)
                    _allModelChanges[ToString(item.OldValue)] = ToString(item.NewValue);
            }
        }

        /// <summary>
        /// Collects the changes seen under ct into a change list and applies them to the XML. Name
        /// and Namespace property changes become rename entries, and other property changes may
        /// become directory-variable entries. The listed other change kinds are ignored, and any
        /// unknown kind throws. SmartObject guid and display-name changes are added next. The
        /// resolver rewrites the XML when the list is not empty, and the view's Name is set last.
        /// </summary>
        private void ApplyChanges(ComplexType ct, XDocument xmlWebProcess)
        {
            Changes changes = new Changes();

            using (ChangesVisitor visitor = new ChangesVisitor())
            {
                visitor.Begin(ct);
                if (visitor.Changes.Count > 0)
                {
                    foreach (SourceCode.ComponentModel.Design.IModelChange itemChange in visitor.Changes)
                    {
                        SourceCode.ComponentModel.Design.ChangeType type = itemChange.Type;
                        switch (type)
                        {
                            case SourceCode.ComponentModel.Design.ChangeType.PropertyChange:
                                var change = itemChange as PropertyChangeInstruction;

                                if (change.Property.Name == "Name" || change.Property.Name == "Namespace")
                                {
                                    RenameObject(change, ct, changes);
                                }
                                else
                                {
                                    PropertyChangeObject(itemChange, ct, changes);
                                }
                                break;
                            case SourceCode.ComponentModel.Design.ChangeType.None:
                            case SourceCode.ComponentModel.Design.ChangeType.Create:
                            case SourceCode.ComponentModel.Design.ChangeType.NestedItemDelete:
                            case SourceCode.ComponentModel.Design.ChangeType.ItemDelete:
                            case SourceCode.ComponentModel.Design.ChangeType.ArrayElementChange:
                            case SourceCode.ComponentModel.Design.ChangeType.ArrayElementMove:
                                break;
                            default:
                                // The exception reaches Deploy's catch, so an unsupported change
                                // kind fails the whole deployment.
                                throw new InvalidOperationException("Web Designer " + type + " change type not supported");
                        }
                    }
                }

                // When the visitor produced no directory-variable change, each Variable member of
                // ct is scanned so such variables still produce entries. This covers, for example,
                // a ct that has variables none of which changed.
                if (ct != null && ct.Model != null && !changes.ContainsChange(Change.ChangeType.ActiveDirectory) && ct.Members.OfType<SourceCode.ComponentModel.Variable>().Any())
                {
                    foreach (SourceCode.ComponentModel.Variable item in ct.Members.OfType<SourceCode.ComponentModel.Variable>())
                    {
                        PropertyChangeObject(ct, item.Name, item.Namespace, changes);
                    }
                }
            }

            // Runs whatever the visitor found, so guid and display-name changes are collected even
            // when no rename was seen.
            ApplyAnyAdditionalSmartObjectChanges(ct, changes);

            // do the resolving
            if (changes.Count > 0)
            {
                // The resolver runs only when there is at least one change. Otherwise the XML is
                // left as it is for the later helpers.
                ChangesResolver resolver = new ChangesResolver(xmlWebProcess.Root, changes);
                resolver.ResolveConflicts();
            }

            // store the webdesigner view's updated name
            if (xmlWebProcess.Root != null)
            {
                XElement webWorkflowView = xmlWebProcess.Root.Element("WebWorkflowView");
                if (webWorkflowView != null)
                {
                    XElement nameElement = webWorkflowView.Element("Name");
                    if (nameElement != null)
                    {
                        // Keeps the text after the first backslash, so 'Sales\Approval' gives
                        // 'Approval'. With no backslash, IndexOf returns -1, Remove(0, 0) runs and
                        // the whole name is kept.
                        nameElement.Value =  ct.Name.Remove(0, ct.Name.IndexOf("\\") + 1);
                    }
                }
            }
        }

        /// <summary>
        /// For each SmartObject type referenced under ct, reads its current guid, then visits its
        /// changes to find old and new guid and display-name values. When either changed, a field
        /// change for that reference is added, with the same name on both sides.
        /// </summary>
        private void ApplyAnyAdditionalSmartObjectChanges(ComplexType ct, Changes changes)
        {
            foreach (RefBase refItem in ReferenceVisitor.GetReferences(ct).Where(r => r.ItemType == ItemTypes.TypeRef &&
                ((r as TypeRef)).IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects") && ((r as TypeRef).BaseType) != null).Where(x => x.Model != null))
            {
                ComplexType so = (ComplexType)refItem.Model.GetItemFromReference(refItem.Id);
                if (so != null)
                {
                    bool changed = false;
                    Guid oldSOGuid = Guid.Empty;
                    // The property name must be exactly Guid, case included. If there is no such
                    // property, the starting guid stays empty.
                    Property property = so.Members.OfType<Property>().Where(x => x.Name == "Guid").FirstOrDefault();
                    if (property != null && property.Value != null)
                    {
                        ValueRef vr = property.Value.GetValueRefFromReference();
                        if (vr != null)
                        {
                            oldSOGuid = (Guid)vr.Value;
                        }
                    }

                    Guid newSOGuid = oldSOGuid;
                    string oldSOName = so.Name;
                    string newSOName = oldSOName;
                    string oldSODisplayName = so.DisplayName;
                    string newSODisplayName = oldSODisplayName;

                    using (ChangesVisitor visitor = new ChangesVisitor())
                    {
                        visitor.Begin(so);
                        foreach (SourceCode.ComponentModel.Design.PropertyChangeInstruction modelChange in visitor.Changes.Where(c => c.Type == SourceCode.ComponentModel.Design.ChangeType.PropertyChange))
                        {
                            SourceCode.ComponentModel.Design.PropertyChangeInstruction change = modelChange as SourceCode.ComponentModel.Design.PropertyChangeInstruction;
                            // The change's target is looked up in ct's model. When the target is
                            // not a Property, its parent is used instead, provided the parent is a
                            // Property.
                            var currentTargetItem = ct.Model.GetModelItem<ModelItemBase>(change.TargetItemId);

                            Property prop = currentTargetItem as Property;
                            if (prop == null)
                            {
                                if (currentTargetItem.ParentItem != null && currentTargetItem.ParentItem is Property)
                                    prop = (Property)currentTargetItem.ParentItem;
                            }

                            if (prop != null)
                            {
                                FormalNamespace chPropFN = FormalNamespace.Parse(prop.Namespace);

                                if (chPropFN.RootNamespace == "urn:SourceCode/SmartObjects/SmartObject" && prop.Name == "Guid")
                                {
                                    // Old and new values may be stored as a plain Guid or as a
                                    // reference that resolves to one; both forms are handled.
                                    if (change.OldValue is System.Guid) oldSOGuid = (Guid)change.OldValue;
                                    if (change.OldValue is RefBase) oldSOGuid = (Guid)(change.OldValue as RefBase).GetValueRefFromReference().Value;

                                    if (change.NewValue is System.Guid) newSOGuid = (Guid)change.NewValue;
                                    if (change.NewValue is RefBase) newSOGuid = (Guid)(change.NewValue as RefBase).GetValueRefFromReference().Value;

                                    changed = true;
                                }
                                

                                if (chPropFN.RootNamespace == "urn:SourceCode/SmartObjects/SmartObject" && prop.Name == "DisplayName")
                                {
                                    if (change.OldValue is string) oldSODisplayName = (string)change.OldValue;
                                    if (change.OldValue is RefBase) oldSODisplayName = (string)(change.OldValue as RefBase).GetValueRefFromReference().Value;

                                    if (change.NewValue is string) newSODisplayName = (string)change.NewValue;
                                    if (change.NewValue is RefBase) newSODisplayName = (string)(change.NewValue as RefBase).GetValueRefFromReference().Value;

                                    changed = true;
                                }
                            }

                            // Handles a DisplayName change recorded on the SmartObject type
                            // itself. This runs only when no property change above has already
                            // matched.
                            ComplexType updatedSO = currentTargetItem as ComplexType;
                            if (!changed && updatedSO != null)
                            {
                                FormalNamespace chObjFN = FormalNamespace.Parse(updatedSO.Namespace);
                                if (chObjFN.RootNamespace == "urn:SourceCode/SmartObjects/SmartObject" && change.Property.Name == "DisplayName")
                                {
                                    if (change.OldValue is string) oldSODisplayName = (string)change.OldValue;
                                    if (change.OldValue is RefBase) oldSODisplayName = (string)(change.OldValue as RefBase).GetValueRefFromReference().Value;

                                    if (change.NewValue is string) newSODisplayName = (string)change.NewValue;
                                    if (change.NewValue is RefBase) newSODisplayName = (string)(change.NewValue as RefBase).GetValueRefFromReference().Value;

                                    changed = true;
                                }
                            }
                        }
                    }

                    if (changed == true)
                    {
                        // The name is passed unchanged as both old and new, so only the guid and
                        // display name can differ in the entry.
                        BuildSmartObjectChangeObject(refItem as TypeRef, oldSOGuid.ToString(), newSOGuid.ToString(), oldSOName, newSOName, oldSODisplayName, newSODisplayName, changes);
                    }
                }
            }
        }

        /// <summary>
        /// For every referenced type inheriting the workflow-server environment field, reads its
        /// FieldValue through the query context and writes that text into each IPC Server property.
        /// With several such references, the last one read wins. Errors are logged and Deploy
        /// continues.
        /// </summary>
        private void QueryEnvironmentFieldChangesForIPC(ComplexType ct, XDocument xmlWebProcess)
        {
            try
            {
                ReferenceVisitor.GetReferences(ct);
                foreach (var item in ReferenceVisitor.GetReferences(ct))
                {
                    if (item.ItemType == ItemTypes.TypeRef)
                    {
                        TypeRef tr = item as TypeRef;
                        if (tr.IsInheritedFrom("Workflow Server", "urn:SourceCode/EnvironmentSettings/Fields"))
                        {
                            // The property for the Workflow server
                            PropertyRef sobProp = new PropertyRef(tr, "FieldValue", new FormalNamespace(tr.Namespace, tr.Namespace).ToString(), new TypeRef(DataType.String));

                            // The FieldValue property is fetched from the query context. Its
                            // resolved value is cast to string, or the text is null when the value
                            // does not resolve.
                            ValueRef valueRef = ((Property)(base.QueryContext.GetItem(GetItemOptions.Create(sobProp)).Result)).Value.GetValueRefFromReference();

                            string valueStr = null;

                            if (valueRef != null)
                            {
                                valueStr = (string)valueRef.Value;
                            }

                            ApplyChangeToXmlForIPC(valueStr, xmlWebProcess);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorMessage("QueryEnvironmentFieldChangesForIPC(ComplexType ct, XDocument xmlWebProcess)", e.Message);
            }
        }

        /// <summary>
        /// Clears the category name, display name and full path of the first WebWorkflowView and
        /// sets its CategoryId to -1. Select yields null for a view without the element, and
        /// FirstOrDefault then takes that null, so an absent element is simply skipped. Errors are
        /// only logged.
        /// </summary>
        private void ClearCategoryDetails(XDocument xmlWebProcess)
        {
            try
            {
                XElement catName = (from prop in xmlWebProcess.Elements("Process").Elements("WebWorkflowView").Select(prop => prop.Element("CategoryName"))
                                    select prop).FirstOrDefault();
                if (catName != null)
                    catName.Value = string.Empty;

                XElement catDisplayName = (from prop in xmlWebProcess.Elements("Process").Elements("WebWorkflowView").Select(prop => prop.Element("CategoryDisplayName"))
                                           select prop).FirstOrDefault();
                if (catDisplayName != null)
                    catDisplayName.Value = string.Empty;

                XElement catFP = (from prop in xmlWebProcess.Elements("Process").Elements("WebWorkflowView").Select(prop => prop.Element("CategoryFullPath"))
                                  select prop).FirstOrDefault();
                if (catFP != null)
                    catFP.Value = string.Empty;

                XElement catId = (from prop in xmlWebProcess.Elements("Process").Elements("WebWorkflowView").Select(prop => prop.Element("CategoryId"))
                                  select prop).FirstOrDefault();
                if (catId != null)
                    catId.Value = "-1";
            }
            catch (Exception e)
            {
                _logger.LogErrorMessage("ClearCategoryDetails (XDocument xmlWebProcess)", e.Message);
            }
        }

        /// <summary>
        /// Sets the Value of each IPC property whose Name is exactly Server to the given text. A
        /// null value makes the assignment throw; the exception is logged, and the remaining
        /// elements are left unchanged.
        /// </summary>
        private void ApplyChangeToXmlForIPC(string value, XDocument xmlWebProcess)
        {
            try
            {
                foreach (XElement prop in xmlWebProcess.Elements("Process")
                                                    .Elements("Activities")
                                                    .Elements("Activity")
                                                    .Elements("Event")
                                                    .Elements("EventItemProperties")
                                                    .Elements("IPC")
                                                    .Elements("Property")
                                                    .Where(prop => prop.Element("Value") != null && prop.Elements("Name").Where(name => name.Value == "Server").Any())
                                                    .Select(prop => prop.Element("Value")))
                {
                    prop.Value = value;
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorMessage("ApplyChangeToXmlForIPC(string value, XDocument xmlWebProcess)", e.Message);
            }
        }

        /// <summary>
        /// Climbs through parent complex types until it reaches one whose base type is named
        /// Activity, compared with case, and returns it. The item itself is not tested. Returns
        /// null when item is null or no such ancestor exists.
        /// </summary>
        private ComplexType FindActivityComplexType(IModelItem item)
        {
            if (item != null)
            {
                ComplexType parentComplexType = item.GetParentOfType<ComplexType>();
                if (parentComplexType != null)
                {
                    if (parentComplexType.BaseType != null && parentComplexType.BaseType.Name.Equals("Activity"))
                    {
                        return parentComplexType;
                    }
                    else
                    {
                        return FindActivityComplexType(parentComplexType);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Turns one property change into a directory-variable change. This happens only when its
        /// target is a VariableRef inside an activity and the variable is one of the two directory
        /// domain and location names. Old and new values are the resolved texts of references, or
        /// empty when a value is not a reference or does not resolve.
        /// </summary>
        private void PropertyChangeObject(SourceCode.ComponentModel.Design.IModelChange change, ComplexType complexType, Changes changes)
        {
            PropertyChangeInstruction property = change as PropertyChangeInstruction;

            string oldValue = string.Empty;
            string newValue = string.Empty;

            RefBase oldR = property.OldValue as RefBase;
            RefBase newR = property.NewValue as RefBase;

            if (oldR != null)
            {
                var oldValueRef = oldR.GetValueRefFromReference();

                if (oldValueRef != null)
                {
                    if (oldValueRef.Value != null)
                    {
                        oldValue = (oldValueRef.Value).ToString();
                    }
                }
            }

            if (newR != null)
            {
                var newValueRef = newR.GetValueRefFromReference();

                if (newValueRef != null)
                {
                    if (newValueRef.Value != null)
                    {
                        newValue = (newValueRef.Value).ToString();
                    }
                }
            }

            VariableRef variableRef = complexType.Model.GetModelItem<VariableRef>(change.TargetItemId);
            if (variableRef != null)
            {
                ComplexType ct = FindActivityComplexType(variableRef);

                // A variable outside any activity produces no entry.
                if (ct == null)
                    return;

                string name = variableRef.Name;

                //not all activities expose variables but many do, in addition the Active Directory Location/Domain
                //props are special case handled, other activities should be added here if necessary
                if (name == "Active Directory Domain" || name == "Active Directory Location")
                {
                    string xpath = @"Event/EventItemProperties";
                    changes.Add(new Change(Change.ChangeType.ActiveDirectory, new Variable(variableRef.Name, oldValue), new Variable(variableRef.Name, newValue), ct.Name, xpath));
                }
            }
        }

        /// <summary>
        /// Adds a directory-variable entry for each matching VariableRef in the model, with old and
        /// new both holding the variable's current value. The loop stops at the first variable that
        /// has no containing activity.
        /// </summary>
        private void PropertyChangeObject(ComplexType complexType, string variableName, string variableNamespace, Changes changes)
        {
            var vars = complexType.Model.GetModelItemsByName<VariableRef>(variableName, variableNamespace);
            if (vars != null)
            {
                foreach (var variableRef in vars)
                {
                    ComplexType ct = FindActivityComplexType(variableRef);

                    if (ct == null)
                        return;

                    string xpath = string.Empty;
                    string name = variableRef.Name;

                    //not all activities expose variables but many do, in addition the Active Directory Location/Domain
                    //props are special case handled, other activities should be added here if necessary
                    if (name == "Active Directory Domain" || name == "Active Directory Location")
                    {
                        xpath = @"Event/EventItemProperties";

                        changes.Add(new Change(Change.ChangeType.ActiveDirectory,
                            new Variable(variableName, variableRef.GetValueRefFromReference().Value.ToString()),
                            new Variable(variableName, variableRef.GetValueRefFromReference().Value.ToString()),
                            ct.Name, xpath));
                    }
                }
            }
        }

        /// <summary>
        /// Handles a Name or Namespace change. When the target is a TypeRef whose base type is
        /// SmartObject, Form or Service Instance, it works out the old and new guids and display
        /// names and adds SmartObject and form change entries. For a Role in the identities
        /// namespace, it adds a role entry.
        /// </summary>
        private void RenameObject(PropertyChangeInstruction change, ComplexType complexType, Changes changes)
        {
            // Name and namespace changes hold strings. A value of another type fails the cast and
            // ends the deployment through Deploy's catch.
            string oldValue = (string)change.OldValue;
            string newValue = (string)change.NewValue;

            TypeRef tr = complexType.Model.GetModelItem<TypeRef>(change.TargetItemId);

            if (tr != null && tr.BaseType != null)
            {
                // A temporary type with the old name and the same namespace and base type lets the
                // pre-rename item be fetched from the model below.
                ComplexType tmpComplexType = new ComplexType(oldValue, tr.Namespace, tr.BaseType.CreateClone<TypeRef>());


                if (string.Equals(tr.BaseType.Name, "SmartObject", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(tr.BaseType.Name, "Form", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(tr.BaseType.Name, "Service Instance", StringComparison.OrdinalIgnoreCase))
                {
                    string oldSOGuid = string.Empty;
                    string newSOGuid = string.Empty;
                    string oldSOName = string.Empty;
                    string newSOName = string.Empty;

                    // currentSOCopy is fetched by the current reference from the query context,
                    // and newSO by the old name from the model. Either is null when not found.
                    ComplexType currentSOCopy = GetItem<ComplexType>(base.QueryContext, tr);
                    ComplexType newSO = GetItem<ComplexType>(complexType.Model, (TypeRef)tmpComplexType);

                    // When the model holds the Guid property, the new guid is its current value.
                    // The old guid comes from the first property change whose old value resolves
                    // through a reference; if there is none, old equals new.
                    Property propertyValue = (Property)complexType.Model.GetItem(GetItemOptions.Create(new PropertyRef(tr, "Guid", new TypeRef(DataType.Guid)))).Result;
                    if(propertyValue != null)
                    {
                        newSOGuid = propertyValue.Value.GetValueRefFromReference().Value.ToString();
                        foreach (var item in propertyValue.GetChanges())
                        {
                            if (item is PropertyChangeInstruction && string.IsNullOrEmpty(oldSOGuid))
                            {
                                object itemvalue = ((PropertyChangeInstruction)item).OldValue;
                                if (itemvalue is RefBase)
                                {
                                    var valueRef = ((RefBase)itemvalue).GetValueRefFromReference();
                                    if (valueRef != null)
                                    {
                                        if (valueRef.Value != null)
                                        {
                                            oldSOGuid = valueRef.Value.ToString();
                                        }
                                    }
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(oldSOGuid))
                        {
                            oldSOGuid = newSOGuid;
                        }
                    }
                    else
                    {
                        // Without that property, the guids come from the two fetched items, old
                        // from newSO and new from currentSOCopy. Each is used only when it holds a
                        // Guid value.
                        var oldSOGuidTmp = GetValue<Guid>(newSO?.GetMember<Property>("Guid"));
                        var newSOGuidTmp = GetValue<Guid>(currentSOCopy.GetMember<Property>("Guid"));

                        if (oldSOGuidTmp.HasValue)
                            oldSOGuid = oldSOGuidTmp.Value.ToString();

                        if (newSOGuidTmp.HasValue)
                            newSOGuid = newSOGuidTmp.Value.ToString();

                        if (string.IsNullOrEmpty(oldSOGuid))
                        {
                            oldSOGuid = newSOGuid;
                        }
                    }

                    // The new display name is the current item's. The old one comes from the old
                    // value of the current item's first property change, when that item belongs to
                    // a model. Failing that, the pre-rename item's display name is used, and
                    // finally the new name if everything else is empty.
                    var currentSODName = currentSOCopy?.DisplayName;
                    if (currentSODName != null)
                    {
                        newSOName = currentSODName;

                        if (currentSOCopy.Model != null)
                        {
                            foreach (var item in currentSOCopy.GetChanges())
                            {
                                if (item is PropertyChangeInstruction && string.IsNullOrEmpty(oldSOName))
                                {
                                    oldSOName = ((PropertyChangeInstruction)item).OldValue.ToString();
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(oldSOName))
                        {
                            string tempOldSODName = (newSO?.DisplayName);
                            if (tempOldSODName == null)
                                tempOldSODName = oldSOName;

                            oldSOName = tempOldSODName;

                            string tempNewSODName = currentSOCopy?.DisplayName;
                            if (tempNewSODName == null)
                                tempNewSODName = newSOName;

                            newSOName = tempNewSODName;

                            if (string.IsNullOrEmpty(oldSOName))
                            {
                                oldSOName = newSOName;
                            }
                        }
                    }
                    else
                    {
                        string tempOldSODName = (newSO?.DisplayName);
                        if (tempOldSODName == null)
                            tempOldSODName = oldSOName;

                        oldSOName = tempOldSODName;

                        string tempNewSODName = currentSOCopy?.DisplayName;
                        if (tempNewSODName == null)
                            tempNewSODName = newSOName;

                        newSOName = tempNewSODName;

                        if (string.IsNullOrEmpty(oldSOName))
                        {
                            oldSOName = newSOName;
                        }
                    }

                    // The renamed names go in as name arguments and the display names as
                    // display-name arguments. Each builder checks the base type itself, so exactly
                    // one of the two adds entries.
                    BuildSmartObjectChangeObject(tr, oldSOGuid, newSOGuid, oldValue, newValue, oldSOName, newSOName, changes);
                    BuildSmartFormsChangeObject(tr, oldSOGuid, newSOGuid, oldValue, newValue, changes);
                }

                //Role
                if (string.Equals(tr.BaseType.Name, "Role", StringComparison.OrdinalIgnoreCase) && string.Equals(tr.BaseType.Namespace, "urn:SourceCode/Identities", StringComparison.OrdinalIgnoreCase))
                {
                    BuildRoleChangeObject(tr, oldValue, newValue, changes);
                }
            }
        }

        /// <summary>
        /// Returns the item the context finds for refBase when it is a T. Returns null for a null
        /// reference, for no result, or for a result of another type.
        /// </summary>
        private static T GetItem<T>(IQueryContext context, TypedItemRefBase refBase) where T : class
        {
            if (refBase == null)
                return null;

            var result = context.GetItem(GetItemOptions.CreateInclude(refBase, CachedItemFlags));
            if (result == null || result.Result == null)
                return null;

            return result.Result as T;
        }

        /// <summary>
        /// Returns the property's resolved value when it is boxed as T. Returns null for an absent
        /// property, a null or unresolved value, or a value of another type. For example, a Guid
        /// value gives a Guid, while a Guid stored as text gives null.
        /// </summary>
        private static T? GetValue<T>(Property property)
            where T : struct
        {
            if (property == null || property.Value == null)
                return null;

            ValueRef valueRef = property.Value.GetValueRefFromReference();
            if (valueRef == null || !(valueRef.Value is T))
                return null;

            return (T)valueRef.Value;
        }

        /// <summary>
        /// Adds a SmartObjectFieldPart change for a SmartObject or Service Instance reference. The
        /// reference's parent type decides the subsection path inside the activity's XML, and the
        /// code then climbs to the enclosing Activity type. An entry is added once per activity,
        /// subsection and old guid. When no activity is found nothing is added; when no rule
        /// matches, the subsection path stays empty.
        /// </summary>
        private void BuildSmartObjectChangeObject(TypeRef tr, string oldGuid, string newGuid, string oldName, string newName, string oldDisplayName, string newDisplayName, Changes changes)
        {
            //SharePoint Reference
            if (string.Equals(tr.BaseType.Name, "SmartObject", StringComparison.OrdinalIgnoreCase) || string.Equals(tr.BaseType.Name, "Service Instance", StringComparison.OrdinalIgnoreCase))
            {
                ComplexType ctChanged = tr.GetParentOfType<ComplexType>();
                FormalNamespace refNSFN = FormalNamespace.Parse(ctChanged.Namespace);
                string subSectionXPath = string.Empty;

                // Direct parent types are tested first. A SmartObject event item, a smart wizard
                // XML control and a smart wizard item reference each have a fixed path.
                if (ctChanged.BaseType != null && ctChanged.BaseType.Name.Equals("SmartObjectEventItem", StringComparison.OrdinalIgnoreCase))
                {
                    subSectionXPath = @"Event/EventItemProperties/SmartObject";
                }
                else if (ctChanged.BaseType.Namespace.Equals("urn:SourceCode/SmartWizards", StringComparison.InvariantCultureIgnoreCase)
                        && ctChanged.BaseType.Name.Equals("SmartWizardXmlControl", StringComparison.InvariantCultureIgnoreCase))
                {
                    subSectionXPath = @"Event/EventItemProperties/Property[Name='myfields']";
                }
                else if (ctChanged.BaseType.Namespace.Equals("urn:SourceCode/SmartWizards", StringComparison.InvariantCultureIgnoreCase)
                        && ctChanged.BaseType.Name.Equals("SmartWizardItemRef", StringComparison.InvariantCultureIgnoreCase))
                {
                    subSectionXPath = @"itemReferences";
                }
                else
                {
                    // For other parents the code moves up one level and tests the grandparent. The
                    // namespace atoms below still come from the direct parent's namespace.
                    ctChanged = ctChanged.GetParentOfType<ComplexType>();
                    if (string.Equals(ctChanged.Name, "NotificationMessage", StringComparison.OrdinalIgnoreCase)
                        && ctChanged.IsInheritedFrom("NotificationMessage", "urn:SourceCode/Workflow"))
                    {
                        subSectionXPath = @"ClientEmail";
                    }
                    else if (refNSFN.AtomCount > 3 && string.Equals(refNSFN[3].PropertyName, "FormParameters", StringComparison.OrdinalIgnoreCase))
                    {
                        subSectionXPath = @"FormPluginData/ParametersSettings";
                    }
                    else if (string.Equals(ctChanged.BaseType.Name, "Outcome", StringComparison.OrdinalIgnoreCase))
                    {
                        // The outcome's name is placed into the path's attribute filter as it is.
                        subSectionXPath = @"Outcomes/Outcome[@name='" + ctChanged.Name + "']";
                    }
                    else if (string.Equals(ctChanged.BaseType.Name, "DestinationRule", StringComparison.OrdinalIgnoreCase))
                    {
                        subSectionXPath = @"Destinations/DestinationSet";
                    }
                    else if (refNSFN.AtomCount > 2 && string.Equals(refNSFN[1].PropertyName, "Escalations", StringComparison.OrdinalIgnoreCase))
                    {
                        var ctChangedParent = ctChanged.ParentItem?.ParentItem;
                        if (ctChangedParent != null && (ctChangedParent as ComplexType).BaseType.Name == "EscalateAfterRule")
                        {
                            subSectionXPath = @"MultiEscal/Escalation[Name='" + refNSFN[1].ItemName.Replace(refNSFN[0].ItemName + " ", string.Empty) + @"']/After";
                        }
                        else if (ctChangedParent != null && (ctChangedParent as ComplexType).BaseType.Name == "EscalateOnRule")
                        {
                            subSectionXPath = @"MultiEscal/Escalation[Name='" + refNSFN[1].ItemName.Replace(refNSFN[0].ItemName + " ", string.Empty) + @"']/On";
                        }
                        else if (string.Equals(refNSFN[2].PropertyName, "MailAction", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(ctChanged.Name, "Body", StringComparison.OrdinalIgnoreCase))
                            {
                                subSectionXPath = @"MultiEscal/Escalation[Name='" + refNSFN[1].ItemName.Replace(refNSFN[0].ItemName + " ", string.Empty) + @"']/SilverlightEmail/" + "Message";
                            }
                            else
                            {
                                subSectionXPath = @"MultiEscal/Escalation[Name='" + refNSFN[1].ItemName.Replace(refNSFN[0].ItemName + " ", string.Empty) + @"']/SilverlightEmail/" + ctChanged.Name;
                            }
                        }
                    }
                    else if (ctChanged.GetParentOfType<ComplexType>() != null
                        && string.Equals(ctChanged.GetParentOfType<ComplexType>().Name, "NotificationMessage", StringComparison.OrdinalIgnoreCase))
                    {
                        subSectionXPath = @"ClientEmail";
                    }
                    else if (string.Equals(ctChanged.BaseType.Name, "SucceedingRule", StringComparison.OrdinalIgnoreCase))
                    {
                        subSectionXPath = @"Outcomes/Outcome";
                    }
                    else if (ctChanged.GetParentOfType<ComplexType>() != null && ctChanged.GetParentOfType<ComplexType>().IsInheritedFrom("Escalation", "urn:SourceCode/Workflow"))
                    {
                        // Climbs to the Activity type and cuts the activity name plus one
                        // separator character from the escalation's name. For example, activity
                        // Review and escalation 'Review Reminder' give 'Reminder', whose XML
                        // special characters are then escaped.
                        var currentCT = ctChanged;
                        while ((currentCT != null) && currentCT.BaseType != null && !currentCT.BaseType.Name.Equals("Activity", StringComparison.OrdinalIgnoreCase))
                        {
                            currentCT = currentCT.GetParentOfType<ComplexType>();
                        }

                        string escalationIdentifier = ctChanged.GetParentOfType<ComplexType>().Name.Substring(currentCT.Name.Length + 1);
                        subSectionXPath = @"MultiEscal/Escalation[Name='" + System.Security.SecurityElement.Escape(escalationIdentifier) + "']";
                    }
                }

                // Climbs from the chosen type to the nearest Activity type, comparing without
                // case. That type's name becomes the entry's activity name.
                while (ctChanged != null && ctChanged.BaseType != null && !ctChanged.BaseType.Name.Equals("Activity", StringComparison.OrdinalIgnoreCase))
                {
                    ctChanged = ctChanged.GetParentOfType<ComplexType>();
                }

                // The duplicate check matches activity and subsection without case and the old
                // guid exactly. A new entry is added only when nothing matches.
                if (changes.Where(x => ctChanged != null && string.Equals(x.ActivityName, ctChanged.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(x.SubSectionXPath, subSectionXPath, StringComparison.OrdinalIgnoreCase) && x.Type == Change.ChangeType.SmartObjectFieldPart && (x.OldValue as SmartObjectFieldPart).Value == oldGuid).Count() == 0)
                {
                    if(ctChanged != null)
                        changes.Add(new Change(Change.ChangeType.SmartObjectFieldPart, new SmartObjectFieldPart(oldGuid, oldName, oldDisplayName), new SmartObjectFieldPart(newGuid, newName, newDisplayName), ctChanged.Name, subSectionXPath));
                }
            }
        }

        /// <summary>
        /// Adds FormsPage changes for a Form reference. A FormsIntegration parent gives a
        /// process-level entry; any other parent gives an entry for the enclosing activity's form
        /// settings. Process-level RibbonBarParams and CtxParams entries follow under the condition
        /// below.
        /// </summary>
        private void BuildSmartFormsChangeObject(TypeRef tr, string oldGuid, string newGuid, string oldName, string newName, Changes changes)
        {
            if (string.Equals(tr.BaseType.Name, "Form", StringComparison.OrdinalIgnoreCase))
            {
                ComplexType ctChanged = tr.GetParentOfType<ComplexType>();
                FormalNamespace refNSFN = FormalNamespace.Parse(ctChanged.Namespace);
                string subSectionXPath = string.Empty;
                bool processSettings = false;

                if (string.Equals(ctChanged.BaseType.Name, "FormsIntegration", StringComparison.OrdinalIgnoreCase))
                {
                    processSettings = true;
                }
                else
                {
                    subSectionXPath = @"FormPluginData/FormSettings";
                }

                while (ctChanged != null && ctChanged.BaseType != null && !ctChanged.BaseType.Name.Equals("Activity", StringComparison.OrdinalIgnoreCase))
                {
                    ctChanged = ctChanged.GetParentOfType<ComplexType>();
                }

                if (processSettings)
                {
                    changes.Add(new Change(Change.ChangeType.FormsPage, new FormsPage(oldName, oldGuid), new FormsPage(newName, newGuid), @"ProcessSettings"));
                }
                else
                {
                    if(ctChanged != null)
                        changes.Add(new Change(Change.ChangeType.FormsPage, new FormsPage(oldName, oldGuid), new FormsPage(newName, newGuid), ctChanged.Name, subSectionXPath));
                }

                // The two parameter entries are added only when no ProcessSettings FormsPage entry
                // with this subsection and old guid exists yet.
                if (changes.Where(x => string.Equals(x.ActivityName, @"ProcessSettings", StringComparison.OrdinalIgnoreCase)
                && string.Equals(x.SubSectionXPath, subSectionXPath, StringComparison.OrdinalIgnoreCase)
                && x.Type == Change.ChangeType.FormsPage && (x.OldValue as FormsPage).Guid == oldGuid).Count() == 0)
                {
                    changes.Add(new Change(Change.ChangeType.FormsPage, new FormsPage(oldName, oldGuid), new FormsPage(newName, newGuid), @"ProcessSettings", @"RibbonBarParams"));
                    changes.Add(new Change(Change.ChangeType.FormsPage, new FormsPage(oldName, oldGuid), new FormsPage(newName, newGuid), @"ProcessSettings", @"CtxParams"));
                }
            }
        }

        /// <summary>
        /// Adds a Role change for a renamed role. The grandparent type decides the subsection:
        /// Destinations under a DestinationRule, empty otherwise. An entry is added once per
        /// activity, subsection and old role name.
        /// </summary>
        private void BuildRoleChangeObject(TypeRef tr, string oldName, string newName, Changes changes)
        {
            if (string.Equals(tr.BaseType.Name, "Role", StringComparison.OrdinalIgnoreCase))
            {
                ComplexType ctChanged = tr.GetParentOfType<ComplexType>();
                string subSectionXPath = string.Empty;

                ctChanged = ctChanged.GetParentOfType<ComplexType>();
                if (string.Equals(ctChanged.BaseType.Name, "DestinationRule", StringComparison.OrdinalIgnoreCase))
                {
                    subSectionXPath = @"Destinations";
                }

                while (ctChanged != null && ctChanged.BaseType != null && !ctChanged.BaseType.Name.Equals("Activity", StringComparison.OrdinalIgnoreCase))
                {
                    ctChanged = ctChanged.GetParentOfType<ComplexType>();
                }

                if (changes.Where(x => ctChanged != null && string.Equals(x.ActivityName, ctChanged.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(x.SubSectionXPath, subSectionXPath, StringComparison.OrdinalIgnoreCase) && x.Type == Change.ChangeType.Role && (x.OldValue as Role).Name == oldName).Count() == 0)
                {
                    if (ctChanged != null)
                        changes.Add(new Change(Change.ChangeType.Role, new Role(oldName), new Role(newName), ctChanged.Name, subSectionXPath));
                }
            }
        }

        /// <summary>
        /// Used for ISupportQueryItem
        /// </summary>
        /// <param name="options">Find options</param>
        /// <returns>Array of matching results</returns>
        public override FindItemsResult FindItems(QueryItemOptions options)
        {
            // Only explicit selection gets an answer: property references go to FindProperties and
            // type references to FindComplexTypes. Every other mode or item type gets an empty
            // result.
            switch (options.SelectionMode)
            {
                case QueryItemSelectionMode.Explicit: //particular item/section only
                    {
                        switch (options.Item.ItemType)
                        {
                            case ItemTypes.PropertyRef://Property Reference was requested..
                                PropertyRef propertyRef = options.Item as PropertyRef;
                                return new FindItemsResult(FindProperties(options));
                            case ItemTypes.TypeRef://complex type reference was requested
                                return new FindItemsResult(FindComplexTypes(options));
                            default: //an unexpected request, ignore it
                                break;
                        }
                        break;
                    }
            }

            return new FindItemsResult(Enumerable.Empty<TypedItemRefBase>());
        }

        /// <summary>
        /// An iterator, so nothing runs until the caller enumerates the result, and the wildcard
        /// context stays open during enumeration. It answers ID property requests on web workflow
        /// types: by process ID when the request carries an int value, and by the parent type's
        /// name pattern otherwise.
        /// </summary>
        private IEnumerable<TypedItemRefBase> FindProperties(QueryItemOptions options)
        {
            PropertyRef propertyRef = (PropertyRef)options.Item;

            using (Wildcard.OpenContext())
            {
                Wildcard wcMemberName = Wildcard.Create(propertyRef.Name);
                Wildcard wcTargetName = Wildcard.Create(((TypeRef)propertyRef.FindParentTargetOfType<TypeRef>()).Name);

                // The requested texts are used as patterns and tested against the fixed namespace
                // and the ID name.
                if (Wildcard.Create(((TypeRef)propertyRef.FindParentTargetOfType<TypeRef>()).Namespace).IsMatch("urn:SourceCode/WebWorkflows")
                        && wcMemberName.IsMatch("ID")
                    )
                {
                    ValueRef id = propertyRef.Value.GetValueRefFromReference();

                    object value = (id != null && id.Value != null) ? id.Value : null;

                    // Only a boxed int takes the ID path. A null, a long or any other value falls
                    // through to the name search.
                    if (value is int)
                    {
                        var wfName = _dataAccessLayer.GetLatestDeployedProcessById((int)value);

                        if (!String.IsNullOrEmpty(wfName))
                        {
                            yield return new PropertyRef(new TypeRef(wfName, "urn:SourceCode/WebWorkflows", baseTypeRef), "ID", new TypeRef(DataType.Int));
                        }
                    }
                    else
                    {
                        // The data layer receives the raw name pattern. Each returned name is
                        // filtered again with the wildcard before a reference is yielded.
                        IEnumerable<string> wfNames = _dataAccessLayer.GetLatestDeployedProcessesByWildcardName(((TypeRef)propertyRef.FindParentTargetOfType<TypeRef>()).Name);

                        foreach (string wfName in wfNames)
                        {
                            if (wcTargetName.IsMatch(wfName))
                            {
                                {
                                    yield return new PropertyRef(new TypeRef(wfName, "urn:SourceCode/WebWorkflows", baseTypeRef), "ID", new TypeRef(DataType.Int));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields references to deployed web workflow types whose names match the requested
        /// pattern. It answers only when a base type is given and the base name, base namespace and
        /// type namespace patterns match Workflow, the workflow namespace and the web workflows
        /// namespace. Like FindProperties, it runs lazily on enumeration.
        /// </summary>
        private IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options)
        {
            //complex types were requested..
            TypeRef typeRef = (TypeRef)options.Item;

            if (typeRef.BaseType != null)
            {
                //only using WildCard for base type name and base type namespace.  If its a wild card, we want to ignore the whole thing.
                using (Wildcard.OpenContext())
                {
                    Wildcard wcBaseTypeName = Wildcard.Create(typeRef.BaseType.Name);
                    Wildcard wcBaseTypeNamespace = Wildcard.Create(typeRef.BaseType.Namespace);
                    Wildcard wcTRName = Wildcard.Create(typeRef.Namespace);

                    if (wcBaseTypeNamespace.IsMatch("urn:SourceCode/Workflow")
                        && wcBaseTypeName.IsMatch("Workflow")
                        && wcTRName.IsMatch("urn:SourceCode/WebWorkflows"))
                    {
                        // Name matching ignores case and uses culture rules.
                        Wildcard wcN = Wildcard.Create(typeRef.Name, WildcardOptions.IgnoreCase | WildcardOptions.Cultured);

                        IEnumerable<string> wfNames = _dataAccessLayer.GetLatestDeployedProcessesByWildcardName(typeRef.Name);

                        foreach (string wfName in wfNames)
                        {
                            if (wcN.IsMatch(wfName))
                            {
                                {
                                    yield return new TypeRef(wfName, "urn:SourceCode/WebWorkflows", baseTypeRef);
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Used for ISupportDefinition
        /// </summary>
        /// <param name="memberRef">The reference whose definition is requested</param>
        /// <returns>The definition stream, or null</returns>
        public override System.IO.Stream GetItemDefinition(MemberRefBase memberRef)
        {
            // Only a TypeRef in the web workflows namespace, compared with case, gets a stream;
            // anything else returns null.
            if (memberRef == null)
                throw new ArgumentNullException("typeRef");

            //its a Complex Type that we are looking for..
            if (memberRef.ItemType == ItemTypes.TypeRef && string.Equals(memberRef.Namespace, "urn:SourceCode/WebWorkflows"))
                return WriteDefinitionToStream((TypeRef)memberRef);

            return null;
        }

        /// <summary>
        /// Writes the latest deployed XML for the name into a new memory stream as UTF-8 without a
        /// declaration. CloseOutput false keeps the stream open when the writer is disposed, and
        /// the position is reset to 0 so the caller reads from the start. With no stored XML the
        /// stream is empty. The caller owns the stream.
        /// </summary>
        private MemoryStream WriteDefinitionToStream (TypeRef typeRef)
        {
            MemoryStream ms = new MemoryStream();

            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Encoding = System.Text.Encoding.UTF8;
            xws.OmitXmlDeclaration = true;
            xws.CloseOutput = false;
            string mimeType = string.Empty;

            using (XmlWriter writer = XmlWriter.Create(ms, xws))
            {
                string xmlData = this._dataAccessLayer.GetLatestDeployedProcessXMlByProcessName(typeRef.Name, out mimeType);

                if (!String.IsNullOrEmpty(xmlData))
                {
                    // WriteRaw copies the stored text as it is, without checking or escaping it.
                    writer.WriteRaw(xmlData);
                    writer.Flush();
                }
            }

            ms.Seek(0, 0);
            return ms;
        }

        /// <summary>
        /// Used for ISupportModelItem
        /// </summary>
        /// <param name="options">The item to get</param>
        /// <returns>The item result</returns>
        public override GetItemResult GetItem(GetItemOptions options)
        {
            // Property references build their parent type first, value references are passed to
            // the query context, and type references are rebuilt from deployed XML. Any other item
            // type returns null.
            switch (options.Item.ItemType)
            {
                case ItemTypes.PropertyRef:
                    return GetProperty(options);
                case ItemTypes.ValueRef:
                    return base.QueryContext.GetItem(options);
                case ItemTypes.TypeRef:
                    return GetComplexType(options);
            }
            return null;
        }

        /// <summary>
        /// For a parent in the web workflows namespace, compared without case, rebuilds the type
        /// with the SingleLife flag so that it has an ID member. It then returns the first Property
        /// whose name matches exactly. Otherwise, or when no process is stored, the result is
        /// empty.
        /// </summary>
        private GetItemResult GetProperty(GetItemOptions options)
        {
            PropertyRef propertyRef = (PropertyRef)options.Item;
            TypeRef parentRef = propertyRef.FindParentTargetOfType<TypeRef>();

            if (string.Equals(parentRef.Namespace, "urn:SourceCode/WebWorkflows", StringComparison.OrdinalIgnoreCase))
            {
                ComplexType newCT = (ComplexType)this.GetItem(GetItemOptions.CreateInclude(parentRef, GetOptionFlags.SingleLife)).Result;

                if (newCT != null)
                    return new GetItemResult(newCT.Members.Where(x => x is Property && ((Property)x).Name.Equals(propertyRef.Name, StringComparison.Ordinal)).FirstOrDefault());
            }

            return new GetItemResult();
        }

        private GetItemResult GetComplexType(GetItemOptions options)
        {
            TypeRef typeRef = (TypeRef)options.Item;
            string temp = null;

            // The out value is the stored list type, which decides below whether workflow-setting
            // references are added.
            return WebProcessComplexType(this._dataAccessLayer.GetLatestDeployedProcessXMlByProcessName(typeRef.Name, out temp), options, temp);
        }

        /// <summary>
        /// Builds a type for a deployed process from its stored XML; with no XML the result holds
        /// null. The option flags choose what is added: an ID property for SingleLife; process,
        /// workflow-setting and item references for Completelife; and a hashed definition for
        /// Definition. The contents-weaving flag is always set on a built type.
        /// </summary>
        private GetItemResult WebProcessComplexType(string webProcessData, GetItemOptions options, string listType)
        {
            TypeRef typeRef = (TypeRef)options.Item;

            GetItemResult result = new GetItemResult(); ;
            ComplexType newCT = null;

            if (!string.IsNullOrEmpty(webProcessData) && !string.IsNullOrEmpty(webProcessData))
            {
                newCT = new ComplexType(typeRef.Name, "urn:SourceCode/WebWorkflows", baseTypeRef);

                // The display name is the part after the first backslash, so 'Sales\Approval'
                // gives 'Approval'. A name without a backslash is kept whole.
                newCT.DisplayName = typeRef.Name.Remove(0, typeRef.Name.IndexOf("\\") + 1);
                string[] processInfo = new string[1] { typeRef.Name };

                if (options.Contains(GetOptionFlags.SingleLife))
                {

                    //get process id
                    long pId = _dataAccessLayer.GetLatestDeployedProcessByProcessName(processInfo[0]);

                    {
                        // The ID property holds the latest deployed process ID, in a namespace
                        // formed from the web workflows namespace and the type name.
                        newCT.Members.Add(new Property("ID", new FormalNamespace("urn:SourceCode/WebWorkflows", newCT.Name).ToString(),
                            new TypeRef(DataType.Int),
                            AssignableModifiers.End,
                            new ValueRef(pId), false));


                        if (newCT.Members.Count < 1)
                        {
                            LogMessage(ErrorMessageType.Error, "WebProcessComplexType(TypeRef typeRef, string webProcessData)", string.Format("{0}: {1}", SERVER_TYPE, "Could not find Process '" + processInfo[0].ToString() + "'"));
                            return null;
                        }
                    }
                }

                if (options.Contains(GetOptionFlags.Completelife))
                {
                    // The process reference is added in the workflows namespace with a fixed
                    // base-type chain, so a built type points at a process type of the same name.
                    TypeRef tmpTR = new TypeRef(typeRef.Name, "urn:SourceCode/Workflows", new TypeRef("Process", "urn:SourceCode/Workflow", new TypeRef("Object", "urn:SourceCode/Workflow", new TypeRef("PersistableObject", "urn:SourceCode/ComponentModel"))));
                    newCT.References.Add(tmpTR);

                    // The list type is compared without case, and only FormsSP adds
                    // workflow-setting references.
                    if (listType.Equals("FormsSP", StringComparison.OrdinalIgnoreCase))
                    {
                        GetWorkflowSettingsReferences(typeRef, newCT);
                    }

                    GetItemReferences(webProcessData, newCT);
                }

                if (options.Contains(GetOptionFlags.Definition))
                {
                    // The definition stream comes from GetItemDefinition for the built type's
                    // reference and is disposed after hashing. The file item's namespace adds
                    // FileDefinitions under the type's name.
                    using (System.IO.Stream sha1Stream = this.GetItemDefinition(newCT.GetReference()))
                    {
                        FormalNamespace fN = new FormalNamespace(new FormalNamespace(typeRef.Namespace, typeRef.Name), "FileDefinitions");
                        newCT.Definition = new FileItem(typeRef.Name, fN.ToString(), SHACalculator.ComputeSHA(sha1Stream));
                    }
                }

                newCT.Flags |= ComplexTypeFlags.WeavesContents;
            }
            result.Result = newCT;
            return result;
        }

        private TypeRef GetViewReferencesFromItemRef(string webProcessData, ComplexType ct)
        {
            XDocument doc = null;
            try
            {
                doc = XDocument.Parse(webProcessData, LoadOptions.PreserveWhitespace);

                //Only execute the below code if there are nested Item References within the XML as it will need to be parsed again.
                if (doc.Descendants("ItemReference").Any())
                {
                    string ns = ct.CreateNamespace();

                    ComplexType ctSP = new ComplexType("SmartFormsViewRefs", ns);
                    ct.Members.Add(ctSP);

                    foreach(XElement item in doc.Descendants("ItemReference"))
                    {
                        XElement expressionField = XElement.Parse(item.Value).Element("ExpressionField");

                        string text = expressionField.Element("Text").Value;
                        string name = expressionField.Element("TemplateName").Value;
                        string template = expressionField.Element("Template").Value;
                        string[] templateArray = template.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                        if (templateArray.Any())
                        {
                            TypeRef viewRef = (TypeRef)base.QueryContext.FindItems(QueryItemOptions.Create(new TypeRef(templateArray[8], "urn:SourceCode/SmartForms/View", new TypeRef("View", "urn:SourceCode/SmartForms")))).Result.FirstOrDefault();
                            if (viewRef != null)
                            {
                                ctSP.References.Add(viewRef);

                                PropertyRef viewGuid = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(viewRef, "Guid", new TypeRef(DataType.Guid)))).Result.FirstOrDefault();
                                if (viewGuid != null)
                                {
                                    ctSP.References.Add(viewGuid);
                                }

                                return viewRef;
                            }
                        }
                    }
                }

                return null;
            }
            finally
            {
                doc = null;
            }
        }

        private TypeRef GetFormReferences(string webProcessData, ComplexType ct, HashSet<TypeRef> addedReferences)
        {
            XDocument doc = null;
            try
            {
                doc = XDocument.Parse(webProcessData, LoadOptions.PreserveWhitespace);

                if (doc.Descendants("FormSettings").Any())
                {
                    string ns = ct.CreateNamespace();

                    ComplexType ctSP = new ComplexType("SmartFormsFormsRefs", ns);
                    ct.Members.Add(ctSP);

                    foreach (XElement item in doc.Descendants("FormSettings").Descendants("Form"))
                    {
                        XElement expressionField = XElement.Parse(item.Value).Element("ExpressionField");
                        string[] templateArray = expressionField.Element("Template").Value.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                        if (templateArray.Any())
                        {
                            PropertyRef formGuid = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef("*", "urn:SourceCode/SmartForms/Form", new TypeRef("Form", "urn:SourceCode/SmartForms")), "Guid", new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(templateArray[2]))))).Result.FirstOrDefault();
                            if(formGuid != null)
                            {
                                ctSP.References.Add(formGuid.Target);
                                ctSP.References.Add(formGuid);
                            }
                        }
                    }
                }

                return null;
            }
            finally
            {
                doc = null;
            }
        }

        private void GetRuleReferences(string webProcessData, ComplexType ct)
        {
            XDocument doc = null;
            try
            {
                doc = XDocument.Parse(webProcessData, LoadOptions.PreserveWhitespace);

                if (doc.Descendants("RuleSettings").Any())
                {
                    string ns = ct.CreateNamespace();

                    ComplexType ctSP = new ComplexType("SmartFormsRuleRefs", ns);
                    ct.Members.Add(ctSP);

                    foreach (XElement item in doc.Descendants("RuleSettings"))
                    {
                        XElement rule = item.HasElements ? item.Element("SelectedRule").Element("Rule") : null;
                        if (rule != null && rule.Element("SourceID") != null)
                        {
                            bool isForm = item.Element("SelectedRule").Element("Rule").Element("SourceType").Value.ToString().Equals("Form", StringComparison.OrdinalIgnoreCase);
                            PropertyRef form = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef("*", isForm ? "urn:SourceCode/SmartForms/Form" : "urn:SourceCode/SmartForms/View", new TypeRef(isForm ? "Form" : "View", "urn:SourceCode/SmartForms")), "Guid", new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(rule.Element("SourceID").Value.ToString()))))).Result.FirstOrDefault();
                            if(form != null)
                            {
                                TypeRef formTR = form.FindParentTargetOfType<TypeRef>();
                                if(formTR != null)
                                {
                                    ctSP.References.Add(formTR);
                                }

                                ctSP.References.Add(form);

                                // Applies forms rule that is enabled
                                string ruleId = item.Element("SelectedRule").Element("Rule").Attribute("id").Value.ToString();
                                if (ruleId != null)
                                {   
                                    TypeRef rt = new TypeRef("Rule", "urn:SourceCode/SmartForms");
                                    PropertyRef ruleProp = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef(formTR.Name, formTR.Namespace, rt), "Guid", new FormalNamespace(new FormalNamespace(formTR.Namespace, formTR.Name), "*").ToString(), new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(ruleId))), QueryItemSelectionMode.Explicit)).Result.FirstOrDefault();
                                    if (ruleProp != null)
                                    {
                                        ctSP.References.Add(ruleProp);
                                    }
                                }

                                var ruleguid = item.Element("SelectedRule").Element("Rule").Attribute("definitionGuid").Value.ToString();
                                if (ruleguid != null)
                                {
                                    TypeRef rt = new TypeRef("Rule", "urn:SourceCode/SmartForms");
                                    PropertyRef ruleDefinition = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef(formTR.Name, formTR.Namespace, rt), "DefinitionID", new FormalNamespace(new FormalNamespace(formTR.Namespace, formTR.Name), "*").ToString(), new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(ruleguid))), QueryItemSelectionMode.Explicit)).Result.FirstOrDefault();
                                    if (ruleDefinition != null)
                                    {
                                        ctSP.References.Add(ruleDefinition);
                                    }
                                }

                                // Applies forms rule that is after <SelectedRule></SelectedRule> attribute
                                var actionId = item.Element("ActionId") != null ? item.Element("ActionId").Value.ToString() : null;
                                if (actionId != null)
                                {
                                    TypeRef rt = new TypeRef("Action", "urn:SourceCode/SmartForms");
                                    PropertyRef actionProp = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef(formTR.Name, formTR.Namespace, rt), "DefinitionID", new FormalNamespace(new FormalNamespace(formTR.Namespace, formTR.Name), "*").ToString(), new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(actionId))), QueryItemSelectionMode.Explicit)).Result.FirstOrDefault();
                                    if (actionProp != null)
                                    {
                                        ctSP.References.Add(actionProp);
                                    }
                                }

                                var conditionId = item.Element("ConditionId") != null ? item.Element("ConditionId").Value.ToString() : null;
                                if (conditionId != null)
                                {
                                    TypeRef rt = new TypeRef("Action", "urn:SourceCode/SmartForms");
                                    PropertyRef conditionProp = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef(formTR.Name, formTR.Namespace, rt), "*", new FormalNamespace(new FormalNamespace(formTR.Namespace, formTR.Name), "*").ToString(), new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(conditionId))), QueryItemSelectionMode.Explicit)).Result.FirstOrDefault();
                                    if (conditionProp != null)
                                    {
                                        ctSP.References.Add(conditionProp);
                                    }
                                }

                                var previousActionGuid = item.Element("PreviousActionGuid") != null ? item.Element("PreviousActionGuid").Value.ToString() : null;
                                if (previousActionGuid != null)
                                {
                                    TypeRef rt = new TypeRef("Action", "urn:SourceCode/SmartForms");
                                    PropertyRef actionProp = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef(formTR.Name, formTR.Namespace, rt), "*", new FormalNamespace(new FormalNamespace(formTR.Namespace, formTR.Name), "*").ToString(), new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(previousActionGuid))), QueryItemSelectionMode.Explicit)).Result.FirstOrDefault();
                                    if (actionProp != null)
                                    {
                                        ctSP.References.Add(actionProp);
                                    }
                                }

                                var handlerGuid = item.Element("HandlerGuid") != null ? item.Element("HandlerGuid").Value.ToString() : null;
                                if (handlerGuid != null)
                                {
                                    TypeRef rt = new TypeRef("Handler", "urn:SourceCode/SmartForms");
                                    PropertyRef handlerProp = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef(formTR.Name, formTR.Namespace, rt), "*", new FormalNamespace(new FormalNamespace(formTR.Namespace, formTR.Name), "*").ToString(), new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(handlerGuid))), QueryItemSelectionMode.Explicit)).Result.FirstOrDefault();
                                    if (handlerProp != null)
                                    {
                                        ctSP.References.Add(handlerProp);
                                    }
                                }

                                var previousHandlerGuid = item.Element("PreviousHandlerGuid") != null ? item.Element("PreviousHandlerGuid").Value.ToString() : null;
                                if (previousHandlerGuid != null)
                                {
                                    TypeRef rt = new TypeRef("Handler", "urn:SourceCode/SmartForms");
                                    PropertyRef handlerProp = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef(formTR.Name, formTR.Namespace, rt), "*", new FormalNamespace(new FormalNamespace(formTR.Namespace, formTR.Name), "*").ToString(), new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(previousHandlerGuid))), QueryItemSelectionMode.Explicit)).Result.FirstOrDefault();
                                    if (handlerProp != null)
                                    {
                                        ctSP.References.Add(handlerProp);
                                    }
                                }

                                foreach (XElement ruleGuid in item.Element("Enabled").Elements("Id"))
                                {
                                    TypeRef rt = new TypeRef("Rule", "urn:SourceCode/SmartForms");
                                    PropertyRef ruleProp = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef(formTR.Name, formTR.Namespace, rt), "*", new FormalNamespace(new FormalNamespace(formTR.Namespace, formTR.Name), "*").ToString(), new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(ruleGuid.Value.ToString()))), QueryItemSelectionMode.Explicit)).Result.FirstOrDefault();
                                    if (ruleProp != null)
                                    {
                                        ctSP.References.Add(ruleProp);
                                    }
                                }

                                foreach (XElement ruleGuid in item.Element("Disabled").Elements("Id"))
                                {
                                    TypeRef rt = new TypeRef("Rule", "urn:SourceCode/SmartForms");
                                    PropertyRef ruleProp = (PropertyRef)base.QueryContext.FindItems(QueryItemOptions.Create(new PropertyRef(new TypeRef(formTR.Name, formTR.Namespace, rt), "*", new FormalNamespace(new FormalNamespace(formTR.Namespace, formTR.Name), "*").ToString(), new TypeRef(DataType.Guid), new ValueRef(Guid.Parse(ruleGuid.Value.ToString()))), QueryItemSelectionMode.Explicit)).Result.FirstOrDefault();
                                    if (ruleProp != null)
                                    {
                                        ctSP.References.Add(ruleProp);
                                    }
                                }
                            }
                        }
                    }
                }

                return;
            }
            catch
            {
                return;
            }
            finally
            {
                doc = null;
            }
        }

        /// <summary>
        /// Looks up a workflow-setting type with the process's name under a wildcard namespace
        /// three levels below the items namespace, ending in a WFSetting atom. The first match is
        /// added as a reference. Errors are logged and leave the type unchanged.
        /// </summary>
        private void GetWorkflowSettingsReferences(TypeRef item, ComplexType ct)
        {
            try
            {
                FormalNamespace fnsp = new FormalNamespace(new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", "*").ToString(), "*").ToString(), "*", new FormalNamespaceAtom("WFSetting"));

                TypeRef tr = new TypeRef(item.Name, fnsp.ToString(), WorkflowSettingItemTypeBase);

                tr = (TypeRef)base.QueryContext.FindItems(QueryItemOptions.CreateInclude(tr, QueryItemOptionFlags.Default)).Result.FirstOrDefault();

                if (tr != null)
                {
                    ct.References.Add(tr);
                }
            }
            catch (Exception e)
            {
                _logger.LogErrorMessage("GetWorkflowSettingsReferences(TypeRef item, ComplexType ct)", e.Message);
            }
        }

        /// <summary>
        /// When the XML has an itemReferences element, adds an ItemReferences member, the same name
        /// Deploy later looks up. The member gets a reference to the SmartObject type named by each
        /// item reference's objectName, and names that are not found add nothing. Errors are
        /// logged, so the member may be left partly filled.
        /// </summary>
        internal void GetItemReferences(string webProcessData, ComplexType ct)
        {
            XDocument doc = null;

            try
            {
                doc = XDocument.Parse(webProcessData, LoadOptions.PreserveWhitespace);

                if (doc.Descendants("itemReferences").Any())
                {
                    string ns = ct.CreateNamespace();

                    ComplexType ct2 = new ComplexType("ItemReferences", ns);
                    ct.Members.Add(ct2);

                    foreach (XElement itemReference in doc.Element("Process").Element("itemReferences").Elements("itemReference"))
                    {
                        // Both the name and the type attribute must exist. A missing one throws
                        // and ends the loop through the logged catch.
                        string itemReferenceName = itemReference.Attribute("name").Value;
                        string type = itemReference.Attribute("type").Value;

                        // add item reference data
                        if (itemReference.Element("settings") != null && itemReference.Element("settings").HasElements)
                        {
                            if (itemReference.Element("settings").Element("method") != null && itemReference.Element("settings").Element("method").HasElements)
                            {
                                if (itemReference.Element("settings").Element("method").Element("objectName") != null)
                                {
                                    string objectName = itemReference.Element("settings").Element("method").Element("objectName").Value;

                                    //SharePoint Item Reference
                                    TypeRef TRSPList = base.QueryContext.FindItems(QueryItemOptions.CreateInclude(new TypeRef(objectName, "urn:SourceCode/SmartObjects/SmartObject"))).Result.FirstOrDefault() as TypeRef;

                                    if (TRSPList != null)
                                    {
                                        ct2.References.Add(TRSPList);
                                    }
                                }
                            }
                        }
                    }
                }

                return;
            }
            catch(Exception ex)
            {
                _logger.LogErrorMessage("GetItemReferences(string webProcessData, ComplexType ct)", ex.Message);
                return;
            }
            finally
            {
                doc = null;
            }
        }

        /// <summary>
        /// When ct has a linked-object member, opens a loopback management connection and links the
        /// guid of every SmartObject type that member references. Types that do not resolve or have
        /// no Guid value are skipped. Errors propagate to Deploy, and the connection is cleaned up
        /// whenever one was created.
        /// </summary>
        private void SaveSmartObjectAnnotations(ComplexType ct, IDeploymentContext context)
        {
            var formsLinkedSmartObject = ct.Members.OfType<ComplexType>().FirstOrDefault(x => x.IsInheritedFrom(WebDesignerRuntimeService.FormsScope, "urn:SourceCode/SmartForms/LinkedSmartObject"));
            if (formsLinkedSmartObject != null)
            {
                var mgmtSvr = new WebDesignerManagementServer();
                try
                {
                    mgmtSvr.CreateConnection();
                    mgmtSvr.Connection.Open(LoopbackConnectionString);

                    foreach (var r in formsLinkedSmartObject.References.OfType<TypeRef>().Where(x => x.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects")))
                    {
                        // Resolves each reference through the deployment's own query context with
                        // the SingleLife flag.
                        var queryResult = context.QueryContext.GetItem(GetItemOptions.CreateInclude(r, GetOptionFlags.SingleLife));
                        if (queryResult != null && queryResult.Result is ComplexType)
                        {
                            var guids = ((ComplexType)queryResult.Result).GetMember<Property>("Guid");
                            if (guids != null && guids.Value != null && guids.Value.GetValueRefFromReference() != null && guids.Value.GetValueRefFromReference().Value is Guid)
                            {
                                var guid = (Guid)guids.Value.GetValueRefFromReference().Value;
                                mgmtSvr.LinkSmartObject(guid.ToString(), WebDesignerRuntimeService.FormsScope);
                            }
                        }
                    }
                }
                finally
                {
                    // Closes the connection only if it is open, and deletes it whenever one
                    // exists, whether or not the loop finished.
                    if (mgmtSvr.Connection != null)
                    {
                        if (mgmtSvr.Connection.IsConnected)
                            mgmtSvr.Connection.Close();
                        mgmtSvr.DeleteConnection();
                    }
                }
            }
        }

        private void InitializeMethod(System.Reflection.MethodBase methodBase)
        {
            string methodSignature = GetMethodSignature(methodBase);
            InitializeMethod(methodSignature);
        }

        private string GetMethodSignature(System.Reflection.MethodBase methodBase)
        {
            IEnumerable<string> parameterSignatures = from p in methodBase.GetParameters()
                                                      select string.Format("{0} {1}", p.ParameterType.Name, p.Name);

            return string.Format("{0}({1})", methodBase.Name, string.Join(",", parameterSignatures.ToArray()));
        }

        private void InitializeMethod(string signature)
        {
            LogMessage(ErrorMessageType.Debug, signature, string.Format("{0}: {1}", SERVER_TYPE, signature));
        }

        /// <summary>
        /// The message type's numeric value becomes the message code.
        /// </summary>
        private void LogMessage(ErrorMessageType errorMessageType, string methodName, string message)
        {
            LogMessage(SERVER_TYPE, methodName, (int)errorMessageType, new[] { message });
        }

        /// <summary>
        /// Writes one message through the logger. An empty source falls back to the server type
        /// name, a null logger writes nothing, and any logging error is swallowed so it never
        /// reaches the caller.
        /// </summary>
        private void LogMessage(string messageSource, string methodName, long messageCode, string[] messageParameters)
        {
            try
            {
                if (string.IsNullOrEmpty(messageSource))
                {
                    messageSource = SERVER_TYPE;
                }

                if (_logger != null)
                {
                    _logger.LogMessage(messageSource, messageCode, messageParameters);
                }
            }
            catch
            {
            }
        }

        #endregion

        #region ISupportValidation Members

        /// <summary>
        /// Validate our local WFM resource types..
        /// </summary>
        /// <param name="context">Validation context</param>
        public void Validate(IValidationContext context)
        {
            // Checks that a process type with the item's name exists, first in the validation
            // context's model and then through the query context. When neither finds it, an error
            // result with code 108 is added. A null context, a null item or an empty name adds
            // nothing.
            if (context != null && context.Item != null && !string.IsNullOrEmpty(context.Item.Name))
            {
                TypedItemRefBase item = context.Model.FindItems(QueryItemOptions.Create(new TypeRef(context.Item.Name, "urn:SourceCode/Workflows", new TypeRef("Process", "urn:SourceCode/Workflow")))).Result.FirstOrDefault();
                if (item == null)
                    item = base.QueryContext.FindItems(QueryItemOptions.Create(new TypeRef(context.Item.Name, "urn:SourceCode/Workflows", new TypeRef("Process", "urn:SourceCode/Workflow")))).Result.FirstOrDefault();

                if(item==null)// do we have a valid reference?   we DO NOT want to have the end user essentialy deploy twice.
                    context.Results.Add(new ValidationResult(context.Item, (long)108, string.Format(Resources.errorProcessDependencyNotFound, context.Item.Name), ValidationResultType.Error));
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Drops the references to the data layer and the security manager.
            _dataAccessLayer = null;
            _securityManager = null;
        }

        /// <summary>
        /// TryGetLatestModelChangeValue
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        private bool TryGetLatestModelChangeValue(string oldValue, out string newValue)
        {
            // Follows the chain through the shared map loaded by LoadModelChanges.
            return TryGetLatestChangeValue(oldValue, _allModelChanges, out newValue);
        }
        /// <summary>
        /// Follows the old value through the map until no further entry exists or a value repeats,
        /// and returns the last value reached. Example: with A mapped to B and B to C, A gives true
        /// and C. With A mapped to B and B to A, the repeat of A stops the walk and gives true and
        /// B. An unknown value gives false and itself.
        /// </summary>
        private bool TryGetLatestChangeValue(string oldValue, Dictionary<string, string> changes, out string newValue)
        {
            // Because the out value starts as the input, a false return hands the input back
            // unchanged. A null input throws from the dictionary lookup.
            string nextValue = newValue = oldValue;
            var retVal = false;
            var seenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The case-insensitive seen set ends the walk at the first repeated value, so cyclic
            // renames cannot loop forever.
            while (seenIds.Add(nextValue) && changes.TryGetValue(nextValue, out nextValue))
            {
                retVal = true;
                newValue = nextValue;
            }

            return retVal;
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <param name="changeValue"></param>
        /// <returns></returns>
        private static string ToString(object changeValue)
        {
            // Null becomes empty text, so a change to null is stored in the maps as an empty
            // string.
            if (changeValue == null)
                return string.Empty;

            ValueRef valueRef = null;

            // A reference is resolved to its value. The result is that value's text, empty text
            // for a null value, or the reference's own ToString when it does not resolve. Any
            // other object uses its own ToString.
            if (changeValue is RefBase)
            {
                valueRef = ((RefBase)changeValue).GetValueRefFromReference();
                if (valueRef != null)
                {
                    if (valueRef.Value != null)
                    {
                        return valueRef.Value.ToString();
                    }
                    return string.Empty;
                }
            }

            return changeValue.ToString();
        }
    }
}
