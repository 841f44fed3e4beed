/*
 * Builds a merge statement component, either empty or from a JSON object, by reading its selected
 * display items and its merge-result flag. Both paths set componentId from the class's Component
 * attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
    [Component(80019)]
    public class ConfiguredMergeStatement : ConfiguredStatement
    {
        /// <summary>
        /// Excluded from JSON serialization; it holds the owner object passed to the constructor.
        /// </summary>
        [JsonIgnore()]
        public Object parent { get; set; }

        public ConfiguredMergeStatement() : base()
        {
            InitializeComponent();
        }

        public ConfiguredMergeStatement(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // A null jsonObject falls back to InitializeComponent, which gives an empty
            // selectedItems list.
            if (jsonObject != null)
            {
                this.selectedItems = controller.CreateVariantList<ConfiguredRuleDisplayItem>(this, ((dynamic)jsonObject).selectedItems);
                // A missing isMergeActionResult takes the property type's default, so false for
                // Boolean.
                this.isMergeActionResult = ((dynamic)jsonObject).isMergeActionResult != null ? ((dynamic)jsonObject).isMergeActionResult : GetDefaultValue("isMergeActionResult");

                ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                {
                    this.componentId = attr.ComponentId;
                }
            }
            else
                InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.selectedItems = new VariantListCollection<ConfiguredRuleDisplayItem>();

            ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
            {
                this.componentId = attr.ComponentId;
            }
        }

        private Object GetDefaultValue(String propName)
        {
            // propName must name a public property of this class, or PropertyType is read through
            // null. Value types get their zero value, reference types null.
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            else
                return null;
        }

        public VariantListCollection<ConfiguredRuleDisplayItem> selectedItems { get; set; }
        public Boolean isMergeActionResult { get; set; }
    }
}
