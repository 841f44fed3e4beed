/*
 * Upgrades a stored workflow's JSON for designer versions below V8 by adding a required-fields
 * validation checkbox to matching smart wizards. Initialize must run first to supply the designer
 * client and the serializer settings. Upgrade then passes the root object's JSON through
 * UpgradeJson and writes the result back only when the _upgraded flag is set. UpgradeJson loads
 * the JSON into a process object and walks every child of every node. It treats a child as a match
 * when its wizardId is a key returned by GetWizardStepUrlInfo or is 9000 or more, and if nothing
 * matches the input string is returned untouched.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Converters;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.BeltaTia.SignalR
{
    internal class V8SmartWizardUpgade : IUpgrade
    {
        /// <summary>
        /// Set by UpgradeJson as soon as any child node matches, even one without a smart wizard
        /// definition. Upgrade uses it to decide whether to write the JSON back, and Upgraded
        /// reports it; nothing in this class clears it.
        /// </summary>
        private bool _upgraded;
        /// <summary>
        /// Supplies the wizard step lookup in UpgradeJson and stays null until Initialize runs.
        /// </summary>
        private IDesignerClient _manager;
        private IRepository _repository;
        /// <summary>
        /// The caller's settings object, held by reference. UpgradeJson adds converters to it, so
        /// those additions stay visible to the caller and to later calls.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings;
        /// <summary>
        /// Static and shared by all instances; only its Guid values are read, as the list sent to
        /// GetWizardStepUrlInfo.
        /// </summary>
        private static Dictionary<int, Guid> _wizardIdInfo = new Dictionary<int, Guid>
        {
            { 3175 , Guid.Parse("FC4D6435-3856-408A-B010-D0B1E1D0E6B2") },
            { 3176, Guid.Parse("FDB94CA7-9F8C-4B70-9845-D7681A90FEBF") }
        };

        private const string SmartObjectStepPath = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json";

        /// <summary>
        /// Leaves every dependency unset, so Initialize must be called before Upgrade or
        /// UpgradeJson.
        /// </summary>
        public V8SmartWizardUpgade()
        {
        }

        /// <summary>
        /// Any null argument throws ArgumentNullException before anything is assigned, so a failed
        /// call leaves the previously stored values in place.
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
        /// Returns true for any arguments, including none; the data values are not inspected.
        /// </summary>
        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        /// <summary>
        /// Accepts only designer versions numerically below the V8 enum value, so a version equal
        /// to V8 returns false.
        /// </summary>
        public bool IsValidUpgrade(int designerVersion)
        {
            return designerVersion < (int)VersionManager.Version.V8;
        }

        public bool Upgraded()
        {
            return _upgraded;
        }

        /// <summary>
        /// Hands the context's root object back through rootObject whether or not anything changes,
        /// and returns the context's OpenProject as it came in.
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
            // When nothing matched, the root object's JSON is left as it was.
            if (_upgraded)
            {
                rootObject.Json = newJson;
            }

            return openProject;
        }

        /// <summary>
        /// Returns json unchanged when no child node matches. Otherwise it returns the
        /// re-serialized process as compact JSON with objectId applied.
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

            // Called on every invocation, even when nothing will match; only the keys of the
            // result are used, as wizard ids.
            adhoc = _manager.GetWizardStepUrlInfo(_wizardIdInfo.Values.ToList());

            // Matched by exact type, so repeated calls on the same settings object do not stack
            // duplicate converters.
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
                    // For example, wizardId 9000 matches even when the lookup is empty. The flag
                    // is set before the definition type is checked.
                    if (adhoc.ContainsKey(childNode.wizardId) || childNode.wizardId >= 9000)
                    {
                        _upgraded = true;

                        // Definitions of any other type leave this null, so that child gets no
                        // changes beyond setting the flag.
                        SmartWizardDefinition definition = null;
                        if (childNode.wizardDefinition is SmartWizardDefinition)
                        {
                            definition = childNode.wizardDefinition as SmartWizardDefinition;
                        }

                        if (definition != null)
                        {
                            // Overwrites any existing value on every match with a reference naming
                            // the checkbox control handled below.
                            definition.requiredFieldsValidation = "{cbxEnableRequiredFieldsValidation}";

                            var requiredValuesFieldValidationControlFound = false;
                            var controls = definition.exceptions.controls;
                            foreach (var control in controls)
                            {
                                // Case-insensitive, so a control named
                                // CBXENABLEREQUIREDFIELDSVALIDATION counts. The break matters
                                // because the flag is reassigned on each pass, and a later
                                // non-matching control would reset it to false.
                                requiredValuesFieldValidationControlFound = control.name.Equals("cbxEnableRequiredFieldsValidation", StringComparison.InvariantCultureIgnoreCase);
                                if (requiredValuesFieldValidationControlFound)
                                {
                                    break;
                                }

                            }

                            // Adding only when absent keeps repeated upgrades from duplicating the
                            // checkbox, which starts unchecked.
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
            }

            // With no match there is no re-serialization, so the caller's own string is returned.
            if (!_upgraded)
            {
                return json;
            }

            // Registered only on the write path, once per settings object by exact type.
            var smartWizardControlConverterFound = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(SmartWizardControlConverter));

            if (!smartWizardControlConverterFound)
            {
                _jsonSerializerSettings.Converters.Add(new SmartWizardControlConverter());
            }
            var modifiedJson = JsonConvert.SerializeObject(workflow, _jsonSerializerSettings);
            var item = JObject.Parse(modifiedJson);
            // Guid.Parse throws FormatException for a non-GUID objectId. That can only happen
            // here, once something has matched.
            item.SetId(Guid.Parse(objectId));
            // Formatting.None yields single-line JSON without indentation.
            return item.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
