using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    /// <summary>
    /// Conditional Rule
    /// </summary>
    [Component(80109)]
    public class ConfiguredConditionalRule : ConfiguredRule
    {
        /// <summary>
        /// Gets or sets the parent for this ConfiguredConditionalRule.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public new Object parent { get; set; }

        /// <summary>
        /// Creates a new instance of ConfiguredConditionalRule.
        /// </summary>
        public ConfiguredConditionalRule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of ConfiguredConditionalRule with the specified parent and jsonObject.
        /// </summary>
        /// <param name="parent">The parent component.</param>
        /// <param name="jsonObject">The JSON representation of the expression.</param>
        public ConfiguredConditionalRule(ComponentController controller,
                                                       Object parent,
                                                       JObject jsonObject) : base(controller,
                                                                                  parent,
                                                                                  jsonObject)
        {
            // The hiding parent is JsonIgnore'd, so it is neither saved nor read from JSON.
            this.parent = parent;

            if (jsonObject != null)
            {
                // The id comes from the runtime type: 80109 here, or a subclass's own marker when
                // it has one.
                ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();

                if (attr != null)
                {
                  // Whatever componentId value the base constructor produced is overwritten by the
                  // attribute's value.
                  this.componentId = attr.ComponentId;
                }
            }
            else
            {
                // A null jsonObject creates a new, empty rule.
                InitializeComponent();
            }
        }

        /// <summary>
        /// Only the component id is set; the rule's contents come from the base class.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();

            if (attr != null)
            {
              this.componentId = attr.ComponentId;
            }
        }

        /// <summary>
        /// Return the default value for givien property
        /// </summary>
        /// <param name="propName">The name of property</param>
        /// <returns></returns>
        private Object GetDefaultValue(string propName)
        {
            // A missing property name makes this throw because GetProperty returns null.
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
