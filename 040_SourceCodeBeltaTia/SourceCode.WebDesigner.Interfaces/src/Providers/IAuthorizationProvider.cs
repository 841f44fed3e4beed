using System;
using SourceCode.WebDesigner.Interfaces.Clients;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the authorization provider (AuthorizationProvider implements it).
    /// </summary>
    public interface IAuthorizationProvider : IDisposable
    {
        IAuthorizationClient AuthorizationClient { get; set; }
        bool HasDesignerPermissions(string username);
        bool IsAuthorizedForObject(string identityName, IdentityType identityType, Guid objectID, long rights);
    }
}
