/*
 * Represents a configured smart field that points at a SmartObject method and property, built
 * either empty or from JSON. The deserializing constructor copies three reference strings, using
 * the property type's default when a key is missing. It then takes the method object from the
 * controller when that object has a positive component id, or otherwise builds a new one from the
 * JSON. Both constructors set componentId from the class's Component attribute.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    using System;
    using System.Reflection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.SmartObjects.Client;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

    [Component(10005)]
    public class SmartObjectField : SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.ConfiguredSmartField
    {
        /// <summary>
        /// Kept out of JSON so the owning object is not written back out along with this field.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartObjectField()
        {
            this.InitializeComponent();
        }

        // Deserializer constructor
        public SmartObjectField(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if(jsonObject != null)
            {
                dynamic json = jsonObject;

                this.externalReference = json.externalReference == null ? (string) this.GetDefaultValue("externalReference") : (string) json.externalReference;
                this.methodReference = json.methodReference == null ? (string)this.GetDefaultValue("methodReference") : (string)json.methodReference;
                this.propertyReference = json.propertyReference == null ? (string)this.GetDefaultValue("propertyReference") : (string)json.propertyReference;

                // A positive id means the controller already knows this method, so it is fetched
                // through the controller rather than duplicated.
                int methodId = controller.GetComponentId(json.method, typeof(SmartObjectFieldMethod));

                if(methodId > 0)
                {
                    this.method = (SmartObjectFieldMethod)controller.GetObject<SmartObjectFieldMethod>(this, json.method, methodId);
                }
                else
                {
                    this.method = new SmartObjectFieldMethod(controller, this, json.method);
                }

                var att = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (att != null)
                    this.componentId = att.ComponentId;
            }
            else
            {
                // With no JSON, falls back to the same empty setup as the parameterless
                // constructor.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.method = new SmartObjectFieldMethod();
            var att = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));

            if (att != null)
            {
                this.componentId = att.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // Looks up the property's type. For these string properties the result is null, while
            // an int property would give 0.
            var t = GetType().GetProperty(propName).PropertyType;
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        public string externalReference { get; set; }
        public string methodReference { get; set; }
        public string propertyReference { get; set; }

        public SmartObjectFieldMethod method { get; set; }
    }
}
