/*
 * Builds a simple rule expression from a left and a right endpoint joined by a logical operator
 * and an icon. It starts either empty or from a JSON object. The JSON constructor hands the data
 * to the base class, then resolves each side through the controller. A positive component id
 * fetches the endpoint with GetObject; otherwise a new endpoint is built from that JSON fragment,
 * with this expression as its parent. Both construction paths finish by copying the id from the
 * class's Component attribute into componentId.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Component(80000)]
    public class ConfiguredSimpleExpression : ConfiguredExpression
    {
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public Object parent { get; set; }

        public ConfiguredSimpleExpression()
        {
            this.InitializeComponent();
        }

        public ConfiguredSimpleExpression(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // The parent is stored in its own property, which JsonIgnore keeps out of Newtonsoft
            // serialization.
            this.parent = parent;
            if (jsonObject != null) 
            {
                // Dynamic access reads JSON properties by name at runtime, so a misspelled key is
                // not caught at compile time.
                dynamic json = jsonObject;
                int leftEndPointResult = controller.GetComponentId(json.leftExpression, typeof(ConfiguredEndPoint));
                if (leftEndPointResult > 0)
                {
                    this.leftExpression = (ConfiguredEndPoint)controller.GetObject<ConfiguredEndPoint>(this, json.leftExpression, leftEndPointResult);
                }
                else
                {
                    this.leftExpression = new ConfiguredEndPoint(controller, this, json.leftExpression);
                }
                // A missing operator or icon falls back to GetDefaultValue; since both properties
                // are strings, that yields null.
                this.logicalOperator = (string)(json.logicalOperator != null ? json.logicalOperator : GetDefaultValue("logicalOperator"));
                this.operatorIcon = (string)(json.operatorIcon != null ? json.operatorIcon : GetDefaultValue("operatorIcon"));
                int rightEndPointResult = controller.GetComponentId(json.rightExpression, typeof(ConfiguredEndPoint));
                if (rightEndPointResult > 0)
                {
                    this.rightExpression = (ConfiguredEndPoint)controller.GetObject<ConfiguredEndPoint>(this, json.rightExpression, rightEndPointResult);
                }
                else
                {
                    this.rightExpression = new ConfiguredEndPoint(controller, this, json.rightExpression);
                }

                ComponentAttribute attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null) {
                    this.componentId = attribute.ComponentId;
                }
            }
            else 
            {
                // A null JSON object gives the same empty state as the parameterless constructor:
                // two blank endpoints plus the attribute's id.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.leftExpression = new ConfiguredEndPoint();
            this.rightExpression = new ConfiguredEndPoint();
            ComponentAttribute attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null) {
                this.componentId = attribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // Reflection looks up the named property's type. A value type gets a new zero
            // instance, for example 0 for an int, and any other type gets null.
            Type type = GetType().GetProperty(propName).PropertyType;
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "left")]
        public ConfiguredEndPoint leftExpression { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "logical")]
        public string logicalOperator { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "operator")]
        public string operatorIcon { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "right")]
        public ConfiguredEndPoint rightExpression { get; set; }
    }
}
