/*
 * Calls a server method through session marshalling as the process identity and returns its result
 * cast to T.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Runtime.Services.Categories
{
	internal static class ServerMarshallingExtensions
	{
		[SuppressMessage("Microsoft.Security", "CA2106:SecureAsserts")]
		public static T SessionMarshal<T>(this IServerMarshaling marshalling, string serverType, string method, string sessionCookie, params object[] args)
		{
			// Zero-token impersonation reverts to the process identity until disposal; a result
			// that is not a T throws InvalidCastException.
			using (WindowsIdentity.Impersonate(IntPtr.Zero))
				return (T)marshalling.SessionMarshal(serverType, method, args, sessionCookie);
		}
	}
}
