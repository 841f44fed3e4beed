/*
 * Builds one parameter of a configured smart field inline function, either empty or filled from a
 * JSON object. Text and type fields missing from the JSON fall back to their type's default. The
 * value expression is either obtained from the controller by component id or built fresh from the
 * JSON. Both construction paths set componentId from the class's Component attribute.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10017)]
    public class InlineFunctionParameter : ValidatedComponent
    {
        /// <summary>
        /// Holds the owning object passed to the constructor and is excluded from Newtonsoft.Json
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public InlineFunctionParameter()
        {
            InitializeComponent();
        }

        public InlineFunctionParameter(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // Dynamic access yields null for absent keys, so only missing entries take the
                // default.
                name = json.name != null ? json.name : GetDefaultValue("name");
                description = json.description != null ? json.description : GetDefaultValue("description");
                type = json.type != null ? json.type : GetDefaultValue("type");
                parameterType = json.parameterType != null ? json.parameterType : GetDefaultValue("parameterType");
                title = json.title != null ? json.title : GetDefaultValue("title");
                // A positive id means the controller recognises this JSON as an existing
                // Expression component, so that object is requested with this parameter as its
                // parent; otherwise a new Expression is built from the JSON.
                int id = controller.GetComponentId(json.value, typeof(Expression));
                if (id > 0)
                {
                    value = controller.GetObject<Expression>(this, json.value, id);
                }
                else
                {
                    value = new Expression(controller, this, json.value);
                }

                ComponentAttribute attributes = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attributes != null) componentId = attributes.ComponentId;
            }
            else
            {
                // Without JSON, the parameter ends up like the parameterless constructor: an empty
                // Expression as value.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            value = new Expression();

            ComponentAttribute attributes = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attributes != null) componentId = attributes.ComponentId;
        }

        /// <summary>
        /// Finds the named property through reflection and returns its zero value for value types,
        /// e.g. ConfiguredSmartFieldTypes cast from 0 for type, and null for the string properties.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type t = GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType) return Activator.CreateInstance(t);
            return null;
        }

        public string name { get; set; }
        public string description { get; set; }
        public ConfiguredSmartFieldTypes type { get; set; }
        public string parameterType { get; set; }
        public string title { get; set; }
        public Expression value { get; set; }
    }
}
