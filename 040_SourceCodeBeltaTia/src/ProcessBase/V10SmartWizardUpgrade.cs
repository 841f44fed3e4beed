/*
 * Rewrites a serialized K2Process so that each smart-wizard event gets a wizard definition loaded
 * from a layout.json file on the web application's disk. This applies when the event's wizard id
 * has a step path from the designer client, or when the id is 9000 or higher. Initialize must run
 * first, because UpgradeJson reads the stored client and serializer settings. Upgrade then
 * replaces the caller's JSON with the result. Ids of 9000 and above use the fixed smart object
 * layout, and the SmartObject fields, id and name of their existing definition are copied into the
 * new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;

using Newtonsoft.Json;

using SourceCode.Designer.Client;
using static SourceCode.Designer.Client.VersionManager;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Converters;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards;

namespace SourceCode.BeltaTia.ProcessBase
{
  internal class V10SmartWizardUpgrade : UpgradeBase, IUpgrade
  {
    /// <summary>
    /// Set by UpgradeJson as soon as one event matches, even if its layout file turns out missing
    /// or empty; nothing clears it, so it stays true for later calls on the same instance.
    /// </summary>
    private bool _upgraded;
    private IDesignerClient _manager;
    private JsonSerializerSettings _jsonSerializerSettings;
    private const string SmartObjectStepPath = "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json";
    /// <summary>
    /// Only the values are read: they go to the client, whose returned map of step paths is keyed
    /// by wizard id.
    /// </summary>
    private static Dictionary<int, Guid> _wizardIdInfo = new Dictionary<int, Guid>
    {
      {3175, Guid.Parse("FC4D6435-3856-408A-B010-D0B1E1D0E6B2")},
      {3176, Guid.Parse("FDB94CA7-9F8C-4B70-9845-D7681A90FEBF")}
    };

    public V10SmartWizardUpgrade()
      : base(VersionManager.Version.SmartObjectEventBuilderPublishParamsUpgraded)
    {
    }

    public int UpgraderVersionNumber => (int) VersionNumber;

    /// <summary>
    /// A designer one version below UpgraderVersionNumber qualifies; a designer at exactly that
    /// version does not.
    /// </summary>
    bool IUpgrade.IsValidUpgrade(int designerVersion) => designerVersion < UpgraderVersionNumber;

    public void Initialize(IDesignerClient manager, JsonSerializerSettings jsonSerializerSettings)
    {
      if (manager == null)
        throw new ArgumentNullException(nameof(manager));
      if (jsonSerializerSettings == null)
        throw new ArgumentNullException(nameof(jsonSerializerSettings));
      _manager = manager;
      _jsonSerializerSettings = jsonSerializerSettings;
    }

    public bool IsUpgradeRequired(params string[] data) => true;

    public void Upgrade(ref string jsonDefinition) => jsonDefinition = UpgradeJson(jsonDefinition);

    public bool Upgraded() => _upgraded;

    internal string UpgradeJson(string json)
    {
      if (json == null)
        throw new ArgumentNullException(nameof(json));
      string str = json;
      // The converter is matched by type and added at most once, so repeated calls don't stack
      // duplicates; the settings object is the one passed to Initialize, so the caller sees the
      // addition.
      if (!_jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof (VariantDictionaryCollectionConverter)))
        _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
      var componentController = new ComponentController();
      K2Process process = componentController.LoadFromJson<K2Process>(json);
      Dictionary<int, string> dictionary = _manager.GetWizardStepUrlInfo(_wizardIdInfo.Values.ToList());
      // The client's relative step paths and the fixed layout path are both appended to this
      // physical root.
      string path = HostingEnvironment.MapPath("~/") + "/";
      
      foreach (Activity node in process.nodes)
      {
        foreach (Event child in node.children)
        {
          var smartEvent = child as SmartWizardEvent;
          if (smartEvent != null)
          {
            VariantDictionaryCollection<string, ControlValueCollection> controlValues = ((SmartWizardConfiguration) smartEvent.configuration).controlValues;
            // Ids of 9000 and above take the fixed smart object layout even when the client
            // returned no path for them, so the dictionary lookup below is skipped for them.
            bool flag = child.wizardId >= 9000;
            if (dictionary.ContainsKey(child.wizardId) | flag)
            {
              _upgraded = true;
              string configUrl = flag ? path + "uiComponents/configPanel/plugins/smartWizards/wizards/general/smartObjectWizard/layout.json" : path + dictionary[child.wizardId];
              SmartWizardDefinition wizardDefinition = GetWizardDefinition(configUrl);
              if (wizardDefinition != null)
              {
                // Every loaded definition is stamped with the same type and component ids before
                // it replaces the event's definition.
                wizardDefinition.type = "smartWizard";
                wizardDefinition.eventComponentId = 30011;
                wizardDefinition.eventConfigurationComponentId = 30012;
                // The cast requires the old definition to be a SmartWizardDefinition; its
                // SmartObject binding, id and name overwrite whatever the layout file supplied.
                if (flag)
                {
                  SmartWizardDefinition def_v10SmartWizard = (SmartWizardDefinition) child.wizardDefinition;
                  wizardDefinition.asyncServerEvent = def_v10SmartWizard.asyncServerEvent;
                  wizardDefinition.smartObjectName = def_v10SmartWizard.smartObjectName;
                  wizardDefinition.smartObjectDisplayName = def_v10SmartWizard.smartObjectDisplayName;
                  wizardDefinition.smartObjectMethod = def_v10SmartWizard.smartObjectMethod;
                  wizardDefinition.smartObjectDefaultLoadMethod = def_v10SmartWizard.smartObjectDefaultLoadMethod;
                  wizardDefinition.smartObjectMethodType = def_v10SmartWizard.smartObjectMethodType;
                  wizardDefinition.smartObjectDescription = def_v10SmartWizard.smartObjectDescription;
                  wizardDefinition.objectTypes = def_v10SmartWizard.objectTypes;
                  wizardDefinition.objectNames = def_v10SmartWizard.objectNames;
                  wizardDefinition.serviceTypes = def_v10SmartWizard.serviceTypes;
                  wizardDefinition.smartObjectPath = def_v10SmartWizard.smartObjectPath;
                  wizardDefinition.id = def_v10SmartWizard.id;
                  wizardDefinition.name = def_v10SmartWizard.name;
                }
                // When GetWizardDefinition returns null, the event keeps its old definition but
                // the upgrade still counts as done.
                child.wizardDefinition = wizardDefinition;
              }
            }
          }
        }
      }
      
      // The whole process is reserialized with the caller's settings, even when no event matched.
      str = JsonConvert.SerializeObject(process, _jsonSerializerSettings);
      return str;
    }

    /// <summary>
    /// Returns null when the file is absent or empty; otherwise it parses the file, takes only its
    /// smartWizard property and deserializes that with nulls and defaults ignored and
    /// SmartWizardControlConverter registered.
    /// </summary>
    private SmartWizardDefinition GetWizardDefinition(string configUrl)
    {
      if (configUrl == null)
        throw new ArgumentNullException(nameof(configUrl));
      var str = string.Empty;
      if (File.Exists(configUrl))
        str = File.ReadAllText(configUrl);
      if (!string.IsNullOrEmpty(str))
      {
        dynamic definition = JsonConvert.DeserializeObject(str);
        var jsonSerializerSettings = new JsonSerializerSettings
        {
          DefaultValueHandling = DefaultValueHandling.Ignore,
          NullValueHandling = NullValueHandling.Ignore
        };
        jsonSerializerSettings.Converters.Add(new SmartWizardControlConverter());
        SmartWizardDefinition smartWizardDefinition = JsonConvert.DeserializeObject<SmartWizardDefinition>(definition.smartWizard.ToString(),
          jsonSerializerSettings);
        return smartWizardDefinition;
      }
      return null;
    }
  }
}
