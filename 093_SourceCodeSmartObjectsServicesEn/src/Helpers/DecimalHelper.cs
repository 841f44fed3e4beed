/*
 * Derives precision, scale and trailing-zero count of a decimal by walking its invariant-culture
 * string one character at a time. Decimal keeps its scale in the string, so 1.50m is read as
 * "1.50" and yields precision 3, scale 2 and trailing zeros 1.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers
{
    using System.Globalization;

    internal static class DecimalHelper
    {
        internal static DecimalInfo GetDecimalInfo(decimal dec)
        {
            //http://stackoverflow.com/questions/763942/how-do-i-get-the-number-of-significant-digits-in-a-decimal

            //http://stackoverflow.com/a/7532898

            string decimalString = dec.ToString(CultureInfo.InvariantCulture);
            int precision = 0;
            int scale = 0;
            int trailingZeros = 0;
            var periodFound = false;
            var foundNonZero = false;
            foreach (char currentChar in decimalString)
            {
                if (periodFound)
                {
                    if (currentChar == '0')
                    {
                        // Reset on any nonzero digit, so the final value counts only the zeros at
                        // the end of the fraction: "0.05" yields 0, "1.50" yields 1.
                        trailingZeros++;
                    }
                    else
                    {
                        foundNonZero = true;
                        trailingZeros = 0;
                    }
                    // Every fractional digit counts, including zeros before the first nonzero one:
                    // "0.05" gives precision 2, scale 2.
                    precision++;
                    scale++;
                    continue;
                }

                if (currentChar == '.')
                {
                    periodFound = true;
                    continue;
                }

                // The minus sign is skipped, so -1.5 and 1.5 give the same result.
                if (currentChar != '-')
                {
                    // Integer-part zeros count only after a nonzero digit, so the leading 0 in
                    // "0.5" is ignored while "100" counts all three digits.
                    if (currentChar != '0' || foundNonZero)
                    {
                        foundNonZero = true;
                        precision++;
                    }
                }
            }

            // A value with no nonzero digit still gets at least one digit of precision: "0" gives
            // 1 and "0.00" gives 3.
            if (!foundNonZero)
            {
                precision++;
            }

            return new DecimalInfo(precision, scale, trailingZeros);
        }

        internal struct DecimalInfo
        {
            public DecimalInfo(int precision, int scale, int trailingZeros) : this()
            {
                Precision = precision;
                Scale = scale;
                TrailingZeros = trailingZeros;
            }

            public int TrailingZeros
            {
                get;
                private set;
            }

            public int Scale
            {
                get;
                private set;
            }

            public int Precision
            {
                get;
                private set;
            }
        }
    }
}
