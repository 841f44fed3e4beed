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
    /// Conditional IFThenElse Statement
    /// </summary>
    [Component(80110)]
    public class ConfiguredConditionalIfThenElseStatement : ConfiguredIfThenElseStatement
    {
        /// <summary>
        /// Gets or sets the parent for this ConfiguredConditionalIfThenElseStatement.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public new Object parent { get; set; }

        /// <summary>
        /// Creates a new instance of ConfiguredConditionalIfThenElseStatement.
        /// </summary>
        public ConfiguredConditionalIfThenElseStatement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of ConfiguredConditionalIfThenElseStatement with the specified parent and jsonObject.
        /// </summary>
        /// <param name="parent">The parent component.</param>
        /// <param name="jsonObject">The JSON representation of the expression.</param>
        public ConfiguredConditionalIfThenElseStatement(ComponentController controller,
                                                       Object parent,
                                                       JObject jsonObject) : base(controller,
                                                                                  parent,
                                                                                  jsonObject)
        {
            // Stored on this class's own parent, which hides the base member; code that goes
            // through a base-typed reference sees the base value.
            this.parent = parent;

            // Loading from JSON leaves the branch contents to the base constructor and only sets
            // the id here.
            if (jsonObject != null)
            {
                // Taken from the runtime type, so this gives 80110 for this class and a subclass's
                // own id if it declares one.
                ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();

                if (attr != null)
                {
                  this.componentId = attr.ComponentId;
                }
            }
            else
            {
                // Same setup as the parameterless constructor, used when there is no saved JSON.
                InitializeComponent();
            }
        }

        /// <summary>
        /// No collections are created here; this only sets componentId.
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
            // An unknown property name leaves GetProperty with null, and the next access throws.
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Value types get their zero value; reference types get null.
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
