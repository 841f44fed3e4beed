/*
 * Adds required-field validation to the smart-wizard definitions inside a serialized K2Process. An
 * event qualifies when its wizard id has a step path from the designer client or is 9000 or
 * higher, and its definition is a SmartWizardDefinition. Such an event gets
 * requiredFieldsValidation set to a placeholder, and a cbxEnableRequiredFieldsValidation checkbox
 * is added to its exception controls unless one is already there. Initialize must be called before
 * Upgrade, which routes the JSON through UpgradeJson. When no event matched, the input string is
 * returned as is; otherwise the process is reserialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using SourceCode.Designer.Client;
using static SourceCode.Designer.Client.VersionManager;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Converters;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;

namespace SourceCode.BeltaTia.ProcessBase
{
  internal class V11SmartWizardUpgrade : UpgradeBase, IUpgrade
  {
    /// <summary>
    /// Set when any event's id matches, even if that event's definition is not a
    /// SmartWizardDefinition; nothing clears it, so a later call on the same instance always takes
    /// the reserialize path.
    /// </summary>
    private bool _upgraded;
    
    private static Dictionary<int, Guid> _wizardIdInfo = new Dictionary<int, Guid>
    { 
      {3175, Guid.Parse("FC4D6435-3856-408A-B010-D0B1E1D0E6B2")},
      {3176, Guid.Parse("FDB94CA7-9F8C-4B70-9845-D7681A90FEBF")}
    };
    
    private IDesignerClient _manager;
    private JsonSerializerSettings _jsonSerializerSettings;
    private const string SmartObjectStepPath = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json";

    public V11SmartWizardUpgrade()
      : base(VersionManager.Version.ViewMigrationAndImprovement)
    {
    }

    public int UpgraderVersionNumber => (int) VersionNumber;

    public void Initialize(IDesignerClient beltaTiaManagementClient, JsonSerializerSettings jsonSerializerSettings)
    {
      if (beltaTiaManagementClient == null)
        throw new ArgumentNullException(nameof(beltaTiaManagementClient));
      if (jsonSerializerSettings == null)
        throw new ArgumentNullException(nameof(jsonSerializerSettings));
      _manager = beltaTiaManagementClient;
      _jsonSerializerSettings = jsonSerializerSettings;
    }

    public bool IsUpgradeRequired(params string[] data) => true;

    public bool IsValidUpgrade(int designerVersion) => designerVersion < UpgraderVersionNumber;

    public bool Upgraded() => _upgraded;

    public void Upgrade(ref string jsonDefinition) => jsonDefinition = UpgradeJson(jsonDefinition);

    internal string UpgradeJson(string json)
    {
      if (json == null)
        throw new ArgumentNullException(nameof(json));
      string str = json;

      Dictionary<int, string> dictionary;
      // Only the keys of the returned map are used here, to test event wizard ids; the paths
      // themselves are never read.
      dictionary = _manager.GetWizardStepUrlInfo(_wizardIdInfo.Values.ToList());

      if (!_jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof (VariantDictionaryCollectionConverter)))
        _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
      var componentController = new ComponentController();
      K2Process process = componentController.LoadFromJson<K2Process>(json);

      foreach (Activity node in process.nodes)
      {
        foreach (Event child in node.children)
        {
          // Every child event is tested here, whatever its type; only the type test on its
          // definition below decides whether anything changes.
          if (dictionary.ContainsKey(child.wizardId) || child.wizardId >= 9000)
          {
            _upgraded = true;

            SmartWizardDefinition smartWizardDefinition = null;
            if (child.wizardDefinition is SmartWizardDefinition definition)
              smartWizardDefinition = definition;

            if (smartWizardDefinition != null)
            {
              // Set the requiredFieldsValidation value to be {cbxEnableRequiredFieldsValidation}.
              smartWizardDefinition.requiredFieldsValidation = "{cbxEnableRequiredFieldsValidation}";

              var controlExist = false;
              // The search stops at the first case-insensitive name match, so a control named
              // CBXENABLEREQUIREDFIELDSVALIDATION also counts, and a second run adds no duplicate
              // checkbox.
              foreach (SmartWizardControl control in smartWizardDefinition.exceptions.controls)
              {
                controlExist = control.name.Equals("cbxEnableRequiredFieldsValidation", StringComparison.InvariantCultureIgnoreCase);
                if (controlExist)
                  break;
              }

              if (!controlExist)
              {
                // The new checkbox starts unchecked, with isChecked stored as the string "false"
                // and its label given as a placeholder key.
                SmartWizardCheckbox wizardControl = new SmartWizardCheckbox()
                {
                  type = "Checkbox",
                  name = "cbxEnableRequiredFieldsValidation",
                  text = "{wizard_required_fields_validation}",
                  isChecked = "false"
                };

                smartWizardDefinition.exceptions.controls.Add(wizardControl);
              }
            }
          }
        }
      }

      // Returning the original string keeps the input exactly as received when no event matched,
      // instead of reserializing it.
      if (!_upgraded)
      {
        return json;
      }

      // The control converter is registered once by type before serializing, because the
      // definitions now hold the added checkbox controls.
      if (!_jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(SmartWizardControlConverter)))
        _jsonSerializerSettings.Converters.Add(new SmartWizardControlConverter());

      str = JsonConvert.SerializeObject(process, _jsonSerializerSettings);

      return str;
    }
  }
}
