/*
 * Forwards hosting requests to the framework context: lookups of hosted servers and types, and the
 * manager contexts, pass straight through. Every SingletonMarshal and SessionMarshal overload
 * funnels into InternalMarshal, with false for singleton calls and true for session calls. Gaps
 * are filled with defaults: "ANONYMOUS" when no session cookie is given, and null for a missing
 * null list or remote connection string. One overload builds the remote connection string itself
 * from a host name and port.
 */
using System;
using System.Data.Common;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.Hosting.Server.Runtime
{
	internal partial class HostServerBroker : HostBase, IServerMarshaling
	{
		HostTypeLoader m_SCTypeLoader;

		/// <summary>
		/// If creating the type loader throws, success is still false in finally. Dispose(true)
		/// then runs before the exception propagates, with no catch and rethrow.
		/// </summary>
		public HostServerBroker(IFramework FrameWorkContext) : base(FrameWorkContext)
		{
			bool success = false;
			try
			{
				m_SCTypeLoader = new HostTypeLoader(m_FrameWorkContext);
				success = true;
			}
			finally
			{
				if (!success)
				{
					this.Dispose(true);
				}
			}
		}

		public object GetHostedSessionServer(string sessionCookie, string HostedServerTypeName)
		{
			// Session-bound servers are resolved by cookie through the session manager, while
			// singleton lookups go to the framework context directly.
			return m_FrameWorkContext.GetSessionManagerContext().GetHostedSessionServer(sessionCookie, HostedServerTypeName);
		}

		public object GetHostedSingletonServer(string HostedServerTypeName)
		{
			return m_FrameWorkContext.GetHostedSingletonServer(HostedServerTypeName);
		}

		public bool IsServerHosted(string ServerTypeName)
		{
			return m_FrameWorkContext.IsSingletonServerHosted(ServerTypeName);
		}

		public string[] ListHostedServers()
		{
			return m_FrameWorkContext.ListHostedSingletonServers();
		}

		public object SingletonMarshal(string TypeName, string MethodName, object[] ParamArray, bool[] NullList, string sessionCookie, string RemoteConnectionString)
		{
			return this.InternalMarshal(TypeName, MethodName, ParamArray, NullList, false, sessionCookie, RemoteConnectionString);
		}

		public object SingletonMarshal(string TypeName, string MethodName, object[] ParamArray, bool[] NullList, string sessionCookie, string RemoteHostServerName, int RemotePort)
		{
			// Targets the given host and port as an integrated, primary login under the security
			// manager's default security label.
			SCConnectionStringBuilder connBuilder = new SCConnectionStringBuilder();
			connBuilder.Host = RemoteHostServerName;
			connBuilder.Port = (uint)RemotePort;
			connBuilder.IsPrimaryLogin = true;
			connBuilder.SecurityLabelName = this.GetSecurityManagerContext().GetDefaultSecurityLabel();
			connBuilder.Integrated = true;
			return this.InternalMarshal(TypeName, MethodName, ParamArray, NullList, false, sessionCookie, connBuilder.ToString());
		}

		public object SingletonMarshal(string TypeName, string MethodName, object[] ParamArray, bool[] NullList, string sessionCookie)
		{
			return this.InternalMarshal(TypeName, MethodName, ParamArray, NullList, false, sessionCookie, null);
		}

		public object SingletonMarshal(string TypeName, string MethodName, object[] ParamArray, string sessionCookie)
		{
			return this.InternalMarshal(TypeName, MethodName, ParamArray, null, false, sessionCookie, null);
		}

		public object SingletonMarshal(string TypeName, string MethodName, object[] ParamArray, bool[] NullList)
		{
			return this.InternalMarshal(TypeName, MethodName, ParamArray, NullList, false, "ANONYMOUS", null);
		}

		public object SingletonMarshal(string TypeName, string MethodName, object[] ParamArray)
		{
			return this.InternalMarshal(TypeName, MethodName, ParamArray, null, false, "ANONYMOUS", null);
		}

		public object SessionMarshal(string TypeName, string MethodName, object[] ParamArray, bool[] NullList, string sessionCookie)
		{
			return this.InternalMarshal(TypeName, MethodName, ParamArray, NullList, true, sessionCookie, null);
		}

		public object SessionMarshal(string TypeName, string MethodName, object[] ParamArray, string sessionCookie)
		{
			return this.InternalMarshal(TypeName, MethodName, ParamArray, null, true, sessionCookie, null);
		}

		public bool TypeImplementsInterface(string typeName, string interfaceName)
		{
			// The hosted check runs first and short-circuits, so GetHostedType is only called for
			// hosted types. The interface is then matched by name through Type.GetInterface.
			if (m_FrameWorkContext.IsTypeHosted(typeName) &&
				m_FrameWorkContext.GetHostedType(typeName).GetInterface(interfaceName) != null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Get the security manager context.
		/// </summary>
		/// <returns>The security manager context</returns>
		public ISecurityManager GetSecurityManagerContext()
		{
			return m_FrameWorkContext.GetSecurityManagerContext();
		}

		public ISessionManager GetSessionManagerContext()
		{
			return m_FrameWorkContext.GetSessionManagerContext();
		}

		public IConfigurationManager GetConfigurationManagerContext()
		{
			return m_FrameWorkContext.GetConfigurationManagerContext();
		}

		public ILicenseManager GetLicenseManagerContext()
		{
			return m_FrameWorkContext.GetLicenseManagerContext();
		}
	}
}
