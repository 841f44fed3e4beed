using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Threading;

namespace SourceCode.WebDesigner.Interfaces.Clients
{
    /// <summary>
    /// What the designer site calls on the authorization client (AuthorizationClient implements it).
    /// </summary>
    public interface IAuthorizationClient : IDisposable
    {
        IAuthorizationClass GetClass(string className);
        bool IsAuthorizedForObject(string identityName, IdentityType identityType, Guid objectID, long rights);
    }
}
