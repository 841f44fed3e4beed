namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Properties;

    /// <summary>
    /// This class is used to validate regular expression data based on a range - MinValue to MaxValue
    /// </summary>
    public class RegularExpressionHelper
    {
        #region Private Methods

        /// <summary>
        /// Creates a regex that validates a number lies within the range MinValue to MaxValue, or is blank.
        /// </summary>
        /// <returns>Range Regex</returns>
        public string CreateRegexRangeNumberValidation(double doubleMinValue, double doubleMaxValue)
        {
            // mixin test
            // -9999-9999
            // -10 - (44.33.22)
            // 54.3 - 252.3
            if (doubleMinValue > doubleMaxValue)
            {
                throw new InvalidDataException(Resources.error_MinimumValueEqualOrGreaterThanMaxValue);
            }

            int minValue = (int)doubleMinValue;
            int maxValue = (int)doubleMaxValue;

            if (minValue.Equals(int.MinValue))
            {
                minValue++;
            }

            if (maxValue.Equals(int.MaxValue))
            {
                maxValue--;
            }

            StringBuilder regexString = new StringBuilder();
            regexString.Append(@"^");

            if (Math.Abs(maxValue - minValue) > 1)
            {
                maxValue--;
                minValue++;
                regexString.Append("(");
                if (maxValue < 0)
                {
                    if (maxValue.Equals(-1) && doubleMaxValue >= 0)
                    {
                        maxValue++;
                    }

                    regexString.Append(@"-(");
                    regexString.Append(RangeValidationRegex(Math.Abs(maxValue), Math.Abs(minValue)));
                    regexString.Append(@")");
                }
                else if (doubleMinValue < 0)
                {
                    regexString.Append(RangeValidationRegex(0, maxValue));
                    if (!minValue.Equals(1))
                    {
                        regexString.Append(@"|-(");
                        regexString.Append(RangeValidationRegex(0, Math.Abs(minValue)));
                        regexString.Append(@")");
                    }
                }
                else
                {
                    regexString.Append(RangeValidationRegex(minValue, maxValue));
                }

                regexString.Append(@")");
                regexString.Append(@"{1}");
                regexString.Append(@"([.|,]\d+)?");
            }

            regexString.Append(DecimalValidation(doubleMinValue, doubleMaxValue));

            regexString.Append(@"$");
            regexString.Append(@"|");

            regexString.Append(BlankValueValidation());

            return regexString.ToString();
        }

        /// <summary>
        /// Validates that a string is an absolute URL with support for protocols mailto, news, http and ftp, or is blank.
        /// </summary>
        /// <returns>urlType Regex</returns>
        public string CreateUrlValidation()
        {
            return string.Format(CultureInfo.InvariantCulture, @"^((mailto\:|(news|(ht|f)tp(s?))\://){{1}}.+)?$|^$");
        }

        /// <summary>
        /// This function provides regex if value is null or empty
        /// </summary>
        /// <returns>Regex matching an empty value</returns>
        private static string BlankValueValidation()
        {
            return string.Format(CultureInfo.InvariantCulture, @"^$");
        }

        private static string DecimalValidation(double doubleMinValue, double doubleMaxValue)
        {
            // Difference        
            // sampleCase Min = -23.302, Max = -22.302
            // sampleCase Min = -23.304, Max = -22.301
            // sampleCase Min = -22.301, Max = -23.304
            // sampleCase Min = 22.301, Max = 23.304

            StringBuilder regexString = new StringBuilder();

            string minValue = doubleMinValue.ToString(CultureInfo.InvariantCulture);
            string maxValue = doubleMaxValue.ToString(CultureInfo.InvariantCulture);

            string minIntegral = minValue.Contains(".") ? minValue.Substring(0, minValue.IndexOf(".", StringComparison.Ordinal)) : minValue;
            string maxIntegral = maxValue.Contains(".") ? maxValue.Substring(0, maxValue.IndexOf(".", StringComparison.Ordinal)) : maxValue;

            if (minIntegral.Equals(maxIntegral))
            {
                return EqualLengthDecimalValidation(doubleMinValue, doubleMaxValue);
            }

            regexString.Append(MaxDecimalsValidation(doubleMinValue, doubleMaxValue));
            regexString.Append(MinDecimalsValidation(doubleMinValue, doubleMaxValue));

            return regexString.ToString();
        }

        /// <summary>
        /// This function will support decimal regular expressions generation for values with same integral part
        /// </summary>
        /// <returns>Regular Expression</returns>
        private static string EqualLengthDecimalValidation(double doubleMinValue, double doubleMaxValue)
        {
            // sampleCase Min = -23.302, Max = -22.302 // Straiforward
            // sampleCase Min = -23.304, Max = -22.301 //
            // sampleCase Min = -22.301, Max = -23.304 // Reverse -- replace minvalue and maxnumber
            // sampleCase Min = 22.301, Max = 23.304 // straightfoward
            // sampleCase Min = -23.432, Max = 23.304 // requires 0 added to min and max
            // sampleCase Min = -23.302, Max = -22.302 // Straiforward
            // sampleCase Min = -23.304, Max = -22.301 //
            // sampleCase Min = -22.301, Max = -23.304 // Reverse -- replace minvalue and maxnumber
            // sampleCase Min = 22.301, Max = 23.304 // straightfoward
            // sampleCase Min = -23.432, Max = 23.304 // requires 0 added to min and max
            // sampleCase Min = -23.32, Max = 23.3 // add 0 to match up the length of decimals
            // sampleCase Min = -23, Max = -23.32 // does not requires 0 added to min and max because it is decimal all the way until the value reached
            // sampleCase Min = -23.32, Max = -23 // does not requires 0 added to min and max because it is decimal all the way until the value reached
            // sampleCase Min = -23.30, Max = -23.32 // straight foward because there is only one MaxMincase
            // sampleCase Min = -23.32, Max = -23.30 // straight foward because there is only one MaxMincase
            // sampleCase Min = -4, Max = 4 // requires 0 added to min and max because it is decimal all the way until the value reached
            // sampleCase Min = 4, Max = -4 // does not requires 0 added to min and max because it is decimal all the way until the value reached

            StringBuilder regexString = new StringBuilder();

            string minValue = doubleMinValue.ToString(CultureInfo.InvariantCulture);
            string maxValue = doubleMaxValue.ToString(CultureInfo.InvariantCulture);

            if (minValue.Contains(".") || maxValue.Contains("."))
            {
                minValue = minValue.Contains(".") ? minValue.Substring(minValue.IndexOf('.') + 1) : string.Empty;
                maxValue = maxValue.Contains(".") ? maxValue.Substring(maxValue.IndexOf('.') + 1) : string.Empty;

                int maxLenth = minValue.Length > maxValue.Length ? minValue.Length : maxValue.Length;

                if (doubleMinValue < 0 && doubleMaxValue < 0)
                {
                    string value = minValue;
                    minValue = maxValue;
                    maxValue = value;
                }

                string minDecimalsValidationString = string.Empty;
                string maxDecimalsValidationString = string.Empty;
                string minDecimalsString = string.Empty;
                string maxDecimalsString = string.Empty;

                for (int i = 0; i < maxLenth; i++)
                {
                    minDecimalsString += i < minValue.Length ? minValue[i].ToString(CultureInfo.InvariantCulture) : "0";
                    maxDecimalsString += i < maxValue.Length ? maxValue[i].ToString(CultureInfo.InvariantCulture) : "0";
                    maxDecimalsValidationString += string.Format(CultureInfo.InvariantCulture, "{0}{1}", int.Parse(maxDecimalsString, CultureInfo.InvariantCulture) == 0 ? string.Empty : maxDecimalsString, i == maxLenth - 1 ? string.Empty : int.Parse(maxDecimalsString, CultureInfo.InvariantCulture) == 0 ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"|"));

                    if ((int.Parse(maxDecimalsString, CultureInfo.InvariantCulture) - int.Parse(minDecimalsString, CultureInfo.InvariantCulture)) <= 1)
                    {
                        if (minValue.Length == i + 1)
                        {
                            maxDecimalsValidationString += string.Format(CultureInfo.InvariantCulture, @"{0}|", minDecimalsString);
                        }
                    }
                    else
                    {
                        minDecimalsValidationString += string.Format(CultureInfo.InvariantCulture, @"$|^{0}([.|,]({1}))", (int)doubleMinValue == 0 ? doubleMinValue < 0 ? string.Format(CultureInfo.InvariantCulture, @"-0") : string.Format(CultureInfo.InvariantCulture, @"0") : ((int)doubleMinValue).ToString(CultureInfo.InvariantCulture), RangeValidationRegex(i == maxLenth - 1 ? minDecimalsString : minDecimalsString.Replace(int.Parse(minDecimalsString, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture), int.Parse(minDecimalsString, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture).Length > ((int.Parse(minDecimalsString, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture).Length) ? string.Format(CultureInfo.InvariantCulture, "0{0}", (int.Parse(minDecimalsString, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture)) : (int.Parse(minDecimalsString, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture)), maxDecimalsString.Replace(int.Parse(maxDecimalsString, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture), int.Parse(maxDecimalsString, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture).Length > ((int.Parse(maxDecimalsString, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture).Length) ? string.Format(CultureInfo.InvariantCulture, "0{0}", (int.Parse(maxDecimalsString, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture)) : (int.Parse(maxDecimalsString, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture)), isDecimalRange: true));
                    }
                }

                regexString.Append(string.Format(CultureInfo.InvariantCulture, @"{0}{1}", string.IsNullOrEmpty(minDecimalsValidationString) ? string.Empty : minDecimalsValidationString + @"\d*", string.Format(CultureInfo.InvariantCulture, @"$|^{0}([.|,]({1})){2}", (int)doubleMinValue == 0 ? doubleMinValue < 0 ? string.Format(CultureInfo.InvariantCulture, @"-0") : string.Format(CultureInfo.InvariantCulture, @"0") : ((int)doubleMinValue).ToString(CultureInfo.InvariantCulture), maxDecimalsValidationString, string.IsNullOrEmpty(minValue) ? string.Format(CultureInfo.InvariantCulture, @"?") : string.Empty)));

                return regexString.ToString();
            }

            regexString.Append(string.Format(CultureInfo.InvariantCulture, @"$|^{0}{1}", (int)doubleMinValue, string.Format(CultureInfo.InvariantCulture, @"([.|,]\d+)?")));

            return regexString.ToString();
        }

        private static string MaxDecimalsValidation(double doubleMinValue, double doubleMaxValue)
        {
            StringBuilder regexString = new StringBuilder();

            string maxValue = doubleMaxValue.ToString(CultureInfo.InvariantCulture);

            if (maxValue.Contains("."))
            {
                maxValue = maxValue.Contains(".") ? maxValue.Substring(maxValue.IndexOf('.') + 1) : string.Empty;

                string regExpression = string.Empty;
                string maxDecimalsValidationString = string.Empty;
                string maxIntegral = string.Empty;
                string matchStr = string.Empty;

                foreach (var character in maxValue)
                {
                    regExpression += doubleMaxValue < 0 ? "9" : "0";
                    matchStr += character;
                    maxDecimalsValidationString += string.Format(CultureInfo.InvariantCulture, "{0}{1}", int.Parse(matchStr, CultureInfo.InvariantCulture) == 0 ? string.Empty : matchStr, matchStr.Length == maxValue.Length ? string.Empty : int.Parse(matchStr, CultureInfo.InvariantCulture) == 0 ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"|"));

                    if (Math.Abs(int.Parse(matchStr, CultureInfo.InvariantCulture) - int.Parse(regExpression, CultureInfo.InvariantCulture)) != 0)
                    {
                        maxIntegral += string.Format(CultureInfo.InvariantCulture, @"$|^{0}([.|,]({1})\d*)", (int)doubleMaxValue == 0 ? doubleMaxValue < 0 ? string.Format(CultureInfo.InvariantCulture, @"-0") : string.Format(CultureInfo.InvariantCulture, @"0") : ((int)doubleMaxValue).ToString(CultureInfo.InvariantCulture), RangeValidationRegex(doubleMaxValue >= 0 ? regExpression : matchStr.Length == maxValue.Length ? matchStr : matchStr.Replace(int.Parse(matchStr, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture), int.Parse(matchStr, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture).Length > ((int.Parse(matchStr, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture).Length) ? string.Format(CultureInfo.InvariantCulture, "0{0}", (int.Parse(matchStr, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture)) : (int.Parse(matchStr, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture)), doubleMaxValue >= 0 ? matchStr.Replace(int.Parse(matchStr, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture), int.Parse(matchStr, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture).Length > ((int.Parse(matchStr, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture).Length) ? string.Format(CultureInfo.InvariantCulture, "0{0}", (int.Parse(matchStr, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture)) : (int.Parse(matchStr, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture)) : regExpression, isDecimalRange: true));
                    }
                }

                regexString.Append(string.Format(CultureInfo.InvariantCulture, @"{0}{1}{2}", maxIntegral, doubleMaxValue >= 0 ? string.Format(CultureInfo.InvariantCulture, @"?") : string.Empty, doubleMaxValue >= 0 ? string.Format(CultureInfo.InvariantCulture, @"$|^{0}([.|,]({1}))", (int)doubleMaxValue == 0 ? doubleMaxValue < 0 ? string.Format(CultureInfo.InvariantCulture, @"-0") : string.Format(CultureInfo.InvariantCulture, @"0") : ((int)doubleMaxValue).ToString(CultureInfo.InvariantCulture), maxDecimalsValidationString) : string.Empty));
            }
            else
            {
                regexString.Append(string.Format(CultureInfo.InvariantCulture, @"$|^{0}{1}", (int)doubleMaxValue != 0 ? (int)doubleMaxValue == 1 && doubleMinValue < 0 ? string.Format(CultureInfo.InvariantCulture, @"{0}$|^{1}", string.Format(CultureInfo.InvariantCulture, @"0([.|,][0-9]\d*)?"), (int)doubleMaxValue) : ((int)doubleMaxValue).ToString(CultureInfo.InvariantCulture) : string.Format(CultureInfo.InvariantCulture, @"-0"), (int)doubleMaxValue > 0 ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"([.|,]\d+)?")));
            }

            return regexString.ToString();
        }

        private static string MinDecimalsValidation(double doubleMinValue, double doubleMaxValue)
        {
            StringBuilder regexString = new StringBuilder();

            string minValue = doubleMinValue.ToString(CultureInfo.InvariantCulture);

            if (minValue.Contains("."))
            {
                minValue = minValue.Contains(".") ? minValue.Substring(minValue.IndexOf('.') + 1) : string.Empty;

                string regExpression = string.Empty;
                string minDecimalsValidationString = string.Empty;
                string minIntegral = string.Empty;
                string matchStr = string.Empty;

                foreach (var character in minValue)
                {
                    matchStr += character;
                    regExpression += doubleMinValue < 0 ? "0" : "9";
                    minDecimalsValidationString += string.Format(CultureInfo.InvariantCulture, "{0}{1}", int.Parse(matchStr, CultureInfo.InvariantCulture) == 0 ? string.Empty : matchStr, matchStr.Length == minValue.Length ? string.Empty : int.Parse(matchStr, CultureInfo.InvariantCulture) == 0 ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"|"));

                    if (Math.Abs(int.Parse(regExpression, CultureInfo.InvariantCulture) - int.Parse(matchStr, CultureInfo.InvariantCulture)) != 0)
                    {
                        minIntegral += string.Format(CultureInfo.InvariantCulture, @"$|^{0}([.|,]({1}){2})", (int)doubleMinValue == 0 ? doubleMinValue < 0 ? string.Format(CultureInfo.InvariantCulture, @"-0") : string.Format(CultureInfo.InvariantCulture, @"0") : ((int)doubleMinValue).ToString(CultureInfo.InvariantCulture), RangeValidationRegex(doubleMinValue >= 0 ? matchStr.Length == minValue.Length ? matchStr : matchStr.Replace(int.Parse(matchStr, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture), int.Parse(matchStr, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture).Length > ((int.Parse(matchStr, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture).Length) ? string.Format(CultureInfo.InvariantCulture, "0{0}", (int.Parse(matchStr, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture)) : (int.Parse(matchStr, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture)) : regExpression, doubleMinValue >= 0 ? regExpression : matchStr.Replace(int.Parse(matchStr, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture), int.Parse(matchStr, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture).Length > ((int.Parse(matchStr, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture).Length) ? string.Format(CultureInfo.InvariantCulture, "0{0}", (int.Parse(matchStr, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture)) : (int.Parse(matchStr, CultureInfo.InvariantCulture) - 1).ToString(CultureInfo.InvariantCulture)), isDecimalRange: true), matchStr.Length == minValue.Length ? string.Format(CultureInfo.InvariantCulture, @"\d*") : string.Empty);
                    }
                }

                regexString.Append(string.Format(CultureInfo.InvariantCulture, @"{0}{1}{2}", minIntegral, doubleMinValue < 0 ? string.Format(CultureInfo.InvariantCulture, @"?") : string.Empty, doubleMinValue < 0 ? string.Format(CultureInfo.InvariantCulture, @"$|^{0}([.|,]({1}))", (int)doubleMinValue == 0 ? doubleMinValue < 0 ? string.Format(CultureInfo.InvariantCulture, @"-0") : string.Format(CultureInfo.InvariantCulture, @"0") : ((int)doubleMinValue).ToString(CultureInfo.InvariantCulture), minDecimalsValidationString) : string.Empty));
            }
            else
            {
                regexString.Append(string.Format(CultureInfo.InvariantCulture, @"$|^{0}{1}", (int)doubleMinValue != 0 ? (int)doubleMinValue == -1 && doubleMaxValue > 0 ? string.Format(CultureInfo.InvariantCulture, @"{0}$|^{1}", string.Format(CultureInfo.InvariantCulture, @"-0([.|,][0-9])?\d*"), (int)doubleMinValue) : ((int)doubleMinValue).ToString(CultureInfo.InvariantCulture) : string.Format(CultureInfo.InvariantCulture, @"0{{0,1}}"), (int)doubleMinValue < 0 ? string.Empty : string.Format(CultureInfo.InvariantCulture, @"([.|,]\d+)?")));
            }

            return regexString.ToString();
        }

        /// <summary>
        /// Generate regex pattern for a range of integral numbers
        /// </summary>
        /// <param name="minValue">Minimum limit value</param>
        /// <param name="maxValue">Maximum limit value</param>
        /// <param name="isDecimalRange">Whether the range values are decimals?</param>
        /// <returns>Regex Pattern</returns>
        private static string RangeValidationRegex(int minValue, int maxValue, bool isDecimalRange = false)
        {
            return RangeValidationRegex(minValue.ToString(CultureInfo.InvariantCulture), maxValue.ToString(CultureInfo.InvariantCulture), isDecimalRange);
        }

        /// <summary>
        /// Generate regex pattern for a range of integral numbers
        /// </summary>
        /// <param name="minValue">Minimum limit value</param>
        /// <param name="maxValue">Maximum limit value</param>
        /// <param name="isDecimalRange">Whether the range values are decimals?</param>
        /// <returns>Regex Pattern</returns>
        private static string RangeValidationRegex(double minValue, double maxValue, bool isDecimalRange = false)
        {
            return RangeValidationRegex(minValue.ToString(CultureInfo.InvariantCulture), maxValue.ToString(CultureInfo.InvariantCulture), isDecimalRange);
        }

        /// <summary>
        /// Generate regex pattern for a range of integral numbers
        /// </summary>
        /// <param name="minValue">Minimum limit value</param>
        /// <param name="maxValue">Maximum limit value</param>
        /// <param name="isDecimalRange">Whether the range values are decimals?</param>
        /// <returns>Regex Pattern</returns>
        private static string RangeValidationRegex(string minValue, string maxValue, bool isDecimalRange = false)
        {
            if (string.IsNullOrEmpty(minValue))
            {
                throw new ArgumentNullException("minValue");
            }

            if (string.IsNullOrEmpty(maxValue))
            {
                throw new ArgumentNullException("maxValue");
            }

            return minValue.Length == maxValue.Length ? EqualLengthValues(minValue, maxValue, isDecimalRange) : NonEqualLengthValues(minValue, maxValue, isDecimalRange);
        }

        private static string EqualLengthValues(string minValue, string maxValue, bool isDecimalRange)
        {
            char minFirstChar = minValue[0];
            char maxFirstChar = maxValue[0];

            if (minValue.Length == 1 && maxValue.Length == 1)
            {
                return NumberRange(minFirstChar, maxFirstChar);
            }

            if (minFirstChar == maxFirstChar)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}", minFirstChar, RangeValidationRegex(minValue.Substring(1), maxValue.Substring(1), isDecimalRange));
            }

            ////Example: val1=`456` and val2=`892`
            ////Generating validation for lower bound
            ////Range1 [45,99] repeated for `2` times i.e. {2}
            string regex = string.Format(CultureInfo.InvariantCulture, "{0}({1})|{2}({3})", minFirstChar, BaseRange(minValue.Substring(1), true, false, isDecimalRange), maxFirstChar, BaseRange(maxValue.Substring(1), false, false, isDecimalRange));
            ushort range2MinValue = minFirstChar;
            range2MinValue++;
            minFirstChar = (char)range2MinValue;
            ushort range2MaxValue = maxFirstChar;
            range2MaxValue--;
            maxFirstChar = (char)range2MaxValue;
            if (range2MinValue <= range2MaxValue)
            {
                //// Range2 [1-8] repeated for `3` times
                regex += string.Format(CultureInfo.InvariantCulture, "|{0}{1}", NumberRange(minFirstChar, maxFirstChar), DigitRecurrence(minValue.Length - 1));
            }

            return regex;
        }

        private static string NonEqualLengthValues(string minValue, string maxValue, bool isDecimalRange)
        {
            ////Example: val1=`456` and val2=`89232`
            ////Generating validation for lower bound
            string regex = string.Format(CultureInfo.InvariantCulture, "{0}|{1}", BaseRange(minValue, true, false, isDecimalRange), BaseRange(maxValue, false, true, isDecimalRange));

            ////Generating validation based on length difference
            if ((maxValue.Length - minValue.Length) > 1)
            {
                regex += string.Format(CultureInfo.InvariantCulture, "|[1-9]{0}", DigitRecurrence(minValue.Length, maxValue.Length - 2));
            }

            return regex;
        }

        private static string BaseRange(string value, bool lowerBound, bool startWithOne, bool isDecimalRange, string previousValue = "")
        {
            char firstChar = value[0];
            char fromfirstChar = lowerBound ? firstChar : startWithOne && !isDecimalRange ? '1' : '0';
            char tofirstChar = lowerBound ? '9' : firstChar;
            if (value.Length == 1)
            {
                return NumberRange(fromfirstChar, tofirstChar);
            }

            if (string.IsNullOrEmpty(previousValue))
            {
                previousValue = value;
            }

            string regex = string.Format(CultureInfo.InvariantCulture, "{0}{1}", firstChar, BaseRange(value.Substring(1), lowerBound, false, isDecimalRange, previousValue));
            if (lowerBound)
            {
                fromfirstChar++;
            }
            else
            {
                tofirstChar--;
            }

            if (fromfirstChar <= tofirstChar)
            {
                if (previousValue.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    previousValue = string.Empty;
                }

                regex += string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", previousValue.Length == 0 && tofirstChar.Equals('0') ? string.Empty : "|", previousValue.Length == 0 ? string.Empty : previousValue.Substring(0, previousValue.Length - value.Length), fromfirstChar == tofirstChar && tofirstChar.Equals('0') && previousValue.Length == 0 ? string.Empty : NumberRange(fromfirstChar, tofirstChar) + DigitRecurrence(value.Length - 1));
            }

            return regex;
        }

        /// <summary>
        /// Generates a range of numbers
        /// </summary>
        /// <param name="fromValue">Min Char Value</param>
        /// <param name="toValue">Max Char Value</param>
        /// <returns>Regex Pattern</returns>
        private static string NumberRange(char fromValue, char toValue)
        {
            if (fromValue == toValue)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}", fromValue);
            }

            return string.Format(CultureInfo.InvariantCulture, toValue - fromValue > 1 ? "[{0}-{1}]" : "[{0}{1}]", fromValue, toValue);
        }

        private static string DigitRecurrence(int recurrence)
        {
            return DigitRecurrence(recurrence, recurrence);
        }

        private static string DigitRecurrence(int minRecurrence, int maxRecurrance)
        {
            if (minRecurrence == maxRecurrance)
            {
                return minRecurrence > 1 ? string.Format(CultureInfo.InvariantCulture, @"\d{{{0}}}", minRecurrence) : @"\d";
            }

            return string.Format(CultureInfo.InvariantCulture, @"\d{{{0},{1}}}", minRecurrence, maxRecurrance);
        }

        #endregion Private Methods
    }
}
