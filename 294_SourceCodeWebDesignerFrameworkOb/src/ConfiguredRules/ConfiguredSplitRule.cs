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
    /// Defines the class for the ConfiguredSplitRule.
    /// </summary>
    [Component(80103)]
    public class ConfiguredSplitRule: ConfiguredRule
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
        /// Initializes a new instance of the <see cref="ConfiguredSplitRule"/> class.
        /// </summary>
        public ConfiguredSplitRule()
        {
            // GetType returns the runtime type, so the number comes from the most derived class's
            // Component attribute, here 80103 unless a subclass declares another.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfiguredSplitRule" /> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="jsonObject">The json object.</param>
        public ConfiguredSplitRule(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // Stored alongside the base call; JsonIgnore keeps this parent reference out of
            // serialized output and avoids writing the parent back into its own JSON.
            this.parent = parent;
            if (jsonObject != null)
            {
                
                // Rule fields are read by the ConfiguredRule base constructor; this class only
                // adds its registered component number on top.
                Attribute attribute = this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (attribute != null)
                {
                    componentId = (attribute as ComponentAttribute).ComponentId;
                }
                
            }
            else
            {
                // A null jsonObject still gets the component number, so both construction paths
                // leave the same componentId.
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
            // Throws if no public property of that name exists on the runtime type; nothing in
            // this class calls it.
            Type type = GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                // Returns a zeroed instance for value types, for example 0 for an int property;
                // null for anything else.
                return System.Activator.CreateInstance(type);
            }

            return null;
        }
    }
}
