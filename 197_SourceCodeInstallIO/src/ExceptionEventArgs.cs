using System;

namespace SourceCode.Install.IO
{
	/// <summary>
	/// Event args class to hold a System.Exception
	/// For use when .Net events are invoked
	/// </summary>
	public class ExceptionEventArgs : EventArgs
	{
		/// <summary>
		/// gets the exception this argument holds
		/// </summary>
		public Exception Exception { get; private set; }

		/// <summary>
		/// Initializes a new instance of the ExceptionEventArgs class.
		/// </summary>
		/// <param name="ex">Exception</param>
		public ExceptionEventArgs(Exception ex)
		{
			// A null argument becomes a fresh empty Exception, so handlers can read Exception
			// without checking for null.
			Exception = ex ?? new Exception();
		}
	}
}
