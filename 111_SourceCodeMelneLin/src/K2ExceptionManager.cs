/*
 * Passes each exception handed to PublishException to an ExceptionPublisher that the constructor
 * creates and that the instance keeps for its lifetime; Dispose suppresses finalization.
 */
using System;

namespace SourceCode.MelneLin
{
	public class K2ExceptionManager: IExceptionManager, IDisposable
	{
		#region Definitions
		private ExceptionPublisher _publisher;
		private bool _disposed = false;
		#endregion
		public K2ExceptionManager()
		{
			_publisher = new ExceptionPublisher();
		}

		#region methods
		public void PublishException(Exception ex)
		{
			_publisher.Publish(ex);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
			}
		}
		#endregion
	}
}
