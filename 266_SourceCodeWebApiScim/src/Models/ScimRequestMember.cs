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
    /// Represents the data to create a new <see cref="ScimMember"/>.
    /// </summary>
    [JsonObject(Id = nameof(ScimRequestMember))]
    public class ScimRequestMember : ScimMember
    {
        /// <summary>
        /// Initializes instance of <see cref="ScimRequestMember"/>.
        /// </summary>
        public ScimRequestMember()
        {
        }

        /// <inheritdoc />
        [JsonIgnore]
        public override string DisplayName { get; set; }

        /// <inheritdoc />
        [JsonIgnore]
        public override string Reference { get; set; }
    }
}
