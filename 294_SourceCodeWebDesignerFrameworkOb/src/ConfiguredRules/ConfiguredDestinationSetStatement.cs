/*
 * Represents a destination-set statement that holds display items chosen for a rule and a list of
 * string references to linked destination sets. The JSON constructor builds both lists from the
 * object after the base ConfiguredStatement has read it, and the parameterless path starts them
 * empty; both paths then stamp componentId from the class's ComponentAttribute (30024).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules {
    [ComponentAttribute(30024)]
    public class ConfiguredDestinationSetStatement : ConfiguredStatement {
        [JsonIgnore]
        public object parent { get; set; }
        public ConfiguredDestinationSetStatement() {
            InitializeComponent();
        }
        public ConfiguredDestinationSetStatement(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject) {
            this.parent = parent;
            if (jsonObject != null) {
                // Building the list is handed to the controller, which receives this statement
                // together with the JSON selectedItems value.
                this.selectedItems = controller.CreateVariantList<ConfiguredRuleDisplayItem>(this, ((dynamic)jsonObject).selectedItems);
                // A JSON array such as ["a","b"] becomes a List holding "a" and "b"; a missing
                // member yields an empty list, and a non-array value fails the JArray cast.
                this.linkedDestinationSetReferences = ((dynamic)jsonObject).linkedDestinationSetReferences != null ? ((JArray)((dynamic)jsonObject).linkedDestinationSetReferences).ToObject<List<String>>() : new List<String>();
                ComponentAttribute orgId = (this.GetType().GetCustomAttribute(typeof(ComponentAttribute)) as ComponentAttribute);
                if (orgId != null) {
                    this.componentId = orgId.ComponentId;
                }
            } else {
                InitializeComponent();
            }	
        }
        /// <summary>
        /// Both collections start empty rather than null, matching what the JSON path gives
        /// linkedDestinationSetReferences when the member is absent.
        /// </summary>
        private void InitializeComponent() {
            this.selectedItems = new VariantListCollection<ConfiguredRuleDisplayItem>();
            this.linkedDestinationSetReferences = new List<String>();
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
        public VariantListCollection<ConfiguredRuleDisplayItem> selectedItems { get; set; }
        public List<String> linkedDestinationSetReferences { get; set; }
    }
}
