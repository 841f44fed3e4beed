/*
 * Numeric message codes for debug, info and error entries.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
	enum ErrorMessageType
	{
		Debug = 23100,
		Info = 23101,
		Error = 23102,
	}
}
