using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
    /// <summary>
    /// Defines the class for the ConfiguredStartRule.
    /// </summary>
    [Component(80107)]
    public class ConfiguredStartRule: ConfiguredRule
    {

        #region Properties

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>The parent.</value>
        [JsonIgnore]
        public object parent { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfiguredStartRule"/> class.
        /// </summary>
        public ConfiguredStartRule()
        {
            // Uses the runtime type's Component attribute, giving 80107 for this class unless a
            // subclass declares its own number.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfiguredStartRule" /> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="jsonObject">The json object.</param>
        public ConfiguredStartRule(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // JsonIgnore keeps this back-reference out of serialized rule JSON.
            this.parent = parent;
            if (jsonObject != null)
            {

                // Base ConfiguredRule reads the rule's fields; only the component number is added
                // here.
                Attribute attribute = this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (attribute != null)
                {
                    componentId = (attribute as ComponentAttribute).ComponentId;
                }

            }
            else
            {
                // Without JSON, only the component number is set, matching the JSON path's
                // componentId.
                this.InitializeComponent();
            }
        }
        #endregion

        private void InitializeComponent()
        {
            Attribute attribute = this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
            if (attribute != null)
            {
                componentId = (attribute as ComponentAttribute).ComponentId;
            }
        }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <param name="propName">Name of the property.</param>
        /// <returns>System.Object.</returns>
        private object GetDefaultValue(string propName)
        {
            // Throws when propName matches no public property on the runtime type; nothing in this
            // class calls it.
            Type type = GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                // Value types yield their zeroed default, reference types yield null.
                return System.Activator.CreateInstance(type);
            }

            return null;
        }
    }
}
