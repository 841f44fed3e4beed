/*
 * Builds a workflow client event whose componentId is read from the Component attribute on its
 * runtime type, giving 30009 for ClientEvent itself. Both constructors set that id. The JSON
 * constructor does so only after the base constructor has received the controller, parent and
 * JSON. GetDefaultValue uses reflection to produce the default value of a named property's type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    /// <summary>
    /// The client event.
    /// </summary>
    [ObjectModel.Core.Deployment.Component(30009)]
    public class ClientEvent : Event
    {
        /// <summary>
        /// The parent.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// The 'ClientEvent' constructor.
        /// </summary>
        public ClientEvent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The 'ClientEvent' constructor.
        /// </summary>
        /// <param name="controller">The <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController">ComponentController</see>.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="jsonObject">The <see cref="JObject">JSON</see> object.</param>
        public ClientEvent(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // Kept here as well as passed to the base; JsonIgnore leaves it out of serialized
            // output.
            this.parent = parent;

            if (jsonObject != null)
            {
                ComponentAttribute attribute = GetType().GetCustomAttribute(typeof(ComponentAttribute)) as ComponentAttribute;
                if (attribute != null)
                {
                    componentId = attribute.ComponentId;
                }
            }
            else
            {
                // With no JSON, the id is set the same way as in the parameterless constructor.
                InitializeComponent();
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            ComponentAttribute attribute = GetType().GetCustomAttribute(typeof(ComponentAttribute)) as ComponentAttribute;
            if (attribute != null)
            {
                componentId = attribute.ComponentId;
            }
        }

        /// <summary>
        /// Get default value.
        /// </summary>
        /// <param name="propName">The property name.</param>
        /// <returns>The default value.</returns>
        private object GetDefaultValue(string propName)
        {
            // A name with no public property makes GetProperty return null, so this line throws.
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Value types get their zero value, so a bool property yields false; reference
                // types fall through to null.
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
