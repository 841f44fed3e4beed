/*
 * Creates a task rule expression, either empty or filled from a JSON object, and stamps it with
 * the component id from its Component attribute. When JSON is given, each of the four string
 * properties takes its matching JSON field, or a type default when that field is null or absent.
 * Both construction paths set componentId by the same attribute lookup.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
    /// <summary>
    /// Component Controller for Standalone Task Rule
    /// </summary>
    [Component(80009)]
    public class ConfiguredTaskExpression : ConfiguredExpression
    {
        /// <summary>
        /// Parent
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfiguredTaskExpression()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfiguredTaskExpression(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // Keeps the parent in this class's own property, which JSON serialization skips.
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // Through dynamic access, a missing field reads as null, so the fallback applies;
                // for these string properties GetDefaultValue returns null.
                logicalOperator = json.logicalOperator != null ? json.logicalOperator : GetDefaultValue("logicalOperator");
                operatorIcon = json.operatorIcon != null ? json.operatorIcon : GetDefaultValue("operatorIcon");
                outcomeReference = json.outcomeReference != null ? json.outcomeReference : GetDefaultValue("outcomeReference");
                activityReference = json.activityReference != null ? json.activityReference : GetDefaultValue("activityReference");

                // Repeats the lookup in InitializeComponent, so with Component(80009) componentId
                // becomes 80009 on this path too.
                var attribute = Attribute.GetCustomAttribute(GetType(), typeof(ComponentAttribute)) as ComponentAttribute;
                if (attribute != null)
                {
                    componentId = attribute.ComponentId;
                }
            }
            else
            {
                // With no JSON, only componentId is set and the four string properties stay null.
                InitializeComponent();
            }
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// Initialize Component
        /// </summary>
        private void InitializeComponent()
        {
            var attribute = Attribute.GetCustomAttribute(GetType(), typeof(ComponentAttribute)) as ComponentAttribute;

            if (attribute != null)
            {
                componentId = attribute.ComponentId;
            }
        }

        #endregion

        #region GetDefaultValue

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of this type, or GetProperty returns null and
            // this line throws.
            var type = GetType().GetProperty(propName).PropertyType;

            // Value types get their zero value, such as 0 for an int; reference types, including
            // every string property here, get null.
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        #endregion

        #region Properties

        public string logicalOperator { get; set; }

        public string operatorIcon { get; set; }

        public string outcomeReference { get; set; }

        public string activityReference { get; set; }

        #endregion
    }
}
