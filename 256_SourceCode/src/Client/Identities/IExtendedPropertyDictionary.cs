/*
 * A string-keyed dictionary of IExtendedProperty entries under its own interface.
 */
using System.Collections.Generic;

namespace SourceCode.Client.Identities
{
    public interface IExtendedPropertyDictionary : IDictionary<string, IExtendedProperty>
    {
    }
}
