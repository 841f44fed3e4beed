/*
 * Refreshes the wizard definitions stored in a process's JSON. UpgradeJson asks the management
 * client for the process info and for layout file paths keyed by wizard id, and adds the loop
 * layout under id 11. Only when the process's DesignerVersion is 1 does it load the JSON into the
 * process object model. It then walks every event of every node, replaces the definition of each
 * event whose wizard id has a layout with one read from that file by GetWizardDefinition, and
 * serializes the process again. In every other case the input JSON comes back unchanged.
 */
using System;
using System.Web;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using K2 = SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using Activity2014 = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activity;
using Client = SourceCode.Designer.Client;

namespace SourceCode.BeltaTia.signalR
{
    public class Upgrade : IUpgrade
    {
        private Client.BeltaTiaManagementClient _managerClient;
        /// <summary>
        /// Wizard ids paired with GUIDs, shared by all instances. Only the GUID values are read, as
        /// the list sent to GetWizardStepUrlInfo. Events are then matched against the keys of the
        /// dictionary that call returns, not against the keys here.
        /// </summary>
        private static Dictionary<int, Guid> _wizardIdInfo = new Dictionary<int, Guid>()
        {
            {3100, new Guid("2917F797-CBB3-46BC-A054-000A2EDEDBD2")},         //Copy File
            {3101, new Guid("2DA1CE99-83A3-4242-B48B-E2E0EC28B416")},         //Authentication
            {3102, new Guid("2DD99263-8693-4612-869C-3428C4F7128E")},         //Browse Directory
            {3103, new Guid("2DF03444-5BD5-4F99-8EFC-B9C4A64354D2")},         //Browse File
            {3104, new Guid("B9CD1D48-615E-4453-9CA1-A5E79DA39556")},         //Delete Directory
            {3105, new Guid("33E67867-E305-4B0A-B359-D838E890001B")},         //Delete File
            {3107, new Guid("8E406FE3-19D7-49CB-B0CC-1C3D7CD1015E")},         //Get File Version
            {3109, new Guid("3321A8D0-7B8A-4EB0-B088-3FC2F49F3DE0")},         //Move File
            {3110, new Guid("B40D41A8-3E86-4097-9675-11BFFD0563FF")},         //Put File
            {3111, new Guid("952FA7B9-9226-464C-B83D-049F3DFFB267")},         //Read File
            {3112, new Guid("3255F493-A0D7-474E-AAD6-520D5D9A5C8B")},         //Write File
            {3119, new Guid("52981432-F9A6-4AA2-93A4-42E3FB1F8666")},         //Clear Queue
            {3120, new Guid("603E1ADB-99DB-4CFE-9D0C-D5AE44DB4767")},         //Count
            {3121, new Guid("723CA3DD-04B9-48B2-B6C9-3D5783E505F4")},         //Create Queue
            {3122, new Guid("723EBF45-DF17-4531-92A8-260E89498C4B")},         //Delete Queue
            {3131, new Guid("7504C00E-3091-4139-8010-8AB4E59EA954")},         //Put Queue
            {3132, new Guid("7A93CAA5-3EBE-4D98-8624-62C616EC43DA")},         //Queue Exists
            {3134, new Guid("807B82D7-AE30-4DDA-90D3-5544B67F2296")},         //Read Top N
            {3135, new Guid("84036224-9216-4C54-BCB7-EE9573EA0A1B")},         //Remove First N
            {3136, new Guid("84EED913-94A8-407F-AAFC-EE384ECF7745")},         //Remove Queue Item
            {3175, new Guid("FC4D6435-3856-408A-B010-D0B1E1D0E6B2")},         //Start Process (Old)
            {3176, new Guid("FDB94CA7-9F8C-4B70-9845-D7681A90FEBF")}          //Start Process Instance (Old)
        };

