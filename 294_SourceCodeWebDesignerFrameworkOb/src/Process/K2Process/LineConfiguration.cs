/*
 * Holds the settings of a process line, here the associatedOutcomeReference string, and can be
 * created empty or from controller-supplied JSON. In both paths its componentId comes from the
 * ComponentAttribute on the runtime class, and it is read after the base constructor has run.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(40013)]
    public class LineConfiguration : Configuration
    {
        [JsonIgnore()]
        public object parent { get; set; }
        public LineConfiguration()
        {
            this.InitializeComponent();
        }
        public LineConfiguration(ComponentController controller, object parent, JObject jsonObject)
                :
                base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if ((jsonObject != null))
            {
                // When the JSON has no associatedOutcomeReference member, GetDefaultValue resolves
                // the property's type by reflection. Because that type is string, the result is
                // null rather than an empty string.
                this.associatedOutcomeReference = ((string)(((dynamic)jsonObject).associatedOutcomeReference != null ? ((dynamic)jsonObject).associatedOutcomeReference : this.GetDefaultValue(nameof(this.associatedOutcomeReference))));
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
        /// <summary>
        /// This is reached only when no JSON is given, so associatedOutcomeReference keeps its
        /// default of null.
        /// </summary>
        private void InitializeComponent()
        {
            var attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if ((attr != null))
            {
                this.componentId = attr.ComponentId;
            }
        }
        public string associatedOutcomeReference{ get; set; }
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
