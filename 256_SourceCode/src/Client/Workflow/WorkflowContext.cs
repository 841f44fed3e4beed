/*
 * Gives one entry point to a workflow connection. The task set and the process instance set are
 * created on first access and share one native connection wrapped around the given client
 * Connection. SaveChanges forwards to the task set, and Dispose disposes the native connection.
 */
using System;
using SC = SourceCode.Workflow.Client;

namespace SourceCode.Client.Workflow
{
	public class WorkflowContext : IWorkflowContext
	{
		private WorkflowTaskSet _tasks;
		private ProcessInstanceSet _processInstances;
		
		public IWorkflowTaskSet Tasks
		{
			get
			{
				if (_tasks == null)
				{
					_tasks = new WorkflowTaskSet(_nativeWorkflowConnection);
				}

				return _tasks;
			}
		}

		public IProcessInstanceSet ProcessInstances
		{
			get
			{
				if (_processInstances == null)
				{
					_processInstances = new ProcessInstanceSet(_nativeWorkflowConnection);
				}

				return _processInstances;
			}
		}

		private readonly INativeWorkflowConnection _nativeWorkflowConnection;

		public WorkflowContext(SC.Connection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			// Disposing this context disposes this wrapper, which closes and disposes the client
			// connection passed in.
			_nativeWorkflowConnection = new NativeWorkflowConnection(connection);
		}

		public void SaveChanges()
		{
			// Nothing is saved if Tasks has never been read, because _tasks is still null at that
			// point.
			_tasks?.SaveChanges();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_nativeWorkflowConnection.Dispose();
			}
		}
	}
}
