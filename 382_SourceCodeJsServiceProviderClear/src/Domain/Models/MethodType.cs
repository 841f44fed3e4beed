namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// The kind of a service object method.
/// </summary>
public enum MethodType
{
    Read = 1,
    List = 2,
    Execute = 3,
    Update = 4,
    Delete = 5,
    Create = 6
}
