/*
 * Builds an environment-field reference definition, either empty or from a JSON object. From JSON
 * it copies the name and falls back to a type default when name is absent. Both constructors end
 * with the same lookup of the Component attribute on the runtime type, so componentId is set on
 * either path whenever that attribute is present.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ExternalReferenceDefinitions
{
    [Component(70001)]
    public class EnvironmentField : ExternalReferenceDefinition
    {
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "name")]
        public String name { get; set; }

        /// <summary>
        /// Left out of JSON serialization; it holds the owner object passed to the constructor,
        /// which is also handed to the base.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public Object parent { get; set; }

        public EnvironmentField() { InitializeComponent(); }

        public EnvironmentField(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // A missing name property reads as null through the dynamic JObject, so it falls
                // back to GetDefaultValue, which gives null for this String property.
                name = (json.name != null) ? json.name : GetDefaultValue("name");

                // Get the ComponentIdAttribute from the object
                var componentIdAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentIdAttribute != null)
                    componentId = componentIdAttribute.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            // Get the ComponentIdAttribute from the object
            var componentIdAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentIdAttribute != null)
                componentId = componentIdAttribute.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of this type. A value type gets its zero
            // default from Activator (an int property would give 0), and a reference type such as
            // String gets null.
            var type = GetType().GetProperty(propName).PropertyType; // Gets type of property accepting the string value
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
