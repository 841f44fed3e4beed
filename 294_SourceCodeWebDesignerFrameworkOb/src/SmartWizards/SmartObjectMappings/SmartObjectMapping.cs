/*
 * Models a SmartObject mapping component with a name, a SmartObject name, a multiple-execution
 * flag and a list of mapping methods. It is built either empty or from JSON. When a JSON field is
 * missing, it falls back to a reflected default. Both paths set componentId from the class's
 * Component attribute.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
    using System;
    using System.Reflection;

    [Component(60025)]
    public class SmartObjectMapping : ValidatedComponent
    {
        /// <summary>
        /// Kept out of JSON output, so serializing the mapping does not write its owner.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartObjectMapping() : base()
        {
            InitializeComponent();
        }

        public SmartObjectMapping(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // GetDefaultValue yields null for these string properties.
                name = (json.name != null) ? json.name : GetDefaultValue("name");
                smartObjectName = (json.smartObjectName != null) ? json.smartObjectName : GetDefaultValue("smartObjectName");
                allowMultipleExecutions = (json.allowMultipleExecutions != null) ? json.allowMultipleExecutions : GetDefaultValue("allowMultipleExecutions");
                // The controller builds the typed method list from the raw JSON, with this mapping
                // as parent.
                methods = controller.CreateVariantList<SmartObjectMappingMethod>(this, json.methods);

                var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                // The string fields stay null here.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            methods = new VariantListCollection<SmartObjectMappingMethod>();

            var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                componentId = componentAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property; otherwise GetProperty returns null and this
            // throws.
            var propType = GetType().GetProperty(propName).PropertyType;

            if (propType.IsValueType)
            {
                // Value types get their zero default, such as false for bool.
                var propInstance = Activator.CreateInstance(propType);
                return propInstance;
            }

            return null;
        }

        public string name { get; set; }

        public string smartObjectName { get; set; }

        public string allowMultipleExecutions { get; set; }

        public VariantListCollection<SmartObjectMappingMethod> methods { get; set; }
    }
}