        /// <summary>
        /// Wizard ids whose events lose their saved control values once their definition is
        /// replaced. An upgraded event with id 3101 or 3175 gets the new definition and keeps its
        /// control values, while one with id 3110 has them cleared.
        /// </summary>
        private static List<int> _requiresControlValueUpgrade = new List<int>()
        {
             3104 //Delete Directory,
            ,3105 //Delete File,
            ,3107 //Get File Version,
            ,3109 //Move File,
            ,3110 //Put File,
            ,3111 //Read File,
            ,3112 //Write File,
            ,3119 //Clear Queue,
            ,3120 //Count,
            ,3121 //Create Queue,
            ,3122 //Delete Queue,
            ,3131 //Put Queue,
            ,3132 //Queue Exists,
            ,3134 //Read Top N,
            ,3135 //Remove First N,
            ,3136 //Remove Queue Item
        };

        /// <summary>
        /// Manger Client connnection to SmartBox.
        /// </summary>
        /// <param name="managerClient">The SmartBox manager client.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public Upgrade(Client.BeltaTiaManagementClient managerClient)
        {
            if (managerClient == null)
            {
                // Rejecting null here lets UpgradeJson call the client without checking it again.
                throw new ArgumentNullException("managerClient");
            }
            _managerClient = managerClient;
        }
        /// <summary>
        /// Relative layout path used for every event whose wizardId is 9000 or more, in place of a
        /// lookup in the step-path dictionary. It is appended to the application root.
        /// </summary>
        private const string SmartObjectStepPath = @"uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json";

