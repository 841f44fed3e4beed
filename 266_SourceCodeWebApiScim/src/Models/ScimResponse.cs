using Newtonsoft.Json;
using SourceCode.Models.Scim;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Group representation for SCIM responses near replicates the SCIM request representation, with the exception being broken collections into individual attributes.
    /// </summary>
    [JsonObject("group")]
    public class ScimGroupResponse : ScimGroup, IScimResponse
    {
        /// <summary>
        /// Metadata is stored as the response subtype so that Location must be non-null on write
        /// and Created is never written.
        /// </summary>
        internal ScimResponseMetaData _metadata;

        public ScimGroupResponse() => _metadata = new ScimResponseMetaData();

        [JsonProperty(Order = 2, PropertyName = "id", Required = Required.DisallowNull)]
        public override string Id { get; set; }

        [JsonProperty(Order = 4, PropertyName = "meta", Required = Required.DisallowNull)]
        public override ScimMetadata Metadata
        {
            get => _metadata;
            // Assigning copies values into the existing instance instead of keeping the caller's
            // object; assigning null stores null, which the DisallowNull rule on "meta" then
            // rejects when writing.
            set => _metadata = ScimResponseMetaData.Map(value, _metadata);
        }
    }

    [JsonObject(ElementName)]
    public class ScimListResponse<T>
    {
        /// <summary>The JSON object id used for this type.</summary>
        public const string ElementName = "list";

        /// <summary>Document Namespace</summary>
        public const string Urn = "urn:ietf:params:scim:api:messages:2.0:ListResponse";

        /// <summary>Schema URNs of this message.</summary>
        public IReadOnlyList<string> Schemas => _schemas;

        /// <summary>Gets or sets the Total numbe of results returned by a list query.</summary>
        [JsonProperty(Order = 5, PropertyName = "totalResults", Required = Required.DisallowNull)]
        public int TotalResults { get; set; }

        /// <summary>List of resources being returned.</summary>
        [JsonProperty(Order = 10, PropertyName = "Resources")]
        public Collection<T> Resources { get; } = new Collection<T>();

        private static readonly IReadOnlyList<string> _schemas = Array.AsReadOnly(new[] { "urn:ietf:params:scim:api:messages:2.0:ListResponse" });
    }

    public class ScimPagedResponse<T>: ScimListResponse<T>
    {
        /// <summary>Integer that indicates the 1-based index of the first result in the current set of list results.</summary>
        [JsonProperty(Order = 6, PropertyName = "startIndex", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? StartIndex { get; set; }

        /// <summary>Non-negative integer. Specifies the number of query results returned in a query response page.</summary>
        [JsonProperty(Order = 7, PropertyName = "itemsPerPage", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? ItemsPerPage { get; set; }
    }

    /// <summary>
    /// Metadata used only in responses: Location is required on write and Created is never written.
    /// </summary>
    public class ScimResponseMetaData : ScimMetadata
    {
        [JsonProperty(Order = 25, PropertyName = "location", Required = Required.DisallowNull)]
        public override Uri Location { get; set; }

        /// <summary>
        /// As this is just a response object from the backend, this value should have already been serialized by the backend and thus no longer needed to be serialized.
        /// </summary>
        [JsonIgnore]
        public override DateTime Created { get; set; }

        /// <summary>
        /// Maps the settings of the input <paramref name="source"/> onto the <paramref name="destination"/> object.
        /// </summary>
        /// <param name="source">The source objects.</param>
        /// <param name="destination">The destination object to copy values too.</param>
        /// <returns>If <paramref name="source"/> is <c>NULL</c>, <c>NULL</c> otherwise destination.</returns>
        public static ScimResponseMetaData Map(ScimMetadata source, ScimResponseMetaData destination)
        {
            // A null source gives null, not an empty metadata object.
            if (source is null)
                return null;

            // A null destination gets a fresh instance, so a field that is still unset can be
            // passed in.
            if (destination == null)
                destination = new ScimResponseMetaData();

            // Only these four values are copied; Created keeps its previous value.
            destination.LastModified = source.LastModified;
            destination.Location = source.Location;
            destination.ResourceType = source.ResourceType;
            destination.Version = source.Version;

            return destination;
        }
    }

    /// <summary>User representation for SCIM responses near replicates the SCIM request representation, with the exception being broken collections into individual attributes.</summary>
    [JsonObject("user")]
    public class ScimUserResponse : ScimUser, IScimResponse
    {
        internal ScimResponseMetaData _metadata;

        /// <summary>
        /// Every response starts with an empty metadata object, so "meta" is present unless null is
        /// assigned later.
        /// </summary>
        public ScimUserResponse() => _metadata = new ScimResponseMetaData();

        /// <summary>
        /// Sealed so that no further subtype can change how id and meta are written.
        /// </summary>
        [JsonProperty(Order = 2, PropertyName = "id", Required = Required.DisallowNull)]
        public sealed override string Id { get; set; }

        [JsonProperty(Order = 4, PropertyName = "meta", Required = Required.DisallowNull)]
        public sealed override ScimMetadata Metadata
        {
            get => _metadata;
            set => _metadata = ScimResponseMetaData.Map(value, _metadata);
        }
    }
}
