/*
 * Models a configured smart field for an HTML element: a name, text, a list of attributes and a
 * list of nested child fields. An empty instance gets fresh empty collections, while the JSON
 * constructor reads each value dynamically and has the controller build both lists. In both cases
 * componentId is taken from the class's Component attribute.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10013)]
	public class HtmlElementField: ConfiguredSmartField
	{
        #region p:parent, JsonIgnore

        /// <summary>
        /// Json.NET skips this when serializing. Only the JSON constructor sets it, so after the
        /// parameterless constructor it stays null.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        #endregion
        #region Constructors
        public HtmlElementField()
            : base()
        {
            this.InitializeComponent();
        }

		public HtmlElementField (ComponentController controller, object parent, JObject jsonObject)
			: base (controller, parent, jsonObject)
		{
            this.parent = parent;
            // With no JSON, this falls back to the same empty setup as the parameterless
            // constructor.
            if (jsonObject != null)
            {
                // If the JSON has no name, GetDefaultValue("name") gives null, because string is a
                // reference type.
                this.name = (((dynamic)jsonObject).name != null ? ((dynamic)jsonObject).name : GetDefaultValue("name"));
                // The controller builds the list with this field as its owner, so each attribute
                // can reach back to this element.
                this.attributes = controller.CreateVariantList<HtmlElementAttribute>(this, ((dynamic)jsonObject).attributes);
                this.text = (((dynamic)jsonObject).text != null ? ((dynamic)jsonObject).text : GetDefaultValue("text"));
                this.children = controller.CreateVariantList<ConfiguredSmartField>(this, ((dynamic)jsonObject).children);
                // GetType() reads the attribute from the runtime type, so a subclass with its own
                // Component attribute supplies its own id.
                ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                    this.componentId = componentAttribute.ComponentId;
            }
            else
                this.InitializeComponent();
        }
        #endregion

        #region Methods
        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            this.attributes = new VariantListCollection<HtmlElementAttribute>();
            this.children = new VariantListCollection<ConfiguredSmartField>();
            ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
                this.componentId = componentAttribute.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // The property is looked up by name on the runtime type, so propName must match a
            // public property.
            Type type = this.GetType().GetProperty(propName).PropertyType;
            // A value type gets its zeroed default, for example 0 for an int. A reference type
            // such as string gets null.
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        #endregion
        #region p:name
        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        public string name { get; set; }
        #endregion
        #region p:attributes
        /// <summary>
        /// Gets or sets the Attributes.
        /// </summary>
        public VariantListCollection<HtmlElementAttribute> attributes { get; set; }
        #endregion
        #region p:text
        /// <summary>
        /// Gets or sets the Text.
        /// </summary>
        public string text { get; set; }
        #endregion
        #region p:children
        /// <summary>
        /// Gets or sets the Children.
        /// </summary>
        public VariantListCollection<ConfiguredSmartField> children { get; set; }
        #endregion
    }
}
