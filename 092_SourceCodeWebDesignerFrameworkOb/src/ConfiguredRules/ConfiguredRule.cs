/*
 * Represents a rule made of a list of configured statements. The parameterless constructor starts
 * with an empty list. The controller constructor hands the JSON object to the base, records the
 * parent and, when JSON is given, has the controller build the statements list from the object's
 * statements member.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
	[Component(-2)]
	 public class ConfiguredRule : SourceCode.WebDesigner.Framework.ObjectModel.Core.Model.ValidatedComponent 
	{
		#region Ctor/Dtor
		public ConfiguredRule()
		{
			InitializeComponent();
		}
		
		public ConfiguredRule(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
			this.parent = parent;
			
			if(jsonObject != null)
			{
				// The dynamic cast reads the statements member at runtime; returning here skips
				// the empty-list setup so the parsed list is kept.
				this.statements = controller.CreateVariantList<ConfiguredStatement>(this, ((dynamic)jsonObject).statements);
				return;
			}
			InitializeComponent();
		}
		
		private void InitializeComponent()
		{
			this.statements = new VariantListCollection<ConfiguredStatement>();
		}

		#endregion

		#region Implementation
		/// <summary>
		/// Gets the default value for a property.
		/// </summary>
		/// <param name="propName">Name of the property.</param>
		private object GetDefaultValue(string propName)
		{
			Type type = this.GetType().GetProperty(propName).PropertyType;
			// Value types yield their zero value, e.g. 0 for an int property, while reference
			// types yield null.
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			return null;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Json.NET leaves the parent out when serializing.
		/// </summary>
		[JsonIgnore]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
		public Object parent { get; set; }
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "statements"), SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public VariantListCollection<ConfiguredStatement> statements { get; set; }
		#endregion
	}
}
