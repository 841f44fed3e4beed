/*
 * Represents a filter made of a list of ConfiguredExpression components. With JSON, the controller
 * builds that list from the "expressions" token, with this filter as parent; without JSON, the
 * list starts empty. Both paths then copy componentId from the Component attribute on the runtime
 * type.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using Newtonsoft.Json;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    [Component(80016)]
    public class ConfiguredFilter : ValidatedComponent
    {
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }

        public ConfiguredFilter()
        {
            InitializeComponent();
        }

        public ConfiguredFilter(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {   
                dynamic json = jsonObject;
                // The controller's result is cast to VariantListCollection<ConfiguredExpression>,
                // so a different collection type would throw here.
                this.expressions = (VariantListCollection<ConfiguredExpression>)controller.CreateVariantList<ConfiguredExpression>(this, json.expressions);
                // GetType() returns the runtime type, so a subclass's own Component attribute is
                // the one read; componentId stays unchanged if there is none.
                ComponentAttribute compAttr = GetType().GetCustomAttribute<ComponentAttribute>();
                if (compAttr != null)
                    componentId = compAttr.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// Creates an empty collection so that expressions is not null on the parameterless or
        /// null-JSON path.
        /// </summary>
        private void InitializeComponent() { 
            expressions = new VariantListCollection<ConfiguredExpression>();
            ComponentAttribute compAttr = GetType().GetCustomAttribute<ComponentAttribute>();
            if (compAttr != null)
                componentId = compAttr.ComponentId;
         }


        /// <summary>
        /// Returns the default of the named property's type: a new instance for value types, null
        /// otherwise.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            else
                return null;
        }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "expressions")]
        public VariantListCollection<ConfiguredExpression> expressions {get; set;}
        }
}
