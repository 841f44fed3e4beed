/*
 * Version 8 upgrade step that moves deadline repeat settings from a deadline's email action into a
 * separate repetition object on the deadline. Initialize must run first, because UpgradeJson reads
 * the stored serializer settings. Upgrade passes the root object's JSON and ID to UpgradeJson and
 * writes the result back only when _upgraded is set. UpgradeJson loads the process, walks the
 * reminder deadlines of client events, and re-serializes with the object ID stamped back in.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Interfaces.SignalR;

namespace SourceCode.BeltaTia.SignalR
{
    class V8DeadlineRepetitionsUpgrade : UpgradeBase, IUpgrade
    {
        /// <summary>
        /// Set when any deadline is moved and never cleared in this class, so a later call on the
        /// same instance still reports true even if nothing changed.
        /// </summary>
        private bool _upgraded = false;
        private IDesignerClient _manager = null;
        private IRepository _repository = null;
        private JsonSerializerSettings _jsonSerializerSettings = null;

        public V8DeadlineRepetitionsUpgrade() : base((VersionManager.Version)8)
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
        /// If designer version is less than 8
        /// </summary>
        public bool IsValidUpgrade(int designerVersion)
        {
            // If the current designer version is older than the version of this upgrade class
            return designerVersion < (int)VersionNumber;
        }

        /// <summary>
        /// The root object's JSON is replaced only when _upgraded is true after UpgradeJson;
        /// otherwise the recomputed JSON is discarded.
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

            // The converter is added to the shared settings once; later calls find it already
            // present.
            var jobjectConverters = _jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter));
            if (!jobjectConverters)
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());

            ComponentController componentController = new ComponentController();
            K2Process process = (K2Process)componentController.LoadFromJson<K2Process>(json);

            // Each node must be an Activity and each child an Event, because foreach casts every
            // item and throws InvalidCastException otherwise. Events whose configuration is not a
            // ClientEventConfiguration are skipped.
            foreach (Activity activity in process.nodes)
            {
                foreach (Event evnt in activity.children)
                {
                    if (evnt.configuration is ClientEventConfiguration)
                    {
                        ClientEventConfiguration config = (evnt.configuration as ClientEventConfiguration);
                        // Events without a reminder are skipped, and deadlines without an email
                        // action keep their current repetition.
                        if (config.reminder != null)
                        {
                            foreach (Deadline deadline in config.reminder.deadlines)
                            {
                                if (deadline.deadlineEmailAction != null)
                                {
                                    // Example: an email action with repeatAmount 3 and repeatHours
                                    // 2 gives a repetition with repeatCount 3 and repeatHours 2;
                                    // the other values are copied as they stand.
                                    deadline.repetition = new DeadlineRepetition()
                                    {
                                        repeatCount = deadline.deadlineEmailAction.repeatAmount,
                                        repeatDays = deadline.deadlineEmailAction.repeatDays,
                                        repeatHours = deadline.deadlineEmailAction.repeatHours,
                                        repeatInfinitely = deadline.deadlineEmailAction.repeatInfinitely,
                                        repeatMinutes = deadline.deadlineEmailAction.repeatMinutes,
                                        repeatSeconds = deadline.deadlineEmailAction.repeatSeconds
                                    };

                                    // Clearing the old values after copying leaves each setting in
                                    // one place only; repeatInfinitely goes back to false.
                                    deadline.deadlineEmailAction.repeatAmount = null;
                                    deadline.deadlineEmailAction.repeatDays = null;
                                    deadline.deadlineEmailAction.repeatHours = null;
                                    deadline.deadlineEmailAction.repeatInfinitely = false;
                                    deadline.deadlineEmailAction.repeatMinutes = null;
                                    deadline.deadlineEmailAction.repeatSeconds = null;
                                    _upgraded = true;
                                }
                            }
                        }
                    }
                }
            }

            // The process is re-serialized even when no deadline changed. Upgrade then discards
            // the result if _upgraded is false.
            resultJson = JsonConvert.SerializeObject(process, _jsonSerializerSettings);
            var obj = JObject.Parse(resultJson);
            // Guid.Parse throws on an ID that is not a GUID. The ID is written into the JSON
            // before it is returned in compact form.
            obj.SetId(Guid.Parse(objectId));

            return obj.ToString(Formatting.None);
        }
    }
}
