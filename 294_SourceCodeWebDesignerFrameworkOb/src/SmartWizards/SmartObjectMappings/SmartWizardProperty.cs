/*
 * Holds one smart-wizard property mapping (name, input and return control/property,
 * exclude/save/load flags and mapping property) as a component that can be built empty or from
 * JSON. The JSON constructor hands the data to the base class, keeps the parent, then reads each
 * field from the JObject by name, falling back to the property type's default when a field is
 * absent. Both construction paths set componentId from the Component attribute on the runtime
 * type.
 */
using System;
using System.Reflection;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings
{
    [Component(60024)]
    public class SmartWizardProperty : ValidatedComponent
    {
        /// <summary>
        /// Skipped by Newtonsoft serialization, so the owner reference is not written out with the
        /// mapping.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Default component constructor
        /// </summary>
        public SmartWizardProperty()
        {
            InitializeComponent();
        }

        public SmartWizardProperty(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Dynamic access returns the matching JToken, or null when the key is missing;
                // assigning it converts to the property's type, so {"exclude":true} sets exclude
                // to true, while a missing "save" leaves save false.
                dynamic data = jsonObject;
                name = (data.name != null) ? data.name : GetDefaultValue("name");
                inputControl = (data.inputControl != null) ? data.inputControl : GetDefaultValue("inputControl");
                inputProperty = (data.inputProperty != null) ? data.inputProperty : GetDefaultValue("inputProperty");
                returnControl = (data.returnControl != null) ? data.returnControl : GetDefaultValue("returnControl");
                returnProperty = (data.returnProperty != null) ? data.returnProperty : GetDefaultValue("returnProperty");
                exclude = (data.exclude != null) ? data.exclude : GetDefaultValue("exclude");
                save = (data.save != null) ? data.save : GetDefaultValue("save");
                load = (data.load != null) ? data.load : GetDefaultValue("load");
                mappingProperty = (data.mappingProperty != null) ? data.mappingProperty : GetDefaultValue("mappingProperty");

                ComponentAttribute ca = GetType().GetCustomAttribute<ComponentAttribute>();
                if (ca != null)
                {
                    this.componentId = ca.ComponentId;
                }
            }
            
            else InitializeComponent();
        }

        private void InitializeComponent()
        {
            ComponentAttribute ca = GetType().GetCustomAttribute<ComponentAttribute>();
            if (ca != null)
            {
                this.componentId = ca.ComponentId;
            }
        }

        private dynamic GetDefaultValue(string propName)
        {
            // Value types get a default instance (bool gives false); reference types such as
            // string get null.
            Type returnType = this.GetType().GetProperty(propName).PropertyType;
            if (returnType.IsValueType)
            {
                return Activator.CreateInstance(returnType);
            }
            return null;
        }

        public string name { get; set; }

        public string inputControl { get; set; }

        public string inputProperty { get; set; }

        public string returnControl { get; set; }

        public string returnProperty { get; set; }

        public bool exclude { get; set; }

        public bool save { get; set; }

        public bool load { get; set; }

        public string mappingProperty { get; set; }
    }
}
