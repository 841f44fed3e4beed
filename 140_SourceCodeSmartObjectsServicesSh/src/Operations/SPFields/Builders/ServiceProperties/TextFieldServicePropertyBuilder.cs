using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Builder class for constructing a <see cref="Property"/> using <see cref="IK2Field"/>.
	/// </summary>
	internal class TextFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="TextFieldServicePropertyBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		internal TextFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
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

			int maxLength;

			// "CharacterLength" is added only when a maximum length is known; a missing key means
			// no limit was read.
			if (K2Field.TryGetProperty(Constants.SharePointField.MaxLength, out maxLength))
			{
				// The value is read again through GetProperty, so what is stored is that call's
				// result, not the TryGetProperty output.
				maxLength = K2Field.GetProperty<int>(Constants.SharePointField.MaxLength);
				property.MetaData.ServiceProperties.Add("CharacterLength", maxLength);
			}

			return property;
		}

		#endregion
	}
}
