/*
 * Holds a name, title and value read from a JSON object and takes its componentId from the
 * ComponentAttribute on its runtime type. Both constructors set that id, either directly or
 * through InitializeComponent. The JSON constructor copies each member and falls back to
 * GetDefaultValue when a member is absent or null. The parent is kept on the instance but excluded
 * from JSON serialization.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(50009)]
    public class ItemReferenceProperty : ValidatedComponent
    {
        [JsonIgnore]
        public object parent
        {
            get;
            set;
        }

        public string name { get; set; }
        
        public string title { get; set; }
        
        public string value { get; set; }

        public ItemReferenceProperty()
        {
            this.InitializeComponent();
        }

        public ItemReferenceProperty(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // For an absent or null member, the fallback is the default of the property's
                // type, and for these string properties that is null.
                name = (((dynamic)jsonObject).name != null) ? ((dynamic)jsonObject).name : GetDefaultValue("name");
                title = (((dynamic)jsonObject).title != null) ? ((dynamic)jsonObject).title : GetDefaultValue("title");
                value = (((dynamic)jsonObject).value != null) ? ((dynamic)jsonObject).value : GetDefaultValue("value");
                var attribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null)
                {
                    this.componentId = attribute.ComponentId;
                }
            }
            else
            {
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var attribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
            {
                this.componentId = attribute.ComponentId;
            }
        }
        
        /// <summary>
        /// Value types get their zero value through Activator, and reference types get null;
        /// propName must name a public property of the runtime type, or GetProperty yields null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            else
            {
                return null;
            }
        }
    }
}
