using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Policy;
using System.IO;
using SourceCode.Reflection;

namespace SourceCode
{
	/// <summary>
	/// An AppDomainManager designed to control how assemblies are bound.
	/// </summary>
	[GuidAttribute("AD4A2E9B-D953-43a8-8A87-6981098D3A11")]
	[SecurityPermission(SecurityAction.InheritanceDemand, Flags=SecurityPermissionFlag.Infrastructure)]
	[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.Infrastructure)]
	public class HostingAppDomainManager : AppDomainManager, IServiceProvider
	{
		/// <summary>
		/// These statics are per app domain; the primary domain is copied into each child through
		/// SetPrimaryDomain.
		/// </summary>
		private static AppDomain _primaryAppDomain;
		private static HostingAppDomainManager _primaryAppDomainManager;

		private IServiceProvider _serviceProvider;
		private string _probePath;

		/// <summary>
		/// Specifies the primary app domain that is running host.
		/// </summary>
		public static AppDomain PrimaryAppDomain
		{
			get
			{
				// Inside the primary domain this field stays unset, so the current domain is used.
				return _primaryAppDomain ?? AppDomain.CurrentDomain;
			}
		}

		/// <summary>
		/// The IServiceProvider of the primary app domain. This is usually the host interface.
		/// </summary>
		public static IServiceProvider PrimaryServiceProvider
		{
			get
			{
				return _primaryAppDomainManager;
			}
		}

		/// <summary>
		/// Checks whether the Hosting AppDomainManager is currently loaded and taking responsibility for binding.
		/// </summary>
		public static bool IsEnabled
		{
			get
			{
				return (AppDomain.CurrentDomain.DomainManager is HostingAppDomainManager);
			}
		}

		/// <summary>
		/// Gets the current probe path.
		/// </summary>
		public string ProbePath
		{
			get
			{
				// The probe path is computed lazily the first time it is read, as a "lib" folder
				// under the primary domain's base directory.
				if (string.IsNullOrEmpty(_probePath))
					_probePath = Path.Combine(PrimaryAppDomain.BaseDirectory, "lib");

				return _probePath;
			}
		}

		/// <summary>
		/// Creates a new instance of <see cref="HostingAppDomainManager"/>.
		/// </summary>
		public HostingAppDomainManager()
		{
			// The most recently built manager in this domain claims the primary role;
			// SetPrimaryDomain overwrites it in child domains.
			_primaryAppDomainManager = this;
		}

		/// <summary>
		/// Initializes the Hosting AppDomainManager. This should only be called from the primary app domain
		/// probably from a class inheriting this class.
		/// </summary>
		/// <param name="serviceProvider">The service provider of host.</param>
		public static void Initialize(IServiceProvider serviceProvider)
		{
			if (!(AppDomain.CurrentDomain.DomainManager is HostingAppDomainManager))
				throw new InvalidOperationException(Resources.HostingAppDomainManager_NotSetup);

			((HostingAppDomainManager)AppDomain.CurrentDomain.DomainManager).InitializeImpl(serviceProvider);
		}

		/// <summary>
		/// Initializes the manager on the implementing class. Must be called from the primary app domain.
		/// </summary>
		private void InitializeImpl(IServiceProvider serviceProvider)
		{
			// Only the primary manager may hold the service provider, and it can be set only once.
			if (_primaryAppDomainManager != this)
				throw new InvalidOperationException(Resources.HostingAppDomainManager_InitializeCalledFromNonPrimary);

			if (_serviceProvider != null)
				throw new InvalidOperationException(Resources.HostingAooDomainManager_InitializeAlreadyCalled);

			if (serviceProvider == null)
				throw new ArgumentNullException("serviceProvider");

			_serviceProvider = serviceProvider;

			// We can only initialize on the primary app domain... so do that.
			AssemblyResolver.Initialize(PrimaryAppDomain, ProbePath, true);
		}

		private void SetPrimaryDomain(AppDomain appDomain)
		{
			_primaryAppDomain = appDomain;
			_primaryAppDomainManager = (HostingAppDomainManager)appDomain.DomainManager;
		}

		/// <summary>
		/// Called when an app domain is created that uses a domain manager. Used to set
		/// </summary>
		public override AppDomain CreateDomain(string friendlyName, Evidence securityInfo, AppDomainSetup appDomainInfo)
		{
			// The new domain's manager is pointed at the primary domain, so it forwards GetService
			// calls there.
			AppDomain appDomain = base.CreateDomain(friendlyName, securityInfo, appDomainInfo);
			((HostingAppDomainManager)appDomain.DomainManager).SetPrimaryDomain(PrimaryAppDomain);

			// We can initialize all sub-app domains.
			AssemblyResolver.Initialize(appDomain, ProbePath, true);

			return appDomain;
		}

		/// <summary>
		/// Retrieves a service from the primary service provider.
		/// </summary>
		/// <param name="serviceType">The service type to return.</param>
		/// <returns>The object representing the service type, if found, otherwise null.</returns>
		public object GetService(Type serviceType)
		{
			object result = null;

			// Non-primary managers forward the call to the primary one; before Initialize,
			// _serviceProvider is null.
			if (_primaryAppDomainManager == this)
				result = _serviceProvider.GetService(serviceType);
			else
				result = _primaryAppDomainManager.GetService(serviceType);

			return result;
		}

		/// <summary>
		/// Overriden override to return null, so lifetimes always remain in effect.
		/// </summary>
		/// <returns>Always returns null.</returns>
		public override object InitializeLifetimeService()
		{
			// Returning null gives an infinite lease, so remoted references across domains do not
			// expire.
			return null;
		}
	}
}
