/*
 * Rewrites a stored process's JSON so that events using certain wizards get a fresh wizard
 * definition read from a layout file under the web application's root. Upgrade takes the root
 * object from the context and hands its Json and ObjectId to UpgradeJson. It writes the result
 * back only if the _upgraded flag ended up set. UpgradeJson gets a map from wizard id to relative
 * layout path from the designer client, then walks every event of every node and swaps in the
 * definition that GetWizardDefinition loads. Initialize must run before Upgrade, because
 * UpgradeJson reads _manager and the serializer settings, and it adds converters to the shared
 * settings instance it was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Interfaces.SignalR;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// Version 5 step of the process upgrade chain; the version passed to the base constructor
    /// becomes VersionNumber, which IsValidUpgrade compares against.
    /// </summary>
    internal class V5SmartWizardUpgrade : UpgradeBase, IUpgrade
    {
        /// <summary>
        /// Set to true by UpgradeJson as soon as any event matches, and never cleared in this
        /// class, so Upgraded reports whether any call on this instance changed something.
        /// </summary>
        private bool _upgraded;
        private IDesignerClient _manager;
        private IRepository _repository;
        /// <summary>
        /// Held by reference, so the converters UpgradeJson adds here also show up in the caller's
        /// settings object.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings;

        /// <summary>
        /// Relative layout path used for every event whose wizardId is 9000 or above, in place of a
        /// path looked up from the designer client.
        /// </summary>
        private const string SmartObjectStepPath = @"uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json";

        /// <summary>
        /// Only the Guid values are sent to GetWizardStepUrlInfo; the lookup that comes back is
        /// keyed by wizard id.
        /// </summary>
        private static Dictionary<int, Guid> _wizardIdInfo = new Dictionary<int, Guid>()
        {
            { 3175, Guid.Parse("FC4D6435-3856-408A-B010-D0B1E1D0E6B2") },
            { 3176, Guid.Parse("FDB94CA7-9F8C-4B70-9845-D7681A90FEBF") },
        };

        public V5SmartWizardUpgrade()
            : base(VersionManager.Version.Version5) { }

        /// <summary>
        /// Rejects any null argument, so the later upgrade calls can use these fields without
        /// checks.
        /// </summary>
        public void Initialize(IDesignerClient beltaTiaManagementClient, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            if (beltaTiaManagementClient == null)
                throw new ArgumentNullException("beltaTiaManagementClient");

            if (repository == null)
                throw new ArgumentNullException("repository");

            if (jsonSerializerSettings == null)
                throw new ArgumentNullException(nameof(jsonSerializerSettings));

            _manager = beltaTiaManagementClient;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        public bool IsUpgradeRequired(params string[] data)
        {
            // Regardless of the processes upgrade requested, this process should always run
            return true;
        }

        /// <summary>
        /// A designer version below this upgrade's VersionNumber qualifies; an equal or higher
        /// version is skipped.
        /// </summary>
        public bool IsValidUpgrade(int designerVersion)
        {
            return designerVersion < (int)VersionNumber;
        }

        public bool Upgraded()
        {
            return _upgraded;
        }

        /// <summary>
        /// The out parameter is the context's own root object, so when the upgrade applies, the
        /// caller sees the new Json on the same instance.
        /// </summary>
        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (context.OpenProject == null)
                throw new ArgumentNullException(nameof(OpenProject));
            if (context.RootObject == null)
                throw new ArgumentNullException("RootObject");

            var openProject = context.OpenProject;
            rootObject = context.RootObject;

            string expandedJson = UpgradeJson(rootObject.Json, rootObject.ObjectId);
            // When no event matched, the root object's Json is left exactly as it was.
            if (_upgraded)
            {
                rootObject.Json = expandedJson;
            }

            return openProject;
        }

        internal string UpgradeJson(string json, string objectId)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));

            if (objectId == null)
                throw new ArgumentNullException(nameof(objectId));

            string returnJson = json;

            Dictionary<int, string> wizardInfo = null;
            // The returned dictionary maps an event's wizardId to a layout path relative to the
            // site root; an event whose id is absent (and below 9000) is left untouched.
            wizardInfo = _manager.GetWizardStepUrlInfo(_wizardIdInfo.Values.ToList());

            // Checking first stops repeated calls from stacking duplicate converters on the shared
            // settings.
            if (!_jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter))) { _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter()); }

            // Physical path of the application root, which needs a running ASP.NET hosting
            // environment; layout paths are appended to it.
            var directory = System.Web.Hosting.HostingEnvironment.MapPath("~/") + "/";

            ComponentController componentController = new ComponentController();
            K2Process process = componentController.LoadFromJson<K2Process>(json);
            foreach (var activity in process.nodes)
            {
                foreach (var @event in activity.children)
                {
                    // Example: wizardId 9001 takes the fixed SmartObjectStepPath; an id found in
                    // wizardInfo takes its looked-up path; any other id keeps its current
                    // definition.
                    if (wizardInfo.ContainsKey(@event.wizardId) || @event.wizardId >= 9000)
                    {
                        // Set before the file is read, so a missing layout file still causes the
                        // process to be reserialized, even though the event keeps its old
                        // definition.
                        _upgraded = true;
                        string configUrl;
                        if (@event.wizardId >= 9000)
                        {
                            configUrl = directory + SmartObjectStepPath;
                        }
                        else
                        {
                            configUrl = directory + wizardInfo[@event.wizardId];
                        }

                        var wizardDefinition = GetWizardDefinition(configUrl);

                        // A null result (file missing or empty) leaves the event's existing
                        // definition in place.
                        if (wizardDefinition != null)
                        {
                            // These values mark the new definition as a smart wizard and attach
                            // the event and configuration component ids it will carry.
                            wizardDefinition.type = @"smartWizard";
                            wizardDefinition.eventComponentId = 30011;
                            wizardDefinition.eventConfigurationComponentId = 30012;

                            // For these events the layout supplies only the template, and the
                            // smart object settings, id and name are copied over from the existing
                            // definition. The existing definition must be a
                            // SmartObjectWizardDefinition, or the casts throw
                            // InvalidCastException.
                            if (@event.wizardId >= 9000)
                            {
                                wizardDefinition.asyncServerEvent = ((SmartWizardDefinition)@event.wizardDefinition).asyncServerEvent;
                                wizardDefinition.smartObjectName = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).smartObjectName;
                                wizardDefinition.smartObjectDisplayName = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).smartObjectDisplayName;
                                wizardDefinition.smartObjectMethod = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).smartObjectMethod;
                                wizardDefinition.smartObjectDefaultLoadMethod = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).smartObjectDefaultLoadMethod;
                                wizardDefinition.smartObjectMethodType = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).smartObjectMethodType;
                                wizardDefinition.smartObjectDescription = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).smartObjectDescription;
                                wizardDefinition.objectTypes = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).objectTypes;
                                wizardDefinition.objectNames = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).objectNames;
                                wizardDefinition.serviceTypes = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).serviceTypes;
                                wizardDefinition.smartObjectPath = ((SmartObjectWizardDefinition)(SmartWizardDefinition)@event.wizardDefinition).smartObjectPath;
                                wizardDefinition.id = ((SmartWizardDefinition)@event.wizardDefinition).id;
                                wizardDefinition.name = ((SmartWizardDefinition)@event.wizardDefinition).name;
                            }

                            @event.wizardDefinition = wizardDefinition;
                        }
                    }
                }
            }

            // Nothing matched, so the input string is returned as is, without a serialization
            // round trip.
            if (!_upgraded)
            {
                return json;
            }

            // Added only when a change is to be written, and only once, so the replaced
            // definitions serialize through the control converter.
            if (!_jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Converters.SmartWizardControlConverter))) { _jsonSerializerSettings.Converters.Add(new SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Converters.SmartWizardControlConverter()); }
            returnJson = JsonConvert.SerializeObject(process, _jsonSerializerSettings);

            // The JSON is parsed again to stamp objectId as the document id; Guid.Parse throws
            // FormatException if objectId is not a GUID.
            JObject jsonObj = JObject.Parse(returnJson);
            jsonObj.SetId(Guid.Parse(objectId));

            return jsonObj.ToString(Formatting.None, null);
        }

        /// <summary>
        /// Reads a layout file and deserializes its top-level smartWizard object into a definition,
        /// ignoring null and default values. It returns null when the file is missing or empty.
        /// </summary>
        private SmartWizardDefinition GetWizardDefinition(string configUrl)
        {
            if (configUrl == null)
                throw new ArgumentNullException(nameof(configUrl));

            string wizardConfig = string.Empty;

            // A missing file leaves wizardConfig empty, so the method returns null instead of
            // throwing.
            if (File.Exists(configUrl))
                wizardConfig = File.ReadAllText(configUrl);

            if (!string.IsNullOrEmpty(wizardConfig))
            {
                dynamic json = JsonConvert.DeserializeObject(wizardConfig);

                var jsonSerializerSettings = new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore
                };

                jsonSerializerSettings.Converters.Add(new WebDesigner.Framework.ObjectModel.Workflow.Converters.SmartWizardControlConverter());
                // The layout JSON must contain a smartWizard property; only that subtree is
                // deserialized.
                return JsonConvert.DeserializeObject<SmartWizardDefinition>(json.smartWizard.ToString(), jsonSerializerSettings);
            }

            return null;
        }
    }
}
