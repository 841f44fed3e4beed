/*
 * Holds one filter comparison: a property name and type, an operator with its icon, and a
 * right-hand Expression, built either empty or from a JObject. The JSON constructor reads each
 * string field, falling back to GetDefaultValue when a key is absent. It then asks the
 * ComponentController which Expression subtype the rightExpression token maps to. Both
 * construction paths end by copying the id from the class's Component attribute into componentId.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    /// <summary>
    /// Filter Expression. It contains property's name, operator and expression value to do "compare".
    /// </summary>
    [Component(80017)]
    public class ConfiguredFilterExpression : ConfiguredExpression
    {

        /// <summary>
        /// The parent.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly",
            MessageId = "parent")]
        public object parent { get; set; }


        #region IConfiguredFilterExpression Members
        /// <summary>
        /// DEFAULT CONSTRUCTOR FOR JSON. DO NOT REMOVE.
        /// </summary>
        public ConfiguredFilterExpression() : base()
        {
            // Parameterless path used by JSON deserialization; it only sets an empty right
            // expression and the component id.
            InitializeComponent();
        }

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public ConfiguredFilterExpression(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {

            // Kept on this class's own property, which is JsonIgnore so the parent link is not
            // written back out when serializing.
            this.parent = parent;

            if (jsonObject != null)
            {
                // All four fields are strings, so a missing key gets null from GetDefaultValue and
                // the property stays null.
                property = jsonObject["property"] != null ? (string)jsonObject["property"] : (string)GetDefaultValue("property");
                propertyType = jsonObject["propertyType"] != null ? (string)jsonObject["propertyType"] : (string)GetDefaultValue("propertyType");
                configuredOperator = jsonObject["configuredOperator"] != null ? (string)jsonObject["configuredOperator"] : (string)GetDefaultValue("configuredOperator");
                operatorIcon = jsonObject["operatorIcon"] != null ? (string)jsonObject["operatorIcon"] : (string)GetDefaultValue("operatorIcon");
                // The controller maps the rightExpression token to a component id registered
                // against Expression.
                var rightExpType = (int)controller.GetComponentId((dynamic)jsonObject["rightExpression"], typeof(Expression));
                // A positive id selects a registered Expression subtype; zero or less falls back
                // to a plain Expression.
                if (rightExpType > 0)
                {
                    // The controller creates the typed expression with this filter as its parent.
                    rightExpression = controller.GetObject<Expression>(this, (dynamic)jsonObject["rightExpression"], rightExpType);
                }
                else
                {
                    rightExpression = new Expression(controller, this, (dynamic)jsonObject["rightExpression"]);
                }

                // The JSON path does not call InitializeComponent, so the id is set here too; with
                // Component(80017) on this class, componentId becomes 80017.
                ComponentAttribute ca = GetType().GetCustomAttribute<ComponentAttribute>();
                if (ca != null) { componentId = ca.ComponentId; }
            }
            else
            {
                // A null jsonObject leaves the object as the parameterless constructor would, with
                // an empty right expression.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.rightExpression = new Expression();

            ComponentAttribute ca = GetType().GetCustomAttribute<ComponentAttribute>();
            if (ca != null) { componentId = ca.ComponentId; }
        }

        /// <summary>
        /// Value types get their zeroed default, for example 0 for int; reference types such as
        /// string get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // A name that matches no public property makes GetProperty return null, so this line
            // would throw.
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// property's name
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly",
            MessageId = "property")]
        public string property
        {
            get;
            set;
        }

        /// <summary>
        /// property type
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly",
            MessageId = "property")]
        public string propertyType
        {
            get;
            set;
        }

        /// <summary>
        /// Operator text taken as given from the configuredOperator key; this class does not check
        /// it against any list.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly",
            MessageId = "configured")]
        public string configuredOperator
        {
            get;
            set;
        }

        /// <summary>
        /// operator icon 
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly",
            MessageId = "operator")]
        public string operatorIcon
        {
            get;
            set;
        }

        /// <summary>
        /// expression
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly",
            MessageId = "right")]
        public Expression rightExpression
        {
            // Set to a new empty Expression by InitializeComponent, otherwise to whatever the JSON
            // constructor builds.
            get;
            set;
        }

        #endregion

    }
}
