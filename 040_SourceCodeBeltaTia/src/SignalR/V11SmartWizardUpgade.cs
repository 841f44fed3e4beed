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
using System.Web.Hosting;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// V11 components have additional SmartWizard properties enableRequiredFieldsValidation and requiredFieldValidation.
    /// </summary>
    internal class V11SmartWizardUpgade : UpgradeBase, IUpgrade
    {
        // this is the resulting output of step 1 of the upgrade work. This information might not 
        // be available in the product picked up by the upgrade.
        private static Dictionary<int, Guid> _wizardIdInfo = new Dictionary<int, Guid>
        {
            {3175, Guid.Parse("FC4D6435-3856-408A-B010-D0B1E1D0E6B2")},
            {3176, Guid.Parse("FDB94CA7-9F8C-4B70-9845-D7681A90FEBF")},
        };

        /// <summary>
        /// Set once any event matches, and never reset, so the flag stays true across later calls
        /// on the same instance.
        /// </summary>
        private bool _upgraded;
        private IDesignerClient _manager;
        private IRepository _repository;
        private JsonSerializerSettings _jsonSerializerSettings;
        private const string SmartObjectStepPath = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json";

        public V11SmartWizardUpgade() : base(VersionManager.Version.Version11)
        {
        }

        /// <summary>
        /// Initializes the upgrade instance.
        /// </summary>
        /// <param name="beltaTiaManagementClient">Current designer client mananger instance.</param>
        /// <param name="repository">Allows to make leightweight calls to the data source to extract, insert and update project information.</param>
        /// <param name="jsonSerializerSettings">JsonSerializerSettings for serialization of process in upgrade.</param>
        public void Initialize(IDesignerClient beltaTiaManagementClient, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            if (beltaTiaManagementClient == null)
            {
                throw new System.ArgumentNullException("beltaTiaManagementClient");
            }

            if (repository == null)
            {
                throw new System.ArgumentNullException("repository");
            }

            if (jsonSerializerSettings == null)
            {
                throw new System.ArgumentNullException("jsonSerializerSettings");
            }

            _manager = beltaTiaManagementClient;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Determines if upgrade is required for the project
        /// </summary>
        /// <param name="data">required last version number</param>
        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        /// <summary>
        /// Whether the upgrade is valid for the version provided
        /// </summary>
        /// <param name="designerVersion"></param>
        /// <returns></returns>
        public bool IsValidUpgrade(int designerVersion)
        {
            // Applies only to designs saved by a designer older than Version11, so a Version10
            // design gets this step after the Version10 upgrade.
            return designerVersion < (int)VersionNumber;
        }

        /// <summary>
        /// Whether the project has been upgraded.
        /// </summary>
        /// <returns>True if upgrade has been applied, otherwise False.</returns>
        public bool Upgraded()
        {
            return this._upgraded;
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
                throw new System.ArgumentNullException("context");
            }

            if (context.OpenProject == null)
            {
                throw new System.ArgumentNullException("OpenProject");
            }

            if (context.RootObject == null)
            {
                throw new System.ArgumentNullException("RootObject");
            }

            var eventItem = context.OpenProject;
            rootObject = context.RootObject;
            var jsonString = this.UpgradeJson(rootObject.Json, rootObject.ObjectId);

            if (this._upgraded)
            {
                rootObject.Json = jsonString;
            }

            return eventItem;
        }

        internal string UpgradeJson(string json, string objectId)
        {
            if (json == null)
            {
                throw new System.ArgumentNullException("json");
            }

            if (objectId == null)
            {
                throw new System.ArgumentNullException("objectId");
            }

            var jsonString = json;
            // Fetched before the process loads; wizard ids found in it, or of 9000 and above, are
            // the ones that get the validation option.
            var wizardUrlInfo = this._manager.GetWizardStepUrlInfo(_wizardIdInfo.Values.ToList());
            var converterExists = this._jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));

            if (!converterExists)
            {
                this._jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
            }

            var converter = new ComponentController();
            var processs = converter.LoadFromJson<K2Process>(json);

            foreach (var activity in processs.nodes)
            {
                foreach (var ev in activity.children)
                {
                    // Same selection rule as the Version10 upgrade; unlike it, events are not
                    // filtered to SmartWizardEvent before wizardId is read.
                    if (wizardUrlInfo.ContainsKey(ev.wizardId) || ev.wizardId >= 9000)
                    {
                        // Set even when the definition is not a SmartWizardDefinition and nothing
                        // below is changed.
                        this._upgraded = true;
                        SmartWizardDefinition wizard = null;

                        // V10 Wizard Definitions may have been overridden by the customer. Capture the updated by the customer objects
                        if (ev.wizardDefinition is SmartWizardDefinition)
                        {
                            wizard = ev.wizardDefinition as SmartWizardDefinition;
                        }

                        if (wizard != null)
                        {
                            // Binds the requiredFieldsValidation setting to the checkbox value by
                            // its control name in braces.
                            wizard.requiredFieldsValidation = "{cbxEnableRequiredFieldsValidation}";
                            var cbxExists = false;

                            // A case-insensitive name match counts as present, so running the
                            // upgrade again adds no second checkbox.
                            foreach (var control in wizard.exceptions.controls)
                            {
                                cbxExists = control.name.Equals("cbxEnableRequiredFieldsValidation", StringComparison.InvariantCultureIgnoreCase);
                                if (cbxExists)
                                {
                                    break;
                                }
                            }

                            if (!cbxExists)
                            {
                                // Defaults to unchecked, so existing wizards do not start
                                // enforcing required fields after the upgrade.
                                var cbx = new SmartWizardCheckbox()
                                {
                                    type = "Checkbox",
                                    name = "cbxEnableRequiredFieldsValidation",
                                    text = "{wizard_required_fields_validation}",
                                    isChecked = "false",
                                };
                                wizard.exceptions.controls.Add(cbx);
                            }
                        }
                    }
                }
            }

            // Without any match the input is returned unchanged, so no round trip through
            // serialization alters it.
            if (!this._upgraded)
            {
                return json;
            }

            // Registered on the shared settings only once, so the added checkbox controls
            // serialize through the smart wizard control converter.
            converterExists = this._jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(SmartWizardControlConverter));
            if (!converterExists)
            {
                this._jsonSerializerSettings.Converters.Add(new SmartWizardControlConverter());
            }

            jsonString = JsonConvert.SerializeObject(processs, this._jsonSerializerSettings);
            var jsonObject = JObject.Parse(jsonString);

            // Restores the stored object id on the JSON; objectId must be a Guid string or
            // Guid.Parse throws.
            JsonExtensions.SetId(jsonObject, System.Guid.Parse(objectId));

            jsonString = jsonObject.ToString(Newtonsoft.Json.Formatting.None);

            return jsonString;
        }
    }
}
