/*
 * Models a process data field as a serializable component that can be built empty or rebuilt from
 * a JSON object. The JSON constructor reads each property by name through a dynamic view of the
 * JObject. Any property absent from the JSON falls back to the CLR default of its declared type,
 * which GetDefaultValue finds by reflection. Every construction path that reaches
 * InitializeComponent or the JSON branch copies the component id from the class's Component
 * attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{

    [Component(50000)]
    public class DataField : ValidatedComponent
    {
        #region Constructors

        /// <summary>
        /// Excluded from JSON, so the owning object never appears in this field's serialized
        /// output.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Leaves every property at its CLR default and only stamps the component id, with no
        /// controller or parent.
        /// </summary>
        public DataField()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructs the specific advanced component type from a JSON object.
        /// </summary>
        /// <param name="jsonObject">The JSON-based object to deserialize.</param>
        /// <param name="controller">Reference to the "controller" object which is the main factory and lookup mechanism for all components on 
        /// the canvas and external components. It is also the manager for serializing an deserializing components.</param>
        public DataField(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // Kept on this class as well as being passed to the base constructor, so the owner
            // stays reachable from the field.
            this.parent = parent;

            if (jsonObject != null)
            {
                // Dynamic access lets each property be looked up by the same name it has in the
                // JSON, without a typed reader per member.
                dynamic json = jsonObject;
                // Each line uses the JSON value when present, otherwise the default for that
                // property's type.
                type = (json.type != null ? json.type : GetDefaultValue("type"));
                dataFieldControl = (json.dataFieldControl != null ? json.dataFieldControl : GetDefaultValue("dataFieldControl"));
                dataFieldControlReference = (json.dataFieldControlReference != null ? json.dataFieldControlReference : GetDefaultValue("dataFieldControlReference"));
                title = (json.title != null ? json.title : GetDefaultValue("title"));
                categoryTitle = (json.categoryTitle != null ? json.categoryTitle : GetDefaultValue("categoryTitle"));
                description = (json.description != null ? json.description : GetDefaultValue("description"));
                hidden = (json.hidden != null ? json.hidden : GetDefaultValue("hidden"));
                onDemand = (json.onDemand != null ? json.onDemand : GetDefaultValue("onDemand"));
                audit = (json.audit != null ? json.audit : GetDefaultValue("audit"));
                shared = (json.shared != null ? json.shared : GetDefaultValue("shared"));
                isXMLDataField = (json.isXMLDataField != null ? json.isXMLDataField : GetDefaultValue("isXMLDataField"));
                isEmptyValue = (json.isEmptyValue != null ? json.isEmptyValue : GetDefaultValue("isEmptyValue"));
                manuallySetEmptyCheckbox = (json.manuallySetEmptyCheckbox != null ? json.manuallySetEmptyCheckbox : GetDefaultValue("manuallySetEmptyCheckbox"));
                stringValue = (json.stringValue != null ? json.stringValue : GetDefaultValue("stringValue"));
                // For example, JSON without numberValue yields 0m here, and JSON without
                // dateTimeValue yields DateTime.MinValue on the next lines.
                numberValue = (json.numberValue != null ? json.numberValue : GetDefaultValue("numberValue"));
                boolValue = (json.boolValue != null ? json.boolValue : GetDefaultValue("boolValue"));
                dateTimeValue = (json.dateTimeValue != null ? json.dateTimeValue : GetDefaultValue("dateTimeValue"));
                scope = (json.scope != null ? json.scope : GetDefaultValue("scope"));
                schema = (json.schema != null ? json.schema : GetDefaultValue("schema"));
                systemField = (json.systemField != null ? json.systemField : GetDefaultValue("systemField"));
                // Component id comes from the class attribute, 50000, not from the JSON.
                var att = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (att != null)
                {
                    this.componentId = att.ComponentId;
                }
            }
            else
            {
                // With no JSON, properties keep the same CLR defaults that GetDefaultValue would
                // supply.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var att = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (att != null)
            {
                this.componentId = att.ComponentId;
            }
        }

        /// <summary>
        /// Resolves the named public property by reflection and returns what an unset field of that
        /// type would hold.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                // A value type's parameterless instance is its zero value: false for bool, 0m for
                // decimal, and the zero member for an enum.
                return Activator.CreateInstance(t);
            }
            else
            {
                // Reference types such as string default to null.
                return null;
            }
        }

        #endregion 





        #region Objects for Serialization

        /// <summary>
        /// Include makes the serializer write type even when it equals the enum's default value.
        /// </summary>
        [JsonProperty("type", DefaultValueHandling = DefaultValueHandling.Include)]
        public DataFieldTypes type { get; set; }
        public string dataFieldControl { get; set; }
        public string dataFieldControlReference { get; set; }
        public string title { get; set; }
        public string categoryTitle { get; set; }
        public string description { get; set; }
        public bool hidden { get; set; }
        public bool onDemand { get; set; }
        public bool audit { get; set; }
        public bool shared { get; set; }
        public bool isXMLDataField { get; set; }
        public bool isEmptyValue { get; set; }
        public bool manuallySetEmptyCheckbox { get; set; }
        public string stringValue { get; set; }
        public decimal numberValue { get; set; }
       public bool boolValue { get; set; }
        public DateTime dateTimeValue { get; set; }
        public DataFieldScope scope { get; set; }
        public string schema { get; set; }
        public bool systemField { get; set; }

        #endregion
    }
}
