/*
 * Represents a decision rule component of a workflow; both constructors stamp componentId with the
 * number from the class's ComponentAttribute, and the JSON constructor leaves reading the rest of
 * the object to the base ConfiguredRule.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules {
    [ComponentAttribute(80101)]
    public class ConfiguredDecisionRule : ConfiguredRule {
        [JsonIgnore]
        public object parent { get; set; }
        public ConfiguredDecisionRule() {
            InitializeComponent();
        }
        public ConfiguredDecisionRule(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject) {
            this.parent = parent;
            if (jsonObject != null) {
                // Runs after the base constructor, so any componentId it set is replaced by this
                // attribute's value (80101 for this class).
                ComponentAttribute orgId = (this.GetType().GetCustomAttribute(typeof(ComponentAttribute)) as ComponentAttribute);
                if (orgId != null) {
                    this.componentId = orgId.ComponentId;
                }
            } else {
                InitializeComponent();
            }	
        }
        /// <summary>
        /// GetCustomAttribute also searches base classes, so a subclass without its own attribute
        /// still gets 80101; a null result leaves componentId untouched.
        /// </summary>
        private void InitializeComponent() {
            ComponentAttribute orgId = (this.GetType().GetCustomAttribute(typeof(ComponentAttribute)) as ComponentAttribute);
            if (orgId != null) {
                this.componentId = orgId.ComponentId;
            }
        }
        private object GetDefaultValue(string propName) {
            Type type = GetType().GetProperty(propName).PropertyType;
            if(type.IsValueType) {
                return Activator.CreateInstance(type);
            } else {
                return null;
            }
        }
    }
}
