/*
 * Builds the SCIM error response body: a fixed schemas list, the HTTP status as a decimal string,
 * an optional scimType and a detail message. All values are set once in the constructor. It
 * rejects status and kind values that are not named members of their enums.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.Models.Scim.Interfaces;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  [DebuggerDisplay("{Status.ToString(),nq,ac}")]
  public sealed class ScimError : IScimSchematized
  {
    public const string ElementName = "urn:ietf:params:scim:api:messages:2.0:Error";
    public const string Urn = "urn:ietf:params:scim:api:messages:2.0:Error";

    /// <summary>
    /// A new one-element list is built on each read, so changes made to a returned list are not
    /// kept.
    /// </summary>
    [JsonProperty(Order = 0, PropertyName = "schemas", Required = Required.DisallowNull)]
    public IList<string> Schemas => new List<string> { Urn };

    [JsonProperty(Order = 10, PropertyName = "status", Required = Required.DisallowNull)]
    public string Status { get; }

    /// <summary>
    /// The typed status stays out of JSON; only its string form in Status is serialized.
    /// </summary>
    [JsonIgnore]
    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// The converter writes the kind as a string instead of a number, and a null kind is left out.
    /// </summary>
    [JsonProperty(Order = 15, PropertyName = "scimType", NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(StringEnumConverter))]
    public ScimErrorKind? Kind { get; }

    [JsonProperty(Order = 20, PropertyName = "detail", NullValueHandling = NullValueHandling.Ignore)]
    public string Detail { get; }

    public ScimError(HttpStatusCode status, string detail, ScimErrorKind? kind = null)
    {
      // Enum.IsDefined catches casts such as (HttpStatusCode)499 that have no named member,
      // throwing before any property is set.
      if (!Enum.IsDefined(typeof(HttpStatusCode), status))
        throw new ArgumentOutOfRangeException(nameof(status));

      if (kind != null)
        if (!Enum.IsDefined(typeof(ScimErrorKind), kind.Value))
          throw new ArgumentOutOfRangeException(nameof(kind));

      StatusCode = status;
      // The "D" format gives the plain decimal code; for example, HttpStatusCode.BadRequest
      // becomes "400".
      Status = ((int)status).ToString("D");

      Kind = kind;
      Detail = detail;
    }
  }
}
