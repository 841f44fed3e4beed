/*
 * Holds one smart-wizard data mapping as a set of string settings: input and return
 * property/control names, a separator, removeSpaces, appendText and execute. It is built either
 * empty or from a JObject, where each absent JSON field falls back to its property type's default.
 * In both cases componentId comes from the class's Component attribute, and the parent reference
 * is kept but left out of JSON output.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.DataMappings
{
    [Component(60015)]
    public class DataMapping : ValidatedComponent
    {
        [JsonIgnore]
        public object parent { get; set; }

        public DataMapping()
        {
            InitializeComponent();
        }

        public DataMapping(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Dynamic member access yields null for an absent key, so each ternary then takes
                // the default. A present value is a JToken, which the string cast converts.
                dynamic json = jsonObject;
                name = (string)(json.name != null ? json.name : GetDefaultValue("name"));
                inputProperty = (string)(json.inputProperty != null ? json.inputProperty : GetDefaultValue("inputProperty"));
                inputControl = (string)(json.inputControl != null ? json.inputControl : GetDefaultValue("inputControl"));
                returnProperty = (string)(json.returnProperty != null ? json.returnProperty : GetDefaultValue("returnProperty"));
                returnControl = (string)(json.returnControl != null ? json.returnControl : GetDefaultValue("returnControl"));
                separator = (string)(json.separator != null ? json.separator : GetDefaultValue("separator"));
                removeSpaces = (string)(json.removeSpaces != null ? json.removeSpaces : GetDefaultValue("removeSpaces"));
                appendText = (string)(json.appendText != null ? json.appendText : GetDefaultValue("appendText"));
                execute = (string)(json.execute != null ? json.execute : GetDefaultValue("execute"));

                // This repeats InitializeComponent's work because the JSON branch does not call
                // it. For this class the value is 60015.
                var attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                {
                    componentId = attr.ComponentId;
                }
            }
            else
            {
                InitializeComponent();

            }


        }

        private void InitializeComponent()
        {
            var attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
            {
                componentId = attr.ComponentId;
            }

        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of this class, or GetProperty returns null and
            // reading PropertyType throws. Every property here is a string, so this returns null.
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }

        public string name { get; set; }
        public string inputProperty { get; set; }
        public string inputControl { get; set; }
        public string returnProperty { get; set; }
        public string returnControl { get; set; }
        public string separator { get; set; }
        /// <summary>
        /// removeSpaces and execute are strings as well, so an absent value becomes null rather
        /// than false.
        /// </summary>
        public string removeSpaces { get; set; }
        public string appendText { get; set; }
        public string execute { get; set; }
    }
}
