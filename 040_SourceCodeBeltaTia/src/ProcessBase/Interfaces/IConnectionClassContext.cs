/*
 * Declares how callers get a user name from a principal, the application pool user, and a designer
 * client, typed or untyped.
 */
using System.Security.Principal;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.BeltaTia.ProcessBase.Interfaces
{
    public interface IConnectionClassContext
    {
        string GetUser(IPrincipal User);

        T GetBaseApi<T>() where T : BaseAPI, SourceCode.Designer.Client.IDesignerClient, new();

        SourceCode.Designer.Client.IDesignerClient GetBaseApi();

        string GetAppPoolUser();
    }
}
