using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings
{
    /// <summary>
    /// Defines a SmartObject wizard method.
    /// </summary>
    [Component(60030)]
    public class SmartObjectMappingMethod : ValidatedComponent
    {
        /// <summary>
        ///  Retrieve a reference to the parent.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Initializes a new instance of the SmartObjectMappingMethod class with default values.
        /// </summary>
        public SmartObjectMappingMethod()
        {
            // Starts with an empty properties collection, so callers can add properties without a
            // null check.
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the SmartObjectMappingMethod class.
        /// </summary>
        public SmartObjectMappingMethod(ComponentController controller, object parent, JObject jsonObject)
          : base(controller, parent, jsonObject)
        {
            // Kept here as well as in the base class. The property is marked JsonIgnore, so
            // serialising this method never writes back up into its parent.
            this.parent = parent;

            // With no stored JSON, this falls back to the same setup as the parameterless
            // constructor. The base class still receives the controller and parent.
            if (jsonObject != null)
            {
                // Read through dynamic, a key absent from the stored JSON gives null rather than
                // throwing, which the null checks below rely on. Each value is converted to the
                // string property type on assignment.
                dynamic json = jsonObject;

                // Every fallback name passed to GetDefaultValue must match a property name
                // exactly, including case. Every property read here is a string, so a missing
                // value becomes null.
                this.name = json.name != null ? json.name : GetDefaultValue("name");
                this.methodType = json.methodType != null ? json.methodType : GetDefaultValue("methodType");
                this.execute = json.execute != null ? json.execute : GetDefaultValue("execute");
                this.listControl = json.listControl != null ? json.listControl : GetDefaultValue("listControl");
                // Unlike the scalar settings, this has no null fallback. json.properties goes to
                // the controller as is, even when the key is missing.
                this.properties = controller.CreateVariantList<SmartWizardProperty>(this, json.properties);
                this.saveReference = json.saveReference != null ? json.saveReference : GetDefaultValue("saveReference");
                this.loadReference = json.loadReference != null ? json.loadReference : GetDefaultValue("loadReference");
                this.useReference = json.useReference != null ? json.useReference : GetDefaultValue("useReference");
                this.inputControl = json.inputControl != null ? json.inputControl : GetDefaultValue("inputControl");
                this.returnControl = json.returnControl != null ? json.returnControl : GetDefaultValue("returnControl");
                this.saveMappingName = json.saveMappingName != null ? json.saveMappingName : GetDefaultValue("saveMappingName");
                this.loadMappingName = json.loadMappingName != null ? json.loadMappingName : GetDefaultValue("loadMappingName");
                this.methodNameFilter = json.methodNameFilter != null ? json.methodNameFilter : GetDefaultValue("methodNameFilter");
                this.methodTypeFilter = json.methodTypeFilter != null ? json.methodTypeFilter : GetDefaultValue("methodTypeFilter");
                this.methodMetadataKey = json.methodMetadataKey != null ? json.methodMetadataKey : GetDefaultValue("methodMetadataKey");
                this.removeExpression = json.removeExpression != null ? json.removeExpression : GetDefaultValue("removeExpression");
                this.definition = json.definition != null ? json.definition : GetDefaultValue("definition");
                this.indexField = json.indexField != null ? json.indexField : GetDefaultValue("indexField");
                this.resultField = json.resultField != null ? json.resultField : GetDefaultValue("resultField");
                this.appendValues = json.appendValues != null ? json.appendValues : GetDefaultValue("appendValues");
                this.filter = json.filter != null ? json.filter : GetDefaultValue("filter");
                this.listOptions = json.listOptions != null ? json.listOptions : GetDefaultValue("listOptions");
                this.autoMap = json.autoMap != null ? json.autoMap : GetDefaultValue("autoMap");

                // GetType() returns the runtime type, so a subclass with its own Component
                // attribute is tagged with that id rather than 60030. When no attribute is found,
                // componentId keeps whatever the base constructor left in it.
                ComponentAttribute attribute = GetType().GetCustomAttribute<ComponentAttribute>() as ComponentAttribute;
                if (attribute != null)
                    this.componentId = attribute.ComponentId;
            }
            else
                InitializeComponent();
        }


        #region utilities

        /// <summary>
        /// Initializes a new instance of the SmartObjectMappingMethod.
        /// </summary>
        private void InitializeComponent()
        {
            this.properties = new VariantListCollection<SmartWizardProperty>();

            ComponentAttribute attribute = GetType().GetCustomAttribute<ComponentAttribute>() as ComponentAttribute;
            if (attribute != null)
                this.componentId = attribute.ComponentId;
        }

        /// <summary>
        /// Get the Default Value of the Property from the datatype
        /// </summary>
        /// <param name="propName">Name of the Property</param>
        /// <returns>Default Value</returns>
        private object GetDefaultValue(string propName)
        {
            // GetProperty returns null for an unknown or misspelled name, so this line then throws
            // a NullReferenceException. The name must be a public property of the runtime type.
            Type propType = GetType().GetProperty(propName).PropertyType;

            // Value types get their zeroed default, for example false or 0; reference types,
            // including string, get null. Adding a bool or int setting later therefore falls back
            // to false or 0 rather than null.
            if (propType.IsValueType)
                return Activator.CreateInstance(propType);
            else
                return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The method name used when calling the SmartObject.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Get or set the method type.
        /// </summary>
        public string methodType { get; set; }

        /// <summary>
        /// Gets or sets the execute setting of the method.
        /// </summary>
        public string execute { get; set; }

        /// <summary>
        /// Gets or sets the name of the list control.
        /// </summary>
        public string listControl { get; set; }

        /// <summary>
        /// Gets or sets the properties of the method.
        /// </summary>
        public VariantListCollection<SmartWizardProperty> properties { get; set; }

        #region Save Parameters

        /// <summary>
        /// Whether to save the reference.
        /// </summary>
        public string saveReference { get; set; }
        
        #endregion

        #region Load Parameters

        /// <summary>
        /// Whether to try an load the reference before mapping properties.
        /// </summary>
        public string loadReference { get; set; }

        /// <summary>
        /// Whether to use the reference to check if object already exists and reuse reference properties.
        /// </summary>
        public string useReference { get; set; }

        /// <summary>
        /// Gets or sets the name of the input control.
        /// </summary>
        public string inputControl { get; set; }

        /// <summary>
        /// Whether to return a control instead of mapping properties.
        /// </summary>
        public string returnControl { get; set; }

        /// <summary>
        /// Map this method to a SmartObject mapping method name.
        /// </summary>
        public string saveMappingName { get; set; }

        /// <summary>
        /// Map this method to a SmartObject mapping method name.
        /// </summary>
        public string loadMappingName { get; set; }

        /// <summary>
        /// Filter of methods allowed for mapping.
        /// </summary>
        public string methodNameFilter { get; set; }

        /// <summary>
        /// Filter by type of methods allowed for mapping.
        /// </summary>
        public string methodTypeFilter { get; set; }

        /// <summary>
        /// Method metadata key to show.
        /// </summary>
        public string methodMetadataKey { get; set; }

        /// <summary>
        /// Remove expression.
        /// </summary>
        public string removeExpression { get; set; }

        /// <summary>
        /// Custom definition.
        /// </summary>
        public string definition { get; set; }

        /// <summary>
        /// Reference result field to use for loading.
        /// </summary>
        public string indexField { get; set; }

        #endregion

        #region Append Parameters

        /// <summary>
        /// Result field to check if object exists.
        /// </summary>
        public string resultField { get; set; }

        /// <summary>
        /// Whether to append values to the collection.
        /// </summary>
        public string appendValues { get; set; }

        #endregion

        #region List Parameters

        /// <summary>
        /// Filter out values not found in the collection.
        /// </summary>
        public string filter { get; set; }

        /// <summary>
        /// Values to display in list format.
        /// </summary>
        public string listOptions { get; set; }

        /// <summary>
        /// Values to automatically map.
        /// </summary>
        public string autoMap { get; set; }

        #endregion


        #endregion
    }
}
