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
    /// Configured Logical AND OR statement
    /// </summary>
    [Component(80004)]
    public class ConfiguredComplexLogicalGroupExpression : ConfiguredExpression
    {
        /// <summary>
        /// Gets or sets the parent for this ConfiguredComplexLogicalGroupExpression.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public new Object parent { get; set; }

        /// <summary>
        /// Creates a new instance of ConfiguredComplexLogicalGroupExpression.
        /// </summary>
        public ConfiguredComplexLogicalGroupExpression()
        {
            // Gives an empty expression list and sets componentId from the class's Component
            // attribute, the same state as loading with a null jsonObject.
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of ConfiguredComplexLogicalGroupExpression with the specified parent and jsonObject.
        /// </summary>
        /// <param name="parent">The parent component.</param>
        /// <param name="jsonObject">The JSON representation of the expression.</param>
        public ConfiguredComplexLogicalGroupExpression(ComponentController controller,
                                                       Object parent,
                                                       JObject jsonObject) : base(controller,
                                                                                  parent,
                                                                                  jsonObject)
        {
            // The hiding parent property is JsonIgnore'd, so the parent is never written back out
            // with the group.
            this.parent = parent;

            // A null jsonObject means a new, empty group rather than one loaded from saved JSON.
            if (jsonObject != null)
            {
                //un-serialising
                expressions = controller.CreateVariantList<ConfiguredExpression>(this,
                                                                                 ((dynamic)jsonObject).expressions);

                // The id comes from the runtime type, so a subclass with its own Component
                // attribute gets its own id and one without it keeps the 80004 inherited from this
                // class.
                ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();

                // Without the attribute, componentId keeps whatever value it had before this step.
                if (attr != null)
                {
                  this.componentId = attr.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// The list starts empty, never null, so callers can add conditions straight away.
        /// </summary>
        private void InitializeComponent()
        {
            expressions = new VariantListCollection<ConfiguredExpression>();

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
            // GetProperty returns null for an unknown or non-public name, and reading PropertyType
            // on it then throws.
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // A value type yields its zero value, for example 0 for int or false for bool;
                // other types yield null.
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Expression
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "expressions")]
                [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<ConfiguredExpression> expressions { get; set; }
    }
}
