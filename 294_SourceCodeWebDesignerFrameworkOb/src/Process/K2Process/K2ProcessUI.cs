/*
 * Represents the user-interface part of a process and stamps it with the component id declared on
 * its own class. Both construction paths, empty or from controller-supplied JSON, read the
 * ComponentAttribute of the runtime type and copy its id into componentId.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(50004)]
    public class K2ProcessUI : ProcessUI
    {
        [JsonIgnore()]
        public object parent { get; set; }
        public K2ProcessUI()
        {
            this.InitializeComponent();
        }
        public K2ProcessUI(ComponentController controller, object parent, JObject jsonObject)
                :
                base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if ((jsonObject != null))
            {
                // This runs after the base constructor, so the class attribute's id replaces any
                // componentId assigned while the JSON was loaded.
                var attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if ((attr != null))
                {
                    this.componentId = attr.ComponentId;
                }
            }
            else
            {
                this.InitializeComponent();
            }
        }
        private void InitializeComponent()
        {
            var attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if ((attr != null))
            {
                this.componentId = attr.ComponentId;
            }
        }
        /// <summary>
        /// Gives a zeroed value for value-type properties, for example false for a bool, and null
        /// for reference types.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var propType = this.GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType)
            {
                return System.Activator.CreateInstance(propType);
            }
            else
            {
                return null;
            }
        }
    }
}
