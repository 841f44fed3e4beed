/*
 * Represents a configured smart field with no fields of its own besides parent and the component
 * id from its Component attribute. Construction runs the base constructor first, then stores
 * parent and sets the inherited componentId. This happens inline when JSON is supplied, or through
 * InitializeComponent when the JSON is null or the parameterless constructor is used.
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
    [Component(10024)]
    public class FormSystemValueSmartField : ConfiguredSmartField
    {
        [JsonIgnore()]
        public dynamic parent
        {
            get;
            set;
        }

        public FormSystemValueSmartField() : base()
        {
            InitializeComponent();
        }

        public FormSystemValueSmartField(ComponentController controller, dynamic parent, JObject jsonObject) : base(controller, (object)parent, jsonObject)
        {
            this.parent = parent;
            // Both branches set componentId the same way; the JSON object itself has already been
            // passed to the base constructor.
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
        /// Uses GetType(), so the properties of a derived class are searched too. A name that
        /// matches no public property leaves pi null.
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
