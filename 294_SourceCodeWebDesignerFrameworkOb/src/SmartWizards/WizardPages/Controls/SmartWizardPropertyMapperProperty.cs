/*
 * Holds one mapped property (a name, display name, type and a required flag kept as text) for a
 * smart wizard property mapper. It is built either empty or from a JSON object, a controller and a
 * parent. The JSON constructor copies the four fields, using GetDefaultValue when a field is
 * absent or null, and then sets componentId from the class's ComponentAttribute. The parameterless
 * path only sets componentId.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
    using System;
    using System.Reflection;
    
    [ComponentAttribute(60038)]
    public class SmartWizardPropertyMapperProperty : ValidatedComponent
    {
        /// <summary>
        /// Kept out of JSON serialization so the reference to the owning object is not written out
        /// with the component.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        public SmartWizardPropertyMapperProperty()
        {
            this.InitializeComponent();
        }
        
        public SmartWizardPropertyMapperProperty(ComponentController controller, object parent, JObject jsonObject) : 
                base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if ((jsonObject != null))
            {
                // A missing key makes the dynamic lookup on JObject yield null, so the default is
                // used; every mapped property here is a string, so that default is null.
                this.name = ((dynamic)jsonObject).name != null ? ((dynamic)jsonObject).name : GetDefaultValue("name");
                this.displayName = ((dynamic)jsonObject).displayName != null ? ((dynamic)jsonObject).displayName : GetDefaultValue("displayName");
                this.type = ((dynamic)jsonObject).type != null ? ((dynamic)jsonObject).type : GetDefaultValue("type");
                this.required = ((dynamic)jsonObject).required != null ? ((dynamic)jsonObject).required : GetDefaultValue("required");
                ComponentAttribute attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if ((attribute != null))
                {
                    this.componentId = attribute.ComponentId;
                }
                // Returning here skips InitializeComponent, whose only work the lines above have
                // already done.
                return;
            }
            this.InitializeComponent();
        }
        
        private void InitializeComponent()
        {
            ComponentAttribute attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if ((attribute != null))
            {
                this.componentId = attribute.ComponentId;
            }
        }
        
        private object GetDefaultValue(string propName)
        {
            // Finds the property by name through reflection; for a string property such as type,
            // IsValueType is false and null is returned.
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Provides the default value for value types.
                return Activator.CreateInstance(type);
            }
            // All other types resolve to null.
            return null;
        }

        public string name { get; set; }
        public string displayName { get; set; }
        public string type { get; set; }
        public string required { get; set; }
    }
}
