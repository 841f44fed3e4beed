using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SourceCode.Designer.Client;
using static SourceCode.Designer.Client.VersionManager;
using SourceCode.WebDesigner.Interfaces.SignalR;

using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

using Version = SourceCode.Designer.Client.VersionManager.Version;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// Version 13 was releases with Server Tools October 2017 release
    /// Because of this the semantic versioning that was used is being deprecated by a oldVersion.newVersion.???
    /// The old version will be held in a config file on the web server, and the new version will be
    /// grabbed from the JSON
    ///
    /// Version 14 update:
    /// SmartObject filter change
    /// With a release in the middle of 2017, a greater SmartObject specification was released.
    /// Due to this new release with filters for SmartObject services, we need to upgrade to a new version will the usability
    /// of SmartObjects as is.
    ///
    /// * Item is serialised with the Id of the project it is attached to
    /// *  Changes are stored in the workspace. The manager is required to store the Designer Object back to the DB after making the changes
    /// </summary>
    class V14SmartObjectFieldUpgrade : UpgradeBase, IUpgrade
    {
        /// <summary>
        /// Set by UpgradeJson. After a call it is always true, whether or not anything was removed.
        /// </summary>
        private bool _upgraded;

        private IDesignerClient _manager;
        private IRepository _repository;
        private JsonSerializerSettings _jsonSerializerSettings;

        public V14SmartObjectFieldUpgrade() : base((Version)14)
        {

        }

        /// <summary>
        /// Initializes dependencies for this Upgrade required for the upgrade process, these are not set in the constructor
        /// and are init after the base constructor
        /// </summary>
        /// <param name="manager">The Designer Manager Client</param>
        /// <param name="repository">The repository to operate on</param>
        /// <param name="jsonSerializerSettings">The installed JSON settings of the installation</param>
        public void Initialize(IDesignerClient manager, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }

            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            if (jsonSerializerSettings == null)
            {
                throw new ArgumentNullException(nameof(jsonSerializerSettings));
            }

            _manager = manager;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Determines if the upgrade is applied based on the data parsed in.
        /// For this particular version of the upgrade, it always returns true
        /// </summary>
        /// <param name="data">Any arbitrary data that is passed in</param>
        /// <returns>True</returns>
        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        /// <summary>
        /// Determines if this upgrade is valid as part of the chained upgrade.
        /// </summary>
        /// <param name="designerVersion">The version of the designer being updated</param>
        /// <returns>True if the current version is less than the version of this upgrade</returns>
        public bool IsValidUpgrade(int designerVersion)
        {
            // Strict comparison, so projects already at version 14 or above skip this step.
            return designerVersion < (int)VersionNumber;
        }

        /// <summary>
        /// Performs the upgrade
        /// </summary>
        /// <param name="context">The internal designer context to normalize the data</param>
        /// <param name="rootObject">The root object of the solution - modified during the upgrade process </param>
        /// <returns>The context of the internal workings of the designer</returns>
        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (context.OpenProject == null) { throw new ArgumentNullException(nameof(context.OpenProject)); }
            if (context.RootObject == null) { throw new ArgumentNullException(nameof(context.RootObject)); }

            var openProject = context.OpenProject;
            rootObject = context.RootObject;

            var upgradedJson = UpgradeJson(rootObject.Json, rootObject.ObjectId);

            if (_upgraded)
            {
                rootObject.Json = upgradedJson;
            }
            return openProject;
        }

        /// <summary>
        /// Returns whether or not the application has been upgraded using this method
        /// </summary>
        /// <returns>True if the application has been upgraded by this method</returns>
        public bool Upgraded()
        {
            return this._upgraded;
        }

        #region Private Methods

        /// <summary>
        /// Upgrades the json string
        /// </summary>
        /// <param name="json">The Json string to upgrade</param>
        /// <param name="objectId">the Id of the parent object that json will be serialised with</param>
        /// <returns>The updated JSON payload</returns>
        internal string UpgradeJson(string json, string objectId)
        {
            if (json == null) { throw new ArgumentNullException(nameof(json)); }
            if (objectId == null) { throw new ArgumentNullException(nameof(objectId)); }

            // This only adds the converter to the shared settings once. The settings are not used
            // again in this method.
            var variantDictionaryExists = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));

            if (!variantDictionaryExists)
            {
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
            }

            var manager = new ComponentController();
            // Get Controldata
            var process = manager.LoadFromJson<K2Process>(json);

            // The edits are made on a separate JToken tree parsed from the original string, not on
            // the deserialised process, so the process's own serialisation does not change the
            // output.
            var processToken = JToken.Parse(json);

            // Remove the lowercase filter from previously upgraded clients (Item added by skipped v13 smartobject upgrade)
            var foundPropertiesToUpgrade = RemovePartialyUpgradedFilters(processToken);

            // When there are no duplicates the original string is returned unchanged, and no id is
            // stamped on it.
            if (!foundPropertiesToUpgrade)
            {
                _upgraded = true;
                return json;
            }


            // The cast assumes the root is a JSON object. If the root were an array this would
            // throw.
            var processJObject = (JObject)processToken;
            processJObject.SetId(Guid.Parse(objectId));

            _upgraded = true;
            var resultingJson = processJObject.ToString(Formatting.None);
            return resultingJson;
        }

        /// <summary>
        /// Removes "methodFilter" from every object that also has a "filter" property reached by
        /// $..smartFields[*].method.filter. It returns true if anything was removed.
        /// </summary>
        private static bool RemovePartialyUpgradedFilters(JToken processToken)
        {
            var foundFilters = false;

            // A smartobject want to have a 'filter' node that fits the schema
            // When we see a filter node nested in the schema, do a 'parent.Parent' to get the 'SmartObjectField' object that is the parent of the filter
            var filtersTokens = processToken.SelectTokens("$..smartFields[*].method.filter");

            // The removals are collected first and applied after the loop, because removing tokens
            // while SelectTokens is still enumerating the tree would change the tree under the
            // enumerator.
            var methodFitlersToRemove = new List<JToken>();

            foreach (var filtersToken in filtersTokens)
            {
                // filter token → its JProperty → the containing object. The checks below run on
                // that object, where "filter" sits next to "methodFilter".
                var smartObjectField = filtersToken.Parent.Parent;

                if (smartObjectField.HasValues)
                {
                    bool hasServiceLevelFilter = false;
                    bool hasFilter = false;

                    JToken methodFilterInServiceLevel = null;
                    JToken filterProperty = null;

                    foreach (var child in smartObjectField.Children())
                    {
                        // If this is a JProperty of 'method' has children, and they are of type JProperty
                        if (child.Type == JTokenType.Property)
                        {
                            // Has a servicel level filter
                            if (((JProperty) child).Name.Equals("methodFilter", StringComparison.InvariantCultureIgnoreCase))
                            {
                                methodFilterInServiceLevel = child;
                                hasServiceLevelFilter = true;
                            }

                            // Has a filter
                            if (((JProperty) child).Name.Equals("filter", StringComparison.InvariantCultureIgnoreCase))
                            {
                                filterProperty = child;
                                hasFilter = true;
                            }
                        }

                        // The check runs after each child, so it fires as soon as both properties
                        // have been seen, in either order. The break stops a second add for the
                        // same object.
                        if (hasFilter & hasServiceLevelFilter)
                        {
                            methodFitlersToRemove.Add(methodFilterInServiceLevel);
                            break;
                        }
                    }
                }
            }

            // A methodFilter reached through two matched paths could be listed twice. Calling
            // Remove again on a token that is already detached, with no parent, throws.
            if (methodFitlersToRemove.Count() > 0)
            {
                foundFilters = true;
                foreach (var filterToRemove in methodFitlersToRemove)
                {
                    filterToRemove.Remove();
                }
            }

            return foundFilters;
        }
        #endregion
    }
}
