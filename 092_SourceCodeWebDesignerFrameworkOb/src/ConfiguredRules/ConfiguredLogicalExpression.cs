/*
 * Builds a two-sided logical expression from JSON: a left endpoint, an operator with its icon, and
 * a right endpoint. The controller-aware constructor resolves each endpoint through the controller
 * when the JSON carries a positive component id, and otherwise builds a new endpoint with this
 * expression as its parent. A missing operator or icon falls back to its property type's default.
 * Both construction paths take the component id from the class's Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    [Component(80001)]
    public class ConfiguredLogicalExpression : ConfiguredExpression
    {
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "left")]
        public ConfiguredEndPoint leftExpression { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "configured")]
        public LogicalOperator configuredOperator { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "operator")]
        public string operatorIcon { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "right")]
        public ConfiguredEndPoint rightExpression { get; set; }

        /// <summary>
        /// Newtonsoft.Json skips this property, so the reference to the owning object is never
        /// written out with the expression.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }

        public ConfiguredLogicalExpression()
        {
            InitializeComponent();
        }

        public ConfiguredLogicalExpression(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // A positive id lets the controller supply the endpoint through GetObject. Zero or
                // below builds a fresh endpoint from the raw JSON.
                int leftExpressionId = controller.GetComponentId(json.leftExpression, typeof(ConfiguredEndPoint));

                if (leftExpressionId > 0)
                    leftExpression = controller.GetObject<ConfiguredEndPoint>(this, json.leftExpression, leftExpressionId);
                else
                    leftExpression = new ConfiguredEndPoint(controller, this, json.leftExpression);

                // If the JSON omits the operator, GetDefaultValue returns a default
                // LogicalOperator instance when that type is a value type, and null otherwise. For
                // operatorIcon, a string, it returns null.
                configuredOperator = json.configuredOperator != null
                    ? json.configuredOperator
                    : GetDefaultValue("configuredOperator");

                operatorIcon = json.operatorIcon != null
                    ? json.operatorIcon
                    : GetDefaultValue("operatorIcon");

                int rightExpressionId = controller.GetComponentId(json.rightExpression, typeof(ConfiguredEndPoint));

                if (rightExpressionId > 0)
                    rightExpression = controller.GetObject<ConfiguredEndPoint>(this, json.rightExpression, rightExpressionId);
                else
                    rightExpression = new ConfiguredEndPoint(controller, this, json.rightExpression);

                // The attribute is read from the runtime type, so a subclass with its own
                // Component attribute reports its own id rather than 80001.
                var attr = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                    componentId = attr.ComponentId;
            }
            else
                InitializeComponent();
        }

        private void InitializeComponent()
        {
            leftExpression = new ConfiguredEndPoint();
            rightExpression = new ConfiguredEndPoint();

            var attr = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
                componentId = attr.ComponentId;
        }

        /// <summary>
        /// Value-type properties get a new default instance and reference types get null. propName
        /// must match a public property name exactly.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var propType = GetType().GetProperty(propName).PropertyType;
            return propType.IsValueType ? Activator.CreateInstance(propType) : null;
        }
    }
}
