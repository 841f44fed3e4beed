/*
 * Models a list-options wizard control on top of SmartWizardFilterControl, whose constructor first
 * reads the JSON. This class then keeps the parent reference and sets componentId from the
 * Component attribute. That attribute is 60042 here, and it is set on every construction path.
 */
using System;
using System.Xml.Serialization;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Draw;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(60042)]
    public class SmartWizardListOptionsControl : SmartWizardFilterControl
    {
        #region Constructor

        /// <summary>
        /// Kept out of Json.NET serialization, so only the in-memory parent link holds it.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartWizardListOptionsControl() {
            InitializeComponent();
        }

        public SmartWizardListOptionsControl(ComponentController controller, object parent, JObject jsonObject): base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Reads the attribute from the runtime type, so a subclass with its own Component
                // attribute gets its own id. This runs after the base constructor, so it assigns
                // componentId last.
                var componentAttr = (ComponentAttribute) Attribute.GetCustomAttribute(this.GetType(), typeof(ComponentAttribute));
                if (componentAttr != null)
                {
                    this.componentId = componentAttr.ComponentId;
                }
            }
            else
            {
                // Sets componentId the same way the parameterless constructor does.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var componentAttr = (ComponentAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(ComponentAttribute));
            if (componentAttr != null)
            {
                this.componentId = componentAttr.ComponentId;
            }
        }
        
        /// <summary>
        /// Value-type properties give a zeroed instance and reference types give null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        #endregion
    }
}
