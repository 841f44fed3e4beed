/*
 * Service object property types numbered from 0, so String is the default value.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public enum ServiceObjectType
{
    String = 0,
    Number = 1,
    Decimal = 2,
    Boolean = 3,
    DateTime = 4,
    ExtendedDateTime = 5,
    ExtendedString = 6,
    Attachment = 7
}
