/*
 * Enumeration of seventeen named data types, including Default and AutoGuid.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum SmartObjectDataType
	{
		Text,
		Memo,
		Number,
		Decimal,
		Autonumber,
		YesNo,
		DateTime,
		Image,
		File,
		MultiValue,
		Xml,
		Default,
		HyperLink,
		Guid,
		AutoGuid,
		Date,
		Time,
	}
}
