/*
 * Defines a SharePoint client form that adds no data of its own to ClientForm. The JSON object
 * goes to the ClientForm constructor, and this class reads nothing from it itself. It keeps the
 * parent reference and sets componentId from its Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.ComponentModel;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    [Component(30017)]
    public class SharePointForm : ClientForm
    {
        [JsonIgnore]
        public object parent { get; set; }

        public SharePointForm()
        {
            InitializeComponent();
        }

        public SharePointForm(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // Whether or not JSON is given, the only work left here is setting componentId from
            // the attribute (30017).
            if (jsonObject != null)
            {
                ComponentAttribute componentAttr = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttr != null)
                {
                    this.componentId = componentAttr.ComponentId;
                }
            }
            else
            {
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            ComponentAttribute componentAttr = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttr != null)
            {
                this.componentId = componentAttr.ComponentId;
            }
        }

        /// <summary>
        /// Returns an Activator-created default for value-type properties, such as false for a
        /// bool, and null for reference types.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type propType = GetType().GetProperty(propName).PropertyType;

            if (propType.IsValueType)
            {
                return Activator.CreateInstance(propType);
            }
            else
            {
                return null;
            }
        }
    }
}
