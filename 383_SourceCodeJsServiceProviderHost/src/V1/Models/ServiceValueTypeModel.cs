/*
 * Service value types numbered from 1; Extended jumps to 13, leaving 9 to 12 unnamed.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public enum ServiceValueTypeModel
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
