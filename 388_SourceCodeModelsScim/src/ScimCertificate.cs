/*
 * Carries one certificate as raw bytes under "value", which Newtonsoft reads and writes as a
 * base64 string.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimCertificate
  {
    private const string ElementName = "x509Certificate";
    internal const string ArrayName = "x509Certificates";

    [JsonProperty(Order = 10, PropertyName = "value")]
    public byte[] Value { get; set; }

    [JsonConstructor]
    public ScimCertificate()
    {
    }
  }
}
