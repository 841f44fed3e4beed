/*
 * Holds a wizard's method name, method type, names string and list of SmartWizardProperty entries,
 * built either empty or from a JSON object through a ComponentController. Both construction paths
 * set componentId from the class's Component attribute. Fields missing from the JSON fall back to
 * the type default of the matching property, found by reflection.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.References
{
  [Component(60020)]
  public class DefaultLoad : ValidatedComponent
  {
    /// <summary>
    /// JsonIgnore keeps the owner reference out of serialized output.
    /// </summary>
    [JsonIgnore]
    public object parent { get; set; }

    public DefaultLoad()
    {
      InitializeComponent();
    }

    public DefaultLoad(ComponentController controller, object parent, JObject jsonObject)
      : base(controller, parent, jsonObject)
    {
      this.parent = parent;
      if (jsonObject != null)
      {
        // A JSON field that is absent or null falls back to GetDefaultValue, which gives null here
        // because the property is a string.
        methodName = (((dynamic)jsonObject).methodName != null) ? ((dynamic)jsonObject).methodName : GetDefaultValue("methodName");
        methodType = (((dynamic)jsonObject).methodType != null) ? ((dynamic)jsonObject).methodType : GetDefaultValue("methodType");
        properties = controller.CreateVariantList<SmartWizardProperty>(this, ((dynamic)jsonObject).properties);
        names = (((dynamic)jsonObject).names != null) ? ((dynamic)jsonObject).names : GetDefaultValue("names");

        ComponentAttribute attribute = GetType().GetCustomAttribute<ComponentAttribute>();
        if (attribute != null)
          componentId = attribute.ComponentId;
      }
      else
        InitializeComponent();
    }

    /// <summary>
    /// Runs when there is no JSON, leaving an empty property list.
    /// </summary>
    private void InitializeComponent()
    {
      properties = new VariantListCollection<SmartWizardProperty>();

      ComponentAttribute attribute = GetType().GetCustomAttribute<ComponentAttribute>();
      if (attribute != null)
        componentId = attribute.ComponentId;
    }

    private object GetDefaultValue(string propName)
    {
      // For a value-type property such as int this returns 0; every property read here is a
      // string, so the result is null.
      Type propType = GetType().GetProperty(propName).PropertyType;
      if (propType.IsValueType)
        return Activator.CreateInstance(propType);
      else
        return null;
    }

    public string methodName { get; set; }

    public string methodType { get; set; }

    public VariantListCollection<SmartWizardProperty> properties { get; set; }

    public string names { get; set; }
  }
}
