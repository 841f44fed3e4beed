/*
 * When the session found for the given cookie has pass-through active, switches the client
 * connection to impersonate that session's owner. It does this by reflection. It looks up a
 * non-public instance method on the connection base type and an enum type by name in the
 * connection's assembly. It then invokes the method with the owner's fully qualified name, the
 * parsed enum value and true.
 */
using System;
using System.Reflection;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection
{
	public static class HostServerConnectionExtensions
	{
		public static void ImpersonateIfPassThrough(this SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection, IServerMarshaling serverMarshalling, string sessionCookie)
		{
			IHostSession session = serverMarshalling.GetSessionManagerContext().GetActiveSession(sessionCookie);
			// A session without pass-through leaves the connection untouched.
			if (session.IsPassThroughActive)
			{
				// The enum type is looked up by name in the assembly that holds the runtime
				// connection type, because the code does not reference it directly.
				var clientAssembly = Assembly.GetAssembly(connection.GetType());
				var dynamicMethod= typeof(SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection).GetMethod("ImpersonateInternal", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
				var impersonationType = Enum.Parse(clientAssembly.GetType("SourceCode.Hosting.Client.BaseAPI.ImpersonationType"), " PassThrough", true);
				dynamicMethod.Invoke(connection, new object[]
				{
					session.Owner.PrimaryCredential.FullyQualifiedName.FQN,
					impersonationType,
					true
				});
			}
		}
	}
}
