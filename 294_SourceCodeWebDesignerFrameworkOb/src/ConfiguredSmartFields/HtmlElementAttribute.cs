/*
 * Holds one HTML attribute as a name/value string pair that takes part in validation. It is built
 * from JSON, or left empty through the parameterless constructor or a null JSON object. Missing
 * JSON members fall back to the property's default. Every path sets componentId from the class's
 * Component attribute.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10014)]
    public class HtmlElementAttribute : ValidatedComponent
    {
        [JsonIgnore]
        public Object parent { get; set; }
        #region Constructors/Destructor
        public HtmlElementAttribute()
        {
            // This constructor is used for deserialization of component
            InitializeComponent();
        }
        public HtmlElementAttribute(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // This constructor is used to create the first instance of a component
            this.parent = parent;

            if (jsonObject != null)
            {
                // A missing or null JSON member falls back to GetDefaultValue, which gives null
                // for these string properties. For example, {"name":"class"} yields name "class"
                // and value null.
                name = (((dynamic)jsonObject).name == null) ? GetDefaultValue("name") : ((dynamic)jsonObject).name;
                value = (((dynamic)jsonObject).value == null) ? GetDefaultValue("value") : ((dynamic)jsonObject).value;
                // Sets componentId to 10014 from the class attribute, whatever the JSON holds.
                ComponentAttribute defAttrib = GetType().GetCustomAttribute<ComponentAttribute>();
                if (defAttrib != null)
                    componentId = defAttrib.ComponentId;
            }
            else
            {
                // This else is used to create a component with default values
                InitializeComponent();
            }
        }
        #endregion
        /// <summary>
        /// Without JSON, name and value stay null and only componentId is set.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentAttribute defAttrib = GetType().GetCustomAttribute<ComponentAttribute>();
            if (defAttrib != null)
                componentId = defAttrib.ComponentId;
        }
        /// <summary>
        /// Only value-typed properties get a non-null default from Activator. Both properties here
        /// are strings, so callers always receive null. An unknown property name throws when
        /// PropertyType is read.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type t = GetType().GetProperty(propName).PropertyType;

            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }

        public string name { get; set; }
        public string value { get; set; }
    }
}
