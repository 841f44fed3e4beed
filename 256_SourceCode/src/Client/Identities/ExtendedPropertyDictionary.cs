using System;
using System.Collections.Generic;

namespace SourceCode.Client.Identities
{
    /// <summary>
    /// Represents a collection of of IExtendedProperty.
    /// </summary>
    internal class ExtendedPropertyDictionary : Dictionary<string, IExtendedProperty>, IExtendedPropertyDictionary
    {
        /// <summary>
        /// Keys are compared case-sensitively, so "mail" and "Mail" are distinct entries.
        /// </summary>
        public ExtendedPropertyDictionary()
            : base(StringComparer.Ordinal) // Case Sensetetive - this is important since it contains some Active Directory attributes
        {
        }
    }
}
