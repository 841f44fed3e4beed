using System.ComponentModel.DataAnnotations;
using TRex.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.CodeDom.Compiler;
using SourceCode.Models.Scim;
using static SourceCode.Web.Api.Scim.Resources.Swagger;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Represents the data to create a new <see cref="ScimGroup"/>.
    /// </summary>
    [JsonObject(Id = nameof(ScimGroupRequest))]
    public class ScimGroupRequest : ScimGroup
    {
        /// <summary>
        /// Initializes instance of <see cref="ScimGroupRequest"/>
        /// </summary>
        public ScimGroupRequest()
        {
        }

        /// <inheritdoc />
        [JsonIgnore]
        public override string Id { get; set; }

        /// <inheritdoc />
        [JsonIgnore]
        public override ScimMetadata Metadata { get; set; }

        /// <inheritdoc />
        [JsonProperty(Order = 20,
                      PropertyName = "members",
                      NullValueHandling = NullValueHandling.Ignore,
                      DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ScimRequestMember[] Members { get; set; }

        /// <inheritdoc cref="ScimGroup.DisplayName" />
        [JsonIgnore]
        public string HashPropertyValue => DisplayName;
    }
}
