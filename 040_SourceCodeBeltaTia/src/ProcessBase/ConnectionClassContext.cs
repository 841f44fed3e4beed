/*
 * Exposes the static ConnectionClass helpers through the IConnectionClassContext interface, so
 * code resolved from the container gets them as an injected, replaceable dependency; each method
 * forwards to ConnectionClass.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using SourceCode.Designer.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.BeltaTia.ProcessBase.Interfaces;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.BeltaTia.ProcessBase
{
    [ExcludeFromCodeCoverage]
    public class ConnectionClassContext : IConnectionClassContext
    {
        /// <summary>
        /// Gives the designer client as a BeltaTiaManagementClient connection.
        /// </summary>
        public IDesignerClient GetBaseApi()
        {
            return GetBaseApi<BeltaTiaManagementClient>();
        }

        /// <summary>
        /// T must derive from BaseAPI, implement IDesignerClient and have a parameterless
        /// constructor.
        /// </summary>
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
