/*
 * Builds a smart object property field, either empty or from a JSON object. Both paths read the
 * ComponentAttribute on the runtime type to set componentId. The JSON path also copies isRequired,
 * falling back to the property type's default when it is absent. The parent object is kept but
 * excluded from JSON serialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions
{
    [Component(70006)]
    public class SmartObjectPropertyField : SmartObjectReferenceDefinition
    {
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }
        
        public SmartObjectPropertyField() {
            InitializeComponent();
        }

        public SmartObjectPropertyField(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject) {
            this.parent = parent;

            if (jsonObject == null) {
                InitializeComponent();
            }
            else {
                // A missing isRequired member reads as null through the dynamic JObject, so the
                // default is used instead; for bool that is false.
                isRequired = ((dynamic)jsonObject).isRequired != null
                    ? ((dynamic)jsonObject).isRequired
                    : GetDefaultValue(nameof(isRequired));

                // GetType() is the runtime type, so a subclass's own attribute wins; for this
                // class the id is 70006.
                var c = (ComponentAttribute)GetType()
                    .GetCustomAttribute(typeof(ComponentAttribute));
                
                if (c != null)
                    componentId = c.ComponentId;
            }
        }

        private void InitializeComponent()
        {
            var c = (ComponentAttribute)GetType()
                .GetCustomAttribute(typeof(ComponentAttribute));

            if (c != null)
                componentId = c.ComponentId;
        }

        /// <summary>
        /// Gives a zero-initialized instance for value types and null for reference types.
        /// </summary>
        private object GetDefaultValue(string propName) {
            Type propType = GetType().GetProperty(propName).PropertyType;

            if (propType.IsValueType) {
                return Activator.CreateInstance(propType);
            }

            return null;
        }

        /// <summary>
        /// Specifies whether a property is required for executing a service.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "is")]
        public bool isRequired { get; set; }
    }
}
