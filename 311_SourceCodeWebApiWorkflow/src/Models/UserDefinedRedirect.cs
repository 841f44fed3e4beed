/*
 * Redirect request body; RedirectTo is Required under data-annotation validation, and
 * CreateExample supplies the Swagger example.
 */
using SourceCode.Web.Api.Workflow.Discovery;
using System.ComponentModel.DataAnnotations;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class UserDefinedRedirect : SchemaProvider
    {
        [Required]
        public string RedirectTo { get; set; }

        public override object CreateExample()
            => GetSwaggerExample<UserDefinedRedirect>();
    }
}
