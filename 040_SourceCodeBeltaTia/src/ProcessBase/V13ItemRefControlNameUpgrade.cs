/*
 * Rewrites process definition JSON so that each item reference whose referenceControl is exactly
 * "ccReference" gets a name built from its title. UpgradeProvider calls Initialize,
 * IsValidUpgrade, IsUpgradeRequired, Upgrade and then Upgraded. Initialize must come first,
 * because UpgradeJson reads the stored serializer settings. UpgradeJson first checks the raw JSON
 * with a JSONPath filter, and only on a match loads it into a K2Process, renames the references
 * and serializes it back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.BeltaTia.ProcessBase
{
    internal class V13ItemRefControlNameUpgrade : UpgradeBase, IUpgrade
    {
        bool _upgraded;
        private IDesignerClient _manager;
        private JsonSerializerSettings _jsonSerializerSettings;
        private const string _referenceControlName = "ccReference";

        public V13ItemRefControlNameUpgrade() : base(VersionManager.Version.V13)
        { }

        public int UpgraderVersionNumber
        {
            get
            {
                return (int)VersionNumber;
            }
        }

        public void Initialize(IDesignerClient manager, JsonSerializerSettings jsonSerializerSettings)
        {
            if (manager == null) { throw new ArgumentNullException("manager"); }
            if (jsonSerializerSettings == null) { throw new ArgumentNullException("jsonSerializerSettings"); }

            _manager = manager;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Always true; whether anything changes is decided inside UpgradeJson by the JSONPath
        /// check.
        /// </summary>
        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        public bool IsValidUpgrade(int designerVersion)
        {
            // Applies only to definitions whose designer version is below the integer value of
            // VersionManager.Version.V13.
            return designerVersion < UpgraderVersionNumber;
        }

        public void Upgrade(ref string jsonDefinition)
        {
            jsonDefinition = UpgradeJson(jsonDefinition);
        }

        public bool Upgraded()
        {
            return _upgraded;
        }

        internal string UpgradeJson(string json)
        {
            if (json == null) { throw new ArgumentNullException("json"); }

            string modifiedJson = json;

            // The converter is added to the settings instance passed to Initialize, so it stays
            // there for later users of that instance; the Any check stops repeated runs from
            // adding it twice.
            bool convertersContainsDictoinaryConverter = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));

            if (!convertersContainsDictoinaryConverter)
            {
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
            }

            ComponentController componentController = new ComponentController();

            if (IsReferenceControlNameInJson(json))
            {
                K2Process process = componentController.LoadFromJson<K2Process>(json);

                foreach (ItemReference reference in process.configuration.itemReferences)
                {
                    // References with other control names, including ones already renamed, are
                    // left alone, so a second run does not add another suffix.
                    if (reference?.referenceControl == _referenceControlName)
                    {
                        string name = reference.title;
                        string systemName = GetReferenceSystemName(name);

                        reference.referenceControl = $"{_referenceControlName}_{systemName}";
                    }
                }

                _upgraded = true;

                modifiedJson = JsonConvert.SerializeObject(process, _jsonSerializerSettings);
                return modifiedJson;
            }

            // _upgraded is set on this path too, so Upgraded reports true after any call, even
            // when the JSON comes back unchanged.
            _upgraded = true;
            return json;
        }

        private bool IsReferenceControlNameInJson(string json)
        {
            // The filter matches on exact string equality; a definition without
            // configuration.itemReferences yields no tokens and a count of zero.
            string jPath = $"configuration.itemReferences[?(@.referenceControl=='{_referenceControlName}')]";

            JObject x = Utilities.ParseJSON(json);

            int count = ((JToken)x).SelectTokens(jPath).Count();

            return count > 0;
        }

        private string GetReferenceSystemName(string referenceName)
        {
            // For the title "A & B", the ampersand becomes "_", giving "A _ B". Then each space
            // becomes "_", giving "A___B" and the control name "ccReference_A___B".
            Regex r = new Regex("[&\"<>']");
            referenceName = r.Replace(referenceName, "_");
            referenceName = referenceName.Replace(" ", "_");
            return referenceName;
        }
    }
}
