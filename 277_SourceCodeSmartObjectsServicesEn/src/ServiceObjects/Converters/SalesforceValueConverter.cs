/*
 * Maps Salesforce field types to SmartObject types and converts JSON values returned by Salesforce
 * into .NET values for return properties. TryConvert sends JProperty values down a private path
 * keyed on the property's SoType and leaves every other value to the base ValueConverter. Time
 * fields become a TimeSpan, and other JSON scalars are returned as stored. A failed conversion
 * yields the base converter's default for that type instead of throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using SourceCode.SmartObjects.Services.Helpers.Execute;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Converters
{
    internal class SalesforceValueConverter : ValueConverter
    {
        #region Public Methods

        public override bool TryConvert(ReturnProperty returnProperty, object value, out object result)
        {
            if (returnProperty == null)
            {
                throw new ArgumentNullException(nameof(returnProperty));
            }

            // Only JSON.NET properties get the Salesforce-specific handling; any other value, null
            // included, falls back to the base conversion.
            var jProperty = value as JProperty;
            if (jProperty == null)
            {
                return base.TryConvert(returnProperty, value, out result);
            }

            return TryConvert(returnProperty.SoType, jProperty, out result);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The match on the type string is case-sensitive, and unlisted types fall to Text, so an
        /// unknown Salesforce type still produces a usable text property. Compound address and
        /// location fields are the only ones mapped to MultiValue.
        /// </summary>
        internal static SoType GetSoType(SObjectField sObjectField)
        {
            sObjectField.ThrowIfNull(nameof(sObjectField));
            switch (sObjectField.Type)
            {
                case "reference": // No primative type
                    return SoType.Text;

                case "boolean":
                    return SoType.YesNo;

                case "id": // No primative type
                    return SoType.Text;

                case "datetime":
                    return SoType.DateTime;

                case "date":
                    return SoType.Date;

                case "picklist":
                    return SoType.Text;

                case "string":
                    return SoType.Text;

                case "textarea":
                    return SoType.Text;

                case "double":
                    return SoType.Decimal;

                case "currency":
                    return SoType.Decimal;

                case "int":
                    return SoType.Number;

                case "url":
                    return SoType.Text;

                case "base64": // No other suitable primative available
                    return SoType.File;

                case "time":
                    return SoType.Time;

                case "percent":
                    return SoType.Decimal;

                case "email":
                    return SoType.Text;

                case "anyType":
                    return SoType.Text;

                case "phone":
                    return SoType.Text;

                case "combobox":
                    return SoType.Text;

                case "encryptedstring":
                    return SoType.Text;

                case "multipicklist":
                    return SoType.Text;

                case "address":
                case "location":
                    return SoType.MultiValue;

                default:
                    return SoType.Text;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true with the raw JSON value, or with a TimeSpan for Time properties;
        /// "10:30:00", for example, becomes 10:30. A property whose value is not a JValue, such as
        /// a nested object, leaves jValue null. The resulting exception is caught, so the caller
        /// receives false and the default value for the SoType's .NET type.
        /// </summary>
        private bool TryConvert(SoType soType, JProperty jProperty, out object result)
        {
            try
            {
                var jValue = jProperty.Value as JValue;
                if (soType == SoType.Time)
                {
                    result = jValue.Value == null
                        ? null
                        : (object)Convert.ToDateTime(jValue.Value, CultureInfo.InvariantCulture).TimeOfDay;
                }
                else
                {
                    result = jValue.Value;
                }

                return true;
            }
            catch
            {
                result = GetDefaultValue(GetDotNetType(soType));
                return false;
            }
        }
        #endregion
    }
}
