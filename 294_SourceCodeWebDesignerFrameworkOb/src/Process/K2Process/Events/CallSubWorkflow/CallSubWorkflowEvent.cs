/*
 * A sub-workflow call event that reads its componentId from its own Component attribute by
 * reflection, whether built empty or from a controller, parent and JSON object. The parent is also
 * kept here, but left out of JSON output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Reflection;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.CallSubWorkflow
{
  [Component(30021)]
  public class CallSubWorkflowEvent : Event
  {
    [JsonIgnore]
    public object parent { get; set; }

    public CallSubWorkflowEvent() { InitializeComponent(); }

    public CallSubWorkflowEvent(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
    {
      this.parent = parent;
      // Both branches set componentId the same way; without the attribute, it is not set here.
      if (jsonObject == null)
        this.InitializeComponent();
      else
      {
        ComponentAttribute customAttribute = (ComponentAttribute) this.GetType().GetCustomAttribute(typeof (ComponentAttribute));
        if (customAttribute == null)
          return;
        this.componentId = customAttribute.ComponentId;
      }
    }

    private void InitializeComponent()
    {
      ComponentAttribute customAttribute = (ComponentAttribute) this.GetType().GetCustomAttribute(typeof (ComponentAttribute));
      if (customAttribute == null)
        return;
      this.componentId = customAttribute.ComponentId;
    }

    private object GetDefaultValue(string propName)
    {
      Type propertyType = this.GetType().GetProperty(propName).PropertyType;
      // propName must name a public property of the runtime type; value types yield a zeroed
      // instance (0 for int), others null.
      return propertyType.IsValueType ? Activator.CreateInstance(propertyType) : (object) null;
    }
  }
}
