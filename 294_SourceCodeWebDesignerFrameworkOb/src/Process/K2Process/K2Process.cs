/*
 * Builds a workflow process component, either empty or from a JSON object, keeping a
 * back-reference to its parent and copying jsonId from the JSON. In both cases the component id is
 * read by reflection from the Component attribute on the runtime type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
	[Component(50001)]
    public class K2Process : Process<K2ProcessConfiguration, K2ProcessUI, Activity, Line>
    {
		[JsonIgnore] //avoid circular reference
		public Object parent { get; set; }
		public K2Process()
		{
			InitializeComponent();
		}

		public K2Process(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;
			if (jsonObject != null)
			{
				// A missing jsonId falls back to GetDefaultValue, which yields null here because
				// jsonId is a string.
				this.jsonId = ((dynamic)jsonObject).jsonId != null ? ((dynamic)jsonObject).jsonId : GetDefaultValue("jsonId");
				ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
				if (componentAttribute != null)
				{
					this.componentId = componentAttribute.ComponentId;
				}
			}
			else
			{
				// With no JSON, only componentId is set, and jsonId stays null.
				this.InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
			ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
			if (componentAttribute != null)
			{
				this.componentId = componentAttribute.ComponentId;
			}
		}

		/// <summary>
		/// Returns a default instance for value-type properties, such as 0 for an int, and null for
		/// reference types.
		/// </summary>
		private Object GetDefaultValue(string propName)
		{
			Type propType = this.GetType().GetProperty(propName).PropertyType;
			if (propType.IsValueType)
			{
				return Activator.CreateInstance(propType);
			}
			else
			{
				return null;
			}
		}

		public string jsonId { get; set; }
    }
}
