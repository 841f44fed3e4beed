/*
 * Service method kinds numbered from 1, so zero is not a named value.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public enum ServiceMethodTypeModel
{
    Read = 1,
    List = 2,
    Execute = 3,
    Update = 4,
    Delete = 5,
    Create = 6
}
