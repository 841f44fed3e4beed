/*
 * Declares per-connection helpers that resolve a user name from a principal or from the app pool,
 * and that obtain a designer client API.
 */
using Newtonsoft.Json;
using System.Security.Principal;
using SourceCode.WebDesigner.Logging;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Designer.Client;
using System.Collections.Concurrent;
using Autofac;
using Autofac.Integration.Web;

namespace SourceCode.BeltaTia.SignalR
{
    public interface IConnectionClassContext
    {
        string GetUser(IPrincipal User);
        /// <summary>
        /// The constraints require a BaseAPI subclass that implements IDesignerClient and has a
        /// public parameterless constructor.
        /// </summary>
        T GetBaseApi<T>() where T : BaseAPI, IDesignerClient, new();
        IDesignerClient GetBaseApi();

        string GetAppPoolUser();
    }
}
