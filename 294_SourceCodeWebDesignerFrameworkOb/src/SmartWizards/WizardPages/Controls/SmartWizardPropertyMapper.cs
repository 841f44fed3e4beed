/*
 * Builds a wizard property-mapper control, either empty or from a JSON object, filling its
 * heading, icon, three variant lists and data-field flag. The JSON constructor reads each value
 * through a dynamic view and falls back to a reflected default when a key is absent, while the
 * controller builds the lists. Without JSON, empty lists are created instead. Both paths finish by
 * copying the class's Component attribute id into componentId.
 */
using System;
using System.Reflection;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
	#region SmartWizardPropertyMapper

	[Component(60010)]
	public class SmartWizardPropertyMapper : SmartWizardControl
	{
		#region Public Properties

		public string heading { get; set; }
		public string icon { get; set; }
		public VariantListCollection<PropertyMapperRow> rows { get; set; }
		public VariantListCollection<PropertyMapperRow> groupings { get; set; }
		public bool mapToDataFields { get; set; }
		public VariantListCollection<SmartWizardPropertyMapperProperty> properties { get; set; }
		#endregion

		#region Internal Properties

		[JsonIgnore]
		public object parent { get; set; }

		#endregion Internal Properties

		#region Public Methods

		public SmartWizardPropertyMapper()
		{
			InitializeComponent();
		}

		public SmartWizardPropertyMapper(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{
				dynamic json = jsonObject;

				// A missing key falls back to GetDefaultValue, which gives null for these string
				// properties.
				heading = (json.heading != null) ? json.heading : GetDefaultValue("heading");
				icon = (json.icon != null) ? json.icon : GetDefaultValue("icon");

				rows = controller.CreateVariantList<PropertyMapperRow>(this, json.rows);
				groupings = controller.CreateVariantList<PropertyMapperRow>(this, json.groupings);
				// For this bool property the fallback is a boxed false, the default of its value
				// type.
				mapToDataFields = (json.mapToDataFields != null) ? json.mapToDataFields : GetDefaultValue("mapToDataFields");

				properties = controller.CreateVariantList<SmartWizardPropertyMapperProperty>(this, json.properties);

				// Attributes of type Component need to set ComponentId once the component has been deserialized and all 
				// separate property objects are loaded.
				ComponentAttribute attribute = GetType().GetCustomAttribute<ComponentAttribute>();
				if (attribute != null)
				{
					componentId = attribute.ComponentId;
				}
			}
			else
			{
				// Without JSON the lists start empty rather than null.
				InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
			rows = new VariantListCollection<PropertyMapperRow>();
			groupings = new VariantListCollection<PropertyMapperRow>();
			properties = new VariantListCollection<SmartWizardPropertyMapperProperty>();

			// Attributes of type Component need to set ComponentId once the component has been deserialized and all 
			// separate property objects are loaded.
			ComponentAttribute attribute = GetType().GetCustomAttribute<ComponentAttribute>();
			if (attribute != null)
			{
				componentId = attribute.ComponentId;
			}
		}

		/// <summary>
		/// Finds the named property by reflection and returns the property type's default:
		/// zero-valued for value types (false for bool) and null otherwise. The name must match a
		/// public property, or GetProperty returns null and reading PropertyType throws.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			Type propType = GetType().GetProperty(propName).PropertyType;
			if (propType.IsValueType)
			{
				return Activator.CreateInstance(propType);
			}

			return null;
		}

		#endregion Public Methods

	}

	#endregion SmartWizardPropertyMapper
}
