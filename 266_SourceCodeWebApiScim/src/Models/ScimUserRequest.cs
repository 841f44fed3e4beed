/*
 * User model for incoming SCIM requests. JSON ignores any id or meta in the body and leaves them
 * out when serialized, and the enterprise user extension is bound under its schema URN.
 */
using Newtonsoft.Json;
using SourceCode.Models.Scim;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Http.Routing;
using System.Web.Http.Routing.Constraints;
using System.Web.Http.ValueProviders;

namespace SourceCode.Web.Api.Scim.Models
{
    [JsonObject("ScimUserRequest")]
    public class ScimUserRequest : ScimUser
    {
        public ScimUserRequest() { }

        [JsonIgnore]
        public override string Id { get; set; }

        [JsonIgnore]
        public override ScimMetadata Metadata { get; set; }

        /// <summary>
        /// The property name is the enterprise extension URN itself. It is left out of output when
        /// null or default.
        /// </summary>
        [JsonProperty(Order = 80, PropertyName = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ScimRequestEnterpriseUser EnterpriseUser { get; set; }

        /// <summary>
        /// Proxy property used to solely created a hash value for the MVC ModelState.
        /// </summary>
        [JsonIgnore]
        public string HashPropertyValue => Username;
    }
}
