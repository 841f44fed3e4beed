using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Builder class for constructing a <see cref="Property"/> using <see cref="IK2Field"/>.
	/// </summary>
	internal class UrlFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="UrlFieldServicePropertyBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		internal UrlFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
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

			// The display format is passed through as a string, and it is added even when it is
			// null.
			var urlDisplayFormat = K2Field.GetProperty<string>(Constants.SharePointField.DisplayFormat);
			property.MetaData.ServiceProperties.Add("UrlDisplayFormat", urlDisplayFormat);

			return property;
		}

		#endregion
	}
}
