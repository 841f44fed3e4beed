/*
 * Lets a BaseAPI connection act for another user. It first checks that the connection exists, is
 * connected and is authenticated. It then looks up a non-public impersonation method and enum type
 * by name and invokes the method on the connection.
 */
namespace SourceCode.Client;

using System;
using System.Reflection;

using SourceCode.Hosting.Client.BaseAPI;

internal class WebBaseAPI : BaseAPI
{
    internal void ImpersonateUser(string userFqn)
    {
        if (Connection is null)
            throw new InvalidOperationException("Connection cannot be null.");

        if (!Connection.IsConnected)
            throw new InvalidOperationException("notConnected");

        if (!Connection.IsAuthenticated)
            throw new InvalidOperationException("notAuthenticated");

        // imp user is non-public in the bapi so we need to call it via reflection
        var typImpType = Assembly.GetAssembly(Connection.GetType()).GetType("SourceCode.Hosting.Client.BaseAPI.ImpersonationType");

        var methodImperInternal = typeof(BaseAPIConnection).GetMethod("ImpersonateInternal", BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance);

        // The enum type is only found at run time, so its member is parsed by name, ignoring case.
        var val = Enum.Parse(typImpType, "UserRequested", true);
        methodImperInternal.Invoke(Connection, [userFqn, val, true]);
    }
}
