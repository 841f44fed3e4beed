using System;
using System.Runtime.InteropServices;
using Microsoft.Build.Framework;

namespace SourceCode.ProjectSystem
{
	/// <summary>
	/// Host object handed to MSBuild tasks that forwards service requests to a service provider.
	/// </summary>
	internal class TempHostObject : ITaskHost, IWorkflowBuildHostProperties, IOleServiceProvider
	{
		private const int E_NOINTERFACE = unchecked((int)0x80004002);

		private IServiceProvider _provider;
		private bool _skipWorkflowCompilation;

		public TempHostObject(IServiceProvider provider)
		{
			_provider = provider;
		}

		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			ppvObject = IntPtr.Zero;

			if (_provider != null)
			{
				// The service type is looked up by treating guidService as a COM CLSID; riid
				// selects the interface returned. A null provider or an unknown service falls
				// through to E_NOINTERFACE.
				object service = _provider.GetService(Type.GetTypeFromCLSID(guidService));
				if (service != null)
				{
					// The requested interface is obtained from the IUnknown pointer; the caller
					// owns the reference returned in ppvObject.
					IntPtr unknown = Marshal.GetIUnknownForObject(service);
					int hr = Marshal.QueryInterface(unknown, ref riid, out ppvObject);
					Marshal.Release(unknown);
					return hr;
				}
			}

			return E_NOINTERFACE;
		}

		/// <summary>
		/// Gets or sets a value indicating whether workflow compilation is skipped.
		/// </summary>
		public bool SkipWorkflowCompilation
		{
			get { return _skipWorkflowCompilation; }
			set { _skipWorkflowCompilation = value; }
		}
	}
}
