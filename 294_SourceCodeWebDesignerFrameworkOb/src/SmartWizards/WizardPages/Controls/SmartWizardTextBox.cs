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
    ///  This provides means to set a watermark and indicate the use of multi-line functionality on a textbox.
    /// </summary>
    [Component(60013)]
    public class SmartWizardTextBox : SmartWizardControl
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
        public SmartWizardTextBox()
        {
            // The parameterless path still needs the component number from the Component
            // attribute, 60013 for this class.
            InitializeComponent();
        }

        /// <summary>
        /// This constructor is to be used within code wherever the control is required.
        /// It populates the control pragmatically with the values supplied through the jsonObject.
        /// </summary>
        /// <param name="controller">JSON controller enables playback of events here and in the JS</param>
        /// <param name="parent">This is the parent container it would reside in. Set to null</param>
        /// <param name="jsonObject">The single JSON object for this control to be populated with.</param>
        public SmartWizardTextBox(
                                  ComponentController controller, 
                                  object parent, 
                                  JObject jsonObject) : 
            base(controller, parent, jsonObject)
        {
            // Stored here as well as being passed to the base constructor, so the container stays
            // reachable from this control.
            this.parent = parent;

            if (jsonObject != null)
            {
                // A missing watermarkText key reads as null through dynamic, so the property
                // default is used, which is null for a string.
                watermarkText = (string)(((dynamic)jsonObject).watermarkText != null ? ((dynamic)jsonObject).watermarkText : GetDefaultValue("watermarkText"));
                // multiLine is held as a string. The JSON value is converted with a string cast,
                // so a missing key leaves it null rather than false.
                multiLine = (string)(((dynamic)jsonObject).multiLine != null ? ((dynamic)jsonObject).multiLine : GetDefaultValue("multiLine"));
                // The component number is set on both branches, so a control built from JSON or
                // without it always carries the attribute's id.
                var component = GetType().GetCustomAttribute<ComponentAttribute>();
                if (component != null) this.componentId = component.ComponentId;
            }
            else
            {//assign default values
                // With no JSON, watermarkText and multiLine stay null and only the component
                // number is assigned.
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
                // Value types get their zero value. Both settings here are strings, so the null
                // branch is the one taken.
                return Activator.CreateInstance(propType);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Determines whether or not a multi-line option will be applied the textbox
        /// </summary>
        public string multiLine { get; set; }

        /// <summary>
        /// Provides the placeholder text to display when the textbox has no value and is out of focus.
        /// </summary>
        public string watermarkText { get; set; }
    }
}
