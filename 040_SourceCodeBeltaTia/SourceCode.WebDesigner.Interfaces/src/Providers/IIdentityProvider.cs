using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.ServerProvider;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the identity provider (IdentityProvider implements it).
    /// </summary>
    public interface IIdentityProvider : IDisposable
    {
        string GetIdentities(string host, string label, string partialName, int page, int pageSize, List<string> typesToReturn);
        string GetIdentitiesByGroup(string host, string label, string identityFQName, int page = 0, int pageSize = 5);
        string GetSecurityLabels(string host);
    }
}
