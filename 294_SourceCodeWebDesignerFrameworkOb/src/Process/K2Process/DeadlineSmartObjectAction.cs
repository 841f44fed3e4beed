/*
 * Models a deadline action that targets a SmartObject method, and is built either empty or from a
 * JSON object through a ComponentController. The JSON constructor fills each property in turn.
 * Dictionaries come from the controller's variant-dictionary factory. Nested components are
 * fetched from the controller when it reports a positive id, or else built new from their JSON
 * fragment. Scalars fall back to their type's default when absent. Without JSON,
 * InitializeComponent gives every collection, expression, filter and list-options property an
 * empty instance.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(-1)]
    public class DeadlineSmartObjectAction : ValidatedComponent
    {       
        /// <summary>
        /// Excluded from JSON serialization; it holds the owner passed to the constructor.
        /// </summary>
        [JsonIgnore] public object parent { get; set; }

        /// <summary>
        /// Leaves scalars at their defaults: smartObjectCategory 0, returnType its zero value,
        /// itemReference null.
        /// </summary>
        public DeadlineSmartObjectAction() 
        {
		    InitializeComponent();
        }

        /// <summary>
        /// The parent goes both to the base constructor and into the parent property.
        /// </summary>
        public DeadlineSmartObjectAction(ComponentController controller, object parent, JObject jsonObject)
            :base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if ((jsonObject != null))
            {
                // Reading through dynamic lets a missing JSON member come back as null instead of
                // throwing, which the null checks below rely on.
                dynamic json = jsonObject;
                // Ensure that all required properties are set. If a required property is not set in the Json data,
                // the default value will be returned.
                this.savedUIValues = ((VariantDictionaryCollection<string, Expression>)(controller.CreateVariantDictionary<string, Expression>(this, json.savedUIValues)));
                // Reused for every nested component. A positive id hands the fragment to GetObject
                // with that id; otherwise a new instance is constructed from the fragment, which
                // may itself be null.
                int componentId;
                if (((componentId = ((int)(controller.GetComponentId(json.smartObjectReference, typeof(Expression))))) > 0))
                {
                    this.smartObjectReference = ((Expression)(controller.GetObject<Expression>(this, json.smartObjectReference, componentId)));
                }
                else
                {
                    this.smartObjectReference = new Expression(controller, this, json.smartObjectReference);
                }
                // If the JSON has no smartObjectCategory, GetDefaultValue returns a boxed 0
                // because int is a value type, so the cast yields 0.
                this.smartObjectCategory = ((int)(json.smartObjectCategory != null ? json.smartObjectCategory : this.GetDefaultValue("smartObjectCategory")));
                if (((componentId = ((int)(controller.GetComponentId(json.smartObjectMethodReference, typeof(Expression))))) > 0))
                {
                    this.smartObjectMethodReference = ((Expression)(controller.GetObject<Expression>(this, json.smartObjectMethodReference, componentId)));
                }
                else
                {
                    this.smartObjectMethodReference = new Expression(controller, this, json.smartObjectMethodReference);
                }
                if (((componentId = ((int)(controller.GetComponentId(json.smartObjectIdentifierReference, typeof(Expression))))) > 0))
                {
                    this.smartObjectIdentifierReference = ((Expression)(controller.GetObject<Expression>(this, json.smartObjectIdentifierReference, componentId)));
                }
                else
                {
                    this.smartObjectIdentifierReference = new Expression(controller, this, json.smartObjectIdentifierReference);
                }
                if (((componentId = ((int)(controller.GetComponentId(json.filter, typeof(ConfiguredFilter))))) > 0))
                {
                    this.filter = ((ConfiguredFilter)(controller.GetObject<ConfiguredFilter>(this, json.filter, componentId)));
                }
                else
                {
                    this.filter = new ConfiguredFilter(controller, this, json.filter);
                }
                this.inputs = ((VariantDictionaryCollection<string, PropertyMapperRowValueCollection>)(controller.CreateVariantDictionary<string, PropertyMapperRowValueCollection>(this, json.inputs)));
                this.returns = ((VariantDictionaryCollection<string, PropertyMapperRowValueCollection>)(controller.CreateVariantDictionary<string, PropertyMapperRowValueCollection>(this, json.returns)));
                // A missing returnType becomes the enum's zero value through the same default
                // lookup.
                this.returnType = ((SmartObjectEscalationActionReturnTypes)(json.returnType != null ? json.returnType : this.GetDefaultValue("returnType")));
                // string is a reference type, so a missing itemReference stays null.
                this.itemReference = ((string)(json.itemReference != null ? json.itemReference : this.GetDefaultValue("itemReference")));
                if (((componentId = ((int)(controller.GetComponentId(json.listOptions, typeof(SmartObjectListOptions))))) > 0))
                {
                    this.listOptions = ((SmartObjectListOptions)(controller.GetObject<SmartObjectListOptions>(this, json.listOptions, componentId)));
                }
                else
                {
                    this.listOptions = new SmartObjectListOptions(controller, this, json.listOptions);
                }
            }
            else
		    {
                // Null JSON gives the same empty state as the parameterless constructor.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.savedUIValues = new VariantDictionaryCollection<string, Expression>();
            this.smartObjectReference = new Expression();
            this.smartObjectMethodReference = new Expression();
            this.smartObjectIdentifierReference = new Expression();
            this.filter = new ConfiguredFilter();
            this.inputs = new VariantDictionaryCollection<string, PropertyMapperRowValueCollection>();
            this.returns = new VariantDictionaryCollection<string, PropertyMapperRowValueCollection>();
            this.listOptions = new SmartObjectListOptions();
        }

        /// <summary>
        /// Looks up a public property by its exact name. If the name matches no property,
        /// GetProperty returns null and reading PropertyType throws. Value types get
        /// Activator.CreateInstance, which is their zero value; reference types get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var propType = this.GetType().GetProperty(propName).PropertyType;
            return propType.IsValueType ? System.Activator.CreateInstance(propType) : null;
        }

        /// <summary>
        /// These property names match the JSON member names read in the constructor and the strings
        /// passed to GetDefaultValue, so renaming one means changing both.
        /// </summary>
        public VariantDictionaryCollection<string, Expression> savedUIValues { get; set; }
        public Expression smartObjectReference { get; set; }
        public int smartObjectCategory { get; set; }
        public Expression smartObjectMethodReference { get; set; }
        public Expression smartObjectIdentifierReference { get; set; }
        public ConfiguredFilter filter { get; set; }
        public VariantDictionaryCollection<string, PropertyMapperRowValueCollection> inputs { get; set; }
        public VariantDictionaryCollection<string, PropertyMapperRowValueCollection> returns { get; set; }
        public SmartObjectEscalationActionReturnTypes returnType { get; set; }
        public string itemReference { get; set; }
        public SmartObjectListOptions listOptions { get; set; }
    }
}
