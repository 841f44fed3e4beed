/*
 * Builds a group-operator rule expression from a JSON object by copying its operator and
 * filter-control flag, then tags the instance with the component id from its Component attribute.
 * Without JSON, only the id is set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    [Component(80005)]
    public class ConfiguredGroupOperator : ConfiguredExpression
    {
        /// <summary>
        /// JsonIgnore keeps the back-reference to the owning object out of serialized output.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }

        public ConfiguredGroupOperator() : base()
        {
            InitializeComponent();
        }

        public ConfiguredGroupOperator(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // A missing key falls back to the property type's default, so an absent
                // configureForFilterControl becomes false.
                expressionOperator = json.expressionOperator != null ? json.expressionOperator : GetDefaultValue(nameof(expressionOperator));
                configureForFilterControl = json.configureForFilterControl != null ? json.configureForFilterControl : GetDefaultValue(nameof(configureForFilterControl));
                ComponentAttribute info = GetType().GetCustomAttribute<ComponentAttribute>();
                if (info != null)
                {
                    this.componentId = info.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// The attribute is read from the runtime type, so a subclass carrying its own Component
        /// attribute gets that id. If there is no attribute, componentId is left unchanged.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentAttribute info = GetType().GetCustomAttribute<ComponentAttribute>();
            if (info != null)
            {
                this.componentId = info.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            Type type = GetType().GetProperty(propName).PropertyType;
            // Value types get a zero-initialised instance, such as false for bool. Reference types
            // get null.
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "expression")]
        public ComplexOperator expressionOperator { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "configure")]
        public bool configureForFilterControl { get; set; }
    }
}
