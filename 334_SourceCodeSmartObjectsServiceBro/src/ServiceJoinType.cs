/*
 * Enumeration of two named values: Inner and Outer.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public enum ServiceJoinType
	{
		Inner,
		Outer,
	}
}
