using SourceCode.Models.Scim;
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Represents the data to create a new <see cref="ScimManager"/>.
    /// </summary>
    [JsonObject(Id = nameof(ScimRequestManager))]
    public class ScimRequestManager : ScimManager
    {
        /// <summary>
        /// Initializes instance of <see cref="ScimRequestManager"/>.
        /// </summary>
        public ScimRequestManager()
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
