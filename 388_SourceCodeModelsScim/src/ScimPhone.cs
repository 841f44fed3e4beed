/*
 * Holds one phone number entry: a value that may not be an explicit JSON null, an optional type
 * label and a primary flag.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimPhone
  {
    private const string ElementName = "phoneNumber";
    internal const string ArrayName = "phoneNumbers";

    [JsonProperty(Order = 10, PropertyName = "value", Required = Required.DisallowNull)]
    public string Value { get; set; }

    [JsonProperty(Order = 15, PropertyName = "type", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public string Kind { get; set; }

    /// <summary>
    /// As a bool, primary is always written, false included.
    /// </summary>
    [JsonProperty(Order = 20, PropertyName = "primary", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public bool IsPrimary { get; set; }

    [JsonConstructor]
    public ScimPhone()
    {
    }
  }
}
