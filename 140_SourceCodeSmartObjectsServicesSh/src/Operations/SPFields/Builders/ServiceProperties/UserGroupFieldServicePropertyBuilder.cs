using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Builder class for constructing a <see cref="Property"/> using <see cref="IK2Field"/>.
	/// </summary>
	internal class UserGroupFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="UserGroupFieldServicePropertyBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		internal UserGroupFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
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

			// This builder reads the term store and term set identifiers just as the taxonomy
			// builder does, under the same lowercase keys.
			var termStoreId = K2Field.GetProperty<string>(Constants.SharePointField.TermStoreId);
			var termSetId = K2Field.GetProperty<string>(Constants.SharePointField.TermSetId);

			property.MetaData.ServiceProperties.Add("termstoreid", termStoreId);
			property.MetaData.ServiceProperties.Add("termsetid", termSetId);

			// Must follow base.Create(), which assigns the type mapping this call changes.
			property.ChangeInternalValuePropertyType();

			return property;
		}

		#endregion
	}
}
