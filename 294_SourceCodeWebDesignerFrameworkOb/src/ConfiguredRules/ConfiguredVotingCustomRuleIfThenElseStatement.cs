/*
 * Models an if/then/else statement for a custom voting rule, with a list of condition expressions
 * and separate lists of then and else statements. An instance is built either empty or from a JSON
 * object through the controller, which turns each JSON array into a typed variant list. Either
 * way, the componentId is then copied from the Component attribute on the runtime type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using Newtonsoft.Json.Converters;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.workflow.ConfiguredRules
{
    /// <summary>
    /// Both construction paths read this id back through reflection and store it in componentId.
    /// </summary>
    [Component(80014)]
    public class ConfiguredVotingCustomRuleIfThenElseStatement : ConfiguredStatement
    {
        /// <summary>
        /// Left out of JSON output; it is set only by the constructor that receives a controller.
        /// </summary>
        [JsonIgnore]
        public Object parent { get; set; }

        public ConfiguredVotingCustomRuleIfThenElseStatement() : base()
        {
            InitializeComponent();
        }

        public ConfiguredVotingCustomRuleIfThenElseStatement(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // A null JSON object falls back to empty lists, as the parameterless constructor does.
            if (jsonObject != null)
            {
                // The JSON keys are matched as written: IfExpressions is capitalised, while
                // thenStatements and elseStatements are not.
                this.IfExpressions = controller.CreateVariantList<ConfiguredExpression>(this, ((dynamic)jsonObject).IfExpressions);
                this.thenStatements = controller.CreateVariantList<ConfiguredStatement>(this, ((dynamic)jsonObject).thenStatements);
                this.elseStatements = controller.CreateVariantList<ConfiguredStatement>(this, ((dynamic)jsonObject).elseStatements);

                var attr = this.GetType().GetCustomAttribute<ComponentAttribute>();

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

        private void InitializeComponent()
        {
            IfExpressions = new VariantListCollection<ConfiguredExpression>();
            thenStatements = new VariantListCollection<ConfiguredStatement>();
            elseStatements = new VariantListCollection<ConfiguredStatement>();

            var attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
            {
                this.componentId = attr.ComponentId;
            }

        }

        /// <summary>
        /// Gives a value type's default through Activator, for example 0 for an int or false for a
        /// bool, and null for any reference type.
        /// </summary>
        private object GetDefaultValue(string propName)
        {

            var prop = this.GetType().GetProperty(propName);
            var t = prop.PropertyType;

            if (t.IsValueType)
                return Activator.CreateInstance(t);

            return null;
        }




        public VariantListCollection<ConfiguredExpression> IfExpressions { get; set; }

        public VariantListCollection<ConfiguredStatement> thenStatements { get; set; }

        public VariantListCollection<ConfiguredStatement> elseStatements { get; set; }
    }
}
