using SourceCode.Models.Scim;
using System.ComponentModel.DataAnnotations;
using TRex.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.CodeDom.Compiler;
using System.Net.Http;
using static SourceCode.Web.Api.Scim.Resources.Swagger;
using static SourceCode.Web.Api.Scim.ScimApiConstants;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Represents a <see cref="ScimUser"/> PUT request.
    /// </summary>
    [JsonObject(Id = nameof(ScimReplaceUserRequest))]
    public class ScimReplaceUserRequest : ScimUser
    {
        /// <summary>
        /// Initializes instance of <see cref="ScimReplaceUserRequest"/>.
        /// </summary>
        public ScimReplaceUserRequest()
        {
        }

        /// <inheritdoc />
        [JsonIgnore]
        public override ScimMetadata Metadata { get; set; }

        /// <inheritdoc />
        [JsonProperty(Order = 80,
                      PropertyName = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User",
                      NullValueHandling = NullValueHandling.Ignore,
                      DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ScimRequestEnterpriseUser EnterpriseUser { get; set; }

        /// <inheritdoc cref="ScimUser.Username" />
        [JsonIgnore]
        public string HashPropertyValue => Username;
    }
}
