/*
 * A wizard checkbox control that can be built empty or from a JSON object, which supplies its
 * checked state, value, group and toggle-button setting. Any field missing from the JSON gets its
 * type's default through reflection. Every constructor path ends by copying the id from the
 * class's Component attribute into componentId.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    /// <summary>
    /// InitializeComponent copies this attribute's id into componentId.
    /// </summary>
    [Component(60007)]
    public class SmartWizardCheckbox : SmartWizardControl
    {
        #region Construction Methods 
        public SmartWizardCheckbox()
            : base()
        {
            InitializeComponent();
        }

        public SmartWizardCheckbox(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // The parent is kept on a JsonIgnore property, so Json.NET leaves it out when
            // serializing.
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // Each field falls back to GetDefaultValue when the JSON lacks it. For example, a
                // missing isChecked (a string) becomes null.
                isChecked = json.isChecked != null ? json.isChecked : this.GetDefaultValue("isChecked");

                checkedValue = json.checkedValue != null ? json.checkedValue : this.GetDefaultValue("checkedValue");

                group = json.group != null ? json.group : this.GetDefaultValue("group");

                showToggleButton = json.showToggleButton != null ? json.showToggleButton : this.GetDefaultValue("showToggleButton");

                InitializeComponent();
            }
            else
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// Reads the attribute from the runtime type, so a subclass uses its own Component id.
        /// Without the attribute, componentId keeps whatever the base set.
        /// </summary>
        private void InitializeComponent()
        {
            var attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
            {
                base.componentId = attribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // The name must exactly match a public property, or GetProperty returns null and this
            // line throws.
            var t = this.GetType().GetProperty(propName).PropertyType;

            if (t.IsValueType)
            {
                // For value types this yields the zero value, so a missing checkedValue becomes
                // false.
                return Activator.CreateInstance(t);
            }
            return null;
        }
        #endregion

        #region Variables 

        /// <summary>
        /// String representation of the value.
        /// The value returned from this could be expected to be a string. 
        /// </summary>
        public string isChecked { get; set; }

        /// <summary>
        /// The value to record when the checkbox is checked.
        /// </summary>
        public bool checkedValue { get; set; }

        /// <summary>
        /// A group identifier.
        /// </summary>
        public string group { get; set; }

        /// <summary>
        /// Whether a toggle button is presented for the checkbox.
        /// </summary>
        public string showToggleButton { get; set; }

        #endregion

        #region Properties 

        [JsonIgnore]
        public object parent { get; set; }

        #endregion
    }
}
