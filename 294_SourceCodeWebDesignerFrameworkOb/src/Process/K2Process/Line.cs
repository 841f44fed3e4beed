/*
 * Represents a process line built on ArtefactLink with LineConfiguration and LineUI as its parts,
 * and carries a ViewflowRuntimeLink. When loaded from JSON, the line either reuses a
 * ViewflowRuntimeLink the controller already resolves or builds a new one from the nested JSON,
 * then takes componentId from its class attribute. The parameterless path creates a fresh, empty
 * ViewflowRuntimeLink so the property is never left null after construction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(50002)]
    public class Line : ArtefactLink<LineConfiguration, LineUI>
    {
        [JsonIgnore()]
        public object parent { get; set; }
        public Line()
        {
            this.InitializeComponent();
        }
        public Line(ComponentController controller, object parent, JObject jsonObject)
                :
                base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if ((jsonObject != null))
            {
                // The controller maps the nested viewflowRuntimeLink JSON to an id. A positive id
                // makes GetObject supply the matching instance, while zero or less constructs a
                // new one from that JSON with this line as its parent.
                int id = ((int)(controller.GetComponentId(((dynamic)jsonObject).viewflowRuntimeLink, typeof(ViewflowRuntimeLink))));
                if ((id > 0))
                {
                    this.viewflowRuntimeLink = ((ViewflowRuntimeLink)(controller.GetObject<ViewflowRuntimeLink>(this, ((dynamic)jsonObject).viewflowRuntimeLink, id)));
                }
                else
                {
                    this.viewflowRuntimeLink = new ViewflowRuntimeLink(controller, this, ((dynamic)jsonObject).viewflowRuntimeLink);
                }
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
            this.viewflowRuntimeLink = new ViewflowRuntimeLink();
            var attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if ((attr != null))
            {
                this.componentId = attr.ComponentId;
            }
        }
        public ViewflowRuntimeLink viewflowRuntimeLink { get; set; }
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
