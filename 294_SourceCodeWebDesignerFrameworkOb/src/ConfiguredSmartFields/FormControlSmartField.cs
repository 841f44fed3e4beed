/*
 * Represents a configured smart field with no data of its own beyond its parent and component id.
 * Each constructor path ends by copying the Component attribute's id into the inherited
 * componentId. The JSON constructor does this inline when JSON is given, and InitializeComponent
 * does it otherwise. The JSON object goes only to the base constructor; this class reads nothing
 * from it itself.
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
    [Component(10022)]
    public class FormControlSmartField : ConfiguredSmartField
    {
        /// <summary>
        /// Not serialized by Json.NET, and it stays null after the parameterless constructor.
        /// </summary>
        [JsonIgnore()]
        public dynamic parent
        {
            get;
            set;
        }

        public FormControlSmartField() : base()
        {
            InitializeComponent();
        }

        public FormControlSmartField(SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController controller, dynamic parent, JObject jsonObject) : base(controller, (object)parent, jsonObject)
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
        /// Returns Activator.CreateInstance of the property type for value types, which is their
        /// default, and null for reference types. propName must match a public property of the
        /// runtime type.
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
