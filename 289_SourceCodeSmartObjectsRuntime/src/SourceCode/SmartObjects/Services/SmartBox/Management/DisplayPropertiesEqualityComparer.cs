/*
 * Compares strings ignoring case under the invariant culture. The hash follows the same rules, so
 * strings that compare equal also hash equal in sets and dictionaries.
 */
namespace SourceCode.SmartObjects.Services.SmartBox.Management
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class DisplayPropertiesEqualityComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return String.Compare(x, y, true, CultureInfo.InvariantCulture) == 0;
        }

        public int GetHashCode(string obj)
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);
        }
    }
}
