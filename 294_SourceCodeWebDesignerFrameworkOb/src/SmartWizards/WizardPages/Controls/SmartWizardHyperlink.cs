/*
 * Builds a smart wizard hyperlink control, either empty or from a JSON object, holding a link
 * target and a help context id. From JSON, each string that is absent falls back to
 * GetDefaultValue, which gives null. Both construction paths read componentId from the Component
 * attribute.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(60045)]
    public class SmartWizardHyperlink : SmartWizardControl
    {
        /// <summary>
        /// Holds the parent passed to the constructor and is excluded from Json.NET serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartWizardHyperlink()
        {
            InitializeComponent();
        }

        public SmartWizardHyperlink(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Both strings are read the same way, so a JSON object lacking either one leaves
                // that property null.
                href = (string)(((dynamic)jsonObject).href != null ? ((dynamic)jsonObject).href : GetDefaultValue("href"));
                helpContextId = (string)(((dynamic)jsonObject).helpContextId != null ? ((dynamic)jsonObject).helpContextId : GetDefaultValue("helpContextId"));

                ComponentAttribute metaData = GetType().GetCustomAttribute<ComponentAttribute>();

                if (metaData != null)
                {
                    componentId = metaData.ComponentId;
                }
            }
            else
            {
                // With no JSON, href and helpContextId stay null and only componentId is set.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            ComponentAttribute metaData = GetType().GetCustomAttribute<ComponentAttribute>();

            if (metaData != null)
            {
                componentId = metaData.ComponentId;
            }
        }

        /// <summary>
        /// Finds the property on the runtime type by reflection; both callers name string
        /// properties, so this returns null here.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // Must be of type ValueType so that it can be instantiated whilst resulting in null for arbitrary object types, such as String
            var type = GetType().GetProperty(propName).PropertyType;
            // if the data type is a ValueType - serialize to default(data type)
            return type.IsValueType ? System.Activator.CreateInstance(type) : null;
        }

        public string href { get; set; }

        public string helpContextId { get; set; }
    }
}
