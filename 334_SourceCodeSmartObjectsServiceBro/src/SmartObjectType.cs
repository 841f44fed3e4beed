/*
 * Serializable enumeration of ten named values, numbered implicitly from zero starting with User.
 */
#region Imports

using System;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	[Serializable]
	public enum SmartObjectType
	{
		User,
		LookUp,
		System,
		Composite,
		OutOfBoxReport,
		None,
		Internal,
		WorkflowAnalytics,
		OutOfBox,
		Custom,
	}
}
