/*
 * Builds a workflow rule expression component either empty or from a JSON object. The JSON
 * constructor reads five string settings, falling back to a type default when a value is missing.
 * It resolves the left operand through the controller when the controller reports a positive
 * component id for it, and otherwise builds a new Expression from that JSON. Both construction
 * paths end by copying the id from the Component attribute into componentId.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ConfiguredSmartFields = SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
	[Component(80013)]
	public class ConfiguredThisResponseExpression : ConfiguredExpression
	{
		/// <summary>
		/// Excluded from JSON output; the constructor stores the same parent it hands to the base
		/// class.
		/// </summary>
		[JsonIgnore]
		public object parent { get; set; }
		public ConfiguredThisResponseExpression() 
		{ 
			InitializeComponent();				
		}

		public ConfiguredThisResponseExpression(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject) 
		{
			this.parent = parent;
			if (jsonObject != null)
			{
				// A missing or null JSON value falls back to GetDefaultValue, which yields null
				// for these string properties.
				this.specialOperator = (string)(((dynamic)jsonObject).specialOperator == null? GetDefaultValue("specialOperator"):((dynamic)jsonObject).specialOperator);
				this.leftOperandType = (string)(((dynamic)jsonObject).leftOperandType == null? GetDefaultValue("leftOperandType"):((dynamic)jsonObject).leftOperandType);
				this.logicalOperator = (string)(((dynamic)jsonObject).logicalOperator == null? GetDefaultValue("logicalOperator"):((dynamic)jsonObject).logicalOperator);
				// A positive id reuses the controller's Expression instance; zero or less builds a
				// new Expression from the JSON, owned by this instance.
				int leftOperandValueIndex = controller.GetComponentId(((dynamic)jsonObject).leftOperandValue, typeof(Core.ConfiguredSmartFields.Expression));
				if (leftOperandValueIndex > 0)
				{
					this.leftOperandValue = (Core.ConfiguredSmartFields.Expression)controller.GetObject<Core.ConfiguredSmartFields.Expression>(this, ((dynamic)jsonObject).leftOperandValue, leftOperandValueIndex);
				}
				else
				{
					this.leftOperandValue = new Core.ConfiguredSmartFields.Expression(controller, this, ((dynamic)jsonObject).leftOperandValue);
				}
				this.taskActionReference = (string)(((dynamic)jsonObject).taskActionReference == null? GetDefaultValue("taskActionReference"):((dynamic)jsonObject).taskActionReference);
				this.taskActionTitle = (string)(((dynamic)jsonObject).taskActionTitle == null? GetDefaultValue("taskActionTitle"):((dynamic)jsonObject).taskActionTitle);


				ComponentAttribute componentAttribute = (ComponentAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ComponentAttribute));
				if (componentAttribute != null)
				{
					this.componentId = componentAttribute.ComponentId;
				}
			}
			else
			{
				// A null jsonObject still gets an empty left operand and a componentId.
				InitializeComponent();
			}



		}

		private void InitializeComponent()
		{



			this.leftOperandValue = new Core.ConfiguredSmartFields.Expression();


			ComponentAttribute componentAttribute = (ComponentAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ComponentAttribute));
			if (componentAttribute != null)
			{
				this.componentId = componentAttribute.ComponentId;
			}
		}

		/// <summary>
		/// propName must name a public property of this type. For "specialOperator" (string) this
		/// returns null; an int property would give 0.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			Type type = GetType().GetProperty(propName).PropertyType;
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		public string specialOperator { get; set; }
		public string leftOperandType { get; set; }
		public string logicalOperator { get; set; }

		public Core.ConfiguredSmartFields.Expression leftOperandValue { get; set; }
		public string taskActionReference { get; set; }
		public string taskActionTitle { get; set; }
	}
}
