/*
 * Declares conversions between script values and host values, chosen by a Types code, and a
 * mapping from service key types to that code.
 */
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Clearscript;

internal interface ITypeConverter
{
	T? ConvertFromJs<T>(object value);
	object ConvertFromJs(Types type, object value);
	object ConvertToJs(Types type, object value);
	Types ConvertEnum(ServiceKeyType serviceKeyType);
}

/// <summary>
/// The numbering has gaps (Extended is 13), so the codes are not contiguous.
/// </summary>
public enum Types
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
