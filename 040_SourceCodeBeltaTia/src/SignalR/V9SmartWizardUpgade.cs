/*
 * Upgrades a stored workflow's JSON for designer versions below V9 by making sure matching smart
 * wizards carry a required-fields validation setting and checkbox. Initialize must run first to
 * supply the designer client and the serializer settings. Upgrade passes the root object's JSON
 * through UpgradeJson and replaces it only when the _upgraded flag is set. UpgradeJson loads the
 * JSON into a process object and visits every child of every node. It counts a child as matching
 * when its wizardId is a key from GetWizardStepUrlInfo or is 9000 or higher. Only a missing
 * validation setting is filled in, and the checkbox is added once; with no match the input string
 * comes back unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Converters;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.BeltaTia.SignalR
{
    internal class V9SmartWizardUpgade : IUpgrade
    {
        /// <summary>
        /// Set by UpgradeJson when any child node matches, including one without a smart wizard
        /// definition. Upgrade reads it before writing JSON back and Upgraded returns it; nothing
        /// in this class resets it.
        /// </summary>
        private bool _upgraded;
        /// <summary>
        /// Provides the wizard step lookup used by UpgradeJson and is null until Initialize is
        /// called.
        /// </summary>
        private IDesignerClient _manager;
        private IRepository _repository;
        /// <summary>
        /// Held by reference to the caller's object. Converters that UpgradeJson adds remain in it
        /// for the caller and for later calls.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings;
        /// <summary>
        /// Static, so shared across instances; only the Guid values are read, as the argument to
        /// GetWizardStepUrlInfo.
        /// </summary>
        private static Dictionary<int, Guid> _wizardIdInfo = new Dictionary<int, Guid>
        {
            // Upgrades v9 files
            { 3175 , Guid.Parse("FC4D6435-3856-408A-B010-D0B1E1D0E6B2") },
            { 3176, Guid.Parse("FDB94CA7-9F8C-4B70-9845-D7681A90FEBF") }
        };

        private const VersionManager.Version _upgradeVersion = VersionManager.Version.V9;
        private const string SmartObjectStepPath = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json";

        /// <summary>
        /// No dependencies are set here, so Initialize has to run before Upgrade or UpgradeJson.
        /// </summary>
        public V9SmartWizardUpgade()
        {
        }

        /// <summary>
        /// Each null check throws ArgumentNullException before any field is assigned, so a failing
        /// call keeps whatever was stored earlier.
        /// </summary>
        public void Initialize(IDesignerClient beltaTiaManagementClient, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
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
        /// Always returns true; the data arguments are ignored and may be empty.
        /// </summary>
        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        /// <summary>
        /// True only for designer versions numerically below the V9 enum value; passing exactly V9
        /// returns false.
        /// </summary>
        public bool IsValidUpgrade(int designerVersion)
        {
            return designerVersion < (int)VersionManager.Version.V9;
        }

        public bool Upgraded()
        {
            return _upgraded;
        }

        /// <summary>
        /// Returns the context's OpenProject untouched and always hands the context's root object
        /// back through rootObject.
        /// </summary>
        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.OpenProject == null)
            {
                throw new ArgumentNullException(nameof(context.OpenProject));
            }

            if (context.RootObject == null)
            {
                throw new ArgumentNullException(nameof(context.RootObject));
            }

            var openProject = context.OpenProject;

            rootObject = context.RootObject;

            var newJson = UpgradeJson(rootObject.Json, rootObject.ObjectId);
            // UpgradeJson returns a string in both cases, but it is assigned back only after a
            // match.
            if (_upgraded)
            {
                rootObject.Json = newJson;
            }

            return openProject;
        }

        /// <summary>
        /// Returns the input json when nothing matches. Otherwise it returns compact, re-serialized
        /// JSON with objectId applied.
        /// </summary>
        internal string UpgradeJson(string json, string objectId)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }

            if (objectId == null)
            {
                throw new ArgumentNullException(nameof(objectId));
            }
            var startingJson = json;

            Dictionary<int, string> adhoc = null;

            // Runs on every call regardless of outcome; only the keys of the returned dictionary
            // are used, compared against each child's wizardId.
            adhoc = _manager.GetWizardStepUrlInfo(_wizardIdInfo.Values.ToList());

            // An exact type comparison means repeated calls on the same settings object add this
            // converter only once.
            var jsonConverterFound = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));

            if (!jsonConverterFound)
            {
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
            }

            var cc = new ComponentController();
            var workflow = cc.LoadFromJson<K2Process>(json);
            foreach (var node in workflow.nodes)
            {
                foreach (var childNode in node.children)
                {
                    // For example, a child with wizardId 9001 matches even if its id is not in the
                    // lookup. The flag is raised before the definition type is known.
                    if (adhoc.ContainsKey(childNode.wizardId) || childNode.wizardId >= 9000)
                    {
                        _upgraded = true;

                        SmartWizardDefinition definition = null;
                        if (childNode.wizardDefinition is SmartWizardDefinition)
                        {
                            definition = childNode.wizardDefinition as SmartWizardDefinition;
                        }
                        if (definition != null)
                        {
                            // Only a null value is filled in, so a definition that already has its
                            // own setting keeps it, and rerunning leaves the value stable.
                            if (definition.requiredFieldsValidation == null)
                            {
                                definition.requiredFieldsValidation = "{cbxEnableRequiredFieldsValidation}";
                            }
                        }

                        // Children whose definition is not a smart wizard definition still force
                        // re-serialization through the flag, but get no checkbox.
                        if (definition == null)
                        {
                            continue;
                        }

                        var requiredValuesFieldValidationControlFound = false;
                        var controls = definition.exceptions.controls;
                        foreach (var control in controls)
                        {
                            // Compared without regard to case, so
                            // CBXENABLEREQUIREDFIELDSVALIDATION counts as present. The break
                            // prevents a later non-matching control from overwriting a true result
                            // with false.
                            requiredValuesFieldValidationControlFound = control.name.Equals("cbxEnableRequiredFieldsValidation", StringComparison.InvariantCultureIgnoreCase);
                            if (requiredValuesFieldValidationControlFound)
                            {
                                break;
                            }

                        }

                        // The control is added only when missing, so repeated upgrades produce at
                        // most one checkbox; it is created unchecked.
                        if (!requiredValuesFieldValidationControlFound)
                        {
                            var requiredValuesFieldValidationControl = new SmartWizardCheckbox()
                            {
                                type = "Checkbox",
                                name = "cbxEnableRequiredFieldsValidation",
                                text = "{wizard_required_fields_validation}",
                                isChecked = "false"
                            };

                            definition.exceptions.controls.Add(requiredValuesFieldValidationControl);
                        }
                    }
                }
            }

            // No match means the original string is returned without a serialize round trip.
            if (!_upgraded)
            {
                return json;
            }

            // Added only when output will be written, once per settings object by exact type.
            var smartWizardControlConverterFound = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(SmartWizardControlConverter));

            if (!smartWizardControlConverterFound)
            {
                _jsonSerializerSettings.Converters.Add(new SmartWizardControlConverter());
            }
            var modifiedJson = JsonConvert.SerializeObject(workflow, _jsonSerializerSettings);
            var item = JObject.Parse(modifiedJson);
            // A non-GUID objectId makes Guid.Parse throw FormatException here, which can occur
            // only after a match.
            item.SetId(Guid.Parse(objectId));
            // Formatting.None produces single-line JSON with no indentation.
            return item.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
