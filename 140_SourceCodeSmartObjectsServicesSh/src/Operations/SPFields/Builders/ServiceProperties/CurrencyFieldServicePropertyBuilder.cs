/*
 * Builds the service property for a currency field, adding decimal places, minimum and maximum
 * value and the currency locale to the base property. Missing or unreadable settings fall back to
 * defaults, so all four entries are always added.
 */
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  internal class CurrencyFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal CurrencyFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
      Property property = base.Create();

      int decimals;
      if (!K2Field.TryGetProperty(K2Fields.DecimalPlaces, out decimals))
      {
        // Two decimal places when the field gives none.
        decimals = 2;
      }
      
      double minimumValue;
      // Parsed with the invariant culture, allowing only a sign, a decimal point and an exponent.
      // '-12.5' and '1e3' parse, while '1,000', ' 5' or a null string fail and leave the bound
      // open at double.MinValue.
      if (!double.TryParse(K2Field.GetProperty<string>(SharePointField.MinimumValue), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out minimumValue))
      {
        minimumValue = double.MinValue;
      }

      double maximumValue;
      if (!double.TryParse(K2Field.GetProperty<string>(SharePointField.MaximumValue), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out maximumValue))
      {
        // An unparsable or absent maximum becomes double.MaxValue, meaning no upper bound.
        maximumValue = double.MaxValue;
      }
      
      int currencyLocaleId = K2Field.GetProperty<int>(SharePointField.CurrencyLocaleId);

      property.MetaData.ServiceProperties.Add("Decimals", decimals);
      property.MetaData.ServiceProperties.Add("MinimumValue", minimumValue);
      property.MetaData.ServiceProperties.Add("MaximumValue", maximumValue);
      property.MetaData.ServiceProperties.Add("CurrencyLocaleId", currencyLocaleId);

      return property;
    }
  }
}
