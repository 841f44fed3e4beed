/*
 * Defines a smart field (component id 10031) that wraps one ConfiguredConditionalRule. The
 * parameterless constructor, and the JSON constructor when given null, create an empty rule.
 * Otherwise the rule is rebuilt from the JSON's rule member, with this field passed as its parent.
 * Both paths copy the id from the class's Component attribute into componentId.
 */
using System;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;


    [Component(10031)]
    public class ConditionalField : ConfiguredSmartField
    {
        /// <summary>
        /// Left out of JSON serialization; only the JSON constructor sets it.
        /// </summary>
        [JsonIgnore()]
        public Object parent { get; set; }

        public ConditionalField()
        {
            this.InitializeComponent();
        }

        public ConditionalField(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // When the controller reports a positive component id for the rule JSON, the rule
                // is built through GetObject with that id. A zero or negative id falls back to
                // constructing a ConfiguredConditionalRule directly from the same JSON.
                int rulecomponentid = controller.GetComponentId(((dynamic)jsonObject).rule, typeof(ConfiguredConditionalRule));
                if (rulecomponentid > 0)
                {
                    rule = controller.GetObject<ConfiguredConditionalRule>(this, ((dynamic)jsonObject).rule, rulecomponentid);
                }
                else
                {
                    rule = new ConfiguredConditionalRule(controller, this, ((dynamic)jsonObject).rule);
                }

                // Only this branch sets componentId here; the null branch gets it from
                // InitializeComponent.
                ComponentAttribute c = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (c != null)
                {
                    this.componentId = c.ComponentId;
                }
            }
            else
            {
                this.InitializeComponent();
            }
        }
        private void InitializeComponent()
        {
            rule = new ConfiguredConditionalRule();

            ComponentAttribute c = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (c != null)
            {
                this.componentId = c.ComponentId;
            }
        }
        private object GetDefaultValue(string propName)
        {
            Type t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            return null;
        }
        public ConfiguredConditionalRule rule { get; set; }

    }
}
