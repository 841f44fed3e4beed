using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Defines the structure that represents the payload to be returned from an API exception.
    /// </summary>
    [JsonObject(Id = ElementName)]
    public class ErrorResponse
    {
        private const string ElementName = nameof(ErrorResponse);

        /// <summary>
        /// Gets or Sets the CorrelationId
        /// </summary>
        [JsonProperty(PropertyName = nameof(CorrelationId))]
        public Guid CorrelationId { get; set; }

        /// <summary>
        /// Gets or Sets the EnvironmentId
        /// </summary>
        [JsonProperty(PropertyName = nameof(EnvironmentId), Required = Required.Default)]
        public Guid? EnvironmentId { get; set; }

        /// <summary>
        /// Gets or Sets the TenantId
        /// </summary>
        [JsonProperty(PropertyName = nameof(TenantId), Required = Required.Default)]
        public Guid? TenantId { get; set; }

        /// <summary>
        /// Gets or Sets the Message
        /// </summary>
        [JsonProperty(PropertyName = nameof(Message))]
        public string Message { get; set; }

        /// <summary>
        /// Gets or Sets the AdditionalInfo
        /// </summary>
        [JsonProperty(PropertyName = nameof(AdditionalInfo), Required = Required.Default)]
        public IList<string> AdditionalInfo { get; }

        /// <summary>
        /// Creates an instance of <see cref="ErrorResponse"/> from the specifying the <paramref name="correlationId"/>, <paramref name="message"/>, <paramref name="additionalInfo" />.
        /// </summary>
        public ErrorResponse(Guid correlationId, Guid? environmentId, string message, IList<string> additionalInfo)
            : this(correlationId, environmentId, Guid.Empty, message, additionalInfo)
        { }

        /// <summary>
        /// This is a private field, so it is not serialized itself. Nulls are included, so an
        /// absent EnvironmentId or TenantId is written as null rather than dropped. No type names
        /// are emitted.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.None,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
            NullValueHandling = NullValueHandling.Include,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DefaultValueHandling = DefaultValueHandling.Include,
            Formatting = Formatting.None,
            PreserveReferencesHandling = PreserveReferencesHandling.None
        };

        /// <summary>
        ///  Creates an instance of <see cref="ErrorResponse"/> from the specifying the <paramref name="correlationId"/>, <paramref name="message"/>, <paramref name="additionalInfo" />.
        /// </summary>
        public ErrorResponse(Guid correlationId, Guid? environmentId, Guid? tenantId, string message, IList<string> additionalInfo)
        {
            CorrelationId = correlationId;
            Message = message;
            // The caller's list is stored by reference, so later changes to it show in this
            // response. The property has no setter, so this is the only place it is set.
            AdditionalInfo = additionalInfo;
            EnvironmentId = environmentId == Guid.Empty ? null : environmentId;
            // Guid.Empty is stored as null for both IDs. The four-argument constructor passes
            // Guid.Empty as the tenant, so TenantId is always null there.
            TenantId = tenantId == Guid.Empty ? null : tenantId;
        }

        /// <summary>
        /// Overrides ToString to return API Client friendly output as a solitary JSON object. Used for call form of ErrorResponse object.
        /// </summary>
        /// <returns>An string containing a Json object.</returns>
        public override string ToString()
        {
            // The output is a single line, for example a Guid.Empty environment gives
            // "EnvironmentId":null, and AdditionalInfo is null when none was passed.
            return JsonConvert.SerializeObject(this, _jsonSerializerSettings);
        }
    }
}
