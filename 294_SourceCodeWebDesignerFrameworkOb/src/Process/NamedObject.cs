/*
 * Builds a named workflow element from optional JSON. The constructor copies systemName, title,
 * customTitle, description and notes from the JSON object, fills any absent field with the default
 * of that property's type, and stores the given parent.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
    using System;

    [Component(-2)]
    public class NamedObject : ValidatedComponent
    {
        /// <summary>
        /// Json.NET skips this property when serializing; the JSON-taking constructor assigns it.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public NamedObject()
        {
            this.InitializeComponent();
        }

        public NamedObject(ComponentController controller, object parent, JObject jsonObject) : base(controller, 
            parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // A key missing from the JSON object reads as null through the dynamic view, so
                // the default is used instead.
                this.systemName = json.systemName != null ? json.systemName : this.GetDefaultValue("systemName");
                this.title = json.title != null ? json.title : this.GetDefaultValue("title");
                this.customTitle = json.customTitle != null ? json.customTitle : this.GetDefaultValue("customTitle");
                this.description = json.description != null ? json.description : this.GetDefaultValue("description");
                this.notes = json.notes != null ? json.notes : this.GetDefaultValue("notes");
            }
            else
            {
                // Without JSON, every property keeps its type's default.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            // Looks up the property on the runtime type, so customTitle, a bool, gets false, while
            // the string properties get null.
            Type propertyType = base.GetType().GetProperty(propName).PropertyType;
            if (propertyType.IsValueType)
            {
                return Activator.CreateInstance(propertyType);
            }
            return null;
        }

        public string systemName { get; set; }

        public string title { get; set; }

        public bool customTitle { get; set; }

        public string description { get; set; }

        public string notes { get; set; }
    }
}
