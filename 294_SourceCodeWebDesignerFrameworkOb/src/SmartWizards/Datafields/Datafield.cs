/*
 * Builds a data field component either empty or from a JSON object, reading name, title, type and
 * isSystem as strings. A missing JSON key falls back to the property type's default, which is null
 * for these string properties. Both constructors set componentId from the Component attribute on
 * the runtime type, so a subclass with its own attribute gets its own id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Datafields
{
    /// <summary>
    /// Datafield custom component.
    /// </summary>
    [Component(60035)]
    public class Datafield : ValidatedComponent
    {
        /// <summary>
        /// Parent object.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public string name { get; set; }

        public string title { get; set; }

        public string type { get; set; }

        public string isSystem { get; set; }

        /// <summary>
        /// Constructs a default <see cref="Datafield"/> object.
        /// </summary>
        public Datafield()
        {
            InitializeComponent();
        }

        public Datafield(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // With no JSON the four string properties stay null and only the component id is set.
            if (jsonObject is null)
            {
                InitializeComponent();
                return;
            }

            // A key that is present, even with a JSON null value, takes the cast branch rather
            // than the default.
            name = jsonObject["name"] != null ? (string)jsonObject["name"] : (string)GetDefaultValue("name");
            title = jsonObject["title"] != null ? (string)jsonObject["title"] : (string)GetDefaultValue("title");
            type = jsonObject["type"] != null ? (string)jsonObject["type"] : (string)GetDefaultValue("type");
            isSystem = jsonObject["isSystem"] != null ? (string)jsonObject["isSystem"] : (string)GetDefaultValue("isSystem");

            // Same lookup as InitializeComponent, so both construction paths end with the same
            // componentId.
            var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                componentId = componentAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Sets the component id from the <see cref="ComponentAttribute"/> of this type.
        /// </summary>
        private void InitializeComponent()
        {
            var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                componentId = componentAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Returns a zeroed instance for value types and null otherwise, so a string property such
        /// as title yields null; propName must name an existing public property.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type pType = GetType().GetProperty(propName).PropertyType;
            if (pType.IsValueType)
            {
                return Activator.CreateInstance(pType);
            }
            return null;
        }
    }
}
