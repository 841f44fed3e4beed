/*
 * Enumerates Continue, Stop and Rollback, with Continue as the zero default.
 */
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public enum TransactionType
	{
		Continue,
		Stop,
		Rollback
	}
}
