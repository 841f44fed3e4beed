using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Esc = SourceCode.WebDesigner.Framework.ObjectModel.Core;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    #region component SmartObjectFieldFilter <component>

    /// <summary>
    /// Component to deal with SmartObjectFieldFilter type
    /// </summary>
    [Component(10028)]
    public class SmartObjectFieldFilter : Esc.ConfiguredSmartFields.ConfiguredSmartField
    {
        [JsonIgnore]
        public object parent { get; set; }

        #region Constructors

        /// <summary>
        ///  Initiates a new instance of component
        /// </summary>
        public SmartObjectFieldFilter()
        {
            InitializeComponent();

        }



        /// <summary>
        /// Sets first level of ComponentsCollection and Relationships
        /// </summary>
        /// <param name="controller">Object that will allow access to Controller functionalities</param>
        /// <param name="parent">Parent of component</param>
        /// <param name="jsonObject">JSON object used as source</param>
        public SmartObjectFieldFilter(Esc.ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // The null check covers both an absent key and JSON null, since the dynamic access
                // yields null or a JValue of null type; a missing value falls back to the property
                // type's default, which for these string properties is null.
                this.filterType = json.filterType != null ? json.filterType : GetDefaultValue(nameof(filterType));
                this.leftProperty = json.leftProperty != null ? json.leftProperty : GetDefaultValue(nameof(leftProperty));
                this.logicalOperator = json.logicalOperator != null ? json.logicalOperator : GetDefaultValue(nameof(logicalOperator));
                // A positive result means the referenced expression is already known to the
                // controller, so the shared instance is reused rather than building a duplicate.
                int exprTotal = controller.GetComponentId(json.rightProperty, typeof(Esc.ConfiguredSmartFields.Expression));
                if (exprTotal > 0)
                {
                    this.rightProperty = controller.GetObject<Esc.ConfiguredSmartFields.Expression>(this, json.rightProperty, exprTotal);
                }
                else
                {
                    // When no id is found the expression is built from the raw JSON, with this
                    // filter as its parent.
                    this.rightProperty = new Esc.ConfiguredSmartFields.Expression(controller, this, json.rightProperty);
                }
            }
            else
            {
                // Without JSON the filter still gets an empty expression, so rightProperty is not
                // left null.
                InitializeComponent();

            }

            //only for inherited components
            var attb = (ComponentAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ComponentAttribute));
            // The attribute is read from the runtime type, so a subclass with its own Component
            // attribute reports its number instead of 10028.
            if (attb != null)
            {
                componentId = attb.ComponentId;
            }
        }

        #endregion Constructors

        #region Methods



        private void InitializeComponent()
        {
            this.rightProperty = new Esc.ConfiguredSmartFields.Expression();
            //only for inherited components
            var attb = (ComponentAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ComponentAttribute));
            if (attb != null)
            {
                componentId = attb.ComponentId;
            }
        }

        // Helper method to get the default value for a given property
        private object GetDefaultValue(string propName)
        {
            // The name must match a public property of the runtime type exactly, otherwise
            // GetProperty returns null and this line throws.
            var propType = GetType().GetProperty(propName).PropertyType;
            // Value types get their zero value, for example 0 for int; reference types such as
            // string get null.
            return propType.IsValueType ? Activator.CreateInstance(propType) : null;
        }

        #endregion Methods

        #region Properties
        /// <summary>
        /// Gets or sets filterType
        /// </summary>
        public string filterType { get; set; }
        /// <summary>
        /// Gets or sets leftProperty
        /// </summary>
        public string leftProperty { get; set; }
        /// <summary>
        /// Gets or sets logicalOperator
        /// </summary>
        public string logicalOperator { get; set; }
        /// <summary>
        /// Gets or sets rightProperty
        /// </summary>
        public Esc.ConfiguredSmartFields.Expression rightProperty { get; set; }
        #endregion Properties



    }
    #endregion
}
