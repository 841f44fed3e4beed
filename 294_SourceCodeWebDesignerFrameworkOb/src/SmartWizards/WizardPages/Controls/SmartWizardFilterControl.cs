/*
 * Builds a smart wizard filter control, either empty or from a JSON object. From JSON, it takes
 * its properties list through the controller and reads isDeleteStep, using a reflection-derived
 * default when that value is absent. Both construction paths set componentId from the class's
 * Component attribute.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(60040)]
    public class SmartWizardFilterControl : SmartWizardControl
    {
        /// <summary>
        /// Holds the parent passed to the constructor; JsonIgnore keeps Json.NET from writing it
        /// out.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartWizardFilterControl()
        {
            InitializeComponent();
        }

        public SmartWizardFilterControl(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // The controller turns the JSON properties value into ListControlItem entries tied
                // to this control.
                properties = controller.CreateVariantList<ListControlItem>(this, ((dynamic)jsonObject).properties);
                // A missing isDeleteStep falls back to GetDefaultValue, which returns null for
                // this string property.
                isDeleteStep = (string)(((dynamic)jsonObject).isDeleteStep != null ? ((dynamic)jsonObject).isDeleteStep : GetDefaultValue("isDeleteStep"));

                ComponentAttribute metaData = GetType().GetCustomAttribute<ComponentAttribute>();

                if (metaData != null)
                {
                    componentId = metaData.ComponentId;
                }
            }
            else
            {
                // A null JSON object leaves the same state as the parameterless constructor: an
                // empty properties list.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            properties = new VariantListCollection<ListControlItem>();

            ComponentAttribute metaData = GetType().GetCustomAttribute<ComponentAttribute>();

            if (metaData != null)
            {
                componentId = metaData.ComponentId;
            }
        }

        /// <summary>
        /// Value-type properties such as bool give their default, false in that case, and reference
        /// types give null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // Must be of type ValueType so that it can be instantiated whilst resulting in null for arbitrary object types, such as String
            var type = GetType().GetProperty(propName).PropertyType;
            // if the data type is a ValueType - serialize to default(data type)
            return type.IsValueType ? System.Activator.CreateInstance(type) : null;
        }

        public VariantListCollection<ListControlItem> properties { get; set; }

        public string isDeleteStep { get; set; }

    }
}
