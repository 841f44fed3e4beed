/*
 * Builds a form parameter from two expressions, a name and a value, either empty or read from a
 * JSON object. With JSON, each expression is first looked up through the controller and reused if
 * the controller already has it; otherwise a new Expression is built from its JSON node. In both
 * constructor paths, componentId is taken from the class's Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using System;
using System.ComponentModel;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    [Component(30018)]
    public class FormParameter : ValidatedComponent
    {
        /// <summary>
        /// Excluded from JSON output; holds the parent passed to the JSON constructor and stays
        /// null after the parameterless one.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public FormParameter()
        {
            InitializeComponent();
        }

        public FormParameter(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // A positive id means the controller already tracks this expression, so GetObject
                // returns it; zero or less means a fresh Expression is parsed from the node.
                int id = controller.GetComponentId(json.name, typeof(Expression));
                if (id > 0)
                {
                    this.name = controller.GetObject<Expression>(this, json.name, id);
                }
                else
                {
                    this.name = new Expression(controller, this, json.name);
                }

                // Same lookup-or-create step as for name, applied to the value node.
                id = controller.GetComponentId(json.value, typeof(Expression));
                if (id > 0)
                {
                    this.value = controller.GetObject<Expression>(this, json.value, id);
                }
                else
                {
                    this.value = new Expression(controller, this, json.value);
                }

                // Reads the id from the attribute on this class (30018); if the attribute is
                // absent, componentId is left unchanged.
                ComponentAttribute componentAttr = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttr != null)
                {
                    this.componentId = componentAttr.ComponentId;
                }
            }
            else
            {
                // A null jsonObject still yields a usable parameter with empty name and value
                // expressions.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.name = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression();

            this.value = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression();

            ComponentAttribute componentAttr = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttr != null)
            {
                this.componentId = componentAttr.ComponentId;
            }
        }

        /// <summary>
        /// Value-type properties get a new default instance, for example 0 for an int, and
        /// reference types such as Expression get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type propType = GetType().GetProperty(propName).PropertyType;

            if (propType.IsValueType)
            {
                return Activator.CreateInstance(propType);
            }
            else
            {
                return null;
            }
        }

        public Expression name { get; set; }

        public Expression value { get; set; }
    }
}
