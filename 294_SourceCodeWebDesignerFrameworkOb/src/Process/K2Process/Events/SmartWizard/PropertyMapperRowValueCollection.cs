/*
 * Builds one property-mapper row, holding an Expression value plus a token reference, row title
 * and parameter flag, either empty or from a JSON object. The JSON path asks the controller
 * whether the value is a known Expression component and resolves it that way, or else builds a new
 * Expression from the raw JSON. Missing scalar fields fall back to their type defaults. Both paths
 * take componentId from the class's Component attribute.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;
using System.Xml.XPath;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard
{
	[Component(60043)]
	public class PropertyMapperRowValueCollection : ValidatedComponent
	{
		/// <summary>
		/// Excluded from JSON output; holds the owner passed to the constructor.
		/// </summary>
		[JsonIgnore]
		public object parent { get; set; }
		public Expression value { get; set; }

		public string tokenReference {get;set;}
		public string rowTitleForViewModel {get;set;}
		public bool isParameter {get;set;}
		
		public PropertyMapperRowValueCollection()
		{
      InitializeComponent();
		}
		public PropertyMapperRowValueCollection(ComponentController controller, object parent, JObject jsonObject):
		 base(controller,parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{				
				dynamic json = jsonObject;
				// A positive id means the controller recognises json.value as an Expression
				// component, so it is resolved through GetObject. Otherwise a new Expression is
				// parsed with this row as owner.
				int valueComponentId = controller.GetComponentId(json.value, typeof(Expression));
				if (valueComponentId > 0)
				{
					value = controller.GetObject<Expression>(this, json.value, valueComponentId);
				}
				else
				{
					value = new Expression(controller, this, json.value);
				}
				// Absent fields get their type default: null for the two strings and false for
				// isParameter.
				tokenReference = json.tokenReference != null ? json.tokenReference : GetDefaultValue("tokenReference");
				rowTitleForViewModel = json.rowTitleForViewModel != null ? json.rowTitleForViewModel : GetDefaultValue("rowTitleForViewModel");
				isParameter = json.isParameter != null ? json.isParameter : GetDefaultValue("isParameter");
				
				var componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
				if (componentAttribute != null)
				{
					componentId = componentAttribute.ComponentId;
				}
			}
			else
			{
				// Null JSON yields the same empty state as the parameterless constructor.
				InitializeComponent();
			}

		}
		private void InitializeComponent()
		{	
			value = new Expression();
			var componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
			if (componentAttribute != null)
			{
				componentId = componentAttribute.ComponentId;
			}
		}

		/// <summary>
		/// Looks up the named property by reflection and returns a zero-initialised instance for
		/// value types, or null for reference types.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			var type = this.GetType().GetProperty(propName).PropertyType;
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			else
			{
				return null;
			}
		}
	}
}
