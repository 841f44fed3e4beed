/*
 * Rewrites the wizard events inside a serialized process so that each matching event carries a
 * wizard definition read from a layout JSON file on the web server. Initialize must run first,
 * because it stores the designer client and the serializer settings. Upgrade then passes the root
 * object's JSON to UpgradeJson, and writes the result back only when the shared _upgraded flag has
 * been set. UpgradeJson loads the process, asks the designer client for file paths of the listed
 * wizard ids, walks each node's children, and swaps in definitions built by GetWizardDefinition.
 * The process is then reserialized with the stored settings and its id is set to the given object
 * id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Converters;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;
using SourceCode.WebDesigner.Interfaces.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web.Hosting;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// V10 components instance of all the built in DialogWizards with new SmartWizards.
    /// </summary>
    internal class V10SmartWizardUpgrade : UpgradeBase, IUpgrade
    {
        // this is the resulting output of step 1 of the upgrade work. This information might not 
        // be available in the product picked up by the upgrade.
        private static Dictionary<int, Guid> _wizardIdInfo = new Dictionary<int, Guid>
        {
            {3175, Guid.Parse("FC4D6435-3856-408A-B010-D0B1E1D0E6B2")},
            {3176, Guid.Parse("FDB94CA7-9F8C-4B70-9845-D7681A90FEBF")},
        };

        /// <summary>
        /// UpgradeJson sets this once any event matches, and nothing here clears it, so it stays
        /// true for later calls on the same instance. Both Upgrade and Upgraded read it.
        /// </summary>
        private bool _upgraded;
        private IDesignerClient _manager;
        private IRepository _repository;
        /// <summary>
        /// This is the settings object handed in by Initialize. UpgradeJson adds a converter to it,
        /// and because it is the same reference, the caller's settings change too.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings;
        /// <summary>
        /// The path is relative to the site root. It replaces the looked-up path for events whose
        /// wizardId is 9000 or above.
        /// </summary>
        private const string SmartObjectStepPath = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json";

        public V10SmartWizardUpgrade() : base(VersionManager.Version.Version10)
        {
        }

        bool IUpgrade.IsValidUpgrade(int designerVersion)
        {
            // Returns true only when the given version is below the version number passed to the
            // base constructor.
            return designerVersion < (int) VersionNumber;
        }

        /// <summary>
        /// Initializes the upgrade instance.
        /// </summary>
        /// <param name="manager">Current designer client mananger instance.</param>
        /// <param name="repository">Allows to make leightweight calls to the data source to extract, insert and update project information.</param>
        /// <param name="jsonSerializerSettings">JsonSerializerSettings for serialization of process in upgrade.</param>
        public void Initialize(IDesignerClient manager, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            // Initialize has to run before Upgrade, because UpgradeJson dereferences _manager and
            // _jsonSerializerSettings.
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            if (jsonSerializerSettings == null)
            {
                throw new ArgumentNullException("jsonSerializerSettings");
            }

            _manager = manager;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Determines if upgrade is required for the project
        /// </summary>
        /// <param name="data">required last version number</param>
        public bool IsUpgradeRequired(params string[] data)
        {
            // Returns true whatever data holds. The real decision comes from IsValidUpgrade and
            // from whether UpgradeJson matches any event.
            return true;
        }

        /// <summary>
        /// Updates the SmartWizards in <see cref="context.RootObject"/>, without persisting the project yet.
        /// </summary>
        /// <param name="context">Upgrade context.</param>
        /// <param name="rootObject">The project that needs to be updated.</param>
        /// <returns>A project with 1 or more <see cref="SmartWizardEvent"/> with updated SmartWizard information.</returns>
        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (context.OpenProject == null)
            {
                throw new ArgumentNullException("OpenProject");
            }

            if (context.RootObject == null)
            {
                throw new ArgumentNullException("RootObject");
            }

            var eventItem = context.OpenProject;
            rootObject = context.RootObject;
            // UpgradeJson always reserializes the process. Its result is assigned only when an
            // event matched, so an unmatched project keeps its original JSON text.
            var JsonString = UpgradeJson(rootObject.Json, rootObject.ObjectId);
            if (_upgraded)
            {
                rootObject.Json = JsonString;
            }

            // The open project is returned unchanged, and the changes leave through rootObject.
            return eventItem;
        }

        /// <summary>
        /// Whether the project has been upgraded.
        /// </summary>
        /// <returns>True if upgrade has been applied, otherwise False.</returns>
        public bool Upgraded()
        {
            return _upgraded;
        }

        internal string UpgradeJson(string json, string objectId)
        {
            if (json == null)
            {
                throw new ArgumentNullException("json");
            }

            if (objectId == null)
            {
                throw new ArgumentNullException("objectId");
            }

            var JsonString = json;

            // The check is done by type, so repeated calls do not add a second converter to the
            // shared settings.
            var converterExists = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));
            if (!converterExists)
            {
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
            }

            var componentContoller = new ComponentController();
            // The process is deserialized by the component controller, not with
            // _jsonSerializerSettings.
            var processs = (K2Process)componentContoller.LoadFromJson<K2Process>(json);

            // The returned map is keyed by wizard id and holds file paths relative to the site
            // root. The loop looks it up with swEvent.wizardId through ContainsKey and the
            // indexer.
            var wizardUrlInfo = _manager.GetWizardStepUrlInfo(_wizardIdInfo.Values.ToList());

            // MapPath("~/") gives the physical root of the web application, and each layout path
            // is appended to it.
            var wizardBasePath = HostingEnvironment.MapPath("~/") + "/";

            foreach (var activity in processs.nodes)
            {
                foreach (var ev in activity.children)
                {
                    var swEvent = ev as SmartWizardEvent;
                    if (swEvent != null)
                    {

                        var controlValues = ((SmartWizardConfiguration)swEvent.configuration).controlValues;


                        // Events with an id of 9000 or above always use the fixed layout file and
                        // keep their SmartObject settings. Lower ids are handled only when the
                        // lookup returned a path for them.
                        var needUpdate = swEvent.wizardId >= 9000;
                        if (wizardUrlInfo.ContainsKey(swEvent.wizardId) || needUpdate)
                        {
                            // The flag is set before the file is read, so a missing or empty
                            // layout file still counts as upgraded. In that case the event keeps
                            // its old definition.
                            _upgraded = true;

                            // Convert data from URL Info to UpgradeDialog action json                            
                            var fileName = needUpdate ? wizardBasePath + SmartObjectStepPath : wizardBasePath + wizardUrlInfo[swEvent.wizardId];
                            var swDefinition = GetWizardDefinition(fileName);

                            if (swDefinition != null)
                            {
                                // These fixed values overwrite whatever type and component ids the
                                // layout file supplied.
                                swDefinition.type = "smartWizard";
                                swDefinition.eventComponentId = 30011;
                                swDefinition.eventConfigurationComponentId = 30012;

                                if (needUpdate)
                                {
                                    // The existing definition is cast to SmartWizardDefinition.
                                    // Its SmartObject binding, id and name are then copied, so the
                                    // fresh layout keeps the values already chosen for this event.
                                    var oldSmartObjectWizard = (SmartWizardDefinition)swEvent.wizardDefinition;

                                    swDefinition.asyncServerEvent = oldSmartObjectWizard.asyncServerEvent;
                                    swDefinition.smartObjectName = oldSmartObjectWizard.smartObjectName;
                                    swDefinition.smartObjectDisplayName = oldSmartObjectWizard.smartObjectDisplayName;
                                    swDefinition.smartObjectMethod = oldSmartObjectWizard.smartObjectMethod;
                                    swDefinition.smartObjectDefaultLoadMethod = oldSmartObjectWizard.smartObjectDefaultLoadMethod;
                                    swDefinition.smartObjectMethodType = oldSmartObjectWizard.smartObjectMethodType;
                                    swDefinition.smartObjectDescription = oldSmartObjectWizard.smartObjectDescription;
                                    swDefinition.objectTypes = oldSmartObjectWizard.objectTypes;
                                    swDefinition.objectNames = oldSmartObjectWizard.objectNames;
                                    swDefinition.serviceTypes = oldSmartObjectWizard.serviceTypes;
                                    swDefinition.smartObjectPath = oldSmartObjectWizard.smartObjectPath;
                                    swDefinition.id = oldSmartObjectWizard.id;
                                    swDefinition.name = oldSmartObjectWizard.name;
                                }

                                // The definition object is replaced only when a layout file was
                                // read. The event itself stays in the same node.
                                swEvent.wizardDefinition = swDefinition;
                            }
                        }
                    }
                }
            }

            // Serialization uses the shared settings, which by this point contain
            // VariantDictionaryCollectionConverter.
            JsonString = JsonConvert.SerializeObject(processs, _jsonSerializerSettings);

            var jsonObject = JObject.Parse(JsonString);
            // The JSON is reparsed so the top-level id can be set from objectId. Guid.Parse throws
            // a FormatException when objectId is not a GUID.
            JsonExtensions.SetId(jsonObject, System.Guid.Parse(objectId));

            // There are no converters and no indentation, so the output is compact JSON text.
            JsonString = JsonConvert.SerializeObject(jsonObject, Newtonsoft.Json.Formatting.None,
                new JsonConverter[]
                {
                });

            return JsonString;
        }

        private SmartWizardDefinition GetWizardDefinition(string configUrl)
        {
            if (configUrl == null)
            {
                throw new ArgumentNullException("configUrl");
            }

            // This stays empty when the file does not exist, which leads to the null return below.
            var fileContents = string.Empty;

            if (System.IO.File.Exists(configUrl))
            {
                fileContents = System.IO.File.ReadAllText(configUrl);
            }

            if (!string.IsNullOrEmpty(fileContents))
            {
                // deserialise content into a JObject
                dynamic config = JsonConvert.DeserializeObject(fileContents);
                // These settings are separate from the shared ones. They skip default and null
                // values, and SmartWizardControlConverter handles the wizard's controls.
                var json = new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore
                };
                json.Converters.Add(new SmartWizardControlConverter());

                // Only the smartWizard property of the layout file's root object is turned into
                // the definition.
                return JsonConvert.DeserializeObject<SmartWizardDefinition>(config.smartWizard.ToString(), json);
            }

            // A null result tells UpgradeJson to leave the event's existing definition as it is.
            return null;
        }
    }
}
