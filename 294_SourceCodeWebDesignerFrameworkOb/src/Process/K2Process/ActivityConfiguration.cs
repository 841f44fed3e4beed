/*
 * Builds an activity's configuration, either empty through the parameterless constructor or from a
 * JSON object handed in with a component controller. For each nested component the JSON
 * constructor asks the controller for a component id and either fetches the object through the
 * controller with that id or constructs it directly from the JSON fragment. Scalar settings
 * missing from the JSON fall back to the default value of their property's type. Both paths finish
 * by copying the id from the class's Component attribute into componentId.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(40001)]
    public class ActivityConfiguration : Configuration
    {
        #region Properties

        public VariantListCollection<Outcome> outcomes { get; set; }
        public ConfiguredRule outcomeRule { get; set; }
        public string outcomesEventReference { get; set; }
        public Deadline deadline { get; set; }
        public ExpectedDuration expectedDuration { get; set; }
        public ActivityPriorityTypes priority { get; set; }
        public DecisionOptionType decisionOptionType { get; set; }

        public bool isDecisionOutcomeCheckBoxChecked { get; set; }
        public Reminder reminder { get; set; }
        public ExceptionSettings exceptionSettings { get; set; }
        public VariantListCollection<DataField> datafields { get; set; }

        #endregion

        #region Constructors

        public ActivityConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null jsonObject behaves like the parameterless constructor, allocating empty nested
        /// components.
        /// </summary>
        public ActivityConfiguration(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // Reading through dynamic lets each member be looked up by name. A member absent
                // from the JSON comes back as null, which the checks below rely on.
                dynamic json = jsonObject;
                outcomes = controller.CreateVariantList<Outcome>(this, json.outcomes);
                // Only a positive id sends the fragment to the controller's GetObject with that
                // id; zero or a negative result builds a new ConfiguredRule straight from the
                // fragment. Deadline, expected duration, reminder and exception settings repeat
                // this pattern.
                int index = controller.GetComponentId(json.outcomeRule, typeof(ConfiguredRule));
                if (index > 0)
                    outcomeRule = controller.GetObject<ConfiguredRule>(this, json.outcomeRule, index);
                else
                    outcomeRule = new ConfiguredRule(controller, this, json.outcomeRule);
                outcomesEventReference = json.outcomesEventReference == null ? GetDefaultValue("outcomesEventReference") : json.outcomesEventReference;

                index = controller.GetComponentId(json.deadline, typeof(Deadline));
                if (index > 0)
                    deadline = controller.GetObject<Deadline>(this, json.deadline, index);
                else
                    deadline = new Deadline(controller, this, json.deadline);

                index = controller.GetComponentId(json.expectedDuration, typeof(ExpectedDuration));
                if (index > 0)
                    expectedDuration = controller.GetObject<ExpectedDuration>(this, json.expectedDuration, index);
                else
                    expectedDuration = new ExpectedDuration(controller, this, json.expectedDuration);

                // If the JSON has no priority, GetDefaultValue supplies the default instance of
                // ActivityPriorityTypes instead.
                priority = json.priority == null ? GetDefaultValue("priority") : json.priority;

                decisionOptionType = json.decisionOptionType == null ? GetDefaultValue("decisionOptionType") : json.decisionOptionType;

                // For example, a missing isDecisionOutcomeCheckBoxChecked yields a boxed false,
                // since bool is a value type.
                isDecisionOutcomeCheckBoxChecked = json.isDecisionOutcomeCheckBoxChecked == null ? GetDefaultValue("isDecisionOutcomeCheckBoxChecked") : json.isDecisionOutcomeCheckBoxChecked;

                index = controller.GetComponentId(json.reminder, typeof(Reminder));
                if (index > 0)
                    reminder = controller.GetObject<Reminder>(this, json.reminder, index);
                else
                    reminder = new Reminder(controller, this, json.reminder);

                index = controller.GetComponentId(json.exceptionSettings, typeof(ExceptionSettings));
                if (index > 0)
                    exceptionSettings = controller.GetObject<ExceptionSettings>(this, json.exceptionSettings, index);
                else
                    exceptionSettings = new ExceptionSettings(controller, this, json.exceptionSettings);

                datafields = controller.CreateVariantList<DataField>(this, json.datafields);
                
                // Reads the attribute from the runtime type, so a subclass carrying its own
                // Component attribute supplies that id instead of 40001.
                ComponentAttribute attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null)
                    componentId = attribute.ComponentId;
            }
            else
                InitializeComponent();
        }

        #endregion
        /// <summary>
        /// Excluded from JSON serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Allocates empty nested components and collections, but leaves outcomesEventReference,
        /// priority, decisionOptionType and the check box flag at their language defaults.
        /// </summary>
        private void InitializeComponent()
        {
            outcomes = new VariantListCollection<Outcome>();
            outcomeRule = new ConfiguredRule();
            deadline = new Deadline();
            expectedDuration = new ExpectedDuration();
            reminder = new Reminder();
            exceptionSettings = new ExceptionSettings();
            datafields = new VariantListCollection<DataField>();
            
            ComponentAttribute attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
                componentId = attribute.ComponentId;
        }

        /// <summary>
        /// The property is looked up by its exact name, so each string passed in must match a
        /// property of this class.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type propObjectType = this.GetType().GetProperty(propName).PropertyType;
            if (propObjectType.IsValueType)
            {
                // Value types get their zero-initialized instance, such as false for bool;
                // reference types, such as the string outcomesEventReference, get null.
                return Activator.CreateInstance(propObjectType);
            }
            else return null;
        }
    }
}
