/*
 * Holds one boolean value of a configured rule statement; the JSON constructor lets the base
 * ConfiguredStatement read the object first, then takes only Value from it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules {
    [ComponentAttribute(-1)]
    public class ConfiguredBooleanStatement : ConfiguredStatement {
        [JsonIgnore]
        public object parent { get; set; }
        public ConfiguredBooleanStatement() {
            InitializeComponent();
        }
        public ConfiguredBooleanStatement(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject) {
            this.parent = parent;
            if (jsonObject != null) {
                // A JSON object with no Value member falls back to GetDefaultValue, giving false
                // here.
                this.Value = ((dynamic)jsonObject).Value != null ? ((dynamic)jsonObject).Value : GetDefaultValue("Value");
            } else {
                InitializeComponent();
            }	
        }
        private void InitializeComponent() {
        }
        private object GetDefaultValue(string propName) {
            // Value types yield their default instance (false for bool, 0 for int), others null;
            // an unknown propName makes GetProperty return null and this line throw.
            Type type = GetType().GetProperty(propName).PropertyType;
            if(type.IsValueType) {
                return Activator.CreateInstance(type);
            } else {
                return null;
            }
        }
        public bool Value { get; set; }
    }
}
