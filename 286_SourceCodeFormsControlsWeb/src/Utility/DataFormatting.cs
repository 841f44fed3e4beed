/*
 * Turns a JSON formatting description into a FormattingInfo holding a composite format pattern and
 * a customized NumberFormatInfo. ProcessFormat deserializes the string with JavaScriptSerializer
 * and starts from the number format of the culture named in cultureObject. It then overrides
 * separators, digits or the currency symbol according to the type field. Any type other than
 * Number, Currency or Percentage returns only the pattern.
 */
namespace SourceCode.Forms.Controls.Web.Utility
{
    using System.Globalization;
    using System.Web.Script.Serialization;

    public static class DataFormatting
    {
        /// <summary>
        /// Takes in a json formatting string and sets the appropriate culture and formatting.
        /// </summary>
        public static FormattingInfo ProcessFormat(string FormattingString)
        {
            FormattingInfo formattingInfo = new FormattingInfo();

            var serializer = new JavaScriptSerializer();
            dynamic formatObject = serializer.Deserialize<dynamic>(FormattingString);

            // Cloning gives a separate writable copy, so the overrides below don't touch the
            // culture's own format.
            var tempNfi = (NumberFormatInfo)new CultureInfo((string)formatObject["formatObject"]["cultureObject"]["Name"]).NumberFormat.Clone();

            string type = (string)formatObject["formatObject"]["type"];

            // Wraps the pattern for composite formatting; for example, "N2" becomes "{0:N2}",
            // ready for string.Format.
            formattingInfo.Pattern = "{0:" + (string)formatObject["formatObject"]["pattern"] + "}";

            switch (type)
            {
                case "Number":
                    // These values are bound dynamically from the JSON, so a value of the wrong
                    // kind fails only at runtime.
                    tempNfi.NumberDecimalSeparator = formatObject["formatObject"]["cultureObject"]["NumberDetails"]["DecimalSeparator"];
                    tempNfi.NumberDecimalDigits = formatObject["formatObject"]["cultureObject"]["NumberDetails"]["DecimalDigits"];
                    tempNfi.NumberGroupSeparator = formatObject["formatObject"]["cultureObject"]["NumberDetails"]["GroupSeparator"];

                    formattingInfo.FormatInfo = tempNfi;
                    formattingInfo.isRedOnNegative = false;
                    break;

                case "Currency":
                    // A non-blank OverrideCurrencySymbol takes precedence over the culture
                    // object's CurrencySymbol.
                    if (!string.IsNullOrWhiteSpace((string)formatObject["formatObject"]["cultureObject"]["OverrideCurrencySymbol"]))
                    {
                        tempNfi.CurrencySymbol = (string)formatObject["formatObject"]["cultureObject"]["OverrideCurrencySymbol"];
                    }
                    else
                    {
                        tempNfi.CurrencySymbol = (string)formatObject["formatObject"]["cultureObject"]["CurrencySymbol"];
                    }

                    tempNfi.CurrencyDecimalSeparator = formatObject["formatObject"]["cultureObject"]["CurrencyDetails"]["DecimalSeparator"];
                    tempNfi.CurrencyDecimalDigits = formatObject["formatObject"]["cultureObject"]["CurrencyDetails"]["DecimalDigits"];
                    tempNfi.CurrencyGroupSeparator = formatObject["formatObject"]["cultureObject"]["CurrencyDetails"]["GroupSeparator"];

                    formattingInfo.FormatInfo = tempNfi;
                    formattingInfo.isRedOnNegative = false;
                    break;

                case "Percentage":
                    tempNfi.PercentDecimalSeparator = formatObject["formatObject"]["cultureObject"]["PercentDetails"]["DecimalSeparator"];
                    // Percent digits are fixed at zero rather than read from PercentDetails.
                    tempNfi.PercentDecimalDigits = 0;
                    tempNfi.PercentGroupSeparator = formatObject["formatObject"]["cultureObject"]["PercentDetails"]["GroupSeparator"];

                    formattingInfo.FormatInfo = tempNfi;
                    formattingInfo.isRedOnNegative = false;
                    // Only the Percentage case sets isPercent.
                    formattingInfo.isPercent = true;
                    break;
            }

            // For an unrecognized type, FormatInfo and both flags are left unassigned here.
            return formattingInfo;
        }
    }
}
