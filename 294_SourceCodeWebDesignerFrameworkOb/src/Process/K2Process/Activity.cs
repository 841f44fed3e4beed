/*
 * Builds a workflow activity node, either empty or from its JSON form, restoring the start flag
 * and viewflow runtime node through the component controller. Both paths take the component id
 * from the Component attribute on the runtime type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
  [Component(40000)]
  public class Activity : ArtefactNode<ActivityConfiguration, ActivityUI, Event>
  {
    /// <summary>
    /// Not written to JSON; holds the owner given to the constructor.
    /// </summary>
    [JsonIgnore]
    public object parent { get; set; }

    public Activity() { InitializeComponent(); }

    public Activity(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
    {
      this.parent = parent;
      if (jsonObject != null)
      {
        dynamic json = jsonObject;
        // A missing flag falls back to the property type's default, which is false for bool.
        isStartActivity = json.isStartActivity != null ? json.isStartActivity : GetDefaultValue("isStartActivity");
        // A positive id lets the controller resolve the node; otherwise a new node is built from
        // the JSON.
        int id = controller.GetComponentId(json.viewflowRuntimeNode, typeof(ViewflowRuntimeNode));
        if (id > 0) viewflowRuntimeNode = controller.GetObject<ViewflowRuntimeNode>(this, json.viewflowRuntimeNode, id);
        else viewflowRuntimeNode = new ViewflowRuntimeNode(controller, this, json.viewflowRuntimeNode);
        ComponentAttribute knownComponent = GetType().GetCustomAttribute<ComponentAttribute>();
        if (knownComponent != null) { base.componentId = knownComponent.ComponentId; }
      }
      else InitializeComponent();
    }

    private void InitializeComponent()
    {
      viewflowRuntimeNode = new ViewflowRuntimeNode();
      ComponentAttribute knownComponent = GetType().GetCustomAttribute<ComponentAttribute>();
      if (knownComponent != null) { base.componentId = knownComponent.ComponentId; }
    }

    private object GetDefaultValue(string propName)
    {
      // propName must name a public property; otherwise GetProperty returns null and this line
      // throws.
      Type propType = GetType().GetProperty(propName).PropertyType;
      if (propType.IsValueType) return Activator.CreateInstance(propType);
      return null;
    }

    public bool isStartActivity { get; set; }

    public ViewflowRuntimeNode viewflowRuntimeNode { get; set; }
  }
}
