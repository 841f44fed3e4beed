#define CODE_ANALYSIS
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
	/// <summary>
	/// Represents a configured return statement on the designer form.
	/// </summary>
	[Component(80108)]
	public class ConfiguredReturnStatement: ConfiguredStatement
	{
		/// <summary>
		/// Gets or sets the parent object.
		/// </summary>
		/// <value>The parent.</value>
		[JsonIgnore]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
		public object parent { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfiguredReturnStatement"/> class.
		/// </summary>
		public ConfiguredReturnStatement() { InitializeComponent(); }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfiguredReturnStatement" /> class.
		/// </summary>
		/// <param name="controller">A lookup repository.</param>
		/// <param name="parent">The parent ConfiguredObject.</param>
		/// <param name="jsonObject">The JSON representation of this object.</param>
		public ConfiguredReturnStatement(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
			// Stored separately from the base call so this class exposes its own parent, excluded
			// from JSON output.
			this.parent = parent;
			if (jsonObject != null)
			{
				// A positive id means the controller knows the concrete type for this JSON and
				// builds it through GetObject.
				int id = controller.GetComponentId(((dynamic)jsonObject).value, typeof(Expression));
				if (id > 0)
				{
					value = controller.GetObject<Expression>(this, ((dynamic)jsonObject).value, id);
				}
				else
				{
					// Zero or a negative id falls back to a plain Expression built directly from
					// the JSON.
					value = new Expression(controller, this, ((dynamic)jsonObject).value);
				}
				// The component id comes from the class attribute, 80108 here, not from the JSON.
				ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();
				if (attr != null) componentId = attr.ComponentId;
			}
			else
			{
				// Without JSON the statement gets an empty Expression and the attribute id, as
				// with the parameterless constructor.
				InitializeComponent();
				return;
			}
		}

		/// <summary>
		/// Keeps the parameterless and JSON-less paths identical: an empty Expression, never a null
		/// value, plus the attribute id.
		/// </summary>
		private void InitializeComponent()
		{
			value = new Expression();
			ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();
			if (attr != null) componentId = attr.ComponentId;
		}

		private object GetDefaultValue(string propName)
		{
			System.Type type = GetType().GetProperty(propName).PropertyType;
			if (type.IsValueType) return System.Activator.CreateInstance(type);
			return null;
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "value")]
		public Expression value { get; set; }
	}
}
