/*
 * Holds the SharePoint site URL and library name that reach the client event wizard through its
 * InitArgs property. Disposal clears both strings and suppresses the finalizer.
 */
using System;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client
{
	public class WorkflowIntegrationInitilzationArgs : IDisposable
	{
		private string _siteURL;

		public string SiteURL
		{
			get { return _siteURL; }
			set { _siteURL = value; }
		}
		
		private string _library;

		public string Library
		{
			get { return _library; }
			set { _library = value; }
		}

		public WorkflowIntegrationInitilzationArgs()
		{
		}

		#region IDisposable Members

		~WorkflowIntegrationInitilzationArgs()
		{
			// Clearing with false does the same work as true, because both fields are plain
			// strings with nothing to skip.
			this.Dispose(false);
			_isDisposed = true;
		}		

		public void Dispose()
		{
			// Repeat calls do nothing. After disposal, SiteURL and Library read as null.
			if(_isDisposed)
				return;
			
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		protected virtual void Dispose(bool disposing)
		{
			_siteURL = null;
			_library = null;
		}
		private bool _isDisposed;

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}
		#endregion

	}
}
