/*
 * Lists kinds of endpoint property: serialized forms, item values, enum parts, protocol, headers
 * and tokens.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
	public enum EndpointPropertyType
	{
		SerializedItem,
		SerializedArray,
		SerializedList,
		ItemValue,
		EnumName,
		EnumValue,
		SoapHttpClientProtocol,
		HttpHeaders,
		UsernameToken,
	}
}
