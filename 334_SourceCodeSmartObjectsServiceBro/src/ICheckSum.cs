/*
 * Contract for types that can report an integer checksum.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public interface ICheckSum
	{
		int GetCheckSum();
	}
}
