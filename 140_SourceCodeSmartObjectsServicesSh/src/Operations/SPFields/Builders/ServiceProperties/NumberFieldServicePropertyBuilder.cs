/*
 * Adds numeric limits and formatting metadata to the base Property for number fields. The minimum
 * and maximum are parsed as doubles in the current culture, and a missing or unparsable bound
 * becomes the widest double value, which leaves that side effectively unbounded. The percentage
 * flag is added only when the field carries it, while the decimal count is always added, with -1
 * when unset.
 */
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
	using Constants = SharePoint15.Common.Constants;

	/// <summary>
	/// Builder class for constructing a <see cref="Property"/> using <see cref="IK2Field"/>.
	/// </summary>
	internal class NumberFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
	{
		#region Constructors

		/// <summary>
		/// Initializes the <see cref="NumberFieldServicePropertyBuilder" /> class.
		/// </summary>
		/// <param name="k2Field">The <see cref="IK2Field"/> object containing the appropriate information.</param>
		internal NumberFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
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

			double minValue;

			// Sign, decimal point and exponent are allowed, but thousands separators are not. In a
			// culture using '.' for decimals, "1.5E3" parses to 1500, while "1,000" fails and
			// falls back. A null string also fails the parse.
			if (!double.TryParse(K2Field.GetProperty<string>(Constants.SharePointField.MinimumValue), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.CurrentCulture, out minValue))
			{
				minValue = double.MinValue;
			}

			double maxValue;

			if (!double.TryParse(K2Field.GetProperty<string>(Constants.SharePointField.MaximumValue), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.CurrentCulture, out maxValue))
			{
				maxValue = double.MaxValue;
			}

			property.MetaData.ServiceProperties.Add("MinimumValue", minValue);
			property.MetaData.ServiceProperties.Add("MaximumValue", maxValue);

			bool percentage;

			// The "Percentage" entry is omitted entirely when the field has no such property,
			// rather than defaulting to false.
			if (K2Field.TryGetProperty(Constants.K2Fields.IsPercentage, out percentage))
			{
				property.MetaData.ServiceProperties.Add("Percentage", percentage);
			}

			int decimals;

			// -1 stands for an unset decimal count, so the "Decimals" entry is always present.
			if (!K2Field.TryGetProperty(Constants.K2Fields.DecimalPlaces, out decimals))
			{
				decimals = -1;
			}

			property.MetaData.ServiceProperties.Add("Decimals", decimals);

			return property;
		}

		#endregion
	}
}
