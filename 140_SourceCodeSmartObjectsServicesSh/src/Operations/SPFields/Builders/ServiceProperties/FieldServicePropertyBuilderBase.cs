/*
 * Turns an IK2Field's property bag into a service SDK Property. The constructor rejects a null
 * field, stores the field and creation info, makes sure the ServiceDefinedField flag exists, and
 * writes the UseInternalFieldNames setting onto the field. Create then copies the name, type,
 * display name and a fixed set of metadata entries into ServiceProperties, and calls
 * AssignTypeMapping last. The derived builders shown call base.Create first and then add their own
 * type-specific entries to the same ServiceProperties collection.
 */
using System;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Class used for constructing a <see cref="Property"/> object from an <see cref="IK2Field"/>.
	/// </summary>
	internal abstract class FieldServicePropertyBuilderBase : IServicePropertyBuilder<Property>
	{
		#region Properties

		/// <summary>
		/// Gets the <see cref="FieldServicePropertyCreationInfo"/> instance for the builder.
		/// </summary>
		internal FieldServicePropertyCreationInfo FieldServicePropertyBuildInfo { get; private set; }

		/// <summary>
		/// Gets the <see cref="IK2Field"/> selected.
		/// </summary>
		internal IK2Field K2Field { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes the <see cref="FieldServicePropertyBuilderBase" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		/// <param name="fieldServicePropertyBuildInfo">Additional information which dictates the contents of the <see cref="Property"/> being constructed.</param>
		/// <exception cref="ArgumentException">The parameter <paramref name="k2Field"/> is null and is required.</exception>
		internal FieldServicePropertyBuilderBase(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyBuildInfo)
		{
			// A null field is rejected before any state is stored, so later members can read
			// K2Field without checking it.
			if (k2Field == null)
			{
				throw new ArgumentException(nameof(k2Field));
			}

			K2Field = k2Field;
			FieldServicePropertyBuildInfo = fieldServicePropertyBuildInfo;

			bool serviceDefinedField;

			// An existing flag value is kept. Only a missing flag is set to false, so the later
			// boolean read of this flag in Create always finds a value.
			if (!K2Field.TryGetProperty(Constants.K2Fields.ServiceDefinedField, out serviceDefinedField))
			{
				K2Field.SetProperty(Constants.K2Fields.ServiceDefinedField, false);
			}

			// Overwrites any earlier value on the field with the current service setting, so the
			// field reflects the settings of the builder that last wrapped it.
			K2Field.SetProperty(Constants.K2Fields.UseInternalFieldNames, fieldServicePropertyBuildInfo.ServiceSettings.UseInternalFieldNames);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates the <see cref="Property"/> instance.
		/// </summary>
		/// <returns>
		/// The constructed <see cref="Property"/> instance.
		/// </returns>
		public virtual Property Create()
		{
			var property = new Property();

			var name = K2Field.GetProperty<string>(Constants.SharePointField.InternalName);
			property.Name = name;

			property.Type = K2Field.GetProperty<string>(Constants.SharePointField.TypeAsString);

			// When UseInternalFieldNames is on, the display name is the same internal name used
			// for Name. Otherwise it is the title resolved by K2Field.GetFieldTitle.
			var displayName = FieldServicePropertyBuildInfo.ServiceSettings.UseInternalFieldNames ? K2Field.GetProperty<string>(Constants.SharePointField.InternalName) : SharePoint15.Common.Models.K2Field.GetFieldTitle(K2Field);

			property.MetaData.DisplayName = displayName;

			string description;
			// Description is optional. When it is absent, an empty string is used, and the same
			// value goes to both MetaData.Description and the "description" entry.
			description = K2Field.TryGetProperty(Constants.SharePointField.Description, out description) ? K2Field.GetProperty<string>(Constants.SharePointField.Description) : string.Empty;
			property.MetaData.Description = description;
			property.MetaData.ServiceProperties.Add("description", description);

			var defaultValue = SharePoint15.Common.Models.K2Field.GetFieldDefaultValue(K2Field);
			property.MetaData.ServiceProperties.Add("defaultvalue", defaultValue);

			// Unlike the optional text properties, these flags are read directly with no fallback.
			var hidden = K2Field.GetProperty<bool>(Constants.SharePointField.Hidden);
			property.MetaData.ServiceProperties.Add("hidden", hidden);

			var readOnly = K2Field.GetProperty<bool>(Constants.SharePointField.ReadOnlyField);
			property.MetaData.ServiceProperties.Add("readonly", readOnly);

			var required = K2Field.GetProperty<bool>(Constants.SharePointField.Required);
			property.MetaData.ServiceProperties.Add("required", required);

			var sealed1 = K2Field.GetProperty<bool>(Constants.SharePointField.Sealed);
			property.MetaData.ServiceProperties.Add("sealed", sealed1);

			var serviceDefinedField = K2Field.GetProperty<bool>(Constants.K2Fields.ServiceDefinedField);
			property.MetaData.ServiceProperties.Add("servicedefined", serviceDefinedField);

			var typeAsString = K2Field.GetProperty<string>(Constants.SharePointField.TypeAsString);
			property.MetaData.ServiceProperties.Add("typeasstring", typeAsString);

			// Every property built here is marked as having a source field, whatever the field's
			// contents.
			property.MetaData.ServiceProperties.Add("hassourcefield", true);

			var entityPropertyName = K2Field.GetProperty<string>(Constants.SharePointField.EntityPropertyName);
			property.MetaData.ServiceProperties.Add("entitypropertyname", entityPropertyName);

			string validationFormula;
			// The validation formula and the validation message fall back to an empty string when
			// absent, matching how the description is handled.
			validationFormula = K2Field.TryGetProperty(Constants.SharePointField.ValidationFormula, out validationFormula) ? K2Field.GetProperty<string>(Constants.SharePointField.ValidationFormula) : string.Empty;
			property.MetaData.ServiceProperties.Add("validationformula", validationFormula);

			string validationMessage;
			validationMessage = K2Field.TryGetProperty(Constants.SharePointField.ValidationMessage, out validationMessage) ? K2Field.GetProperty<string>(Constants.SharePointField.ValidationMessage) : string.Empty;
			property.MetaData.ServiceProperties.Add("validationmessage", validationMessage);

			// Called last, once Type and the metadata have been set on the property.
			property.AssignTypeMapping();

			return property;
		}

		#endregion
	}
}
