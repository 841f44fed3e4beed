using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using System.Web.Http.ValueProviders;

namespace SourceCode.Web.Api.Workflow.Handlers
{
    ///<summary>
    /// A property decorated attribute that assists with Serial Number Validations.
    /// <para>
    /// - Uses the property ONLY for its name to parse and check the URI
    /// - Is case insensitive
    /// </para>
    ///</summary>
    /// <example>
    /// For all calls on api\v2\Tasks\{serialnumber}\[action],
    /// the {serialnumber} will be validated server side --the request will not reach the controllers logic
    /// if the {serialnumber} fails validation
    /// 
    /// public async Task<IHttpActionResult> OpenTask(string serialnumber) =>  // {serialnumber} parameter needs to have the same name as below for the
    /// await Execute("OpenTask", () =>                                        // {serialnumber} URI validation decorator.
    /// {
    ///     // do work on task using serial number
    /// 
    ///     return await Task.FromResult(Ok());
    /// });
    /// </example>
    public class SerialNumberRequiredAttribute : ModelBinderAttribute
    {
        /// <summary>
        /// Only the route-based serial number provider is offered, so the parameter is bound from
        /// the route alone and never from the query or body.
        /// </summary>
        public override IEnumerable<ValueProviderFactory> GetValueProviderFactories(HttpConfiguration configuration)
        {
            yield return new SerialNumberUriValueProviderFactory();
        }
    }
}
