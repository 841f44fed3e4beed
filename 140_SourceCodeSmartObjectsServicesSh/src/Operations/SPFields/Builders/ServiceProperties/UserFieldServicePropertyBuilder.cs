using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Builder class for constructing a <see cref="Property"/> using <see cref="IK2Field"/>.
	/// </summary>
	internal class UserFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="UserFieldServicePropertyBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		internal UserFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
			: base(k2Field, fieldServicePropertyCreationInfo)
		{

		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates the <see cref="Property"/> instance.
		/// </summary>
		/// <returns>
		/// The constructed <see cref="Property"/> instance.
		/// </returns>
		public override Property Create()
		{
			var property = base.Create();

			// These settings are read as strings rather than booleans or numbers, so they reach
			// the metadata in their raw text form.
			var enforceUnique = K2Field.GetProperty<string>(Constants.SharePointField.EnforceUniqueValues);
			var allowMultiples = K2Field.GetProperty<string>(Constants.SharePointField.AllowMultipleValues);
			var userSelectionMode = K2Field.GetProperty<string>(Constants.SharePointField.UserSelectionMode);
			var userSelectionScope = K2Field.GetProperty<string>(Constants.SharePointField.UserSelectionScope);
			var lookupField = K2Field.GetProperty<string>(Constants.SharePointField.LookupField);

			property.MetaData.ServiceProperties.Add("EnforceUniqueValues", enforceUnique);
			property.MetaData.ServiceProperties.Add("AllowMultiples", allowMultiples);
			property.MetaData.ServiceProperties.Add("UserSelectionMode", userSelectionMode);
			property.MetaData.ServiceProperties.Add("UserSelectionScope", userSelectionScope);
			// Lowercase "lookupfield" matches the key style of the base metadata, not the other
			// user settings above.
			property.MetaData.ServiceProperties.Add("lookupfield", lookupField);

			// Called last, after the base type mapping and all metadata are in place, so the
			// person column gets its own value type.
			property.ChangeInternalValuePropertyType();

			return property;
		}

		#endregion
	}
}
