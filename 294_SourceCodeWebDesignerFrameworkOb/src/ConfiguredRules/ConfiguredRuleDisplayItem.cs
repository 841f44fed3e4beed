using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
    /// <summary>
    /// Defines the class for the ConfiguredRuleDisplayItem.
    /// </summary>
    [Component(80106)]
    public class ConfiguredRuleDisplayItem: ValidatedComponent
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
        /// Initializes a new instance of the <see cref="ConfiguredRuleDisplayItem"/> class.
        /// </summary>
        public ConfiguredRuleDisplayItem()
        {
            // Stamps componentId from the Component attribute on the runtime type, so a subclass
            // carrying its own attribute gets its own number rather than this class's.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfiguredRuleDisplayItem" /> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="jsonObject">The json object.</param>
        public ConfiguredRuleDisplayItem(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // Kept on this object as well as passed to the base; it is marked JsonIgnore so the
            // back-reference is never written into the saved JSON.
            this.parent = parent;
            if (jsonObject != null)
            {
                // A missing title, icon or key falls back to the property type's default; all
                // three are strings, so each becomes null rather than an empty string.
                this.title = jsonObject["title"] != null ? (string)jsonObject["title"]: (string)this.GetDefaultValue("title");
                this.icon = jsonObject["icon"] != null ? (string)jsonObject["icon"]: (string)this.GetDefaultValue("icon");
				this.key = jsonObject["key"] != null ? (string)jsonObject["key"]: (string)this.GetDefaultValue("key");
                
                // Same lookup as InitializeComponent; if the type has no Component attribute,
                // componentId is left as the base constructor set it.
                Attribute attribute = this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (attribute != null)
                {
                    componentId = (attribute as ComponentAttribute).ComponentId;
                }
                
            }
            else
            {
                // With no JSON there is nothing to read, so only the component number is stamped
                // and title, icon and key stay null.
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
            // GetProperty throws if propName names no public property on the runtime type, so
            // callers must pass an exact, case-matching property name.
            Type type = GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                // Value types get their zeroed default, for example 0 for int or false for bool;
                // reference types get null.
                return System.Activator.CreateInstance(type);
            }

            return null;
        }

        #region Definition Properties
        
		/// <summary>
		/// Gets or sets the value of the title.
		/// </summary>
		/// <value>The title.</value>
        public string title
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the value of the icon.
		/// </summary>
		/// <value>The icon.</value>
        public string icon
		{
			get;
			set;
		}
        /// <summary>
        /// Gets or sets the value of the key.
        /// </summary>
        /// <value>The key.</value>
        public string key
        {
            get;
            set;
        }
        #endregion
        
    }
}
