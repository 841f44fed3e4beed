/*
 * Value kinds numbered from 0, with String as the default. Each base kind 0 to 6 has an Extended
 * twin at its value plus 8; Object has none.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models;

public enum ValueType
{
    String = 0,
    Integer = 1,
    Decimal = 2,
    Boolean = 3,
    DateTime = 4,
    Guid = 5,
    Attachment = 6,
    Object = 7,
    ExtendedString = 8,
    ExtendedInteger = 9,
    ExtendedDecimal = 10,
    ExtendedBoolean = 11,
    ExtendedDateTime = 12,
    ExtendedGuid = 13,
    ExtendedAttachment = 14
}
