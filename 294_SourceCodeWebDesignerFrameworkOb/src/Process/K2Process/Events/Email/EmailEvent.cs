/*
 * Email event component that records its parent and sets componentId from the ComponentAttribute
 * on its runtime type. For this class that attribute gives 30004. The JSON constructor hands
 * loading to Event and then repeats the same lookup that InitializeComponent does. The
 * parameterless and JSON-less paths call InitializeComponent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;
using System.ComponentModel;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Email
{
    [Component(30004)]
    public class EmailEvent:Event
    {
        [JsonIgnore]
        public Object parent { get; set; }

        public EmailEvent() : base()
        {
            InitializeComponent();
        }

        public EmailEvent(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // Any non-null JSON takes this branch, so no email-specific fields are read here, only
            // the id.
            if (jsonObject != null)
            {
                var componentID = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentID != null) componentId = componentID.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var componentID = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentID != null) componentId = componentID.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // The result is Activator.CreateInstance for value types, for example 0 for int, and
            // null otherwise.
            var t = GetType().GetProperty(propName).PropertyType;

            if (t.IsValueType)
                return Activator.CreateInstance(t);

            return null;
        }
    }
}
