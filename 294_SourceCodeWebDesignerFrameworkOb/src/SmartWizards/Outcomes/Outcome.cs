/*
 * Builds an outcome component either empty or from a JSON object passed in with a controller and
 * parent. Both paths read the component id from the class's Component attribute, and the JSON path
 * also fills the name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Outcomes
{
    [Component(60018)]
    public class Outcome : ValidatedComponent
    {
        /// <summary>
        /// Excluded from JSON serialization, so only the name and base-class data are written out.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public Outcome()
        {
            InitializeComponent();
        }

        public Outcome(ComponentController controller, object parent, JObject jsonObject): base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // A null JSON object falls back to the same attribute lookup the parameterless
            // constructor uses, leaving the name unset.
            if (jsonObject != null)
            {
                // When the JSON has no name, this returns null, because string is not a value
                // type.
                this.name = (((dynamic)jsonObject).name == null) ? GetDefaultValue("name") : ((dynamic)jsonObject).name;
                ComponentAttribute attr = (ComponentAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(ComponentAttribute));
                if (attr != null)
                    this.componentId = attr.ComponentId;
            }
            else
                this.InitializeComponent();

        }

        private void InitializeComponent()
        {

            ComponentAttribute attr = (ComponentAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(ComponentAttribute));
            if (attr != null)
                this.componentId = attr.ComponentId;
        }

        private object GetDefaultValue(String propName)
        {
            // Throws if the named property does not exist on the runtime type.
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            return null;
        }
    

        public string name { get; set; }

    }
}
