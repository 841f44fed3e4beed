/*
 * Removes duplicate data fields from a process definition as the version seven upgrade. Initialize
 * must run before Upgrade, since UpgradeJson reads the stored serializer settings. Upgrade loads
 * the JSON into a K2Process model and keeps one of each field sharing the same internalId and
 * title. It reserializes only when something was removed and otherwise returns the input string as
 * it was. Upgraded then reports whether a removal happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.BeltaTia.ProcessBase
{
    internal class V7DuplicateDataFieldUpgrade : UpgradeBase, IUpgrade
    {
        public V7DuplicateDataFieldUpgrade() : base(VersionManager.Version.Seven)
        {
        }

        public int UpgraderVersionNumber => (int) VersionNumber;

        public void Initialize(IDesignerClient manager, JsonSerializerSettings jsonSerializerSettings)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));
            if (jsonSerializerSettings == null)
                throw new ArgumentNullException(nameof(jsonSerializerSettings));
            _manager = manager;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        public bool IsValidUpgrade(int designerVersion)
        {
            // The step applies only when the designer version is strictly below this upgrader's
            // number; an equal version is skipped.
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

        /// <summary>
        /// Once set to true this flag is never reset, so it reflects any earlier call to
        /// UpgradeJson on the same instance.
        /// </summary>
        private bool _upgraded;
        private IDesignerClient _manager;
        private JsonSerializerSettings _jsonSerializerSettings;

        internal string UpgradeJson(string json)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));

            var updatedDefinition = json;
            // The settings object is held by reference, so this adds the converter to the caller's
            // settings, and the check keeps it from being added twice across repeated calls.
            if (!_jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter)))
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());

            var componentController = new ComponentController();
            var processObjectModel = componentController.LoadFromJson<K2Process>(json);

            // Distinct keeps the first occurrence of each internalId and title pair, in the
            // original order.
            var updatedDataFields = new VariantListCollection<DataField>(processObjectModel.configuration.dataFields.Distinct(new DataFieldEqualityComparer()));
            // Equal counts mean nothing was removed, so the original json is returned without
            // reserializing.
            if (updatedDataFields.Count < processObjectModel.configuration.dataFields.Count)
            {
                processObjectModel.configuration.dataFields = updatedDataFields;
                _upgraded = true;
            }
            else
            {
                return json;
            }

            updatedDefinition =
                JsonConvert.SerializeObject(processObjectModel, _jsonSerializerSettings);

            return updatedDefinition;
        }
    }

    internal class DataFieldEqualityComparer : IEqualityComparer<DataField>
    {
        public bool Equals(DataField x, DataField y)
        {
            // A field counts as a duplicate only when both internalId and title match; the same
            // title with a different internalId is kept.
            return x.internalId == y.internalId && x.title == y.title;
        }

        public int GetHashCode(DataField obj)
        {
            // The XOR of both hashes means that fields which are equal under Equals always produce
            // the same hash code.
            return obj.internalId.GetHashCode() ^ obj.title.GetHashCode();
        }
    }
}
