/*
 * Models a configured smart field that calls a smart object method, with its return property,
 * input properties, parameters and two filters. An instance is built either empty, through the
 * parameterless constructor or null JSON, or from a JSON object through a ComponentController. For
 * each single nested component, the controller is asked for an id. A positive id fetches the
 * object through GetObject, otherwise a new one is built from the JSON fragment. The componentId
 * always comes from the class's Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.ComponentModel;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10025)]
    public class SmartObjectFieldMethod : ConfiguredSmartField
    {
        
        /// <summary>
        /// Kept out of JSON output and holds the owner passed to the constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartObjectFieldMethod()
        {
            InitializeComponent();
        }

        public SmartObjectFieldMethod(ComponentController controller, object parent, Newtonsoft.Json.Linq.JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // Null JSON falls back to the same empty defaults as the parameterless constructor.
            if (jsonObject != null) {

                // A missing externalReference uses GetDefaultValue, which returns null here
                // because the property is a string.
                externalReference = (((dynamic)jsonObject).externalReference != null) ? ((dynamic)jsonObject).externalReference : GetDefaultValue("externalReference");
            
                // The id lookup uses the same type that is later requested or constructed, and the
                // same pattern repeats for methodFilter and filter.
                int property_id = controller.GetComponentId(((dynamic)jsonObject).returnProperty, typeof(SmartObjectFieldProperty));
                if (property_id > 0)
                {
                    this.returnProperty = controller.GetObject<SmartObjectFieldProperty>(this, ((dynamic)jsonObject).returnProperty, property_id);
                }
                else {
                    this.returnProperty = new SmartObjectFieldProperty(controller, this, ((dynamic)jsonObject).returnProperty);
                }

                // Both lists are built by the controller from the matching JSON members, with this
                // instance as owner.
                this.inputProperties = controller.CreateVariantList<SmartObjectFieldProperty>(this, ((dynamic)jsonObject).inputProperties);

                this.parameters = controller.CreateVariantList<SmartObjectFieldParameter>(this, ((dynamic)jsonObject).parameters);

                int methodFilter_id = controller.GetComponentId(((dynamic)jsonObject).methodFilter, typeof(SmartObjectFieldFilter));
                if (methodFilter_id > 0)
                {
                    this.methodFilter = controller.GetObject<SmartObjectFieldFilter>(this, ((dynamic)jsonObject).methodFilter, methodFilter_id);
                }
                else {
                    this.methodFilter = new SmartObjectFieldFilter(controller, this, ((dynamic)jsonObject).methodFilter);
                }

                int filter_id = controller.GetComponentId(((dynamic)jsonObject).filter, typeof(SmartObjectFieldMethodFilter));
                if (filter_id > 0)
                {
                    this.filter = controller.GetObject<SmartObjectFieldMethodFilter>(this, ((dynamic)jsonObject).filter, filter_id);
                }else{
                    this.filter = new SmartObjectFieldMethodFilter(controller, this, ((dynamic)jsonObject).filter);
                }


                // For this class the attribute gives 10025.
                var component_attribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (component_attribute != null) { this.componentId = component_attribute.ComponentId; }
            }
            else { InitializeComponent(); }
        }

        private void InitializeComponent()
        {
            this.returnProperty = new SmartObjectFieldProperty();
            this.inputProperties = new VariantListCollection<SmartObjectFieldProperty>();
            this.parameters = new VariantListCollection<SmartObjectFieldParameter>();
            this.methodFilter = new SmartObjectFieldFilter();
            this.filter = new SmartObjectFieldMethodFilter();
            var component_attribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (component_attribute != null) { this.componentId = component_attribute.ComponentId; }
        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of this type.
            var propType = this.GetType().GetProperty(propName).PropertyType;
            // Value types get their default instance, for example 0 for int; reference types get
            // null.
            return propType.IsValueType ? Activator.CreateInstance(propType) : null;
        }

        public string externalReference { get; set; }

        public SmartObjectFieldProperty returnProperty { get; set; }

        public VariantListCollection<SmartObjectFieldProperty> inputProperties { get; set; }

        public VariantListCollection<SmartObjectFieldParameter> parameters { get; set; }

        public SmartObjectFieldFilter methodFilter { get; set; }

        public SmartObjectFieldMethodFilter filter { get; set; }
    }
}
