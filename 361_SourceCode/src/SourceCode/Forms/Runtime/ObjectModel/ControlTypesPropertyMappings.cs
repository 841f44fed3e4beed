using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Management;

namespace SourceCode.Forms.Runtime.ObjectModel
{
	/// <summary>
	/// A class used to retrieve a serialized set of all the control types and their properties.
	/// </summary>
	public class ControlTypesPropertyMappings
	{
		private ControlTypeExplorer _controlExplorer;

		/// <summary>
		/// Replaceable factory so the parameterless constructor can obtain a different forms
		/// manager; the static constructor sets it to DefaultGetFormsManager.
		/// </summary>
		internal static Func<IPlatformAwareFormsManager> GetFormsManager { get; set; }

		internal static IPlatformAwareFormsManager DefaultGetFormsManager()
		{
			return ConnectionClass.GetInternalFormsManager("ALL");
		}

		static ControlTypesPropertyMappings()
		{
			GetFormsManager = DefaultGetFormsManager;
		}

		/// <summary>
		/// The constructor fetches the full list of control types from the forms manager.
		/// </summary>
		public ControlTypesPropertyMappings()
		{
			// The manager is disposed as soon as the control types are read, so only the explorer
			// outlives the constructor.
			using (IPlatformAwareFormsManager formsManager = GetFormsManager())
			{
				_controlExplorer = formsManager.GetControlTypes();
			}
		}

		public ControlTypesPropertyMappings(IPlatformAwareFormsManager formsManager)
		{
			// This constructor takes ownership of the passed manager and disposes it, so the
			// caller must not use it afterwards.
			using (formsManager)
			{
				_controlExplorer = formsManager.GetControlTypes();
			}
		}

		public string GetMappingsJson()
		{
			IDictionary<string, object> controls = new ExpandoObject();

			// Go trough all the control type and parse down the properties
			foreach (ControlTypeInfo controlType in _controlExplorer.ControlTypes)
			{
				if (controlType.Properties != null)
				{
					// Determine if this is a custom control type.
					bool iscustom = controlType.Group.Equals("Custom");

					IDictionary<string, object> current = new ExpandoObject();
					// Add throws on a duplicate control type name, so every name in the explorer
					// must be unique.
					controls.Add(controlType.Name, current);
					if (iscustom)
					{
						current.Add("ISCUSTOM", iscustom);
					}

					// Properties must be XML with a Properties root; a parse failure, or a missing
					// root that makes properties null, aborts the whole map.
					XDocument doc = XDocument.Parse(controlType.Properties);

					// Get the Properties section of the control type XML
					XElement properties = doc.Element("Properties");

					// Go through the elements Prop elements and check that they have an ID element.
					foreach (XElement element in properties.Elements("Prop"))
					{
						var id = element.Attribute("ID")?.Value;
						if (string.IsNullOrEmpty(id))
						{
							// A Prop without an ID cannot be keyed, so it is skipped rather than
							// failing the control.
							continue;
						}

						// Add the the Prop element with the current ID in the JSON
						IDictionary<string, object> prop = new ExpandoObject();
						// Keys are upper-cased, so IDs differing only in case collide and Add
						// throws.
						current.Add(id.ToUpperInvariant(), prop);
						prop.Add("ID", id);

						var propertyName = element.Attribute("propertyName")?.Value;
						// With no propertyName the lower-cased ID is used, e.g. ID "Width" gives
						// "width".
						prop.Add("PropertyName", !string.IsNullOrEmpty(propertyName) ? propertyName : id.ToLower());

						var category = element.Attribute("category")?.Value;
						if (!string.IsNullOrEmpty(category))
						{
							prop.Add("Category", category);
						}

						var type = element.Attribute("type")?.Value;
						if (!string.IsNullOrEmpty(type))
						{
							prop.Add("Type", type);
						}

						var setFunction = element.Attribute("setFunction")?.Value;
						if (!string.IsNullOrEmpty(setFunction))
						{
							prop.Add("SetFunction", setFunction);
						}

						// Custom icons needs special handling
						if (id.Equals("Icon", StringComparison.OrdinalIgnoreCase) && iscustom)
						{
							// Only custom controls carry the icon value into the map; for built-in
							// controls the Icon entry gets no Value.
							var value = element.Element("Value")?.Value;
							if (!string.IsNullOrEmpty(value))
							{
								prop.Add("Value", value);
							}
						}
					}
				}
			}

			return JsonConvert.SerializeObject(controls);
		}
	}
}
