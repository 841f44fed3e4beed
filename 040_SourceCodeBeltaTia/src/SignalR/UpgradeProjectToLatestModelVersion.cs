using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SourceCode.Designer.Client;
using static SourceCode.Designer.Client.VersionManager;
using SourceCode.WebDesigner.Interfaces.SignalR;

using System;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Interfaces;

using Version = SourceCode.Designer.Client.VersionManager.Version;

namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// Structure detailing the upgrade process for the Project associated with the Designer
    /// </summary>
    abstract class UpgradeBase : IUpgradeVersioning
    {
        /// <summary>
        /// The model version this step upgrades to. Steps compare the project's version against it
        /// to decide whether they apply.
        /// </summary>
        private Version _versionNumber;

        protected UpgradeBase(Version version)
        {
            _versionNumber = version;
        }

        public Version VersionNumber
        {
            get { return _versionNumber; }
            set { _versionNumber = value; }
        }
    }

    /// <summary>
    /// Current model for holding upgrade context throughout the upgrade process
    /// </summary>
    class UpgradeContext : IUpgradeContext
    {
        public OpenProject OpenProject { get; set; }
        public IRootObject RootObject { get; set; }
    }

    /// <summary>
    /// Version 13 was releases with Server Tools October 2017 release
    /// Because of this the semantic versioning that was used is being deprecated by a oldVersion.newVersion.???
    /// The old version will be held in a config file on the web server, and the new version will be
    /// grabbed from the JSON
    ///
    /// Version 13 update:
    /// Item Reference field control naming changed issue resolved.
    /// Modifies item reference from 'ccReference' to 'ccReference_refname'
    ///
    /// * Change is mandatory to resolve UI Control clashing on multiple item references
    /// * Item is serialised with the Id of the project it is attached to
    /// *  Changes are stored in the workspace. The manager is required to store the Designer Object back to the DB after making the changes
    /// </summary>
    class V13ItemRefControlNameUpgrade : UpgradeBase, IUpgrade
    {
        private bool _upgraded;

        private IDesignerClient _manager;
        private IRepository _repository;
        private JsonSerializerSettings _jsonSerializerSettings;
        private const string _referenceControlName = "ccReference";

        /// <summary>
        /// The version number is given by casting an int to Version.
        /// </summary>
        public V13ItemRefControlNameUpgrade() : base((Version)13)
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
            // This must be called before Upgrade, because UpgradeJson dereferences
            // _jsonSerializerSettings without checking it.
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
        /// Determines if this upgrade is valid as part of the cahined upgrade.
        /// </summary>
        /// <param name="designerVersion">The version of the designer being updated</param>
        /// <returns>True if the current version is less than the version of this upgrade</returns>
        public bool IsValidUpgrade(int designerVersion)
        {
            // This is strict less-than, so a project that is already at version 13 skips this
            // step. For example, 12 < 13 applies the step and 13 < 13 does not.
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

            // UpgradeJson sets _upgraded to true on both of its return paths, so the JSON is
            // always written back, even when nothing changed.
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
            if(json == null) { throw new ArgumentNullException(nameof(json)); }
            if(objectId == null) {throw new ArgumentNullException(nameof(objectId));}

            var updatedJson = json;

            // This adds the converter to the shared settings instance only once, so that repeated
            // upgrades do not stack duplicate converters.
            var variantDictionaryExists = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));

            if (!variantDictionaryExists)
            {
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());
            }

            var manager = new ComponentController();
            // The model is only deserialised and re-serialised when at least one reference still
            // uses the bare control name. Otherwise the input string is returned untouched.
            if (IsReferenceControlNameInJson(json))
            {
                var item = manager.LoadFromJson<K2Process>(json);

                // Get the references to item references that need to be upgraded
                foreach (var itemReference in item.configuration.itemReferences)
                {
                    // The null-conditional skips null entries. References whose control name is
                    // already suffixed do not equal the bare name and are left alone.
                    if (itemReference?.referenceControl == _referenceControlName)
                    {
                        // Get the name of the item reference
                        var refName = itemReference.title;

                        // Generated the valid system name for the control
                        var refSystemName = GetReferenceSystemName(refName);

                        // For example, a title of My "Ref" & Co becomes ccReference_My__Ref____Co.
                        itemReference.referenceControl = string.Format("{0}_{1}", _referenceControlName, refSystemName);
                    }
                }

                _upgraded = true;
                updatedJson = JsonConvert.SerializeObject(item, _jsonSerializerSettings);

                // The id is set on the re-serialised JObject so that the output carries the owning
                // project's id. Guid.Parse throws if objectId is not a GUID.
                var processJToken = JObject.Parse(updatedJson);
                processJToken.SetId(Guid.Parse(objectId));
                return processJToken.ToString(Formatting.None);
            }

            _upgraded = true;
            return json; // Nothing to upgrade during this version change - just return the same json

        }

        private bool IsReferenceControlNameInJson(string json)
        {
            // Json path statement modified from string containing '$.' to '.' as it does not support input data of the json type object
            var conditionAssert = string.Format($"configuration.itemReferences[?(@.referenceControl=='{_referenceControlName}')]");

            var jsonJObject = JObject.Parse(json);
            // The filter uses an exact, case-sensitive string match on referenceControl.
            var upgradeConditionMet = jsonJObject.SelectTokens(conditionAssert).Count() > 0 ? true : false;
            return upgradeConditionMet;
        }

        private string GetReferenceSystemName(string referenceName)
        {
            // Each of the characters & " < > ' is replaced with an underscore. A null title throws
            // here.
            var regex = new Regex(@"[&""<>']");
            referenceName = regex.Replace(referenceName, @"_");

            // Remove spaces as you cannot have controls in aspx with spaces in the name
            referenceName = referenceName.Replace(" ", "_");

            return referenceName;
        }
        #endregion
    }
}
