/*
 * Removes duplicate entries from a process's configuration item references. Upgrade passes the
 * root object's JSON and id to UpgradeJson, which loads the process and removes duplicates with
 * ItemReferenceEqualityComparer. Only when the list gets shorter does it set _upgraded,
 * reserialize with the shared settings and stamp the object id. In every other case the input
 * string comes back unchanged and Upgrade leaves the root object alone.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Interfaces.SignalR;
using Serilog;
using Serilog.Context;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// Version 6 step in the upgrade chain; it uses the same Initialize, IsValidUpgrade and Upgrade
    /// pattern as the other steps, with a different JSON transformation.
    /// </summary>
    internal class V6DuplicateItemRefUpgrade : UpgradeBase, IUpgrade
    {
        /// <summary>
        /// Becomes true once a call has removed at least one duplicate, and is never reset, so
        /// Upgraded reflects every call made on this instance.
        /// </summary>
        private bool _upgraded;
        private IDesignerClient _manager;
        private IRepository _repository;
        private JsonSerializerSettings _jsonSerializerSettings;

        public V6DuplicateItemRefUpgrade()
             : base(SourceCode.Designer.Client.VersionManager.Version.Version6) { }

        /// <summary>
        /// All three arguments are required, and they must be supplied before Upgrade, because
        /// UpgradeJson relies on the settings.
        /// </summary>
        public void Initialize(IDesignerClient manager, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");
            if (repository == null)
                throw new ArgumentNullException("repository");
            if (jsonSerializerSettings == null)
                throw new ArgumentNullException("jsonSerializerSettings");

            _manager = manager;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        public bool IsUpgradeRequired(params string[] data)
        {
            // Regardless of the processes upgrade requested, this process should always run
            return true;
        }

        /// <summary>
        /// Applies only to designer versions below this step's VersionNumber.
        /// </summary>
        public bool IsValidUpgrade(int designerVersion)
        {
            return designerVersion < (int)VersionNumber;
        }

        /// <summary>
        /// rootObject is the context's own instance; its Json is overwritten only when duplicates
        /// were actually removed.
        /// </summary>
        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (context.OpenProject == null)
                throw new ArgumentNullException(nameof(OpenProject));
            if (context.RootObject == null)
                throw new ArgumentNullException("RootObject");

            var openProject = context.OpenProject;
            rootObject = context.RootObject;

            string expandedJson = UpgradeJson(rootObject.Json, rootObject.ObjectId);
            if (_upgraded)
            {
                rootObject.Json = expandedJson;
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
                throw new ArgumentNullException(nameof(json));

            if (objectId == null)
                throw new ArgumentNullException(nameof(objectId));

            string returnJson = json;

            // The converter is added to the shared settings once; it is added again only if
            // another one isn't already there.
            if (!_jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter))) { _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter()); }

            ComponentController componentController = new ComponentController();
            K2Process process = componentController.LoadFromJson<K2Process>(json);

            // Explicitly use equality on the two things we know we need to be equal - name and ID.
            var distinctList = new VariantListCollection<ItemReference>(process.configuration.itemReferences.Distinct(new ItemReferenceEqualityComparer()));

            // A shorter list is the only signal that duplicates existed; equal counts mean nothing
            // changed, and no serialization happens.
            if (distinctList.Count < process.configuration.itemReferences.Count)
            {
                process.configuration.itemReferences = distinctList;
                _upgraded = true;
            }
            else
            {
                return json;
            }

            // The whole process is reserialized, so the output can differ in formatting from the
            // input beyond the removed entries.
            returnJson = JsonConvert.SerializeObject(process, _jsonSerializerSettings);

            JObject jsonObj = JObject.Parse(returnJson);
            // Reapplies the caller's object id to the rewritten document; objectId must be a GUID
            // string.
            jsonObj.SetId(Guid.Parse(objectId));

            return jsonObj.ToString(Formatting.None, null);
        }
    }

    /// <summary>
    /// Two references count as equal when both internalId and systemName match; all other fields
    /// are ignored, so the first such entry wins.
    /// </summary>
    internal class ItemReferenceEqualityComparer : IEqualityComparer<ItemReference>
    {
        public bool Equals(ItemReference x, ItemReference y)
        {
            return x.internalId == y.internalId && x.systemName == y.systemName;
        }

        public int GetHashCode(ItemReference obj)
        {
            // XOR of the two field hashes, so references that Equals treats as equal get the same
            // hash and Distinct groups them.
            return obj.internalId.GetHashCode() ^ obj.systemName.GetHashCode();
        }
    }
}
