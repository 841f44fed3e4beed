using SourceCode.Models.Scim;
using System.ComponentModel.DataAnnotations;
using TRex.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.CodeDom.Compiler;
using static SourceCode.Web.Api.Scim.Resources.Swagger;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Represents a <see cref="ScimGroup"/> PUT request.
    /// </summary>
    [JsonObject(Id = nameof(ScimReplaceGroupRequest))]
    public class ScimReplaceGroupRequest : ScimGroup
    {
        /// <summary>
        /// Initializes instance of <see cref="ScimReplaceGroupRequest"/>
        /// </summary>
        public ScimReplaceGroupRequest()
        {
        }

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
