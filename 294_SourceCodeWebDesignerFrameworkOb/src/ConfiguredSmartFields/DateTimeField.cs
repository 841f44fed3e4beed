/*
 * Represents a configured smart field holding one DateTime, built either empty or from a JSON
 * object. The JSON constructor hands the object to the base constructor, keeps the untyped parent,
 * and fills dateTime from the JSON or from a type default. It then copies the Component
 * attribute's id into the inherited componentId, which the other paths set through
 * InitializeComponent.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Reflection;
using System.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10016)]
    public class DateTimeField : ConfiguredSmartField
    {
        /// <summary>
        /// Ignored by Json.NET, so the parent object is not written out when the field is
        /// serialized.
        /// </summary>
        [JsonIgnore()]
        public dynamic parent
        {
            get;
            set;
        }

        public DateTimeField() : base()
        {
            InitializeComponent();
        }

        public DateTimeField(ComponentController controller, dynamic parent, JObject jsonObject) : base(controller, (object)parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // If the JSON has no dateTime, GetDefaultValue("dateTime") returns a boxed
                // default(DateTime), which is DateTime.MinValue. Otherwise the token is converted
                // to DateTime at runtime by the dynamic binder.
                dateTime = ((dynamic)jsonObject).dateTime != null ? ((dynamic)jsonObject).dateTime : GetDefaultValue("dateTime");

                // Get ComponentId of type from attribute
                if (GetType().GetCustomAttribute<ComponentAttribute>() is ComponentAttribute ca)
                    this.componentId = ca.ComponentId;
            }
            else
                InitializeComponent();
        }

        private void InitializeComponent()
        {
            // Get ComponentId of type from attribute
            if (GetType().GetCustomAttribute<ComponentAttribute>() is ComponentAttribute ca)
                this.componentId = ca.ComponentId;
        }

        /// <summary>
        /// propName must name a public property of the runtime type, or pi is null when it is
        /// dereferenced below.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // Get PropertyInfo for propName string
            PropertyInfo pi = this.GetType().GetProperty(propName);
            // Is this a structure/value type?
            if (pi.PropertyType.IsValueType)
            {
                // yep, return default(TypeOfThisStruct)
                return Activator.CreateInstance(pi.PropertyType);
            }
            else
                // nope, return null
                return null;
        }

        public DateTime dateTime
        {
            get;
            set;
        }
    }
}
