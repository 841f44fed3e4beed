/*
 * Event arguments holding one settable text message, set at construction.
 */
using System;

namespace SourceCode.Install.Runtime
{
	public class ExecutorStatusEventArgs : EventArgs
	{
		public ExecutorStatusEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; set; }
	}
}
