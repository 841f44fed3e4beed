/*
 * Maps region display names to two-letter ISO region codes. The table is built once in the
 * constructor from the framework's specific cultures.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SourceCode.Security.AccountManagement.Countries
{
    public class CountryCodes
    {
        private Dictionary<string, string> _countries;
        public CountryCodes()
        {
            var countries =
                CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                    .Select(c => new RegionInfo(c.ToString()))
                    .GroupBy(r => r.DisplayName)
                    .Select(g => g.First());

            _countries = countries.ToDictionary(r => r.DisplayName, r => r.TwoLetterISORegionName);
        }

        public string this[string country]
        {
            get
            {
                // An unknown name, or one cased differently, throws KeyNotFoundException.
                return _countries[country];
            }
        }

        public bool Contains(string country)
        {
            return _countries.ContainsKey(country);
        }
    }
}
