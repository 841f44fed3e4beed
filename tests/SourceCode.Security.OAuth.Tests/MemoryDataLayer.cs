/*
 * An in-memory IDataLayer for the OAuth service's tests. Resources, sessions, tokens, identities
 * and resource types live in public collections that tests fill and inspect directly. Lookups are
 * dictionary reads or linear searches, and writes append or overwrite. The two web members
 * delegate to the service's real DataLayer, so token requests go over HTTP. UpdateOAuthToken only
 * records its token in Updates. Holder simulates which server owns the OAuth role. Members the
 * tests do not need throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using SourceCode.Security.OAuth.Service;

namespace SourceCode.Security.OAuth.Tests
{
    /// <summary>
    /// The OAuth service's data layer with its tables in memory (there is no host server
    /// database); web requests go through the service's own data layer.
    /// </summary>
    internal sealed class MemoryDataLayer : IDataLayer
    {
        /// <summary>
        /// Used only by the two web-request members.
        /// </summary>
        private readonly DataLayer _web = new DataLayer();
        public readonly Dictionary<Guid, OAuthResource> Resources = new Dictionary<Guid, OAuthResource>();
        public readonly Dictionary<Guid, OAuthSessionState> Sessions = new Dictionary<Guid, OAuthSessionState>();
        public readonly List<OAuthToken> Tokens = new List<OAuthToken>();
        public readonly List<OAuthToken> AppOnlyTokens = new List<OAuthToken>();
        public readonly List<OAuthIdentity> Identities = new List<OAuthIdentity>();
        public readonly Dictionary<string, OAuthResourceType> ResourceTypes = new Dictionary<string, OAuthResourceType>();
        /// <summary>
        /// UpdateOAuthToken appends here and leaves Tokens untouched, so tests count updates with
        /// this list and the stored token keeps its old values.
        /// </summary>
        public readonly List<OAuthToken> Updates = new List<OAuthToken>();

        public OAuthResource Add(OAuthResource resource)
        {
            // Always replaces any ResourceID the caller set, so the returned resource carries its
            // new key.
            resource.ResourceID = Guid.NewGuid();
            Resources[resource.ResourceID] = resource;
            return resource;
        }

        public Guid GetOAuthResourceID(string resourceName)
        {
            // A linear, case-sensitive search of names. With duplicate names, whichever is
            // enumerated first wins; a missing name gives Guid.Empty.
            foreach (OAuthResource resource in Resources.Values)
                if (resource.ResourceName == resourceName)
                    return resource.ResourceID;
            return Guid.Empty;
        }

        public OAuthResource GetOAuthResource(Guid resourceID) => Resources.TryGetValue(resourceID, out var resource) ? resource : null;
        /// <summary>
        /// An unknown name maps to Guid.Empty, which NewGuid never produces, so the result is null.
        /// </summary>
        public OAuthResource GetOAuthResource(string resourceName) => GetOAuthResource(GetOAuthResourceID(resourceName));
        public void SaveOAuthSessionState(OAuthSessionState state) => Sessions[state.SessionId] = state;
        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown session, unlike GetOAuthResource,
        /// which returns null.
        /// </summary>
        public OAuthSessionState GetOAuthSessionState(Guid sessionId) => Sessions[sessionId];
        /// <summary>
        /// Removing an absent id does nothing.
        /// </summary>
        public void DeleteOAuthSessionState(Guid sessionId) => Sessions.Remove(sessionId);
        public OAuthIdentity GetOAuthIdentity(Guid primaryCredentialID, Guid resourceID) => Identities.Find(i => i.PrimaryCredentialID == primaryCredentialID && i.ResourceID == resourceID);
        /// <summary>
        /// The identity must not be null; it is matched on its ID together with the audience.
        /// </summary>
        public OAuthToken GetOAuthToken(OAuthIdentity oAuthIdentity, string resourceAudience) => Tokens.Find(t => t.OAuthIdentityID == oAuthIdentity.ID && t.ResourceAudience == resourceAudience);
        public bool CheckOAuthTokenExists(int oAuthIdentityID, string resourceAudience) => Tokens.Exists(t => t.OAuthIdentityID == oAuthIdentityID && t.ResourceAudience == resourceAudience);
        public void UpdateOAuthToken(OAuthToken oAuthToken, bool appOnly) => Updates.Add(oAuthToken);
        /// <summary>
        /// Throws KeyNotFoundException unless the test registered the type in ResourceTypes.
        /// </summary>
        public OAuthResourceType GetOAuthResourceType(string resourceTypeName) => ResourceTypes[resourceTypeName];
        /// <summary>
        /// Only the token is stored; no identity is added to Identities.
        /// </summary>
        public void AddOAuthIdentityAndToken(OAuthToken oAuthToken) => Tokens.Add(oAuthToken);
        /// <summary>
        /// appOnly picks the list, so app-only tokens are found later by resource and audience
        /// rather than by identity.
        /// </summary>
        public void AddOAuthToken(OAuthToken oAuthToken, bool appOnly) => (appOnly ? AppOnlyTokens : Tokens).Add(oAuthToken);
        public OAuthToken GetOAuthAppOnlyToken(Guid resourceID, string resourceAudience) => AppOnlyTokens.Find(t => t.ResourceID == resourceID && t.ResourceAudience == resourceAudience);
        /// <summary>
        /// Always empty, so no replacement values ever apply.
        /// </summary>
        public List<OAuthTokenReplacementValue> GetOAuthTokenReplacementValues(Guid oAuthResourceID) => new List<OAuthTokenReplacementValue>();
        public WebResponse GetResponseFromWebRequest(WebRequest webRequest, byte[] data) => _web.GetResponseFromWebRequest(webRequest, data);
        public OAuthToken GetOAuthTokenFromWebResponse(WebResponse response) => _web.GetOAuthTokenFromWebResponse(response);

        /// <summary>The server that holds the OAuth role; a claim from the holder it names takes it over.</summary>
        public int Holder = 999;
        /// <summary>
        /// The role moves only when a new id is given and oldID names the current holder. The
        /// result is the holder after the call. With Holder 999, AllocateServer(999, 5) sets and
        /// returns 5, AllocateServer(3, 5) returns 999 unchanged, and AllocateServer(999, null)
        /// returns 999.
        /// </summary>
        public int AllocateServer(int? oldID, int? newID) => newID.HasValue && oldID == Holder ? Holder = newID.Value : Holder;
        public NotificationData GetNotification(OAuthEventType eventType) => throw new NotSupportedException();
        public void UpdateNotification(NotificationData notification) => throw new NotSupportedException();
        public void SetRefreshTokenInvalidUtc(OAuthIdentity oAuthIdentity, DateTime refreshTokenInvalidUtc) => throw new NotSupportedException();
        public IEnumerable<RefreshTokenData> GetExpirationTokens(Guid defaultSessionPrimaryCredentialID) => throw new NotSupportedException();
        public bool CheckOAuthIdentityExists(Guid resourceID, Guid primaryCredentialID) => throw new NotSupportedException();
        public void UpdateOAuthIdentity(OAuthIdentity oAuthIdentity) => throw new NotSupportedException();
        public void RemoveExpiredOAuthSessionStates() => throw new NotSupportedException();
    }
}
