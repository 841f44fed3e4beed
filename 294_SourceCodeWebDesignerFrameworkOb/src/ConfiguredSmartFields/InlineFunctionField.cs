/*
 * Holds a configured smart field that names a method to call inline, by assembly id, class name,
 * function name, return type and parameter list. It is built either empty or from a JSON object,
 * and any value missing from the JSON becomes the default of its property's type. Both paths also
 * set componentId from the class's Component attribute.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Reflection;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using System;

    [Component(10002)]
    public class InlineFunctionField : ConfiguredSmartField
    {
        /// <summary>
        /// JsonIgnore keeps this back-reference to the owning object out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public InlineFunctionField() { InitializeComponent(); }

        public InlineFunctionField(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // A null jsonObject gives the same empty state as the parameterless constructor.
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                parameters = controller.CreateVariantList<InlineFunctionParameter>(this, json.parameters);
                // A missing value falls back to its type default, so a missing assemblyId becomes
                // 0 and missing strings become null.
                functionName = json.functionName != null ? json.functionName : GetDefaultValue("functionName");
                assemblyId = json.assemblyId != null ? json.assemblyId : GetDefaultValue("assemblyId");
                className = json.className != null ? json.className : GetDefaultValue("className");
                methodReturnType = json.methodReturnType != null ? json.methodReturnType : GetDefaultValue("methodReturnType");

                // If the attribute is absent, componentId keeps whatever value it already had.
                var componentId = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentId != null) { this.componentId = componentId.ComponentId; }
            }

            else { InitializeComponent(); }
        }

        private void InitializeComponent()
        {
            parameters = new VariantListCollection<InlineFunctionParameter>();
            var componentId = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentId != null) { this.componentId = componentId.ComponentId; }
        }

        /// <summary>
        /// propName must match a public property name, otherwise GetProperty returns null and
        /// reading PropertyType throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }

        public VariantListCollection<InlineFunctionParameter> parameters { get; set; }

        public string functionName { get; set; }

        public int assemblyId { get; set; }

        public string className { get; set; }

        public string methodReturnType { get; set; }
    }
}
