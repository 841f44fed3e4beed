/*
 * Builds a smart field holding an action reference string from designer JSON. The controller
 * constructor reads "reference" with a reflected fallback, and every construction path sets
 * componentId from the ComponentAttribute on the runtime type.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using System;
    using System.Reflection;

    [ComponentAttribute(10019)]
    public class ClientEventConfigurationActionReferenceField : ConfiguredSmartField
    {
        /// <summary>
        /// Shadows the base parent and is excluded from JSON serialization.
        /// </summary>
        [JsonIgnore]
        public new object parent { get; set; }

        public ClientEventConfigurationActionReferenceField()
        {
            InitializeComponent();
        }

        public ClientEventConfigurationActionReferenceField(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // A missing "reference" key makes the null-conditional yield null, so the default
                // is used instead. That default is null for string, and the cast to string accepts
                // it.
                reference =(string) (jsonObject.GetValue("reference")?.ToObject<string>() ?? GetDefaultValue("reference"));
                var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                    this.componentId = componentAttribute.ComponentId;
            }
            else
                InitializeComponent();
        }

        /// <summary>
        /// Shared by the parameterless constructor and the null-JSON path, so componentId is set
        /// even without input.
        /// </summary>
        private void InitializeComponent()
        {
            var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
                this.componentId = componentAttribute.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // Throws if propName names no public property, since GetProperty then returns null.
            Type t = this.GetType().GetProperty(propName).PropertyType;
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }
        
        public string reference { get; set; }
    }
}
