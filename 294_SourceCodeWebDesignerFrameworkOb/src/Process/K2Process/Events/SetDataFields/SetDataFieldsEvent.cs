/*
 * Defines the set-data-fields workflow event, a component with id 30000. Its constructors read
 * that id from the Component attribute by reflection and assign it to base.componentId. The parent
 * is kept out of serialized JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields
{
    [Component(30000)]
    public class SetDataFieldsEvent : Event
    {
		[JsonIgnore]
		public Object parent { get; set; } = null;

		public SetDataFieldsEvent() {
			InitializeComponent();
		}

		public SetDataFieldsEvent(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject) {
			this.parent = parent;
			if (jsonObject != null) {
				ComponentAttribute attribute = (ComponentAttribute)base.GetType().GetCustomAttribute(typeof(ComponentAttribute));
				if (attribute != null) {
					base.componentId = attribute.ComponentId;
				}
			} else {
				InitializeComponent();
			}
		}

		private void InitializeComponent() {
			ComponentAttribute attribute = (ComponentAttribute)base.GetType().GetCustomAttribute(typeof(ComponentAttribute));
			if (attribute != null) {
				base.componentId = attribute.ComponentId;
			}

		}

		/// <summary>
		/// propName must name a public property. Value types yield their zero value and reference
		/// types yield null.
		/// </summary>
		private object GetDefaultValue(string propName) {
			System.Type t = base.GetType().GetProperty(propName).PropertyType;
			if (t.IsValueType) {
				return Activator.CreateInstance(t);
			}
			return null;
		}

	}

}
