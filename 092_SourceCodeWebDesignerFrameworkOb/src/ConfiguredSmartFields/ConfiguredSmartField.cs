/*
 * Builds a configured smart field component, either empty or from a JSON object. Each string and
 * enum property is read from the JSON; when a key is missing, it falls back to the default for
 * that property's type. The external reference definition is either looked up through the
 * controller or built fresh from the JSON fragment. The parent is stored but left out of JSON
 * serialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields
{
	[Component(-2)]
	public class ConfiguredSmartField : ValidatedComponent
	{
		[JsonIgnore]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
		public object parent { get; set; }

		public ConfiguredSmartField()
		{
			InitializeComponent();
		}

		public ConfiguredSmartField(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{
				dynamic json = jsonObject;
				// Missing keys fall back to GetDefaultValue, which gives null for the string
				// properties and the zero value for returnType.
				title = (string)(json.title != null ? json.title : GetDefaultValue("title"));
				customTitle = (string)(json.customTitle != null ? json.customTitle : GetDefaultValue("customTitle"));
				returnType = (ConfiguredSmartFieldTypes)(json.returnType != null ? json.returnType : GetDefaultValue("returnType"));
				designTimeValue = (string)(json.designTimeValue != null ? json.designTimeValue : GetDefaultValue("designTimeValue"));
				resolverType = (string)(json.resolverType != null ? json.resolverType : GetDefaultValue("resolverType"));
				// A positive id selects a GetObject lookup. Zero or below builds a new definition
				// from the same fragment, which is null when the key is absent.
				int id = controller.GetComponentId(json.externalReferenceDefinition, typeof(ExternalReferenceDefinition));
				if (id > 0)
				{
					externalReferenceDefinition = (ExternalReferenceDefinition)controller.GetObject<ExternalReferenceDefinition>(this, json.externalReferenceDefinition, id);
				}
				else
				{
					externalReferenceDefinition = new ExternalReferenceDefinition(controller, this, json.externalReferenceDefinition);
				}
			}
			else
			{
				// With null JSON, only externalReferenceDefinition is set, matching the
				// parameterless constructor.
				InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
			externalReferenceDefinition = new ExternalReferenceDefinition();
		}

		/// <summary>
		/// propName must name a public property of the runtime type. Value types get the Activator
		/// default, so returnType gets the enum value 0; reference types get null.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			var prop = GetType().GetProperty(propName);
			var type = prop.PropertyType;
			if (type.IsValueType)
			{
				return System.Activator.CreateInstance(type);
			}
			return null;
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "title")]
		public string title { get; set; }

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "custom")]
		public string customTitle { get; set; }

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "return")]
		public ConfiguredSmartFieldTypes returnType { get; set; }

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "design")]
		public string designTimeValue { get; set; }

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "resolver")]
		public string resolverType { get; set; }

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "external")]
		public ExternalReferenceDefinition externalReferenceDefinition { get; set; }
	}
}
