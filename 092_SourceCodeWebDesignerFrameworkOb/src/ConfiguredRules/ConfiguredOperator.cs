#define CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
	/// <summary>
	/// Represents a configured operator on the designer form.
	/// </summary>
	[Component(-2)]
	public class ConfiguredOperator : ValidatedComponent
	{
		/// <summary>
		/// Gets or sets the parent object.
		/// </summary>
		/// <value>The parent.</value>
		[JsonIgnore]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
		public object parent { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfiguredOperator"/> class.
		/// </summary>
		public ConfiguredOperator()
		{
			// The parameterless constructor produces an empty operator; the hook does no work
			// here.
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfiguredOperator" /> class.
		/// </summary>
		/// <param name="controller">A lookup repository.</param>
		/// <param name="parent">The parent ConfiguredObject.</param>
		/// <param name="jsonObject">The JSON representation of this object.</param>
		public ConfiguredOperator(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
			// Stored separately from the base call so this class exposes its own parent, excluded
			// from JSON output.
			this.parent = parent;
			if (jsonObject != null)
			{
				// A missing directive gives null, since directive is a reference type and
				// GetDefaultValue returns null for it.
				directive = ((dynamic)jsonObject).directive != null ? ((dynamic)jsonObject).directive : GetDefaultValue("directive");
				// A missing index falls back to 0, the default of int created through Activator.
				index = ((dynamic)jsonObject).index != null ? ((dynamic)jsonObject).index : GetDefaultValue("index");
			}
			else
			{
				// Without JSON the operator keeps its empty state, as with the parameterless
				// constructor.
				InitializeComponent();
				return;
			}
		}

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Looks up the property by name, so propName must match a public property exactly or
		/// GetProperty returns null and this throws.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			System.Type type = GetType().GetProperty(propName).PropertyType;
			if (type.IsValueType) return System.Activator.CreateInstance(type);
			return null;
		}

		/// <summary>
		/// Gets or sets the directive.
		/// </summary>
		/// <value>The directive.</value>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "directive")]
		public string directive { get; set; }
		/// <summary>
		/// Gets or sets the index.
		/// </summary>
		/// <value>The index.</value>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "index")]
		public int index { get; set; }
	}
}
