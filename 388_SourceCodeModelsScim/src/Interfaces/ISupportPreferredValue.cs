/*
 * Internal flag for elements that can mark one value as primary.
 */
using Newtonsoft.Json;

namespace SourceCode.Models.Scim.Interfaces
{
    internal interface ISupportPreferredValue
    {
        bool IsPrimary { get; set; }
    }
}
