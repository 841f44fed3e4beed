using System;

namespace SourceCode
{
	/// <summary>
	/// Carries an exception to event handlers; a handler sets Handled to stop the raiser from
	/// throwing it.
	/// </summary>
	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(Exception exception)
		{
			Exception = exception;
		}

		/// <summary>
		/// Gets the exception that was raised.
		/// </summary>
		public Exception Exception { get; private set; }

		/// <summary>
		/// Gets or sets whether a handler has dealt with the exception.
		/// </summary>
		public bool Handled { get; set; }
	}
}
