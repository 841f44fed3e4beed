/*
 * Represents a process's end activity, built either empty or from a JSON object after the Activity
 * base has processed it. Neither path reads extra fields from the JSON. Both only set componentId
 * from the Component attribute through reflection.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.EndActivity
{
    [Component(40003)]
    public class EndActivity : Activity
    {
        /// <summary>
        /// Marked JsonIgnore so Json.NET does not write the parent back out.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        public EndActivity() : base()
        {
            InitializeComponent();
        }

        public EndActivity(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                    this.componentId = attr.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// Used by the parameterless and null-JSON paths. The JSON path repeats the same lookup
        /// inline, so a change here must be mirrored there.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
                this.componentId = attr.ComponentId;
            
        }

        private object GetDefaultValue(string propName)
        {
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
    }
}
