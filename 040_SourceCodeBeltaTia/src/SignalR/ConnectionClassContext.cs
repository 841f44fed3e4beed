/*
 * Puts the static ConnectionClass calls behind the IConnectionClassContext interface, so callers
 * can get the designer base API, a principal's user name and the app pool user through an
 * injectable object.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using SourceCode.Designer.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.BeltaTia.SignalR
{
    [ExcludeFromCodeCoverage]
    public class ConnectionClassContext : IConnectionClassContext
    {
        public IDesignerClient GetBaseApi()
        {
            // The parameterless overload uses BeltaTiaManagementClient as the API type.
            return GetBaseApi<BeltaTiaManagementClient>();
        }

        public T GetBaseApi<T>() where T : BaseAPI, IDesignerClient, new()
        {
            return ConnectionClass.GetBaseApi<T>();
        }

        public string GetUser(IPrincipal user)
        {
            return ConnectionClass.GetUser(user);
        }

        public string GetAppPoolUser()
        {
            return ConnectionClass.GetAppPoolUser();
        }
    }
}
