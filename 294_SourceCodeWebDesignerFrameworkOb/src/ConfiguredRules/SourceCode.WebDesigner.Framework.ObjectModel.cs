/*
 * Defines two configured if-then-else rule statements that are built either empty or from a JSON
 * object through a ComponentController. Each keeps the parent it was given and takes its
 * componentId from the Component attribute on its runtime type, in both construction paths. The
 * destination statement fills its condition, then-branch and else-branch lists itself. The merge
 * rule statement passes the JSON to its ConfiguredIfThenElseStatement base and only adds the
 * parent and id.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.workflow.ConfiguredRules
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using System;
    using System.Reflection;

    [Component(80012)]
    public class ConfiguredDestinationIfThenElseStatement : ConfiguredStatement
    {
        /// <summary>
        /// JsonIgnore leaves this parent reference out of JSON written by Newtonsoft.Json.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public ConfiguredDestinationIfThenElseStatement()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A null jsonObject falls back to the same empty lists the parameterless constructor
        /// builds, so the three list properties are set on both paths.
        /// </summary>
        public ConfiguredDestinationIfThenElseStatement(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Dynamic member access on a JObject looks keys up by exact name, so the JSON must
                // spell IfExpressions, thenStatements and elseStatements as shown here.
                this.IfExpressions = controller.CreateVariantList<ConfiguredExpression>(this, ((dynamic)jsonObject).IfExpressions);
                this.thenStatements = controller.CreateVariantList<ConfiguredStatement>(this, ((dynamic)jsonObject).thenStatements);
                this.elseStatements = controller.CreateVariantList<ConfiguredStatement>(this, ((dynamic)jsonObject).elseStatements);

                // GetType() gives the runtime type, so the id comes from that class's attribute;
                // for this class it is 80012.
                var customAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();

                if (customAttribute != null)
                {
                    this.componentId = customAttribute.ComponentId;
                }
            }
            else
            {
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.IfExpressions = new VariantListCollection<ConfiguredExpression>();
            this.thenStatements = new VariantListCollection<ConfiguredStatement>();
            this.elseStatements = new VariantListCollection<ConfiguredStatement>();

            var customAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();

            if (customAttribute != null)
            {
                this.componentId = customAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Returns a fresh default for a value-type property (an int property gives 0) and null for
        /// reference types; a name that matches no public property makes GetProperty return null,
        /// and reading PropertyType then throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = this.GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }

        public VariantListCollection<ConfiguredExpression> IfExpressions
        {
            get;
            set;
        }

        public VariantListCollection<ConfiguredStatement> thenStatements
        {
            get;
            set;
        }

        public VariantListCollection<ConfiguredStatement> elseStatements
        {
            get;
            set;
        }
    }
}

namespace SourceCode.WebDesigner.Framework.ObjectModel.workflow.ConfiguredRules
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using System;
    using System.Reflection;

    [Component(80020)]
    public class ConfiguredMergeRuleIfThenElseStatement : ConfiguredIfThenElseStatement
    {
        [JsonIgnore]
        public object parent { get; set; }

        public ConfiguredMergeRuleIfThenElseStatement()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Branch content is read by the base constructor; this constructor only stores parent and
        /// stamps the id.
        /// </summary>
        public ConfiguredMergeRuleIfThenElseStatement(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                var customAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();

                if (customAttribute != null)
                {
                    this.componentId = customAttribute.ComponentId;
                }
            }
            else
            {
                // With no JSON, only the componentId (80020 here) is set.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {

            var customAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();

            if (customAttribute != null)
            {
                this.componentId = customAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            Type type = this.GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }
    }
}
