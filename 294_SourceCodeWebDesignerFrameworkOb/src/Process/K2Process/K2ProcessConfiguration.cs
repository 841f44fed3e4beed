/*
 * Builds a workflow process configuration, either empty or from a JSON object, through a
 * ComponentController. The JSON constructor fills the list properties through the controller,
 * copies the two enum-like settings with a default fallback, and creates each nested object either
 * as the subtype the controller resolves or as the base type. With no JSON it falls back to the
 * same empty state as the parameterless constructor.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform;
    [Component(-1)]
    public class K2ProcessConfiguration : Configuration
    {
        /// <summary>
        /// JsonIgnore keeps this back-reference to the owning object out of Newtonsoft
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public K2ProcessConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes parent to the base constructor and also keeps it in the parent property for this
        /// class's own use.
        /// </summary>
        public K2ProcessConfiguration(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                processDefinitions = controller.CreateVariantList<K2ProcessDefinition>(this, json.processDefinitions);
                dataFields = controller.CreateVariantList<DataField>(this, json.dataFields);
                itemReferences = controller.CreateVariantList<ItemReference>(this, json.itemReferences);
                // A missing processPriority falls back to GetDefaultValue, which returns the zero
                // default if the property type is a value type.
                processPriority = (json.processPriority == null) ? GetDefaultValue("processPriority") : json.processPriority;

                // A positive id makes the controller create the object as the type it resolved
                // from the JSON. Otherwise ExceptionSettings is built directly from the same JSON
                // fragment. The same choice is repeated for startRule and
                // eventPlatformConfiguration.
                int typeExceptionSettings = controller.GetComponentId(json.exceptionSettings, typeof(ExceptionSettings));
                if (typeExceptionSettings > 0)
                {
                    exceptionSettings = controller.GetObject<ExceptionSettings>(this, json.exceptionSettings, typeExceptionSettings);
                }
                else
                {
                    exceptionSettings = new ExceptionSettings(controller, this, json.exceptionSettings);
                }

                int typeStartRule = controller.GetComponentId(json.startRule, typeof(ConfiguredRule));
                if (typeStartRule > 0)
                {
                    startRule = controller.GetObject<ConfiguredRule>(this, json.startRule, typeStartRule);
                }
                else
                {
                    startRule = new ConfiguredRule(controller, this, json.startRule);
                }
                // decisionOptionTypeStartRule uses the same null fallback as processPriority.
                decisionOptionTypeStartRule = (json.decisionOptionTypeStartRule == null) ? GetDefaultValue("decisionOptionTypeStartRule") : json.decisionOptionTypeStartRule;
                outcomes = controller.CreateVariantList<StartOutcome>(this, json.outcomes);
                
                int typeEventPlatformConfiguration = controller.GetComponentId(json.eventPlatformConfiguration, typeof(EventPlatformConfiguration));
                if (typeEventPlatformConfiguration > 0)
                {
                    eventPlatformConfiguration = controller.GetObject<EventPlatformConfiguration>(this, json.eventPlatformConfiguration, typeEventPlatformConfiguration);
                }
                else
                {
                    eventPlatformConfiguration = new EventPlatformConfiguration(controller, this, json.eventPlatformConfiguration);
                }
            }
            else
            {
                // A null jsonObject leaves every list empty and every nested object
                // default-constructed, as in the parameterless constructor.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            processDefinitions = new VariantListCollection<K2ProcessDefinition>();
            dataFields = new VariantListCollection<DataField>();
            itemReferences = new VariantListCollection<ItemReference>();
            exceptionSettings = new ExceptionSettings();
            startRule = new ConfiguredRule();
            outcomes = new VariantListCollection<StartOutcome>();
            eventPlatformConfiguration = new EventPlatformConfiguration();
        }

        /// <summary>
        /// Looks up the named property's declared type by reflection on the runtime type. It
        /// returns Activator.CreateInstance for value types, which is their zero default, and null
        /// for reference types.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }

        public VariantListCollection<K2ProcessDefinition> processDefinitions { get; set; }

        public VariantListCollection<DataField> dataFields { get; set; }

        public VariantListCollection<ItemReference> itemReferences { get; set; }

        public ProcessPriorityTypes processPriority { get; set; }

        public ExceptionSettings exceptionSettings { get; set; }

        public ConfiguredRule startRule { get; set; }

        public DecisionOptionTypeStartRule decisionOptionTypeStartRule { get; set; }

        public VariantListCollection<StartOutcome> outcomes { get; set; }

        public EventPlatformConfiguration eventPlatformConfiguration { get; set; }
    }
}
