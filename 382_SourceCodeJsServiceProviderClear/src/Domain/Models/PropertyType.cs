namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// The type of an object property or method parameter. Values start at 1, so an unparsed type matches no member.
/// </summary>
public enum PropertyType
{
    String = 1,
    Number = 2,
    Decimal = 3,
    Boolean = 4,
    DateTime = 5,
    Xml = 6,
    Guid = 7,
    Attachment = 8,
    Extended = 13
}
