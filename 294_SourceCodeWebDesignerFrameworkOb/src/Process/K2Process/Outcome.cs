using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    /// <summary>
    /// Represents a single Outcome Expression that can be used to determine the outgoing line to use if the provided expression evaluates to true.
    /// </summary>
    [Component(30020)]
    public class Outcome : ValidatedComponent
    {
        /// <summary>
        /// Excluded from serialization, so it is set only through this constructor or by a caller
        /// after deserialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public Outcome()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor accepting a Json Object configuration to create the control from
        /// </summary>
        /// <param name="jsonObject">Json Configuration</param>
        public Outcome(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // Kept separately from the base constructor so that callers can walk back to the
            // owning object. JsonIgnore keeps it out of saved settings and avoids a parent-child
            // reference loop.
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                {
                    // The dynamic assignment converts the JSON token to the property type at
                    // runtime. A present value of the wrong kind, such as an object for a string,
                    // throws here instead of falling back to the default.
                    title = json.title != null ? json.title : GetDefaultValue("title");
                }
                {
                    originalTitle = json.originalTitle != null ? json.originalTitle : GetDefaultValue("originalTitle");
                }
                {
                    linkedActionReference = json.linkedActionReference != null ? json.linkedActionReference : GetDefaultValue("linkedActionReference");
                }
                {
                    linkedOutcomeReference = json.linkedOutcomeReference != null ? json.linkedOutcomeReference : GetDefaultValue("linkedOutcomeReference");
                }
                {
                    eventConfigurationReference = json.eventConfigurationReference != null ? json.eventConfigurationReference : GetDefaultValue("eventConfigurationReference");
                }
                {
                    outcomeRuleReference = json.outcomeRuleReference != null ? json.outcomeRuleReference : GetDefaultValue("outcomeRuleReference");
                }
                {
                    // A positive id means the controller resolves the rule as a registered
                    // component. Zero or less means a new expression is built straight from the
                    // JSON, even when actionRule is absent from it.
                    int componentId = controller.GetComponentId(json.actionRule, typeof(ConfiguredComplexLogicalGroupExpression));
                    if (componentId > 0)
                    {
                        actionRule = controller.GetObject<ConfiguredComplexLogicalGroupExpression>(this, json.actionRule, componentId);
                    }
                    else
                    {
                        actionRule = new ConfiguredComplexLogicalGroupExpression(controller, this, json.actionRule);
                    }
                }
                {
                    isExpiredOutcome = json.isExpiredOutcome != null ? json.isExpiredOutcome : GetDefaultValue("isExpiredOutcome");
                }
                {
                    isCustomTitle = json.isCustomTitle != null ? json.isCustomTitle : GetDefaultValue("isCustomTitle");
                }
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    // The obsolete flag is still read so that settings saved with it keep their
                    // value alongside isCustomTitle.
                    isTitleAutoUpdate = json.isTitleAutoUpdate != null ? json.isTitleAutoUpdate : GetDefaultValue("isTitleAutoUpdate");
#pragma warning restore CS0618 // Type or member is obsolete
                }
                // Retrieve the ComponentId from the Attribute
                var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                // The JSON path sets componentId itself because InitializeComponent, which would
                // also do this, runs only when no JSON is given.
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                    // Returning here skips nothing else in this constructor. It only ends the JSON
                    // branch once componentId is set.
                    return;
                }
            }
            else
            {
                // With no JSON, actionRule falls back to an empty expression so that it is never
                // left null after construction.
                InitializeComponent();
            }
        }

        /// <summary>
        /// The new rule expression is handed to actionRule, and this object becomes its owner, so
        /// it is deliberately not disposed here.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "intended Resource ownership transfer")]
        private void InitializeComponent()
        {
            {
                actionRule = new ConfiguredComplexLogicalGroupExpression();
            }

            // Retrieve the ComponentId from the Attribute
            var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }

        /// <returns>If the Data Type is Value Type, getting default value from 
        /// PropertyInfo for it is done by creating an instance,
        /// because GetValue returns null for Value Types and NULLable reference types whose value not currently set.</returns>
        private object GetDefaultValue(string propName)
        {
            // Looks up the property by name, so the argument must match a public property name
            // exactly. An unknown name makes GetProperty return null and this line throws.
            var type = GetType().GetProperty(propName).PropertyType; ;
            // Value types get their zero value (false for the bool flags) because a dynamic null
            // cannot be assigned to a bool property. Reference types such as the string properties
            // get null.
            if (type.IsValueType) return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>
        /// Backing Store for the '$title$' Attribute of the line
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// Backing Store for the '$originalTitle$' Attribute of the line
        /// </summary>
        public string originalTitle { get; set; }

        /// <summary>
        /// Backing Store for the '$linkedActionReference$' Attribute of the line
        /// </summary>
        public string linkedActionReference { get; set; }

        /// <summary>
        /// Backing Store for the '$linkedOutcomeReference$' Attribute of the line
        /// </summary>
        public string linkedOutcomeReference { get; set; }

        /// <summary>
        /// Backing Store for the '$eventConfigurationReference$' Attribute of the line
        /// </summary>
        public string eventConfigurationReference { get; set; }

        /// <summary>
        /// Backing Store for the '$outcomeRuleReference$' Attribute of the line
        /// </summary>
        public string outcomeRuleReference { get; set; }

        /// <summary>
        /// Backing Store for the '$actionRule$' Attribute of the line
        /// </summary>
        public ConfiguredComplexLogicalGroupExpression actionRule { get; set; }

        /// <summary>
        /// Backing Store for the '$isExpiredOutcome$' Attribute of the line
        /// </summary>
        public bool isExpiredOutcome { get; set; }

        /// <summary>
        /// Backing Store for the '$isCustomTitle$' Attribute of the line
        /// </summary>
        public bool isCustomTitle { get; set; }

        /// <summary>
        /// Backing Store for the 'isTitleAutoUpdate' Attribute of the line
        /// </summary>
        [Obsolete("isTitleAutoUpdate is deprecated. Use isCustomTitle instead.")]
        public bool isTitleAutoUpdate { get; set; }
    }
}
