using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
  /// <summary>
  /// Deserialization runs through a custom converter, so the JsonProperty names here only take
  /// effect where that converter defers to them.
  /// </summary>
  [JsonConverter(typeof(SwaggerOperationConverter))]
  public class SwaggerOperation
  {
    private const string DefaultResponseLabel = "default";

    /// <summary>
    /// Extensions starts empty rather than null, so callers can read it without a null check.
    /// </summary>
    public SwaggerOperation()
    {
      Extensions = new Dictionary<string, string>();
    }

    /// <summary>
    /// Gets or sets the collection of MIME type this operation can consume.
    /// </summary>
    [JsonProperty("consumes")]
    public IList<string> Consumes { get; set; }

    /// <summary>
    /// Gets or sets whether this operation is deprecated. Consumers SHOULD refrain from using this operation.
    /// </summary>
    [JsonProperty("deprecated")]
    public bool Deprecated { get; set; }

    /// <summary>
    /// Gets or sets the description of this operation. Should be formatted using CommonMark syntax. Can span multiple lines.
    /// </summary>
    [JsonProperty("description")]
    public string Description { get; set; }

    private string _methodName;
    /// <summary>
    /// Gets or sets the unique name identifier for this operation across all paths and methods.
    /// </summary>
    [JsonProperty("operationId")]
    public string MethodName
    {
      get => _methodName;
      set
      {
        // A name whose cleanup times out becomes an empty string instead of failing the whole
        // descriptor load.
        try
        {
          _methodName = value.ToSafeName();
        }
        catch (System.Text.RegularExpressions.RegexMatchTimeoutException)
        {
          _methodName = string.Empty;
        }
      }
    }

    /// <summary>
    /// Gets or sets a collection of parameters that are applicable for this operation and all operations in this path. Replaces any parameter with the same name and location that is
    /// defined at the path level.
    /// </summary>
    [JsonProperty("parameters")]
    public IList<SwaggerParameter> Parameters { get; set; }

    /// <summary>
    /// Gets or sets the collection of MIME type this operation can produce.
    /// </summary>
    [JsonProperty("produces")]
    public IList<string> Produces { get; set; }

    /// <summary>
    /// Gets or sets a collection of possible responses as they could be returned from this operation. The key is the HTTP status code without the mandatory 'Status' suffix (for example 200 for OK).
    /// </summary>
    [JsonProperty("responses")]
    public IDictionary<string, SwaggerResponse> Responses { get; set; }

    /// <summary>
    /// Gets or sets the URL scheme used by this operation. Can be HTTP or HTTPS.
    /// </summary>
    [JsonProperty("schemes")]
    public IList<string> UrlSchemes { get; set; }

    [JsonProperty("vendorExtensions")]
    public Dictionary<string, string> Extensions { get; private set; }

    /// <summary>
    /// Picks the lowest 2xx response key, for example "200" before "201"; with no 2xx key it falls
    /// back to "default". With neither, the result is null, and Responses must not be null.
    /// </summary>
    public SwaggerResponse GetSuccessResponse() => (from r in Responses where !string.IsNullOrEmpty(r.Key) && r.Key.Length > 0 && r.Key[0] == '2' select r).DefaultIfEmpty(Responses.FirstOrDefault(r => r.Key == DefaultResponseLabel)).OrderBy(r => r.Key).FirstOrDefault().Value;
  }
}
