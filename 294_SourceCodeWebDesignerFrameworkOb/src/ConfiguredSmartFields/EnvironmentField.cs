/*
 * Represents a configured smart field holding a string reference, read from a JSON object or left
 * empty. The JSON constructor passes the object to the base constructor and stores the untyped
 * parent. It sets environmentFieldReference from the JSON or from a type default, and then copies
 * the Component attribute's id into the inherited componentId. A null JSON object and the
 * parameterless constructor go through InitializeComponent instead, which sets the same id.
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
    [Component(10001)]
    public class EnvironmentField : ConfiguredSmartField
    {
        [JsonIgnore()]
        public dynamic parent
        {
            get;
            set;
        }

        public EnvironmentField() : base()
        {
            InitializeComponent();
        }

        public EnvironmentField(ComponentController controller, dynamic parent, JObject jsonObject) : base(controller, (object)parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // For a string property GetDefaultValue takes the reference-type branch, so a
                // missing environmentFieldReference leaves the property null.
                environmentFieldReference = ((dynamic)jsonObject).environmentFieldReference != null ? ((dynamic)jsonObject).environmentFieldReference : GetDefaultValue("environmentFieldReference");

                // Get ComponentId of type from attribute
                if (GetType().GetCustomAttribute<ComponentAttribute>() is ComponentAttribute ca)
                    this.componentId = ca.ComponentId;
            }
            else
                InitializeComponent();
        }

        /// <summary>
        /// Leaves componentId unchanged when the runtime type carries no Component attribute.
        /// </summary>
        private void InitializeComponent()
        {
            // Get ComponentId of type from attribute
            if (GetType().GetCustomAttribute<ComponentAttribute>() is ComponentAttribute ca)
                this.componentId = ca.ComponentId;
        }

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

        public string environmentFieldReference
        {
            get;
            set;
        }
    }
}
