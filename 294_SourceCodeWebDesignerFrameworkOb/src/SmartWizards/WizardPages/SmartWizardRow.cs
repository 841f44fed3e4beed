/*
 * Defines a wizard row component holding a list of wizard controls and a CSS class, built either
 * empty or from a JSON object through the component controller. Both construction paths read the
 * class's ComponentAttribute and set componentId from it, so the id comes from the type rather
 * than the JSON.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages
{
    [ComponentAttribute(60032)]
    public class SmartWizardRow : ValidatedComponent
    {
        /// <summary>
        /// Kept out of JSON output; only the parsing constructor sets it.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartWizardRow()
        {
            InitializeComponent();
        }
        public SmartWizardRow(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent
            , jsonObject)
        {
            #region Parse Method Variables

            this.parent = parent;

            #endregion

            // A null JSON object falls back to the same empty state the parameterless constructor
            // builds.
            if (jsonObject != null)
            {
                controls = controller.CreateVariantList<SmartWizardControl>(this, ((dynamic)jsonObject).controls);
                // A missing cssClass goes through GetDefaultValue, which returns null for this
                // string property.
                cssClass = (((dynamic)jsonObject).cssClass != null ? (((dynamic)jsonObject).cssClass) : GetDefaultValue("cssClass"));

                var customAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (customAttribute != null)
                    componentId = customAttribute.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }
        
        private void InitializeComponent()
        {
            controls = new VariantListCollection<SmartWizardControl>();

            var customAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (customAttribute != null)
                componentId = customAttribute.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // If propName names no public property, GetProperty returns null and this line throws.
            var t = GetType().GetProperty(propName).PropertyType;
            // Value types get their zero default, such as 0 for an int, while reference types such
            // as string get null.
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            else
                return null;
        }

        public VariantListCollection<SmartWizardControl> controls { get; set; }
        public string cssClass { get; set; }
    }
}
