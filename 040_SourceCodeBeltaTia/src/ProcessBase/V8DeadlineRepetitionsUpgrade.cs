/*
 * Moves the repeat settings of deadline email actions into a separate repetition object on each
 * deadline as the version eight upgrade. After Initialize stores the client and serializer
 * settings, Upgrade loads the JSON into a K2Process model and walks every client event's reminder
 * deadlines. For each deadline that has an email action, it copies the repeat count, the day,
 * hour, minute and second parts and the infinite flag, then clears them on the action. The model
 * is always reserialized, and Upgraded reports whether any deadline was changed.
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

namespace SourceCode.BeltaTia.ProcessBase
{
    internal class V8DeadlineRepetitionsUpgrade : UpgradeBase, IUpgrade
    {
        public V8DeadlineRepetitionsUpgrade() : base(VersionManager.Version.Eight)
        {
        }

        public int UpgraderVersionNumber => (int)VersionNumber;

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
            // The step runs only for definitions whose designer version is below this upgrader's
            // number.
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
        /// Set when a deadline's repeat settings are moved, so Upgraded() reports true after the
        /// definition is rewritten.
        /// </summary>
        private bool _upgraded;
        private IDesignerClient _manager;
        private JsonSerializerSettings _jsonSerializerSettings;

        internal string UpgradeJson(string json)
        {
            if (json == null)
                throw new ArgumentNullException(nameof(json));

            var updatedDefinition = json;
            // The converter is added to the caller's shared settings object only if no converter
            // of exactly that type is already present.
            if (!_jsonSerializerSettings.Converters.Any(x => x.GetType() == typeof(VariantDictionaryCollectionConverter)))
                _jsonSerializerSettings.Converters.Add(new VariantDictionaryCollectionConverter());

            var componentController = new ComponentController();
            var processObjectModel = componentController.LoadFromJson<K2Process>(json);
                        
            // Every child of every node is visited, but only children whose configuration is a
            // ClientEventConfiguration are considered below; all other event kinds are left
            // unchanged.
            foreach (var node in processObjectModel.nodes)
            {
                foreach (var evt in node.children)
                {
                    if (evt.configuration is ClientEventConfiguration)
                    {
                        var etg = (evt.configuration as ClientEventConfiguration);
                        // Events without a reminder are skipped; when a reminder exists, its
                        // deadlines collection is iterated as it is.
                        if (etg.reminder != null)
                        {                                                         
                            foreach (var deadline in etg.reminder.deadlines)
                            {
                                //If there is no Email Notification configured, there is no point in the repeat logic
                                if (deadline.deadlineEmailAction != null)
                                {
                                    // Any repetition already on the deadline is replaced by this
                                    // new object; note that repeatAmount on the email action maps
                                    // to repeatCount here.
                                    deadline.repetition = new DeadlineRepetition
                                    {
                                        repeatCount = deadline.deadlineEmailAction.repeatAmount,
                                        repeatDays = deadline.deadlineEmailAction.repeatDays,
                                        repeatHours = deadline.deadlineEmailAction.repeatHours,
                                        repeatInfinitely = deadline.deadlineEmailAction.repeatInfinitely,
                                        repeatMinutes = deadline.deadlineEmailAction.repeatMinutes,
                                        repeatSeconds = deadline.deadlineEmailAction.repeatSeconds
                                    };

                                    // Clearing the old properties after the copy leaves the repeat
                                    // settings in a single place; repeatInfinitely is reset to
                                    // false while the other values become null.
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

            // The model is serialized even when no deadline changed, so the result always comes
            // from the serializer and the shared settings rather than from the input string.
            updatedDefinition =
                JsonConvert.SerializeObject(processObjectModel, _jsonSerializerSettings);

            return updatedDefinition;
        }
    }
}
