/*
 * Models one voting-response rule expression, with a special operator, a left operand type, a
 * logical operator and a left operand expression. It is built either empty or from a JSON object
 * through a ComponentController. The JSON path reads each string property and falls back to a type
 * default when the key is missing. The left operand is either reused from the controller or built
 * fresh. Both paths set componentId from the Component attribute.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
    [Component(80015)]
    public class ConfiguredVotingResponseExpression : ConfiguredExpression
    {
        /// <summary>
        /// Kept only in memory for navigation back to the owner; left out of JSON so serialization
        /// does not walk back up the tree.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        public ConfiguredVotingResponseExpression() {
            InitializeComponent();
        }

        public ConfiguredVotingResponseExpression(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // For these string properties GetDefaultValue returns null, so a missing key such
                // as "logicalOperator" leaves the property null.
                spetialOperator = (jsonObject.GetValue("spetialOperator") != null) ? (string)jsonObject.GetValue("spetialOperator") : (string)GetDefaultValue("spetialOperator");
                leftOperandType = (jsonObject.GetValue("leftOperandType") != null) ? (string)jsonObject.GetValue("leftOperandType") : (string)GetDefaultValue("leftOperandType");
                logicalOperator = (jsonObject.GetValue("logicalOperator") != null) ? (string)jsonObject.GetValue("logicalOperator") : (string)GetDefaultValue("logicalOperator");
                int index = controller.GetComponentId((dynamic)jsonObject.GetValue("leftOperandValue"), typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression));
                // A positive id means the controller already tracks this expression and returns
                // it; zero or negative builds a new Expression whose parent is this rule.
                if(index > 0)
                    leftOperandValue = (SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression)controller.GetObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(this, (dynamic)jsonObject.GetValue("leftOperandValue"), index);
                else
                    leftOperandValue = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression(controller, this, (dynamic)jsonObject.GetValue("leftOperandValue"));
                ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    componentId = componentAttribute.ComponentId;
                }
            } else
            {
                // A null JSON object gives the same state as the parameterless constructor.
                InitializeComponent();
            }

        }

        private void InitializeComponent() {
            leftOperandValue = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression();
            ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                componentId = componentAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of the runtime type, or GetProperty yields null
            // and this line throws.
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }

        public string spetialOperator { get; set; }

        public string leftOperandType { get; set; }

        public string logicalOperator { get; set; }

        public SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression leftOperandValue { get; set; }
    }
}
