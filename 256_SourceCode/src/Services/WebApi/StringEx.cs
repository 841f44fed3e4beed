/*
 * Tests whether one string contains another under a chosen StringComparison: it maps the
 * comparison to a culture's CompareInfo and a CompareOptions value, then checks whether IndexOf
 * finds the word. The query builder calls it through reflection for substringof.
 */
#region using
using System;
using System.Globalization;
#endregion

namespace SourceCode.Services.WebApi
{
    public static class StringEx
    {
        public static bool Contains(string paragraph, string word, StringComparison options)
        {
            var ci = CultureInfo.CurrentCulture;
            var co = CompareOptions.None;

            // Values other than the six listed keep the defaults: current culture, no options.
            // Example: InvariantCultureIgnoreCase with "Johnson" and "SON" finds index 4, so the
            // result is true.
            switch (options)
            {
                case StringComparison.CurrentCulture:
                    co = CompareOptions.None;
                    ci = CultureInfo.CurrentCulture;
                    break;
                case StringComparison.CurrentCultureIgnoreCase:
                    co = CompareOptions.IgnoreCase;
                    ci = CultureInfo.CurrentCulture;
                    break;
                case StringComparison.InvariantCulture:
                    co = CompareOptions.None;
                    ci = CultureInfo.InvariantCulture;
                    break;
                case StringComparison.InvariantCultureIgnoreCase:
                    co = CompareOptions.IgnoreCase;
                    ci = CultureInfo.InvariantCulture;
                    break;
                case StringComparison.Ordinal:
                    co = CompareOptions.Ordinal;
                    ci = CultureInfo.CurrentCulture;
                    break;
                case StringComparison.OrdinalIgnoreCase:
                    co = CompareOptions.OrdinalIgnoreCase;
                    ci = CultureInfo.InvariantCulture;
                    break;
            }

            return ci.CompareInfo.IndexOf(paragraph, word, co) >= 0;
        }
    }
}
