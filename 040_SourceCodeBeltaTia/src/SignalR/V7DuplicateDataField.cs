/*
 * Version 7 upgrade step that removes repeated data fields from a stored process. Initialize must
 * run first, because UpgradeJson uses the stored serializer settings. Upgrade passes the root
 * object's JSON and ID to UpgradeJson and writes the result back only when _upgraded is set.
 * UpgradeJson loads the process, drops data fields that DataFieldEqualityComparer finds equal to
 * an earlier one, and re-serializes with the object ID stamped back in.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Interfaces.SignalR;

namespace SourceCode.BeltaTia.SignalR
{
    class V7DuplicateDataFieldUpgrade : UpgradeBase, IUpgrade
    {
        /// <summary>
        /// Set by UpgradeJson when duplicates are removed and never cleared in this class, so once
        /// true it stays true for later calls on the same instance.
        /// </summary>
        private bool _upgraded = false;
        private IDesignerClient _manager = null;
        private IRepository _repository = null;
        private JsonSerializerSettings _jsonSerializerSettings = null;

        public V7DuplicateDataFieldUpgrade() : base((VersionManager.Version)7)
        {

        }

        /// <summary>
        /// Intialse the upgrader
        /// </summary>
        public void Initialize(IDesignerClient manager, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));

            if (repository == null)
                throw new ArgumentNullException(nameof(repository));

            if (jsonSerializerSettings == null)
                throw new ArgumentNullException(nameof(jsonSerializerSettings));

            _manager = manager;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Upgrade is always required
        /// </summary>
        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        /// <summary>
        /// If designer version is less than 7
        /// </summary>
        public bool IsValidUpgrade(int designerVersion)
        {
            // If the current designer version is older than the version of this upgrade class
            return designerVersion < (int)VersionNumber;
        }

        /// <summary>
        /// Checks context, OpenProject and RootObject in that order. rootObject is the context's
        /// own root object, and its JSON is replaced only when _upgraded is true.
        /// </summary>
        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (context.OpenProject == null)
                throw new ArgumentNullException(nameof(context.OpenProject));

            if (context.RootObject == null)
                throw new ArgumentNullException(nameof(context.RootObject));

            var openProject = context.OpenProject;
            rootObject = context.RootObject;

            var upgradedJson = UpgradeJson(rootObject.Json, rootObject.ObjectId);

            if (_upgraded)
            {
                // Update the process
                rootObject.Json = upgradedJson;
            }

            return openProject;
        }

        public bool Upgraded()
        {
            return _upgraded;
        }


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

            var resultJson = json;

            // Adds the converter to the shared settings object at most once. Later calls find it
            // already present, and any other user of the same settings instance gets it too.
            var jobjectConverters = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));
            if (!jobjectConverters)
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());

            ComponentController componentController = new ComponentController();
            K2Process process = (K2Process)componentController.LoadFromJson<K2Process>(json);

            // Example: fields (id1, Name), (id1, Name), (id2, Name) give 2 unique against 3 in
            // total, so the list becomes the first and third. Equal counts return the input JSON
            // unchanged, without re-serializing.
            VariantListCollection<DataField> uniqueDatafields = new VariantListCollection<DataField>(process.configuration.dataFields.Distinct(new DataFieldEqualityComparer()));
            if (uniqueDatafields.Count < process.configuration.dataFields.Count)
            {
                process.configuration.dataFields = uniqueDatafields;
                _upgraded = true;
            }
            else
            {
                return resultJson;
            }

            resultJson = JsonConvert.SerializeObject(process, _jsonSerializerSettings);
            var obj = JObject.Parse(resultJson);
            // Guid.Parse throws on an ID that is not a GUID. The parsed ID is written into the
            // serialized object before it is returned as compact JSON.
            obj.SetId(Guid.Parse(objectId));

            return obj.ToString(Formatting.None);
        }
    }

    /// <summary>
    /// Two fields are equal only when both internalId and title match. The hash XORs the hashes of
    /// both parts, so equal fields hash alike, as Distinct needs.
    /// </summary>
    internal class DataFieldEqualityComparer : System.Collections.Generic.IEqualityComparer<DataField>
    {
        public bool Equals(DataField x, DataField y)
        {
            return x.internalId == y.internalId && x.title == y.title;
        }

        public int GetHashCode(DataField obj)
        {
            return obj.internalId.GetHashCode() ^ obj.title.GetHashCode();
        }
    }
}
