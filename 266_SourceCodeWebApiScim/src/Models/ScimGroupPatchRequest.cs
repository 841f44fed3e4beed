using SourceCode.Models.Scim.Patching;
using System.ComponentModel.DataAnnotations;
using TRex.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.CodeDom.Compiler;
using System.Net.Http;
using static SourceCode.Web.Api.Scim.ScimApiConstants;
using static SourceCode.Web.Api.Scim.Resources.Swagger;
using SourceCode.Models.Scim;

namespace SourceCode.Web.Api.Scim.Models
{
    /// <summary>
    /// Represents a <see cref="ScimGroup"/> patch request.
    /// </summary>
    public class ScimGroupPatchRequest : ScimUserPatch
    {
    }
}
