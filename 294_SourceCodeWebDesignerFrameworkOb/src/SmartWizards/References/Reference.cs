/*
 * Models a workflow wizard reference component that is either created empty or filled from a JSON
 * object. The JSON constructor copies the string fields and falls back to GetDefaultValue when one
 * is absent. It gets defaultLoad either as an object the controller already knows or as a new
 * DefaultLoad built from the nested JSON. Both construction paths set componentId from the class's
 * Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.References
{
    [Component(60021)]
    public class Reference : ValidatedComponent
    {
        /// <summary>
        /// Newtonsoft.Json leaves this out when the component is serialized.
        /// </summary>
        [JsonIgnore]
        public object parent { set; get; }
        public Reference() {
            InitializeComponent();
        }

        public Reference(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject) {
            this.parent = parent;
            if (jsonObject != null)
            {
                // Every property read through GetDefaultValue here is a string, so a missing field
                // ends up null.
                name = ((dynamic)jsonObject).name != null ? ((dynamic)jsonObject).name : GetDefaultValue("name");
                systemName = ((dynamic)jsonObject).systemName != null ? ((dynamic)jsonObject).systemName : GetDefaultValue("systemName");
                int defaultLoadRef = controller.GetComponentId(((dynamic)jsonObject).defaultLoad, typeof(DefaultLoad));
                // A positive id means the controller already tracks this DefaultLoad, so it is
                // fetched rather than rebuilt; otherwise a new one is created with this reference
                // as parent.
                if (defaultLoadRef > 0)
                {
                    defaultLoad = controller.GetObject<DefaultLoad>(this, ((dynamic)jsonObject).defaultLoad, defaultLoadRef);
                }
                else
                {
                    defaultLoad = new DefaultLoad(controller, this, ((dynamic)jsonObject).defaultLoad);
                }
                definition = ((dynamic)jsonObject).definition != null ? ((dynamic)jsonObject).definition : GetDefaultValue("definition");
                staticReference = ((dynamic)jsonObject).staticReference != null ? ((dynamic)jsonObject).staticReference : GetDefaultValue("staticReference");
                ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                   componentId = attr.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            defaultLoad = new DefaultLoad();
            ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
                componentId = attr.ComponentId;
        }

        /// <summary>
        /// propName must match a public property, or GetProperty yields null and reading
        /// PropertyType throws; value types get their zero value (int gives 0), reference types get
        /// null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            return null;
        }


		public string name { set; get; }
		public string systemName { set; get; }
		public DefaultLoad defaultLoad { set; get; }
		public string definition { set; get; }
		public string staticReference { set; get; }
	}
}
