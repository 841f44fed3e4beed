/*
 * Builds a form-based process definition, either empty or filled from a JSON object, on top of
 * K2ProcessDefinition. Both paths set componentId from the class's Component attribute (20002
 * here). The JSON path also copies formSystemName and formDisplayName, using GetDefaultValue when
 * a field is absent.
 */
using System;
using System.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ProcessDefinitions.FormsPD
{
    [Component(20002)]
    public class FormProcessDefinition : K2ProcessDefinition
    {
        /// <summary>
        /// Kept out of serialized JSON.
        /// </summary>
        [JsonIgnore]
        public dynamic parent { get; set; }

        public FormProcessDefinition():base()

        {
            InitializeComponent();
        }

        public FormProcessDefinition(ComponentController controller, dynamic parent, JObject jsonObject) : base(controller, (object)parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // An absent field falls back to the property type's default; both properties are
                // strings, so they become null.
                this.formSystemName = json.formSystemName != null ? json.formSystemName : GetDefaultValue("formSystemName");
                this.formDisplayName = json.formDisplayName != null ? json.formDisplayName : GetDefaultValue("formDisplayName");
                // Only the JSON branch sets componentId here; the null branch gets it from
                // InitializeComponent instead.
                ComponentAttribute ca = (ComponentAttribute)this.GetType().GetCustomAttributes(typeof(ComponentAttribute), true).FirstOrDefault();
                if (ca != null)
                {
                    this.componentId = ca.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            ComponentAttribute ca = (ComponentAttribute)this.GetType().GetCustomAttributes(typeof(ComponentAttribute), true).FirstOrDefault();
            if (ca != null)
            {
                this.componentId = ca.ComponentId;
            }
        }
        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of this instance's type.
            System.Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Value types get their zero default, such as 0 for int.
                return Activator.CreateInstance(type);
            }
            return null;
        }

        public string formSystemName { get; set; }
        public string formDisplayName { get; set; }
    }
}
