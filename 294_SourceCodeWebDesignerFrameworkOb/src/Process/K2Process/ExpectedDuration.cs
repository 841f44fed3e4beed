/*
 * Holds a duration split into days, hours, minutes and seconds as a validated component, built
 * either empty or from a JSON object. The JSON constructor reads each of the four fields and falls
 * back to the int default of 0 when a field is absent. Both construction paths copy the component
 * id from the class's Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Linq;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
	/// <summary>
	/// Both constructors read this id back by reflection into componentId.
	/// </summary>
	[Component(30026)]
	public class ExpectedDuration : ValidatedComponent
	{
		[JsonIgnore]
		public object parent { get; set; }

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ExpectedDuration()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Instantiate a new ExpectedDuration object from a Json object
		/// </summary>
		/// <param name="jsonObject"></param>
		public ExpectedDuration(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{
				// An absent days field compares equal to null here, so GetDefaultValue supplies 0;
				// for example {"hours":2} gives days 0 and hours 2.
				this.days = ((dynamic)jsonObject).days == null ? (int)GetDefaultValue(nameof(this.days)) : (int)((dynamic)jsonObject).days;
				this.hours = ((dynamic)jsonObject).hours == null ? (int)GetDefaultValue(nameof(this.hours)) : (int)((dynamic)jsonObject).hours;
				this.minutes = ((dynamic)jsonObject).minutes == null ? (int)GetDefaultValue(nameof(this.minutes)) : (int)((dynamic)jsonObject).minutes;
				this.seconds = ((dynamic)jsonObject).seconds == null ? (int)GetDefaultValue(nameof(this.seconds)) : (int)((dynamic)jsonObject).seconds;

				var def = GetType().GetCustomAttribute<ComponentAttribute>();
				if (def != null)
				{
					this.componentId = def.ComponentId;
				}
			}
			else
			{
				// With no JSON, only the component id is set and all four fields stay 0.
				InitializeComponent();
			}
		}

		/// <summary>
		/// Set the defaults
		/// </summary>
		void InitializeComponent()
		{
			var def = GetType().GetCustomAttribute<ComponentAttribute>();
			if (def != null)
			{
				this.componentId = def.ComponentId;
			}
		}

		private object GetDefaultValue(string propName)
		{
			var property = GetType().GetProperty(propName);
			var type = property.PropertyType;

			// For the int properties this yields 0.
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		public int days { get; set; }

		public int hours { get; set; }

		public int minutes { get; set; }

		public int seconds { get; set; }
	}
}
