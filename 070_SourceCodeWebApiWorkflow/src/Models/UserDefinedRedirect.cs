/*
 * Request body for redirecting a task. RedirectTo must be present for model validation to pass,
 * and CreateExample supplies the Swagger example.
 */
using SourceCode.Web.Api.Workflow.Discovery;
using System.ComponentModel.DataAnnotations;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class UserDefinedRedirect : SchemaProvider
    {
        /// <summary>
        /// Where to redirect the task.
        /// </summary>
        [Required]
        public string RedirectTo { get; set; }

        public override object CreateExample() => GetSwaggerExample<UserDefinedRedirect>();
    }
}
