/*
 * Represents a configured if/then/else rule statement that holds condition expressions, then
 * statements and else statements. With a JSON object, the controller builds each list from the
 * matching JSON field. With no JSON, or through the parameterless constructor, all three lists
 * start empty. Both paths then set componentId from the class's Component attribute. Defining
 * CODE_ANALYSIS keeps the SuppressMessage attributes below, which are compiled only when that
 * symbol is defined.
 */
#define CODE_ANALYSIS

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    /// <summary>
    /// Read by reflection in both construction paths to set componentId.
    /// </summary>
    [Component(80002)]
    public class ConfiguredIfThenElseStatement:ConfiguredStatement
    {
        /// <summary>
        /// Excluded from Newtonsoft serialization, so it is never written to JSON output.
        /// </summary>
        [JsonIgnore]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent
        {
            get;
            set;
        }

        public ConfiguredIfThenElseStatement()
            : base()
        {
            InitializeComponent();
        }

        public ConfiguredIfThenElseStatement(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // The dynamic lookups must match the JSON keys exactly, including the casing of
                // IfExpressions, thenStatements and elseStatements. On this path
                // InitializeComponent is not called, so the lists are whatever the controller
                // returns.
                IfExpressions = controller.CreateVariantList<ConfiguredExpression>(this, ((dynamic)jsonObject).IfExpressions);
                thenStatements = controller.CreateVariantList<ConfiguredStatement>(this, ((dynamic)jsonObject).thenStatements);
                elseStatements = controller.CreateVariantList<ConfiguredStatement>(this, ((dynamic)jsonObject).elseStatements);

                // For setting the correct component id for versioning
                ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                // Without the attribute, componentId keeps the value set by the base constructor.
                if (componentAttribute != null)
                    componentId = componentAttribute.ComponentId;
            }
            else
            {
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            IfExpressions = new VariantListCollection<ConfiguredExpression>();
            thenStatements = new VariantListCollection<ConfiguredStatement>();
            elseStatements = new VariantListCollection<ConfiguredStatement>();

            // For setting the correct component id for versioning
            ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
                this.componentId = componentAttribute.ComponentId;
        }

        /// <summary>
        /// Returns the default value of a property.
        /// </summary>
        /// <param name="propName">Name of the property</param>
        /// <returns></returns>
        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of this type. A value type yields its zero
            // value, for example false for bool, and a reference type yields null.
            Type type = this.GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IfExpressions")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<ConfiguredExpression> IfExpressions { get; set; }


        /// <summary>
        /// The lowercase names match the JSON keys read in the constructor.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "then")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<ConfiguredStatement> thenStatements { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "else")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<ConfiguredStatement> elseStatements { get; set; }
    }
}
