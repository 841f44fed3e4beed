/*
 * Text smart field component whose id comes from the ComponentAttribute on its runtime type; when
 * built from JSON it also copies the "text" value.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    using Core;
    using Core.ConfiguredSmartFields;
    using Core.Deployment;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Reflection;

    [ComponentAttribute(10004)]
    public class TextField : ConfiguredSmartField
    {
        /// <summary>
        /// Kept out of JSON output; only the JSON-taking constructor sets it.
        /// </summary>
        [JsonIgnore]
        public object parent
        {
            get;
            set;
        }

        public TextField()
        {
            InitializeComponent();
        }

        public TextField(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if(jsonObject != null)
            {
                // A missing text falls back to GetDefaultValue("text"), which returns null because
                // string is a reference type.
                this.text = ((dynamic)jsonObject).text != null ? ((dynamic)jsonObject).text : GetDefaultValue("text");
                var componentIdAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentIdAttribute != null)
                {
                    this.componentId = componentIdAttribute.ComponentId;
                }
            }
            else
            {
                // With no JSON, only the component id is set.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var componentIdAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentIdAttribute != null)
            {
                this.componentId = componentIdAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // An unknown property name makes GetProperty return null, so reading PropertyType
            // throws.
            var type = GetType().GetProperty((string) propName).PropertyType;
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            return null;
        }
        public string text { get; set; }
    }
}
