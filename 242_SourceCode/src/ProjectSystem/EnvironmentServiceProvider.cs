namespace SourceCode.ProjectSystem
{
	using System;
	using SourceCode.Framework;
	using System.ComponentModel.Design;

	/// <summary>
	/// Base for a host environment. It owns a service container, chained to a parent provider when
	/// one is given, and a collection of projects that it disposes along with itself.
	/// </summary>
	public abstract class EnvironmentServiceProvider :
		PersistableContainerObject,
		IEnvironment,
		IServiceProvider
	{
		#region Member Variables

		/// <summary>
		/// Stores the parent profider used to chaining a collection
		/// of IServiceProviders together
		/// </summary>
		private IServiceProvider _parentProvider;

		/// <summary>
		/// Service container used to store local service objects
		/// </summary>
		private ServiceContainer _serviceContainer;

		/// <summary>
		/// The collection of projects
		/// </summary>
		private ProjectCollection _projects;

		private AuthoringMode _authoringMode;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="EnvironmentServiceProvider"/> class.
		/// </summary>
		/// <param name="parentProvider">The _parent provider.</param>
		public EnvironmentServiceProvider(IServiceProvider parentProvider)
			: this()
		{
			if (parentProvider == null)
			{
				throw new ArgumentNullException("parentProvider");
			}
			this._parentProvider = parentProvider;
			this.AuthoringMode = AuthoringMode.Graphical;
			// This replaces the container made by the parameterless constructor, which is never
			// disposed.
			this._serviceContainer = new ServiceContainer(this._parentProvider);
		}

		public EnvironmentServiceProvider()
		{
			// Without a parent provider, the environment is code-only and its container holds only
			// local services.
			this.AuthoringMode = AuthoringMode.CodeOnly;
			this._serviceContainer = new ServiceContainer();
		}

		public AuthoringMode AuthoringMode
		{
			get { return this._authoringMode; }
			// Goes through the change-notification helper instead of assigning the field directly.
			set { this.OnNotifyPropertyChanged<AuthoringMode>("AuthoringMode",ref _authoringMode, value); }
		}
		#endregion

		/// <summary>
		/// Retrieves the _service.
		/// </summary>
		/// <param name="serviceType">Type of the service.</param>
		/// <returns></returns>
		public object GetService(Type serviceType)
		{
			if (this._serviceContainer != null)
			{
				// Returns null after disposal, because the container is cleared then.
				return this._serviceContainer.GetService(serviceType);
			}
			return null;
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this._serviceContainer != null)
				{
					this._serviceContainer.Dispose();
				}
				if (this._projects != null)
				{
					// Each project is disposed before the collection is cleared, so the
					// environment ends the lifetime of every project it holds.
					foreach (Project proj in this._projects)
					{
						((IDisposable)proj).Dispose();
					}
					this._projects.Clear();
				}
			}
			// These fields are cleared even when called from a finalizer, where the managed
			// objects are not disposed.
			this._serviceContainer = null;
			this._parentProvider = null;
			this._projects = null;
			base.Dispose(disposing);
		}

		#region IEnvironment Members

		IProjectCollection IEnvironment.Projects
		{
			get { return this.Projects; }
		}

		#endregion

		#region IEnvironment Members


		void IEnvironment.Quit()
		{
			this.Quit();
		}

		bool IEnvironment.Visible
		{
			get
			{
				return this.Visible;
			}
			set
			{
				this.Visible = value;
			}
		}

		string IEnvironment.ApplicationPath
		{
			get
			{
				return this.ApplicationPath;
			}
		}

		#endregion

		#region Visible Properties

		public ProjectCollection Projects
		{
			get
			{
				if (this.IsDisposed)
				{
					throw new ObjectDisposedException(this.GetType().Name);
				}
				// Created lazily on first access. After disposal this property throws instead of
				// creating a new collection.
				if (this._projects == null)
				{
					this._projects = new ProjectCollection(this);
				}
				return this._projects;
			}
		}
		#endregion

		#region Visible Methods
		/// <summary>
		/// Requests that the environment shutdown.
		/// </summary>
		public abstract void Quit();

		/// <summary>
		/// Gets or sets a value indicating whether the environment is visible.
		/// </summary>
		/// <value>
		///  <c>true</c> if visible; otherwise, <c>false</c>.
		/// </value>
		public abstract bool Visible { get; set; }

		/// <summary>
		/// Gets the path to the environment.
		/// </summary>
		/// <value>The application path.</value>
		public abstract string ApplicationPath { get; }

		#endregion

		/// <summary>
		/// Gets the name of the application.
		/// </summary>
		/// <value>The name.</value>
		public abstract string Name { get; }
	}
}
