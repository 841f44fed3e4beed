/*
 * Shape for requests carrying a layout, a configuration object list and a read-only authentication
 * definition.
 */
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models;

public interface IConfiguredRequestModel
{
    public Layout Layout { get; set; }

    public List<object> Configuration { get; set; }

    public IAuthenticatedRequest AuthDefinition { get; }
}
