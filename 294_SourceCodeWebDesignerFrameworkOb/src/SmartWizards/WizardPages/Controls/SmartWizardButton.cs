using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Linq;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    /// <summary>
    /// Wrapper class to deserialize into.
    /// </summary>
    [Component(60006)]
    public class SmartWizardButton : SmartWizardControl
    {
        #region Parent

        /// <summary>
        /// Gets the parent object to which this object belongs.
        /// </summary>
        /// <value>
        /// The parent <see cref="object"/> or null if this is a root item.
        /// </value>
        [JsonIgnore]
        public object parent { get; set; }

        #endregion Parent
        public SmartWizardButton()
        {
            this.InitializeComponent();
        }

        public SmartWizardButton(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // When the JSON has no icon, the fallback comes from the icon property's type;
                // since that type is string, not a value type, icon ends up null.
                this.icon = ((dynamic)jsonObject).icon != null ? ((dynamic)jsonObject).icon : GetDefaultValue("icon");

                // get component id from component attribute and bind to base
                ComponentAttribute componentAttr = this.GetType().GetCustomAttribute<ComponentAttribute>();

                // Subclasses read their own attribute because GetType is the runtime type; a
                // subclass without one keeps whatever componentId the base set.
                if (componentAttr != null)
                {
                    this.componentId = componentAttr.ComponentId;
                }
            }
            else
            {
                // A null jsonObject gets the same setup as the parameterless constructor, so the
                // component id is still bound.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            // get component id from component attribute and bind to base
            ComponentAttribute componentAttr = this.GetType().GetCustomAttribute<ComponentAttribute>();

            if (componentAttr != null)
            {
                this.componentId = componentAttr.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // GetProperty returns null for an unknown name, so propName must name an existing
            // public property.
            Type t = GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            else
                return null;
        }

        public string icon { get; set; }
    }
}
