/*
 * Builds a formula smart field whose content is a single Expression, from JSON or empty. The
 * parameterless constructor and the null-JSON path both go through InitializeComponent, which sets
 * value to a blank Expression. The JSON path either reuses an Expression the controller already
 * knows or builds a new one. Both paths copy componentId from the class's Component attribute.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10030)]
    public class FormulaField : ConfiguredSmartField
    {
        [JsonIgnore]
        public Object parent { get; set; }
        #region Constructors/Destructor
        public FormulaField()
        {
            // This constructor is used for deserialization of component
            InitializeComponent();
        }
        public FormulaField(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // This constructor is used to create the first instance of a component
            this.parent = parent;

            if (jsonObject != null)
            {
                // A positive id means the controller already holds this Expression, so the
                // existing object is fetched and shared rather than duplicated; otherwise a new
                // Expression is built from the JSON value.
                int valueId = (int)controller.GetComponentId(((dynamic)jsonObject).value, typeof(Expression));
                value = valueId > 0
                    ? (Expression)controller.GetObject<Expression>(this, ((dynamic)jsonObject).value, valueId)
                    : new Expression(controller, this, ((dynamic)jsonObject).value);
                // componentId comes from the class attribute (10030 here), not from the JSON.
                ComponentAttribute defAttrib = GetType().GetCustomAttribute<ComponentAttribute>();
                if (defAttrib != null)
                    componentId = defAttrib.ComponentId;
            }
            else
            {
                // This else is used to create a component with default values
                InitializeComponent();
            }
        }
        #endregion
        /// <summary>
        /// Gives value a blank Expression so a field created without JSON never has a null value.
        /// </summary>
        private void InitializeComponent()
        {
            value = new Expression();
            ComponentAttribute defAttrib = GetType().GetCustomAttribute<ComponentAttribute>();
            if (defAttrib != null)
                componentId = defAttrib.ComponentId;
        }
        /// <summary>
        /// For a value-typed property this returns its zero default; for a reference type such as
        /// Expression it returns null. A name that matches no public property makes GetProperty
        /// return null, and reading PropertyType then throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type t = GetType().GetProperty(propName).PropertyType;

            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }

        public Expression value { get; set; }
    }
}
