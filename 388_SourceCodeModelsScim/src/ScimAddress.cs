/*
 * Maps one postal address entry to and from JSON with Newtonsoft, writing properties in their
 * Order values: formatted, streetAddress, locality, region, postalCode, primary. Each string
 * property is left out of the output when it is null.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimAddress
  {
    private const string ElementName = "address";
    /// <summary>
    /// The plural key for a list of addresses, internal so other types in this assembly can refer
    /// to it.
    /// </summary>
    internal const string ArrayName = "addresses";

    [JsonProperty(Order = 10, PropertyName = "formatted", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public string Formatted { get; set; }

    [JsonProperty(Order = 15, PropertyName = "streetAddress", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public string StreetAddress { get; set; }

    [JsonProperty(Order = 20, PropertyName = "locality", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public string Locality { get; set; }

    [JsonProperty(Order = 25, PropertyName = "region", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public string Region { get; set; }

    [JsonProperty(Order = 30, PropertyName = "postalCode", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public string PostalCode { get; set; }

    /// <summary>
    /// Primary is a non-nullable bool, so it is never null and NullValueHandling.Ignore never drops
    /// it. DefaultValueHandling.Include writes false as well as true.
    /// </summary>
    [JsonProperty(Order = 35, PropertyName = "primary", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public bool IsPrimary { get; set; }

    [JsonConstructor]
    public ScimAddress()
    {
    }
  }
}
