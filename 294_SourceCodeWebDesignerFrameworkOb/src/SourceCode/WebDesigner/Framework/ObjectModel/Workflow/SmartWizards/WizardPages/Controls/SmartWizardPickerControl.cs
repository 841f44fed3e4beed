/*
 * Builds a smart wizard picker control either empty or from a JSON object. Each known field is
 * copied from the JSON when present, and otherwise falls back to its property type's default,
 * found through reflection. Both construction paths set componentId from the class's
 * ComponentAttribute.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(60034)]
    public class SmartWizardPickerControl : SmartWizardReferenceList
    {
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Leaves the scalar properties at their defaults and only creates an empty items
        /// collection and sets componentId.
        /// </summary>
        public SmartWizardPickerControl() : base()
        {
            InitializeComponent();
        }

        public SmartWizardPickerControl(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A key missing from the JObject reads as null through dynamic access, so it falls
                // back to the default: a missing loadReferences becomes false, and a missing
                // heading becomes null.
                loadReferences = ((dynamic)jsonObject).loadReferences != null ? ((dynamic)jsonObject).loadReferences : GetDefaultValue("loadReferences");
                returnsList = ((dynamic)jsonObject).returnsList != null ? ((dynamic)jsonObject).returnsList : GetDefaultValue("returnsList");
                items = controller.CreateVariantList<AssetItem>(this, ((dynamic)jsonObject).items);
                heading = ((dynamic)jsonObject).heading != null ? ((dynamic)jsonObject).heading : GetDefaultValue("heading");
                recentContextValue = ((dynamic)jsonObject).recentContextValue != null ? ((dynamic)jsonObject).recentContextValue : GetDefaultValue("recentContextValue");
                toggled = ((dynamic)jsonObject).toggled != null ? ((dynamic)jsonObject).toggled : GetDefaultValue("toggled");
                // componentId is left unchanged if the type carries no ComponentAttribute.
                var component = GetType().GetCustomAttribute<ComponentAttribute>();
                if (component != null)
                {
                    componentId = component.ComponentId;
                }
            }
            else
            {
                // A null jsonObject gives the same state as the parameterless constructor.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            items = new VariantListCollection<AssetItem>();
            var component = GetType().GetCustomAttribute<ComponentAttribute>();
            if (component != null)
            {
                componentId = component.ComponentId;
            }
        }
        // Helper function to retrieve the CLR default value for a POJO property
        private Object GetDefaultValue(String propName)
        {
            // Lookup Type of POJO
            var pojoType = this.GetType();
            // Find the CLR property by name
            var propInfo = pojoType.GetProperty(propName);
            // Lookup default value
            var defaultValue = propInfo.PropertyType.IsValueType ? Activator.CreateInstance(propInfo.PropertyType) : null;
            // propName must name a public property of the runtime type, since propInfo is used
            // without a null check.
            return defaultValue;
        }
        /// <summary>
        /// These names are also the JSON keys and the strings passed to GetDefaultValue, so a
        /// rename must change all three together.
        /// </summary>
        public bool loadReferences { get; set; }
        public bool returnsList { get; set; }
        public VariantListCollection<AssetItem> items { get; set; }
        public string heading { get; set; }
        public string recentContextValue { get; set; }
        public string toggled { get; set; }
    }
}
