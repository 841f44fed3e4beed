using SourceCode.Models.Scim;
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Represents the data to create a new <see cref="ScimEnterpriseUser"/>.
    /// </summary>
    [JsonObject(Id = nameof(ScimRequestEnterpriseUser))]
    public class ScimRequestEnterpriseUser : ScimEnterpriseUser
    {
        /// <summary>
        /// Initializes instance of <see cref="ScimRequestEnterpriseUser"/>.
        /// </summary>
        public ScimRequestEnterpriseUser()
        {
        }

        /// <inheritdoc cref="SourceCode.Models.Scim.ScimEnterpriseUser.Manager"/>
        [JsonProperty(Order = 40,
                      PropertyName = "manager",
                      NullValueHandling = NullValueHandling.Ignore,
                      DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ScimRequestManager Manager { get; set; }
    }
}
