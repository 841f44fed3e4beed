/*
 * Builds a SmartForm reference definition, either empty or from a JSON object, copying id, name
 * and title. Each of the three fields is read on its own, so JSON holding only some of them leaves
 * the rest at GetDefaultValue's result, which is null for these String properties. Both
 * constructors end with the same Component attribute lookup on the runtime type, so componentId is
 * set on either path.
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
    [Component(70004)]
    public class SmartForm : ExternalReferenceDefinition
    {
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "id")]
        public String id { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "name")]
        public String name { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "title")]
        public String title { get; set; }

        /// <summary>
        /// Left out of JSON serialization; it holds the same parent object the constructor passes
        /// to the base.
        /// </summary>
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public Object parent { get; set; }

        public SmartForm() { InitializeComponent(); }

        public SmartForm(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // For example, {"id":"f1"} sets id to "f1", while name and title, being absent,
                // fall back to null.
                id = (json.id != null) ? json.id : GetDefaultValue("id");
                name = (json.name != null) ? json.name : GetDefaultValue("name");
                title = (json.title != null) ? json.title : GetDefaultValue("title");

                // Get the ComponentIdAttribute from the object
                var componentIdAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                // This is the same lookup as InitializeComponent; without the attribute,
                // componentId keeps whatever value it already had.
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
            // propName must match a public property name exactly. A value type gets Activator's
            // zero default, and a reference type gets null.
            var type = GetType().GetProperty(propName).PropertyType; // Gets type of property accepting the string value
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
