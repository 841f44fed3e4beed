namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// The type of a service configuration key. Values start at 1, so an unparsed type matches no member.
/// </summary>
public enum ServiceKeyType
{
    Alphanumeric = 1,
    Numeric = 2,
    Currency = 3,
    Boolean = 4,
    Date = 5,
    Extended = 13
}
