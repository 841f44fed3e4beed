/*
 * Concrete patch request type that Json.NET creates through its parameterless constructor; all
 * members come from ScimPatch.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.Models.Scim.Patching
{
    /// <summary>
    /// https://tools.ietf.org/html/rfc7644#section-3.5.2
    /// </summary>
    [JsonObject("patchop")]
    public class ScimUserPatch : ScimPatch
    {
        [JsonConstructor]
        public ScimUserPatch() : base()
        { }
    }
}
