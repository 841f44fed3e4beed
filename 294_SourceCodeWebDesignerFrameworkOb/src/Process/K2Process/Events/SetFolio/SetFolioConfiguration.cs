/*
 * Holds a set-folio event configuration whose folio is an Expression, built either empty or from
 * JSON through the controller. Both paths set componentId from the class's Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using System;
using System.ComponentModel;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio
{
	[Core.Deployment.Component(30_008)]
	public class SetFolioConfiguration : EventConfiguration
	{
		[JsonIgnore]
		public object parent { get; set; }

		public Expression folioField { get; set; }

		public SetFolioConfiguration()
		{
			InitializeComponent();
		}

		public SetFolioConfiguration(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{
				// A positive id makes the controller supply the Expression for that id; zero or
				// less builds a new Expression from the JSON.
				int start = controller.GetComponentId(((dynamic)jsonObject).folioField, typeof(Expression));
				if (start > 0)
					this.folioField = controller.GetObject<Expression>(this, ((dynamic)jsonObject).folioField, start);
				else
					this.folioField = new Expression(controller, this, ((dynamic)jsonObject).folioField);
				var attribute = this.GetType().GetCustomAttribute<Core.Deployment.ComponentAttribute>();
				if (attribute != null)
					this.componentId = attribute.ComponentId;
			}
			else
			{
				// Null JSON gets the same defaults as the parameterless constructor.
				InitializeComponent();
			}
		}
		void InitializeComponent()
		{
			this.folioField = new Expression();
			Core.Deployment.ComponentAttribute attribute = this.GetType().GetCustomAttribute<Core.Deployment.ComponentAttribute>();
			if (attribute != null)
				this.componentId = attribute.ComponentId;
		}
		/// <summary>
		/// Returns a new default for value-type properties, such as 0 for an int, and null for
		/// reference types such as folioField.
		/// </summary>
		object GetDefaultValue(string propName)
		{
			var prop = this.GetType().GetProperty(propName);
			var type = prop.PropertyType;
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			return null;
		}
	}
}
