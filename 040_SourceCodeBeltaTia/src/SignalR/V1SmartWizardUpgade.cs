/*
 * Rewrites a stored process definition so that each event built by a known wizard carries a
 * definition freshly read from that wizard's layout.json file on the web server. Upgrade checks
 * the context and hands the root object's JSON and id to UpgradeJson, and writes the result back
 * only once the upgraded flag is set. UpgradeJson gets layout paths keyed by wizard id from the
 * designer client for the GUIDs in _wizardIdInfo, adds a loop layout under key 11, and sends ids
 * of 9000 and above to the fixed SmartObject layout. GetWizardDefinition reads each of those
 * files. Initialize must run first, because UpgradeJson uses the client and serializer settings it
 * stores, and UpgradeJson adds converters to those shared settings.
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
using SourceCode.WebDesigner.Interfaces.SignalR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// Upgrade step tied to VersionManager.Version.V1 through UpgradeBase; one instance keeps its
    /// client, repository, settings and upgraded flag across calls.
    /// </summary>
    internal class V1SmartWizardUpgade : UpgradeBase, IUpgrade
    {
        /// <summary>
        /// To be used to map the service wizard guid's with the corrensponding layout.json paths,
        /// since < V3
        /// </summary>
        private static Dictionary<int, Guid> _wizardIdInfo = new Dictionary<int, Guid>()
            {
                {3100, new Guid("2917F797-CBB3-46BC-A054-000A2EDEDBD2") },
                {3101, new Guid("2DA1CE99-83A3-4242-B48B-E2E0EC28B416") },
                {3102, new Guid("2DD99263-8693-4612-869C-3428C4F7128E") },
                {3103, new Guid("2DF03444-5BD5-4F99-8EFC-B9C4A64354D2") },
                {3104, new Guid("B9CD1D48-615E-4453-9CA1-A5E79DA39556") },
                {3105, new Guid("33E67867-E305-4B0A-B359-D838E890001B") },
                {3107, new Guid("8E406FE3-19D7-49CB-B0CC-1C3D7CD1015E") },
                {3109, new Guid("3321A8D0-7B8A-4EB0-B088-3FC2F49F3DE0") },
                {3110, new Guid("B40D41A8-3E86-4097-9675-11BFFD0563FF") },
                {3111, new Guid("952FA7B9-9226-464C-B83D-049F3DFFB267") },
                {3112, new Guid("3255F493-A0D7-474E-AAD6-520D5D9A5C8B") },
                {3119, new Guid("52981432-F9A6-4AA2-93A4-42E3FB1F8666") },
                {3120, new Guid("603E1ADB-99DB-4CFE-9D0C-D5AE44DB4767") },
                {3121, new Guid("723CA3DD-04B9-48B2-B6C9-3D5783E505F4") },
                {3122, new Guid("723EBF45-DF17-4531-92A8-260E89498C4B") },
                {3131, new Guid("7504C00E-3091-4139-8010-8AB4E59EA954") },
                {3132, new Guid("7A93CAA5-3EBE-4D98-8624-62C616EC43DA") },
                {3134, new Guid("807B82D7-AE30-4DDA-90D3-5544B67F2296") },
                {3135, new Guid("84036224-9216-4C54-BCB7-EE9573EA0A1B") },
                {3136, new Guid("84EED913-94A8-407F-AAFC-EE384ECF7745") },
                {3175, new Guid("FC4D6435-3856-408A-B010-D0B1E1D0E6B2") },
                {3176, new Guid("FDB94CA7-9F8C-4B70-9845-D7681A90FEBF") }
            };

        /// <summary>
        /// To be used to detect the upgrade required for control values
        /// </summary>
        private static List<int> _requiresControlValueUpgrade = new List<int>
        {
            3104,
            3105,
            3107,
            3109,
            3110,
            3111,
            3112,
            3119,
            3120,
            3121,
            3122,
            3131,
            3132,
            3134,
            3135,
            3136
        };

        /// <summary>
        /// Layout file, relative to the web application root, used for every event whose wizardId
        /// is 9000 or above instead of a looked-up path.
        /// </summary>
        private const string SmartObjectStepPath = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json";

        /// <summary>
        /// Set to true as soon as any event matches a known wizard; nothing in this class sets it
        /// back to false, so once true it stays true for later calls on this instance.
        /// </summary>
        private bool _upgraded = default;
        private SourceCode.Designer.Client.IDesignerClient _manager;
        private IRepository _repository;
        /// <summary>
        /// Settings object supplied by Initialize; UpgradeJson adds converters to this same
        /// instance, so the caller's settings object gains them too.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings;

        /// <summary>
        /// Passes V1 to UpgradeBase, which supplies the VersionNumber that IsValidUpgrade compares
        /// against.
        /// </summary>
        public V1SmartWizardUpgade()
            :base(VersionManager.Version.V1) { }

        /// <summary>
        /// Must be called before Upgrade, since UpgradeJson dereferences the stored client and
        /// settings; each argument is rejected with ArgumentNullException when null.
        /// </summary>
        public void Initialize(SourceCode.Designer.Client.IDesignerClient beltaTiaManagementClient, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            if (beltaTiaManagementClient == null)
            {
                throw new ArgumentNullException(nameof(beltaTiaManagementClient));
            }
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }
            if (jsonSerializerSettings == null)
            {
                throw new ArgumentNullException(nameof(jsonSerializerSettings));
            }
            _manager = beltaTiaManagementClient;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Returns true whatever data is passed, so whether anything changes rests on
        /// IsValidUpgrade and on what UpgradeJson finds.
        /// </summary>
        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        /// <summary>
        /// Applies only to designer versions strictly below V1; a version equal to
        /// (int)VersionNumber returns false.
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
        /// Hands back the context's OpenProject unchanged and exposes its RootObject through the
        /// out parameter; the root object's Json is the only thing this can modify.
        /// </summary>
        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (context.OpenProject == null)
            {
                throw new ArgumentNullException(nameof(IUpgradeContext.OpenProject));
            }
            if (context.RootObject == null)
            {
                throw new ArgumentNullException(nameof(IUpgradeContext.RootObject));
            }
            var result = context.OpenProject;
            rootObject = context.RootObject;
            var resultProcess = UpgradeJson(rootObject.Json, rootObject.ObjectId);
            // When the flag is false, the root object keeps its original JSON text.
            if (_upgraded)
            {
                rootObject.Json = resultProcess;
            }
            return result;
        }

        /// <summary>
        /// Loads the process, swaps each matching event's wizard definition for one read from disk,
        /// and re-serializes with the original object id; returns the input string itself when the
        /// flag is still false after the loop.
        /// </summary>
        private string UpgradeJson(string json, string objectId)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            if (objectId == null)
            {
                throw new ArgumentNullException(nameof(objectId));
            }
            var resultProcess = json;
            Dictionary<int, string> wizardConfigPaths = null;
            // The client turns the GUIDs from _wizardIdInfo into layout paths keyed by int; the
            // result must not be null, because Add is called on it next.
            wizardConfigPaths = _manager.GetWizardStepUrlInfo(_wizardIdInfo.Values.ToList());
            // Adds key 11 for the loop layout; Dictionary.Add throws ArgumentException if the
            // client's result already holds key 11.
            wizardConfigPaths.Add(11, @"uiComponents/configPanel/plugins/smartWizards/wizards/general/loop/layout.json");
            // Checks by exact type so the converter is added to the shared settings only once,
            // however many times this runs.
            var hasVariantDictionaryConverter = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));
            if (!hasVariantDictionaryConverter)
            {
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
            }
            // Physical path of the application root with a trailing slash appended, so the
            // relative layout paths can be concatenated directly.
            var basePhysicalPath = HostingEnvironment.MapPath("~/") + "/";
            var controller = new ComponentController();
            // Deserializes the stored JSON into the process graph; each node's children are the
            // events that carry wizardId, wizardDefinition and configuration.
            var Process = controller.LoadFromJson<K2Process>(json);
            foreach (var activity in Process.nodes)
            {
                foreach (var eventchild in activity.children)
                {
                    // An event qualifies when its wizardId is a key of the looked-up paths or is
                    // 9000 or above; e.g. wizardId 9500 qualifies with no dictionary entry, and
                    // wizardId 11 matches the loop entry added above.
                    if (wizardConfigPaths.ContainsKey(eventchild.wizardId) || eventchild.wizardId >= 9000)
                    {
                        // The flag is set before the file is read, so a missing or empty layout
                        // file still marks the process as upgraded and forces re-serialization.
                        _upgraded = true;
                        // Ids of 9000 and above take the fixed SmartObject layout path; all others
                        // index the dictionary, which the condition above guarantees holds the
                        // key.
                        var path = eventchild.wizardId >= 9000 ? basePhysicalPath + SmartObjectStepPath : basePhysicalPath + wizardConfigPaths[eventchild.wizardId];
                        var wizardDefinition = GetWizardDefinition(path);
                        // Null means the layout file was missing or empty; the event then keeps
                        // its old definition and configuration.
                        if (wizardDefinition != null)
                        {
                            // These three fixed values overwrite whatever the layout file held,
                            // for every matched event.
                            wizardDefinition.type = "smartWizard";
                            wizardDefinition.eventComponentId = 30011;
                            wizardDefinition.eventConfigurationComponentId = 30012;
                            //Binding class for SmartObject wizard does not have Server event setting, hence binding set it to true using hookup.json centric class
                            //"Bug 116011  27/07/2017  CLONE - [SmartObject wizard] - the wizard creates all the integration between SmartObjects with Asynchronous option turned on even if the Asynchronous checkbox is unchecked"
                            if (eventchild.wizardId >= 9000)
                            {
                                // The freshly loaded definition carries only layout defaults, so
                                // the event's own async flag and SmartObject selections are copied
                                // across; these casts require the event's stored definition to be
                                // a SmartObjectWizardDefinition.
                                wizardDefinition.asyncServerEvent = ((SmartWizardDefinition)eventchild.wizardDefinition).asyncServerEvent;
                                ((SmartObjectWizardDefinition)wizardDefinition).smartObjectName = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).smartObjectName;
                                ((SmartObjectWizardDefinition)wizardDefinition).smartObjectDisplayName = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).smartObjectDisplayName;
                                ((SmartObjectWizardDefinition)wizardDefinition).smartObjectMethod = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).smartObjectMethod;
                                ((SmartObjectWizardDefinition)wizardDefinition).smartObjectDefaultLoadMethod = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).smartObjectDefaultLoadMethod;
                                ((SmartObjectWizardDefinition)wizardDefinition).smartObjectMethodType = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).smartObjectMethodType;
                                ((SmartObjectWizardDefinition)wizardDefinition).smartObjectDescription = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).smartObjectDescription;
                                ((SmartObjectWizardDefinition)wizardDefinition).objectTypes = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).objectTypes;
                                ((SmartObjectWizardDefinition)wizardDefinition).objectNames = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).objectNames;
                                ((SmartObjectWizardDefinition)wizardDefinition).serviceTypes = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).serviceTypes;
                                ((SmartObjectWizardDefinition)wizardDefinition).smartObjectPath = ((SmartObjectWizardDefinition)(SmartWizardDefinition)eventchild.wizardDefinition).smartObjectPath;
                                // Keeps the event's own id and name; for the other wizards these
                                // come from the layout file instead.
                                wizardDefinition.id = ((SmartWizardDefinition)eventchild.wizardDefinition).id;
                                wizardDefinition.name = ((SmartWizardDefinition)eventchild.wizardDefinition).name;
                            }
                            // Replaces the definition wholesale; the event's configuration stays
                            // as it was apart from the control-value reset below.
                            eventchild.wizardDefinition = wizardDefinition;
                            //Bug 124553  30/01/2018
                            if (_requiresControlValueUpgrade.Contains(eventchild.wizardId))
                            {
                                ((SmartWizardConfiguration)eventchild.configuration).controlValues.Clear();
                            }
                        }
                    }
                }
            }

            // Returns the exact input text so an unchanged process is not reformatted.
            if (!_upgraded)
            {
                return json;
            }

            // Same one-time type check as above, here for SmartWizardControlConverter, which is
            // added only when the process is about to be serialized.
            hasVariantDictionaryConverter = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(SmartWizardControlConverter));
            if (!hasVariantDictionaryConverter)
            {
                _jsonSerializerSettings.Converters.Add(new SmartWizardControlConverter());
            }

            // Serializes with the shared settings, which now carry both converters added above.
            resultProcess = JsonConvert.SerializeObject(Process, _jsonSerializerSettings);

            var newProcessJObject = JObject.Parse(resultProcess);
            // Stamps the saved object id back onto the new JSON; Guid.Parse throws FormatException
            // if objectId is not a GUID string.
            newProcessJObject.SetId(Guid.Parse(objectId));

            // Compact output with no indentation.
            return newProcessJObject.ToString(Newtonsoft.Json.Formatting.None);
        }


        /// <summary>
        /// Returns null when the file at configUrl does not exist or is empty; otherwise
        /// deserializes the object under the file's top-level smartWizard property.
        /// </summary>
        private SmartWizardDefinition GetWizardDefinition(string configUrl)
        {
            if (configUrl == null)
            {
                throw new ArgumentNullException(nameof(configUrl));
            }
            var fileContents = string.Empty;
            if (File.Exists(configUrl))
            {
                fileContents = File.ReadAllText(configUrl);
            }

            if (!string.IsNullOrEmpty(fileContents))
            {
                // Parsed loosely first so only the smartWizard member is picked out; its text is
                // then deserialized into the typed definition.
                dynamic configFile = JsonConvert.DeserializeObject(fileContents);
                // Default and null values in the file are skipped, so those members keep whatever
                // SmartWizardDefinition initialises them to.
                var jsonSettings = new JsonSerializerSettings
                {
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore
                };
                // A local settings object with its own SmartWizardControlConverter, separate from
                // the shared settings stored by Initialize.
                jsonSettings.Converters.Add(new SmartWizardControlConverter());
                return JsonConvert.DeserializeObject<SmartWizardDefinition>(configFile.smartWizard.ToString(), jsonSettings);
            }
            return null;
        }
    }
}
