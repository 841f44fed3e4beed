/*
 * Builds the service property for a calculated field, whose type comes from the field's result
 * type rather than from the base builder. Create stores that type string both as a service
 * property and as Type. EnsureOutputTypeServiceProperties then adds format settings for number,
 * currency and date/time results, and AssignTypeMapping is called last.
 */
using System;
using System.Globalization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties
{
  internal class CalculatedFieldServicePropertyBuilder : FieldServicePropertyBuilderBase
  {
    internal CalculatedFieldServicePropertyBuilder(IK2Field k2Field, FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo)
      : base(k2Field, fieldServicePropertyCreationInfo)
    {
    }

    public override Property Create()
    {
			Property property = base.Create();

			string propertyTypeAsString = K2Field.GetProperty<string>(SharePointField.ResultType);

			// --- Define the type as string
			property.MetaData.ServiceProperties.Add("calculatedfieldtypeasstring", propertyTypeAsString);
    	// Replaces the type that base.Create assigned; the switch in
    	// EnsureOutputTypeServiceProperties reads this string.
    	property.Type = propertyTypeAsString;

			EnsureOutputTypeServiceProperties(property);

			property.AssignTypeMapping();

      return property;
    }

    private void EnsureOutputTypeServiceProperties(Property prop)
    {
			// Matching ignores case, so 'Number' and 'NUMBER' take the same branch; any other
			// result type adds no extra service properties. Type must not be null here, since
			// ToUpper is called on it.
			switch (prop.Type.ToUpper(CultureInfo.InvariantCulture))
			{
				case "NUMBER":
					bool isPercentage;
					// 'Percentage' is added only when the field has that setting; otherwise the
					// key is absent.
					if (K2Field.TryGetProperty(K2Fields.CalculatedFieldIsPercentage, out isPercentage))
					{
						prop.MetaData.ServiceProperties.Add("Percentage", isPercentage);
					}
					EnsureDecimalsServiceProperty(prop);
					break;
				case "CURRENCY":
					var localeId = K2Field.GetProperty<int>(K2Fields.CalculatedFieldLocaleId);
					prop.MetaData.ServiceProperties.Add("CurrencyLocaleId", localeId);
					EnsureDecimalsServiceProperty(prop);
					break;
				case "DATETIME":
					var displayFormat = K2Field.GetProperty<string>(K2Fields.CalculatedFieldDisplayFormat);
					prop.MetaData.ServiceProperties.Add("DisplayFormat", displayFormat);
					break;
			}
		}

    /// <summary>
    /// Both NUMBER and CURRENCY end here, so each of them always gets a 'Decimals' entry, holding
    /// either the field's value or -1.
    /// </summary>
    private void EnsureDecimalsServiceProperty(Property prop)
    {
      int decimals;
      if (K2Field.TryGetProperty(K2Fields.CalculatedFieldDecimalPlaces, out decimals))
      {
        prop.MetaData.ServiceProperties.Add("Decimals", decimals);
      }
      else
      {
        // default to no decimals
        prop.MetaData.ServiceProperties.Add("Decimals", -1);
      }
    }
  }
}
