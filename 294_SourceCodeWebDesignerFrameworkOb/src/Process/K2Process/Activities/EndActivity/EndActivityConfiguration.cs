/*
 * Holds an end activity's configuration object, endConfig, and builds it empty or from a JSON
 * object after the ActivityConfiguration base has processed it. The JSON path copies endConfig
 * when the key exists and otherwise takes the type's default. Every path then sets componentId,
 * 40004 for this class, from the Component attribute.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.EndActivity
{
    [Component(40004)]
    public class EndActivityConfiguration : ActivityConfiguration
    {
        #region Properties
        [JsonIgnore]
        public object parent { get; set; }
        public EndConfig endConfig { get; set; }
        #endregion
        public EndActivityConfiguration() : base()
        {
            InitializeComponent();
        }

        public EndActivityConfiguration(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // Without the key, GetDefaultValue returns null if EndConfig is a reference type,
                // or a default instance if it is a value type.
                this.endConfig = (((dynamic)jsonObject).endConfig != null) ? ((dynamic)jsonObject).endConfig : GetDefaultValue("endConfig");
                ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                    this.componentId = attr.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
                this.componentId = attr.ComponentId;
            
        }

        /// <summary>
        /// Throws a NullReferenceException if propName does not match a public property, because
        /// GetProperty then returns null.
        /// </summary>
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
