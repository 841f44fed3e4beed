/*
 * Enumeration of three named values: Continue, Stop and Rollback.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum TransactionType
	{
		Continue,
		Stop,
		Rollback,
	}
}
