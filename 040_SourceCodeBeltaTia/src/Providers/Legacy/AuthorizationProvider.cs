/*
 * Answers authorization questions by forwarding them to the injected authorization client, which
 * it also disposes. HasDesignerPermissions looks up the class named Designer Site and tests the
 * user against that class's ID.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.WebDesigner.Interfaces.Clients;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class AuthorizationProvider : IAuthorizationProvider, IDisposable
    {
        public AuthorizationProvider(IAuthorizationClient client)
        {
            AuthorizationClient = client;
        }

        public IAuthorizationClient AuthorizationClient { get; set; }

        /// <summary>
        /// The client must implement IDisposable, because the explicit cast throws otherwise.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable) AuthorizationClient).Dispose();
        }

        public bool HasDesignerPermissions(string username)
        {
            var cls = AuthorizationClient.GetClass("Designer Site");
            // A missing class gives false without any rights check; otherwise the user is tested
            // against the class ID with a fixed rights value.
            return cls != null && IsAuthorizedForObject(username, IdentityType.User, cls.ID, 33554432L);
        }

        public bool IsAuthorizedForObject(string identityName, IdentityType identityType, Guid objectID, long rights)
        {
            return AuthorizationClient.IsAuthorizedForObject(identityName, identityType, objectID, rights);
        }
    }
}
