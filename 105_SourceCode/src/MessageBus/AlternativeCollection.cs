using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// One person named in several ways (Email, Fqn, DisplayName...); keys ignore case. Formatted
    /// with a key, it gives that value, so "{From Email}" in a template gives the sender's address.
    /// </summary>
    public class AlternativeCollection : Dictionary<string, string>, IFormattable
    {
        public AlternativeCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        public AlternativeCollection(AlternativeCollection other) : base(other, StringComparer.OrdinalIgnoreCase)
        {
            IsCarbonCopy = other.IsCarbonCopy;
            IsBlindCarbonCopy = other.IsBlindCarbonCopy;
        }

        public bool IsCarbonCopy { get; set; }
        public bool IsBlindCarbonCopy { get; set; }

        public bool AlternativeValueExists(string key, string value, StringComparison comparison)
        {
            string existing;
            return TryGetValue(key, out existing) && string.Equals(existing, value, comparison);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            string value;
            if (string.IsNullOrEmpty(format))
                return TryGetValue("DisplayName", out value) || TryGetValue("Email", out value) || TryGetValue("Fqn", out value) ? value : string.Empty;
            return TryGetValue(format, out value) ? value : string.Empty;
        }

        public override string ToString()
        {
            return string.Join("; ", this.Select(x => x.Key + "=" + x.Value).ToArray());
        }
    }
}
