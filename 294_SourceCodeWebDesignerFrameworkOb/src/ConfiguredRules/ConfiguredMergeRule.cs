/*
 * Builds a merge rule from a JSON object, keeping a reference to the owning parent and setting
 * componentId from the class's Component attribute. This class reads no JSON keys of its own and
 * leaves all JSON content to the base ConfiguredRule constructor. The parent is not serialized.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
    [Component(80104)]
    public class ConfiguredMergeRule : ConfiguredRule
    {
        #region constructors

        public ConfiguredMergeRule()
        {
            InitializeComponent();
        }

        public ConfiguredMergeRule(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // Both branches set componentId to the same attribute value; they differ only in where
            // that lookup runs.
            if (jsonObject != null)
            {
                var componentAttr = (ComponentAttribute)GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (componentAttr != null)
                    componentId = componentAttr.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        #endregion

        #region private methods

        private void InitializeComponent()
        {
            var componentAttr = (ComponentAttribute)GetType().GetCustomAttribute(typeof(ComponentAttribute));
            if (componentAttr != null)
                componentId = componentAttr.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // An unknown property name makes GetProperty return null, and this line then throws.
            // Value-type properties get their zero default.
            var t = GetType().GetProperty(propName).PropertyType;
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        #endregion

        #region properties

        [JsonIgnore]
        public Object parent { get; set; }

        #endregion
    }
}
