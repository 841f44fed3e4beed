/*
 * Defines the default workflow event and its configuration as components that stamp their numeric
 * id onto the base class. Each can be built empty, or by a controller with a parent and optional
 * JSON. Either way the id is read by reflection from the Component attribute on the runtime type.
 * The parent is stored locally but left out of JSON output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.DefaultE
{
	[Component(30013)]
	public class DefaultEvent : Event
    {
		[JsonIgnore]
		public Object parent { get; set; } = null;

		public DefaultEvent()
        {
			InitializeComponent();
		}

		/// <summary>
		/// The base constructor runs first, so the attribute id set here replaces any componentId
		/// the base assigned; with no attribute, the base value stays.
		/// </summary>
		public DefaultEvent(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject) {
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
		/// Returns the default for a named public property: a value type such as int gives 0
		/// through Activator, and a reference type gives null. An unknown name makes GetProperty
		/// return null, so reading PropertyType throws.
		/// </summary>
		private object GetDefaultValue(string propName) {
			System.Type t = base.GetType().GetProperty(propName).PropertyType;
			if (t.IsValueType) {
				return Activator.CreateInstance(t);
			}
			return null;
		}
	}

	[Component(30014)]
	public class DefaultEventConfiguration : EventConfiguration
    {
		[JsonIgnore]
		public Object parent { get; set; } = null;

		public DefaultEventConfiguration()
        {
			InitializeComponent();
		}

		public DefaultEventConfiguration(ComponentController controller, Object parent, JObject jsonObject) : base(controller, parent, jsonObject) {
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

		private object GetDefaultValue(string propName) {
			System.Type t = base.GetType().GetProperty(propName).PropertyType;
			if (t.IsValueType) {
				return Activator.CreateInstance(t);
			}
			return null;
		}
	}

}
