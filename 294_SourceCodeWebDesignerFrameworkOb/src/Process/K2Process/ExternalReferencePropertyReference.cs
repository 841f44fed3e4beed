/*
 * Holds a property reference and its system name for a workflow component, filled from a JSON
 * object when one is given. With or without JSON, the component id is copied from the class's
 * Component attribute, here 50013.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(50013)]
    public class ExternalReferencePropertyReference : ValidatedComponent
    {
        /// <summary>
        /// Keeps the owning object for navigation, and is left out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public ExternalReferencePropertyReference()
        {
            this.InitializeComponent();
        }


        public ExternalReferencePropertyReference(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A missing or null JSON key falls back to GetDefaultValue, which for these string
                // properties yields null.
                this.propertyReference = ((dynamic)jsonObject).propertyReference != null ? ((dynamic)jsonObject).propertyReference : GetDefaultValue("propertyReference");
                this.propertySystemName = ((dynamic)jsonObject).propertySystemName != null ? ((dynamic)jsonObject).propertySystemName : GetDefaultValue("propertySystemName");
                var att = (ComponentAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ComponentAttribute));
                if (att != null)
                {
                    this.componentId = att.ComponentId;
                }
            }
            else
            {
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var att = (ComponentAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ComponentAttribute));
            if (att != null)
            {
                this.componentId = att.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // Looks the property up by name through reflection, so propName must match an existing
            // public property exactly.
            Type type = this.GetType().GetProperty(propName).PropertyType;
            // Value types get their zero default from Activator, for example 0 for an int, while
            // reference types such as string get null.
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }

        public string propertyReference { get; set; }
        public string propertySystemName { get; set; }
    }
}
