/*
 * Dispatches a marshalled call by name to a hosted server. A remote connection string or external
 * hosting sends the call elsewhere. Otherwise the local instance is found and its licence and
 * authentication are checked, and FindMethod picks the public overload whose parameters accept the
 * values before reflection invokes it. FindMethod also nulls the values that the null list flags,
 * so the array passed in is changed in place.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Runtime
{
	internal partial class HostServerBroker
	{
		/// <summary>
		/// Session cookie of the calls that the server makes on its own behalf.
		/// </summary>
		private const string AnonymousSession = "ANONYMOUS";

		/// <summary>
		/// Runs one marshalled call: on another host server when a remote connection string is
		/// given or the type is hosted externally, otherwise on the singleton instance or on the
		/// session's own instance of the hosted server.
		/// </summary>
		private object InternalMarshal(string TypeName, string MethodName, object[] ParamArray, bool[] NullList, bool isSessionCall, string sessionCookie, string RemoteConnectionString)
		{
			// A remote connection string wins over every local check, including licence status.
			if (!string.IsNullOrEmpty(RemoteConnectionString))
			{
				return RemoteMarshal(TypeName, MethodName, ParamArray, NullList, isSessionCall, RemoteConnectionString);
			}
			if (m_FrameWorkContext.IsTypeHostedExternal(TypeName))
			{
				return this.SingletonMarshal(TypeName, MethodName, ParamArray, NullList, sessionCookie,
					m_FrameWorkContext.GetExternalMarshalHostServer(TypeName), m_FrameWorkContext.GetExternalMarshalPort(TypeName));
			}

			HostedTypeStatus status = m_FrameWorkContext.GetHostedTypeStatus(TypeName);
			if (status == HostedTypeStatus.TypeNotLicensed)
			{
				throw new NotLicensedException(GetType().ToString() + ".InternalMarshal", TypeName + " is not licensed.");
			}

			object instance;
			if (isSessionCall)
			{
				instance = GetSessionManagerContext().GetHostedSessionServer(sessionCookie, TypeName);
				// Only a type marked hosted gets a new instance for each session, enrolled under
				// the cookie so later calls on that session reuse it.
				if (instance == null && status == HostedTypeStatus.TypeHosted)
				{
					IHostableType sessionInstance = (IHostableType)Activator.CreateInstance(m_FrameWorkContext.GetHostedType(TypeName));
					sessionInstance.Init(m_FrameWorkContext.GetServiceMarshallingContext(), this);
					GetSessionManagerContext().EnrollSessionHostableTypeInstance(sessionCookie, sessionInstance);
					instance = sessionInstance;
				}
			}
			else
			{
				instance = m_FrameWorkContext.GetHostedSingletonServer(TypeName);
			}
			// Reached for a missing singleton or for a session type whose status is not hosted;
			// the status is put in the message.
			if (instance == null)
			{
				throw new SCException(GetType().ToString() + ".InternalMarshal", TypeName + " is not hosted (" + status + ").");
			}

			IHostableServerBase server = instance as IHostableServerBase;
			if (server != null)
			{
				// Calls under the anonymous cookie skip the authentication check but still
				// register that session.
				if (sessionCookie != AnonymousSession && server.RequiresAuthenticaton() &&
					!GetSecurityManagerContext().IsSessionAuthenticatedByAny(sessionCookie))
				{
					throw new AuthenticationException(GetType().ToString() + ".InternalMarshal", "Authentication is required to call " + TypeName + "." + MethodName, AuthExceptionCode.AuthenticationRequired, TypeName);
				}
				server.RegisterSession(sessionCookie);
			}

			MethodInfo method = FindMethod(instance.GetType(), MethodName, ParamArray, NullList);
			if (method == null)
			{
				throw new MissingMethodException(TypeName, MethodName);
			}
			try
			{
				return method.Invoke(instance, ParamArray);
			}
			catch (TargetInvocationException ex)
			{
				// Rethrows the hosted method's own exception with its original stack trace instead
				// of the reflection wrapper.
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}

		/// <summary>
		/// The public method of that name whose parameters take the values; a value flagged in the
		/// null list, or null itself, fits any parameter that is not a value type.
		/// </summary>
		private static MethodInfo FindMethod(Type type, string methodName, object[] paramArray, bool[] nullList)
		{
			// A null value array matches only methods with no parameters.
			int count = (paramArray == null) ? 0 : paramArray.Length;
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (method.Name != methodName)
				{
					continue;
				}
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length != count)
				{
					continue;
				}
				bool fits = true;
				for (int i = 0; i < count && fits; i++)
				{
					Type parameterType = parameters[i].ParameterType;
					// Example: values ("a", 5) with null list {false, true} make the second value
					// null, which fits a method taking (string, int?) but not (string, int).
					bool isNull = paramArray[i] == null || (nullList != null && i < nullList.Length && nullList[i]);
					if (isNull)
					{
						paramArray[i] = null;
						fits = !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
					}
					else
					{
						// A non-null value must be an instance of the parameter type, so no
						// conversion is tried: a long does not fit an int parameter.
						fits = parameterType.IsInstanceOfType(paramArray[i]);
					}
				}
				if (fits)
				{
					// The first method that fits, in the order reflection returns them, is taken.
					return method;
				}
			}
			return null;
		}

		private static object RemoteMarshal(string TypeName, string MethodName, object[] ParamArray, bool[] NullList, bool isSessionCall, string RemoteConnectionString)
		{
			RemoteHostServer remoteServer = new RemoteHostServer();
			// Each call opens its own connection, and the finally block deletes it even when the
			// call throws.
			remoteServer.CreateConnection().Open(RemoteConnectionString);
			try
			{
				return isSessionCall ?
					remoteServer.RemoteHostServerSessionCall(TypeName, MethodName, ParamArray, NullList) :
					remoteServer.RemoteHostServerCall(TypeName, MethodName, ParamArray, NullList);
			}
			finally
			{
				remoteServer.DeleteConnection();
			}
		}
	}
}
