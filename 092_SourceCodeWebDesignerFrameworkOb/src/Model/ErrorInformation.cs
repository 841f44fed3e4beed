/*
 * Represents one error entry as a component that can be built empty or from a JSON object. The
 * JSON constructor reads each scalar from the matching JSON key, or falls back to the property
 * type's default when the key is absent. It converts the token array to a string list and has the
 * controller build the metadata dictionary. Both construction paths set componentId from the
 * class's Component attribute. The parameterless path and a null JSON object both start with empty
 * token and metadata collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Model
{
	[Component(1)]
	public class ErrorInformation : Component
	{
		#region Fields

		/// <summary>
		/// Kept out of Newtonsoft.Json output; the JSON constructor sets it to the same parent it
		/// passes to the base, while the parameterless constructor leaves it null.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
		public object parent { get; set; }

		#endregion

		#region Constructor(s)
		public ErrorInformation()
		{
			InitializeComponent();
		}

		public ErrorInformation(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{
				dynamic json = jsonObject;

				#region errorMessage

				// An absent key reads as null through dynamic access on a JObject, so the default
				// is used; for this string property that default is null.
				errorMessage = json.errorMessage != null ? json.errorMessage : GetDefaultValue("errorMessage");
				
				#endregion
				#region errorResourceTokens
				
				// A missing list becomes an empty list rather than null; a value that is not a
				// JSON array makes the cast throw.
				var errorResourceTokens = json.errorResourceTokens == null ? new List<string>() : (List<string>)((JArray) json.errorResourceTokens).ToObject<List<string>>();
				
				this.errorResourceTokens = errorResourceTokens;
				#endregion
				#region errorSeverity
				
				// For the enum property, GetDefaultValue returns a boxed enum whose value is zero,
				// so a missing key yields the ErrorSeverity member numbered 0.
				errorSeverity = json.errorSeverity != null ? json.errorSeverity : GetDefaultValue("errorSeverity");
				
				#endregion
				#region validationType
				
				validationType = json.validationType != null ? json.validationType : GetDefaultValue("validationType");
				
				#endregion
				#region propertyName
				
				propertyName = json.propertyName != null ? json.propertyName : GetDefaultValue("propertyName");
				
				#endregion
				#region reference
				
				reference = json.reference != null ? json.reference : GetDefaultValue("reference");
				
				#endregion
				#region hideShowMe
				
				// A missing key gives false here, since bool is a value type.
				hideShowMe = json.hideShowMe != null ? json.hideShowMe : GetDefaultValue("hideShowMe");
				
				#endregion
				#region metadata
				
				var metadata = controller.CreateVariantDictionary<string, object>(this, json.metadata);
				this.metadata = metadata;
				#endregion

				var attr = GetType().GetCustomAttribute<ComponentAttribute>();
				if (attr != null)
				{
					componentId = attr.ComponentId;
				}
			}
			else
			{
				// A null JSON object is treated like the parameterless constructor, so the
				// collections are still non-null.
				InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
			#region errorResourceTokens

			errorResourceTokens = new List<string>();
			
			#endregion
			#region metadata

			metadata = new VariantDictionaryCollection<string, object>();
			
			#endregion

			var attr = GetType().GetCustomAttribute<ComponentAttribute>();
			if (attr != null)
			{
				componentId = attr.ComponentId;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Works by reflection on the runtime type, so propName must exactly match a public
		/// property name. Value types get a fresh default instance (0, false, the zero enum value),
		/// and reference types get null.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			var propType = GetType().GetProperty(propName).PropertyType;
			return propType.IsValueType ? Activator.CreateInstance(propType) : null;
		}

		#endregion

		#region Properties

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "error")]
		public string errorMessage { get; set; }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "error")]
		public List<string> errorResourceTokens { get; set; }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "error")]
		public ErrorSeverity errorSeverity { get; set; }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "validation")]
		public ValidationTypes validationType { get; set; }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "property")]
		public string propertyName { get; set; }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "reference")]
		public string reference { get; set; }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "hide")]
		public bool hideShowMe { get; set; }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "metadata")]
		public VariantDictionaryCollection<string, object> metadata { get; set; }

        #endregion
    }
}
