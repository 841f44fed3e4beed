/*
 * Models a rule end point that holds a list of configured statements and a smart-field expression
 * value, built either empty or from a JSON object. The JSON constructor fills both from the JSON
 * through the controller, while the parameterless constructor and a null JSON object both fall
 * back to InitializeComponent for empty defaults. Each path sets componentId from the Component
 * attribute.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    [Component(80003)]
    public class ConfiguredEndPoint : ConfiguredExpression
    {
        /// <summary>
        /// JsonIgnore keeps this back-reference out of Newtonsoft serialization.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }

        public ConfiguredEndPoint()
        {
            InitializeComponent();
        }

        public ConfiguredEndPoint(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                statements = controller.CreateVariantList<ConfiguredStatement>(this, ((dynamic)jsonObject).statements);

                // A positive id means the controller recognizes the value as an Expression
                // component, so it resolves that object; otherwise a new Expression is built from
                // the raw JSON.
                int smartFieldId = controller.GetComponentId(((dynamic)jsonObject).value, typeof(ConfiguredSmartFields.Expression));
                if (smartFieldId > 0)
                {
                    value = controller.GetObject<ConfiguredSmartFields.Expression>(this, ((dynamic)jsonObject).value, smartFieldId);
                }
                else
                {
                    value = new ConfiguredSmartFields.Expression(controller, this, ((dynamic)jsonObject).value);
                }

                // The attribute is read from the runtime type, so a subclass with its own
                // Component attribute gets its own id rather than 80003.
                var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            statements = new VariantListCollection<ConfiguredStatement>();
            value = new ConfiguredSmartFields.Expression();

            var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                componentId = componentAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Value-type properties yield a new default instance, such as 0 for an int; reference
        /// types yield null. propName must name a public property of the runtime type.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var t = GetType().GetProperty(propName).PropertyType;

            if (t.IsValueType)
                return Activator.CreateInstance(t);

            return null;
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "statements")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<ConfiguredStatement> statements { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "value")]
        public Core.ConfiguredSmartFields.Expression value { get; set; }
    }
}
