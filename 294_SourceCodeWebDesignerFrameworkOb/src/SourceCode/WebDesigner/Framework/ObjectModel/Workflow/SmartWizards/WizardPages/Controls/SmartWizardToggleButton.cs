/*
 * Defines a wizard control, tagged with component id 60014, that holds four settings: two control
 * strings, a transfer flag and a separator. It is built either empty, where InitializeComponent
 * copies the class attribute's id into componentId, or from a JSON object. In the JSON case each
 * setting is read from the same-named JSON field and falls back to the property type's default
 * when that field is absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [ComponentAttribute(60014)]
    public class SmartWizardToggleButton : SmartWizardControl
    {
        /// <summary>
        /// JsonIgnore keeps the parent reference out of serialized output.
        /// </summary>
        [JsonIgnore]
        public Object parent { get; set; }

        public SmartWizardToggleButton() : base()
        {

            InitializeComponent();
        }

        /// <summary>
        /// Called when de-serializing a ComponentInstance.
        /// </summary>
        /// <param name="controller">The process context.</param>
        /// <param name="parent">The parent of the control.</param>
        /// <param name="jsonObject">The component as Json.</param>
        public SmartWizardToggleButton(SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {

                // Reading through dynamic gives null for a missing field, so GetDefaultValue
                // supplies the fallback before the cast.
                initialControls = (string)(((dynamic)jsonObject).initialControls != null ? ((dynamic)jsonObject).initialControls : GetDefaultValue("initialControls"));
                toggleControls = (string)(((dynamic)jsonObject).toggleControls != null ? ((dynamic)jsonObject).toggleControls : GetDefaultValue("toggleControls"));
                // A missing tranferValue becomes false, because GetDefaultValue builds
                // default(bool); the string settings fall back to null.
                tranferValue = (bool)(((dynamic)jsonObject).tranferValue != null ? ((dynamic)jsonObject).tranferValue : GetDefaultValue("tranferValue"));
                tranferValueSeparator = (string)(((dynamic)jsonObject).tranferValueSeparator != null ? ((dynamic)jsonObject).tranferValueSeparator : GetDefaultValue("tranferValueSeparator"));

                // This repeats InitializeComponent's work, since the JSON branch does not call it.
                var componentIdAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentIdAttribute != null)
                    this.componentId = componentIdAttribute.ComponentId;
            }
            else
                InitializeComponent();
        }

        private void InitializeComponent()
        {
            var componentIdAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentIdAttribute != null)
                this.componentId = componentIdAttribute.ComponentId;
        }

        /// <summary>
        /// propName must exactly match a public property name, or GetProperty returns null and
        /// reading PropertyType throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var parameterType = (this.GetType().GetProperty(propName).PropertyType);

            if (parameterType.IsValueType)
                return Activator.CreateInstance(parameterType);

            return null;
        }

        #region Properties

        public string initialControls { get; set; }
        public string toggleControls { get; set; }
        public bool tranferValue { get; set; }
        public string tranferValueSeparator { get; set; }

        #endregion
    }
}
