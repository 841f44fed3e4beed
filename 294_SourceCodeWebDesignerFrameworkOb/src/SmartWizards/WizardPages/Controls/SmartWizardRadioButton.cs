/*
 * A radio-button wizard control that leaves reading the JSON to SmartWizardCheckbox's constructor
 * and adds its own component id, 60009, and its own parent reference. Both constructors end by
 * setting componentId from the ComponentAttribute on the runtime type, replacing whatever id the
 * base constructor assigned.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using System;
    using System.Reflection;
    
    [ComponentAttribute(60009)]
    public class SmartWizardRadioButton : SmartWizardCheckbox
    {
        /// <summary>
        /// This class's own parent property, set from the constructor argument and ignored by JSON
        /// so the owner is not serialized.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        public SmartWizardRadioButton()
        {
            this.InitializeComponent();
        }
        
        public SmartWizardRadioButton(ComponentController controller, object parent, JObject jsonObject) : 
                base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if ((jsonObject != null))
            {
                // GetType returns the runtime type, so a subclass carrying its own
                // ComponentAttribute would get that id instead of 60009.
                ComponentAttribute attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if ((attribute != null))
                {
                    this.componentId = attribute.ComponentId;
                }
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
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Provides the default value for value types.
                return Activator.CreateInstance(type);
            }
            // All other types resolve to null.
            return null;
        }
    }
}
