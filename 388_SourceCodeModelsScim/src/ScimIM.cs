/*
 * Holds one instant-messaging entry with a value, a type and a primary flag.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  [DebuggerDisplay("{Value,nq,ac}")]
  public class ScimIM
  {
    private const string ElementName = "im";
    internal const string ArrayName = "ims";

    [JsonProperty(Order = 10, PropertyName = "value", Required = Required.DisallowNull)]
    public string Value { get; set; }

    /// <summary>
    /// Unlike on the phone and email types, type here is DisallowNull, so an explicit JSON null for
    /// it is rejected on read; a missing key is still allowed.
    /// </summary>
    [JsonProperty(Order = 15, PropertyName = "type", Required = Required.DisallowNull)]
    public string Kind { get; set; }

    [JsonProperty(Order = 20, PropertyName = "primary", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public bool IsPrimary { get; set; }

    [JsonConstructor]
    public ScimIM()
    {
    }
  }
}
