using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
	[Component(10006)]
	public class SmartFormField : ConfiguredSmartField
	{
		[JsonIgnore]
		public object parent { get; set; }

		public SmartFormField()
		{
			InitializeComponent();
		}

		public SmartFormField(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
			// Kept separately from the base and excluded from JSON serialization.
			this.parent = parent;

			if (jsonObject != null)
			{
				// A present but non-string JSON value is assigned through dynamic conversion at
				// runtime; a missing value falls back to the property type's default, which for
				// this string property is null.
				smartFormFieldReference = ((dynamic)jsonObject).smartFormFieldReference != null ? ((dynamic)jsonObject).smartFormFieldReference : GetDefaultValue("smartFormFieldReference");
				// The component id is set here only when JSON is supplied; the null-JSON path sets
				// it through InitializeComponent instead, so both paths end with the attribute's
				// id.
				var attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
				if (attribute != null)
				{
					base.componentId = attribute.ComponentId;
				}
			}
			else
			{
				InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
			var attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();

			if (attribute != null)
			{
				base.componentId = attribute.ComponentId;
			}

		}

		/// <summary>
		/// Returns a default value for the type of a given property
		/// </summary>
		/// <param name="propName">The name of the property whose type determines the default value</param>
		/// <returns>An instance of the type if it is a value type, otherwise <c>null</c></returns>
		private object GetDefaultValue(string propName)
		{
			// GetProperty returns null for an unknown name, so propName must name a public
			// property of this type.
			Type type = this.GetType().GetProperty(propName).PropertyType;
			// Non-nullable types cannot be null, so construct an instance  
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			return null;
		}


		public string smartFormFieldReference { get; set; }
	}
}
