/*
 * Carries one service message with its text, a severity and an optional stack trace; the shorter
 * constructors default severity to Information and stack trace to null.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	[Serializable]
	public struct ServiceMessage
	{
		public string Message;
		public string StackTrace;
		public MessageSeverity MessageSeverity;

		public ServiceMessage(string message) : this(message, MessageSeverity.Information) {}
		public ServiceMessage(string message, MessageSeverity serverity) : this(message, serverity, null) { }
		public ServiceMessage(string message, MessageSeverity serverity, string stackTrace)
		{
			this.Message = message;
			this.MessageSeverity = serverity;
			this.StackTrace = stackTrace;
		}
	}
}
