/*
 * Defines a workflow event component with id 30011 that declares no settings beyond what Event
 * holds. The JSON constructor hands the controller, parent and JSON to the base class and only
 * sets componentId from the Component attribute. With null JSON, or through the parameterless
 * constructor, InitializeComponent sets the same id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard
{
    [SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.Component(componentId: 30011)]
    public class SmartWizardEvent : Event
    {

        /// <summary>
        /// Hides the base parent and keeps it out of JSON output; set from the constructor
        /// argument.
        /// </summary>
        [JsonIgnore]
        public new object parent { get; set; }

        public SmartWizardEvent() : base()
        {
            InitializeComponent();
        }

        public SmartWizardEvent(SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // Both branches end with componentId taken from the attribute; the null branch reaches
            // it through InitializeComponent.
            if (jsonObject != null)
            {
                SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute attrComponent = this.GetType().GetCustomAttribute<SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute>();
                if (attrComponent != null)
                {
                    base.componentId = attrComponent.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }


        }


        private void InitializeComponent()
        {
            SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute attrComponent = this.GetType().GetCustomAttribute<SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute>();
            if (attrComponent != null)
            {
                base.componentId = attrComponent.ComponentId;
            }
        }

        /// <summary>
        /// Returns a boxed zero-initialised value for value-type properties and null for reference
        /// types; GetProperty also finds public properties inherited from Event.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var prop = this.GetType().GetProperty(propName);
            Type t = prop.PropertyType;
            if (t.IsValueType)
            {
                return System.Activator.CreateInstance(t);
            }
            else
            {
                return null;
            }
        }

    }



}
