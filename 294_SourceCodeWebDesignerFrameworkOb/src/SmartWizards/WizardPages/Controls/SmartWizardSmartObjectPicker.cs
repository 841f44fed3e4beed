using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using System;
using System.ComponentModel;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Interfaces;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    /// <summary>
    /// This is a visual and functional custom control designated to work with the SmartWizard.
    /// This provides means to select and configure the SmartObject as part of the managment of the SmartWizard.
    /// </summary>
    [Component(60033)]
    public class SmartWizardSmartObjectPicker : SmartWizardAssetControl
    {
        /// <summary>
        /// Kept out of serialized JSON so that only the control's own settings are written, not the
        /// container it sits in.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// This constructor is only provided to accommodate for the way that this control is added to the workflow canvas. 
        /// You should never use this constructor in custom code, and it should not be removed.
        /// </summary>
        public SmartWizardSmartObjectPicker()
        {
            // The parameterless path still needs the component number from the Component
            // attribute, 60033 for this class.
            InitializeComponent();
        }

        /// <summary>
        /// This constructor is to be used within code wherever the control is required.
        /// It populates the control pragmatically with the values supplied through the jsonObject.
        /// </summary>
        /// <param name="controller">JSON controller enables playback of events here and in the JS</param>
        /// <param name="parent">This is the parent container it would reside in. Set to null</param>
        /// <param name="jsonObject">The single JSON object for this control to be populated with.</param>
        public SmartWizardSmartObjectPicker(
                                            ComponentController controller, 
                                            object parent, 
                                            JObject jsonObject) : 
            base(controller, parent, jsonObject)
        {
            // Stored here as well as being passed to the base constructor, so the container stays
            // reachable from this control.
            this.parent = parent;

            if(jsonObject != null)
            {
                // A missing smartObjectDefaultLoadMethod key reads as null through dynamic, so the
                // property default is used instead. For this string property that default is null.
                smartObjectDefaultLoadMethod = (string) (((dynamic)jsonObject).smartObjectDefaultLoadMethod != null ? ((dynamic)jsonObject).smartObjectDefaultLoadMethod : GetDefaultValue("smartObjectDefaultLoadMethod"));
                // The component number is set on both branches, so a control built from JSON or
                // without it always carries the attribute's id.
                var component = GetType().GetCustomAttribute<ComponentAttribute>();
                if (component != null) this.componentId = component.ComponentId;
            }
            else
            {//assign default values
                // With no JSON, every setting keeps its type default and only the component number
                // is assigned.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var component = GetType().GetCustomAttribute<ComponentAttribute>();
            if (component != null) this.componentId = component.ComponentId;
        }

        /// <summary>
        /// Utility function to get the default value of a class property given the property name.
        /// </summary>
        /// <param name="propName">Name of the class property to obtain the default value for.</param>
        /// <returns>Default value of the class property.</returns>
        private object GetDefaultValue(string propName)
        {
            // propName must match a public property name exactly. Otherwise GetProperty returns
            // null and this line throws.
            var propType = this.GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType)
            {
                // Value types get their zero value, for example 0 or false. Reference types,
                // including string, get null.
                return Activator.CreateInstance(propType);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Determines the method that will be used to load the SmartObject.
        /// </summary>
        public string smartObjectDefaultLoadMethod { get; set; }
    }
}
