/*
 * Upgrades a JSON designer definition by giving a priority of 0 to each node that has a child with
 * componentId 30009 but no priority in its configuration. Upgrade passes the string through
 * UpgradeJson and writes the result back through the ref parameter, and Upgraded then reports the
 * flag that UpgradeJson sets.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using System;
using System.Linq;

namespace SourceCode.BeltaTia.ProcessBase
{
    internal class V14TaskPriorityUpgrade : UpgradeBase, IUpgrade
    {
        private bool _upgraded;

        public V14TaskPriorityUpgrade() : base(VersionManager.Version.V14)
        {
        }

        public int UpgraderVersionNumber => (int)VersionNumber;

        public void Initialize(IDesignerClient manager, JsonSerializerSettings jsonSerializerSettings)
        {
            if (manager is null)
            {
                throw new ArgumentNullException(nameof(manager));
            }

            if (jsonSerializerSettings is null)
            {
                throw new ArgumentNullException(nameof(jsonSerializerSettings));
            }
        }

        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        public bool IsValidUpgrade(int designerVersion)
        {
            // Applies only to definitions from designer versions strictly below this upgrader's
            // version number, so a definition already at that version is not upgraded again.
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
            if (json is null)
            {
                throw new ArgumentNullException(nameof(json));
            }

            var result = json;
            // The JSONPath filter picks top-level nodes whose children array has at least one
            // element with that componentId.
            var path = $"$.nodes[?(@.children[*].componentId=={30009})]";

            JObject activityJObject = Utilities.ParseJSON(json);
            var perTaskDefintion = activityJObject
                ?.SelectTokens(path)
                ?.Where(x => ((dynamic)x).configuration.priority == null)
                ?.ToList();

            if (perTaskDefintion != null && perTaskDefintion.Count() > 0)
            {
                perTaskDefintion.ForEach(x => ((dynamic)x).configuration.priority = 0);
                _upgraded = true;
                // The definition is re-serialized only when a node changed; otherwise the input
                // string is returned as given.
                result = activityJObject.ToString();
            }
            else
            {
                // The flag is set even when no node needed a priority.
                _upgraded = true;
            }

            return result;
        }
    }
}
