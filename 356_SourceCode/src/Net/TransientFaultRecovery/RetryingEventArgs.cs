using System;

namespace SourceCode.Net.TransientFaultRecovery
{
	/// <summary>
	/// Provides arguments to the <see cref="RetryPolicy.Retrying"/> event.
	/// </summary>
	[CLSCompliant(true)]
	public class RetryingEventArgs : EventArgs
	{
		/// <summary/>
		/// <param name="currentRetryCount"></param>
		/// <param name="lastException"></param>
		public RetryingEventArgs(int currentRetryCount, Exception lastException)
		{
			// Handlers can rely on LastException being non-null. The retry count is not validated.
			if (lastException == null)
				throw new ArgumentNullException("lastException");

			CurrentRetryCount = currentRetryCount;
			LastException = lastException;
		}

		/// <summary/>
		public int CurrentRetryCount { get; private set; }

		/// <summary/>
		public Exception LastException { get; private set; }
	}
}
