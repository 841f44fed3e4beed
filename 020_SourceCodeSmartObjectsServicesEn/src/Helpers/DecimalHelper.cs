/*
 * Measures a decimal's precision, scale and trailing fractional zeros by walking its
 * invariant-culture string one character at a time.
 */
using System;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Helpers
{
    internal static class DecimalHelper
    {
        /// <summary>
        /// Precision counts integer digits from the first nonzero one onward plus every fractional
        /// digit; the sign and leading integer zeros are skipped. Example: -0.0500 gives precision
        /// 4, scale 4 and trailing zeros 2.
        /// </summary>
        internal static DecimalHelper.DecimalInfo GetDecimalInfo(decimal dec)
        {
            string s1 = dec.ToString((IFormatProvider)CultureInfo.InvariantCulture);
            int precision = 0;
            int scale = 0;
            int trailingZeros = 0;
            bool flag = false;
            bool containsSignificantNumber = false;
            foreach (char ch in s1)
            {
                if (flag)
                {
                    if (ch == '0')
                        ++trailingZeros;
                    else
                    {
                        containsSignificantNumber = true;
                        trailingZeros = 0;
                    }
                    ++precision;
                    ++scale;
                }
                else if (ch == '.')
                    flag = true;
                else if (ch != '-' && (ch != '0' || containsSignificantNumber))
                {
                    containsSignificantNumber = true;
                    ++precision;
                }
            }
            // A value with no nonzero digit, such as 0, would otherwise report precision 0, so it
            // is raised and 0 reports precision 1.
            if (!containsSignificantNumber)
                ++precision;
            return new DecimalHelper.DecimalInfo(precision, scale, trailingZeros);
        }

        /// <summary>
        /// Read-only result triple; the setters are private and only the constructor assigns them.
        /// </summary>
        internal struct DecimalInfo
        {
            public DecimalInfo(int precision, int scale, int trailingZeros) => this = new DecimalHelper.DecimalInfo()
            {
                Precision = precision,
                Scale = scale,
                TrailingZeros = trailingZeros
            };

            public int Precision { get; private set; }

            public int Scale { get; private set; }

            public int TrailingZeros { get; private set; }
        }
    }
}