        /// <summary>
        /// Replaces SmartWizards in processes with their updated versions.
        /// </summary>
        /// <param name="json">The JSON.</param>
        /// <param name="objectId">The object identifier.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public string UpgradeJson(string json, string objectId)
        {
            // Both arguments are required even when no upgrade happens. objectId is used only to
            // fetch the process info, and the JSON itself always comes from json.
            if (json == null)
            {
                throw new ArgumentNullException("json");
            }
            if (objectId == null)
            {
                throw new ArgumentNullException("objectId");
            }

            // Starts as the input, so a null process info or another designer version returns json
            // untouched.
            string newJson = json;

            Dictionary<int, string> wizardStepUrlInfo = null;
            Client.IProcessInfo processInfo = null;
            // A null result skips the whole rewrite.
            processInfo = _managerClient.GetProcessInfo(objectId);

            // Both client calls run before the version check, so they happen on every request. The
            // next line changes the returned dictionary in place, and Add throws ArgumentException
            // if the dictionary already holds key 11.
            wizardStepUrlInfo = _managerClient.GetWizardStepUrlInfo(_wizardIdInfo.Values.ToList());
            wizardStepUrlInfo.Add(11,"uiComponents/configPanel/plugins/smartWizards/wizards/general/loop/layout.json");

            // The output omits null properties and properties equal to their type's default. The
            // rewritten JSON can therefore be shorter than the input even where no event changed.
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
            settings.DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore;
            settings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
            settings.Converters.Add(new SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections.VariantDictionaryCollectionConverter());

            // Only version 1 designs are rewritten.
            if (processInfo != null && processInfo.DesignerVersion == 1)
            {

                // Physical application root. The relative layout paths are appended to it to form
                // the file paths handed to GetWizardDefinition.
                string basePath = System.Web.Hosting.HostingEnvironment.MapPath("~/") + "/";

                SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController cc = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController();
                // Parsed without the settings above, which are used only when writing.
                K2.Process.K2Process.K2Process proc = cc.LoadFromJson<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process>(json);
                
                foreach (Activity2014 act in proc.nodes)
                {
                    foreach (K2.Process.K2Process.Event eve in act.children)
                    {
                        // Example: id 3110 with a path returned by the client uses that path, and
                        // 9005 always uses the SmartObject layout. An id below 9000 with no entry,
                        // such as 42, leaves the event as it is.
                        if (wizardStepUrlInfo.ContainsKey(eve.wizardId) || eve.wizardId >= 9000)
                        {
                            string smartWizardUrl = eve.wizardId >= 9000 ? basePath + SmartObjectStepPath : basePath + wizardStepUrlInfo[eve.wizardId];
                            // Null when the layout file is missing or empty. The event then keeps
                            // its current definition and control values.
                            K2.SmartWizards.SmartWizardDefinition newDefinition = GetWizardDefinition(smartWizardUrl);

                            if (newDefinition != null)
                            {
                                //Smart Object Event Fix Start
                                newDefinition.type = "smartWizard";
                                // These two ids and the type set above are the same for every
                                // replaced definition and override whatever the layout file held.
                                newDefinition.eventComponentId = 30011;
                                newDefinition.eventConfigurationComponentId = 30012;
                                // All ids from 9000 up share one layout, so the event-specific
                                // SmartObject settings, id and name are copied from the event's
                                // current definition. The cast throws InvalidCastException if that
                                // definition is not a SmartWizardDefinition.
                                if (eve.wizardId >= 9000)
                                {
                                    newDefinition.asyncServerEvent = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).asyncServerEvent;
                                    newDefinition.smartObjectName = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).smartObjectName;
                                    newDefinition.smartObjectDisplayName = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).smartObjectDisplayName;
                                    newDefinition.smartObjectMethod = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).smartObjectMethod;
                                    newDefinition.smartObjectDefaultLoadMethod = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).smartObjectDefaultLoadMethod;
                                    newDefinition.smartObjectMethodType = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).smartObjectMethodType;
                                    newDefinition.smartObjectDescription = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).smartObjectDescription;
                                    newDefinition.objectTypes = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).objectTypes;
                                    newDefinition.objectNames = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).objectNames;
                                    newDefinition.serviceTypes = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).serviceTypes;
                                    newDefinition.smartObjectPath = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).smartObjectPath;
                                    newDefinition.id = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).id;
                                    newDefinition.name = ((K2.SmartWizards.SmartWizardDefinition)eve.wizardDefinition).name;
                                }
                                //Smart Object Event Fix End

                                eve.wizardDefinition = newDefinition;

                                // Runs only for events whose definition was just replaced. The
                                // cast requires the configuration to be a SmartWizardConfiguration
                                // and throws otherwise.
                                if (_requiresControlValueUpgrade.Contains(eve.wizardId))
                                {
                                    ((K2.Process.K2Process.Events.SmartWizard.SmartWizardConfiguration)(eve).configuration).controlValues.Clear();
                                }
                            }
                        }
                    }
                }


                // Added after the walk, just before writing. GetWizardDefinition uses the same
                // converter when reading layouts.
                settings.Converters.Add(new K2.Converters.SmartWizardControlConverter());
                newJson = Newtonsoft.Json.JsonConvert.SerializeObject(proc, settings);
            }
            return newJson;
        }

        /// <summary>
        /// Gets the wizard definition.
        /// </summary>
        /// <param name="configUrl">The configuration URL.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">configUrl</exception>
        private K2.SmartWizards.SmartWizardDefinition GetWizardDefinition(string configUrl)
        {
            if (configUrl == null)
            {
                throw new ArgumentNullException(nameof(configUrl));
            }

            string json = string.Empty;

            // configUrl is read as a file-system path. A missing file leaves json empty, so the
            // method returns null.
            if (File.Exists(configUrl))
            {
                json = File.ReadAllText(configUrl);
            }

            // An empty file also returns null rather than throwing.
            if (!string.IsNullOrEmpty(json))
            {
                // Parsed untyped first so that only the top-level smartWizard property is turned
                // into a SmartWizardDefinition. The rest of the layout file is ignored.
                dynamic smartWizardDefinition = Newtonsoft.Json.JsonConvert.DeserializeObject(json);

                Newtonsoft.Json.JsonSerializerSettings jsonSettings = new Newtonsoft.Json.JsonSerializerSettings();
                // Uses the same null and default handling as UpgradeJson's output settings, plus
                // SmartWizardControlConverter.
                jsonSettings.DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore;
                jsonSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
                jsonSettings.Converters.Add(new K2.Converters.SmartWizardControlConverter());

                return Newtonsoft.Json.JsonConvert.DeserializeObject<K2.SmartWizards.SmartWizardDefinition>(smartWizardDefinition.smartWizard.ToString(), jsonSettings);
            }

            return null;
        }


    }
}
