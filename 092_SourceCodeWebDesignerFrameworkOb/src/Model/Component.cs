/*
 * Holds an internal id and a component id, read from a JSON object when one is given. Each id
 * present in the JSON is cast to int. A missing id falls back to GetDefaultValue, which finds the
 * property's type by reflection and returns that type's default value. With no JSON, both
 * constructors call InitializeComponent, which is empty here.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Model
{
    /// <summary>
    /// Boilerplate component to be replaced with the type-safe component created upon deployment
    /// </summary>
    [Deployment.Component(0)]
    public class Component
    {
        public Component() { InitializeComponent(); }

        public Component(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                // For example, the JSON {"componentId":7} gives internalId 0, taken from
                // GetDefaultValue, and componentId 7.
                this.internalId = (int)(((dynamic)jsonObject).internalId != null ? ((dynamic)jsonObject).internalId : GetDefaultValue("internalId"));
                this.componentId = (int)(((dynamic)jsonObject).componentId != null ? ((dynamic)jsonObject).componentId : GetDefaultValue("componentId"));
            }
            else
            {
                InitializeComponent();
            }
        }
        
        private void InitializeComponent()
        {

        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of the runtime type, because GetProperty
            // returns null for an unknown name.
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Value types get their zero default, so int gives 0; reference types get null.
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Internal id of the component
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "internal")]
        public int internalId { get; set; }

        /// <summary>
        /// Component id of the component. 
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "component")]
        public int componentId { get; set; }

    }
}
