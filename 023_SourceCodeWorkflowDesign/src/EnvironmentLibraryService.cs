using System;

using SourceCode.Framework;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Represents a Environment library service.
	/// </summary>
	public class EnvironmentLibraryService : IEnvironmentLibraryService
	{
		#region Members

		private IServiceProvider _site;
		private bool _isDisposed;
		private EnvironmentSettingsManager _environmentSettingsManager;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EnvironmentLibraryService"/> class.
		/// </summary>
		public EnvironmentLibraryService()
		{}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Creates an environment settings manager and initializes it from the host server when possible.
		/// </summary>
		/// <returns>
		/// The environment settings manager, or <c>null</c> when it could not be created.
		/// </returns>
		public static EnvironmentSettingsManager CreateEnvironmentLibraryInstance()
		{
			// Stays null if the constructor throws. Callers must handle a null result.
			EnvironmentSettingsManager e = null;
			try
			{
				e = new EnvironmentSettingsManager(false);
				e.InitializeSettingsManager(false);
				e.ConnectionString = Configuration.ConfigurationManager.HostServer;
				// The server is contacted only when a host server is configured and no templates
				// were loaded locally. Example: a host server is set and 0 templates exist, so it
				// connects, re-initializes with true, then disconnects.
				if (!string.IsNullOrEmpty(e.ConnectionString) && e.EnvironmentTemplates.Count <= 0)
				{
					e.ConnectToServer();
					e.InitializeSettingsManager(true);
					e.Disconnect();
				}
			}
			catch (SourceCode.Configuration.ConfigurationNotInitializedException)
			{
				// A configuration that is not initialized is rethrown to the caller. Every other
				// failure is swallowed, and the manager is returned as far as it got, or null.
				throw;
			}
			catch
			{}

			return e;
		}
		
		#endregion

		#region IEnvironmentLibraryService Members

		/// <summary>
		/// Gets or sets the <see cref="T:System.IServiceProvider"/> associated with this resource manager.
		/// </summary>
		/// <value></value>
		/// <returns>A <see cref="T:System.IServiceProvider"/>.
		/// </returns>
		/// <value>The service provider.</value>
		public IServiceProvider Site
		{
			get { return _site; }
			set	{ _site = value; }
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Finalizes an instance of the <see cref="EnvironmentLibraryService"/> class.
		/// </summary>
		~EnvironmentLibraryService()
		{
			// The finalizer must not touch other managed objects, so Dispose(false) only drops the
			// reference.
			Dispose(false);
			_isDisposed = true;
		}

		/// <summary>
		/// Releases all resources used by this <see cref="EnvironmentLibraryService"/> instance.
		/// </summary>
		/// <filterpriority>2</filterpriority>
		public void Dispose()
		{
			// Repeated Dispose calls do nothing after the first.
			if (_isDisposed)
				return;
				
			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="EnvironmentLibraryService"/> instance is reclaimed by garbage collection.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only the explicit Dispose path disposes the held manager.
				_site = null;
				if (_environmentSettingsManager != null)
					_environmentSettingsManager.Dispose();
			}

			_environmentSettingsManager = null;
		}
		
		#endregion

		/// <summary>
		/// Gets a value indicating whether this instance is disposed.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is disposed; otherwise, <c>false</c>.
		/// </value>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Gets or sets the environment settings manager.
		/// </summary>
		/// <value>The environment settings manager.</value>
		public SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager EnvironmentSettingsManager
		{
			get 
			{
				// Created lazily on first access. If creation yields null, the next access tries
				// again.
				if (_environmentSettingsManager == null)
					_environmentSettingsManager = CreateEnvironmentLibraryInstance();
				
				return _environmentSettingsManager;
			}
			set { _environmentSettingsManager = value; }
		}
	}
}
