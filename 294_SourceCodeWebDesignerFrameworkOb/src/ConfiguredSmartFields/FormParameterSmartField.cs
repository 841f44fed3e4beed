/*
 * Represents a configured smart field that carries only its parent and a component id taken from
 * its Component attribute. The JSON constructor forwards the object to the base constructor and
 * reads nothing from it here. Both it and the parameterless constructor end with componentId set,
 * inline when JSON is present and through InitializeComponent otherwise.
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
    [Component(10023)]
    public class FormParameterSmartField : ConfiguredSmartField
    {
        [JsonIgnore()]
        public dynamic parent
        {
            get;
            set;
        }

        public FormParameterSmartField() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// C# cannot dynamically dispatch a constructor initializer, so the dynamic parent is cast
        /// to object to bind the base call statically.
        /// </summary>
        public FormParameterSmartField(ComponentController controller, dynamic parent, JObject jsonObject) : base(controller, (object)parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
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
        /// For example, a DateTime or int property yields its zero default boxed, while a string
        /// property yields null.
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
    }
}
