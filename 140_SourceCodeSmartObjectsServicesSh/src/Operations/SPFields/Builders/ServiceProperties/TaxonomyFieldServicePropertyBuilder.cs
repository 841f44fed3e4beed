using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Builder class for constructing a <see cref="Property"/> using <see cref="IK2Field"/>.
	/// </summary>
	internal class TaxonomyFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="TaxonomyFieldServicePropertyBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		internal TaxonomyFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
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
			// Base properties are filled first; the term store and term set identifiers are added
			// after so both are available to later taxonomy handling.
			var property = base.Create();

			var termStoreId = K2Field.GetProperty<string>(Constants.SharePointField.TermStoreId);
			var termSetId = K2Field.GetProperty<string>(Constants.SharePointField.TermSetId);

			// Keys are lowercase here, unlike the number and text settings, and lookups by key
			// must match this casing.
			property.MetaData.ServiceProperties.Add("termstoreid", termStoreId);
			property.MetaData.ServiceProperties.Add("termsetid", termSetId);

			// Runs after the base type mapping has been assigned, so it adjusts that mapping
			// rather than being overwritten by it.
			property.ChangeInternalValuePropertyType();

			return property;
		}

		#endregion
	}
}
