/*
 * Builds a merge expression from a JSON object: it copies the pathTitle, pathReference and state
 * strings and keeps a reference to the owning parent. Every constructor sets componentId from the
 * class's Component attribute. The JSON constructor does this inline, while the other paths call
 * InitializeComponent. Json.NET does not serialize the parent.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
    [Component(80018)]
    public class ConfiguredMergeExpression : ConfiguredExpression
    {
        #region constructors

        public ConfiguredMergeExpression()
        {
            InitializeComponent();
        }

        public ConfiguredMergeExpression(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A key that is missing or JSON null casts to null and falls back to
                // GetDefaultValue, which returns null for these string properties, so absent keys
                // leave them null.
                pathTitle = ((string)jsonObject["pathTitle"] == null) ? (string)GetDefaultValue("pathTitle") : (string)jsonObject["pathTitle"];
                pathReference = ((string)jsonObject["pathReference"] == null) ? (string)GetDefaultValue("pathReference") : (string)jsonObject["pathReference"];
                state = ((string)jsonObject["state"] == null) ? (string)GetDefaultValue("state") : (string)jsonObject["state"];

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
            // The property is looked up by exact name. If no public property has that name,
            // GetProperty returns null and this line throws. Value types get their zero default:
            // an int property gives 0.
            var t = GetType().GetProperty(propName).PropertyType;
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        #endregion

        #region properties

        [JsonIgnore]
        public Object parent { get; set; }

        public string pathTitle { get; set; }        
        public string pathReference { get; set; }        
        public string state { get; set; }
        #endregion
    }
}
