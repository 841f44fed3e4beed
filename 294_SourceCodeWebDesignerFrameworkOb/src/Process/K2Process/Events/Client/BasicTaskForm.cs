/*
 * Email task form component that keeps the parent it was built with and stamps componentId from
 * the ComponentAttribute found on its runtime type. The three-argument constructor passes
 * controller, parent and JSON to CustomForm, and both of its branches end with the same
 * componentId lookup. The parameterless constructor only does that lookup.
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
    [Component(30030)]
    public class BasicTaskForm:CustomForm
    {

        #region constructors

        /// <summary>
        /// Marked JsonIgnore, so Json.NET leaves this back-reference out of serialized output.
        /// </summary>
        [JsonIgnore]
        public Object parent { get; set; }

        public BasicTaskForm() : base()
        {
            InitializeComponent();
        }

        public BasicTaskForm(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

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
            // GetProperty returns null for a name that has no public property, so such a name
            // throws here. A bool property yields false, and any reference type yields null.
            var t = GetType().GetProperty(propName).PropertyType;

            if (t.IsValueType)
                return Activator.CreateInstance(t);

            return null;
        }

        #endregion constructors
    }
}
