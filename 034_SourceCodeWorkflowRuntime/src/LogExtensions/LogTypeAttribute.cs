using System;

namespace SourceCode.Workflow.LogExtensions
{
	/// <summary>
	/// Names a log message type a log extension takes; an extension may take several.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class LogTypeAttribute : Attribute
	{
		public LogTypeAttribute(LogType messageType)
		{
			MessageType = messageType;
		}

		public LogType MessageType { get; private set; }
	}
}
