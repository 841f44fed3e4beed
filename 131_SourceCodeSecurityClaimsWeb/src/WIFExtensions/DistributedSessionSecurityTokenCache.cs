/*
 * A two-tier session token cache: an in-process dictionary sits in front of a remote store reached
 * through ConnectionClass.GetClaimsManagement. Writes and removals go to the local tier first,
 * then the remote one. Reads try local, then remote, and copy a remote hit into the local tier.
 * GetAll asks only the remote store. Remote entries are BinaryFormatter bytes keyed by the cache
 * key's string form, and reading them back is limited to token types by SessionTokenBinder.
 */
using System;
using System.IdentityModel.Tokens;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using SourceCode.Security.Claims.Web.Shared;
using System.Linq;

namespace SourceCode.Security.Claims.Web.WIFExtensions
{
  public class DistributedSessionSecurityTokenCache : SessionSecurityTokenCache
  {
    /// <summary>
    /// Pairs a token with the expiry time it was stored with.
    /// </summary>
    class CacheEntry
    {
      public DateTime Expiry;
      public SessionSecurityToken Token;
    }

    private LocalCache _localCache;
    private RemoteCache _remoteCache;

    public DistributedSessionSecurityTokenCache()
    {
      _localCache = new LocalCache();
      _remoteCache = new RemoteCache();
    }

    public override void AddOrUpdate(SessionSecurityTokenCacheKey key, SessionSecurityToken value, DateTime expiryTime)
    {
      _localCache.AddOrUpdate(key, value, expiryTime);
      _remoteCache.AddOrUpdate(key, value, expiryTime);
    }

    public override SessionSecurityToken Get(SessionSecurityTokenCacheKey key)
    {
      var token = _localCache.Get(key);
      if (token == null)
      {
        token = _remoteCache.Get(key);
        if (token != null)
        {
          // A remote hit is stored locally with the token's own ValidTo as its expiry, not the
          // expiry first given to AddOrUpdate.
          _localCache.AddOrUpdate(key, token, token.ValidTo);
        }
      }
      return token;
    }

    public override IEnumerable<SessionSecurityToken> GetAll(string endpointId, UniqueId contextId)
    {
      List<SessionSecurityToken> tokens = new List<SessionSecurityToken>();
      // Only the remote store is queried, so a token appears here only if its remote write
      // succeeded.
      tokens.AddRange(_remoteCache.GetAll(endpointId, contextId));
      return tokens;
    }

    public override void Remove(SessionSecurityTokenCacheKey key)
    {
      _localCache.Remove(key);
      _remoteCache.Remove(key);
    }

    public override void RemoveAll(string endpointId)
    {
      _localCache.RemoveAll(endpointId);
      _remoteCache.RemoveAll(endpointId);
    }

    public override void RemoveAll(string endpointId, UniqueId contextId)
    {
      _localCache.RemoveAll(endpointId, contextId);
      _remoteCache.RemoveAll(endpointId, contextId);
    }


    /// <summary>
    /// The in-process tier; every operation locks the dictionary, so concurrent requests in one
    /// process see consistent entries.
    /// </summary>
    class LocalCache : SessionSecurityTokenCache
    {
      private Dictionary<SessionSecurityTokenCacheKey, CacheEntry> _localCache;

      public LocalCache()
      {
        _localCache = new Dictionary<SessionSecurityTokenCacheKey, CacheEntry>();
      }

      public override void AddOrUpdate(SessionSecurityTokenCacheKey key, SessionSecurityToken value, DateTime expiryTime)
      {
        lock (_localCache)
        {

          // The indexer replaces an existing entry for the key, whereas Add would throw on a
          // duplicate.
          _localCache[key] = new CacheEntry { Expiry = expiryTime, Token = value };
        }
      }

      public override SessionSecurityToken Get(SessionSecurityTokenCacheKey key)
      {
        lock (_localCache)
        {
          CacheEntry entry = null;
          if (_localCache.TryGetValue(key, out entry))
          {
            return entry.Token;
          }
          return null;
        }

      }

      public override IEnumerable<SessionSecurityToken> GetAll(string endpointId, UniqueId contextId)
      {
        List<SessionSecurityToken> results = new List<SessionSecurityToken>();
        lock (_localCache)
        {
          foreach (var e in _localCache)
          {
            var token = e.Value.Token;
            // A token matches when its endpoint id equals endpointId, ignoring case, and both
            // context ids are non-null and equal, so a null contextId matches nothing.
            if (token != null &&
              string.Equals(token.EndpointId, endpointId, StringComparison.OrdinalIgnoreCase) &&
              token.ContextId != null &&
              contextId != null &&
              object.Equals(token.ContextId, contextId))
            {
              results.Add(token);
            }
          }
        }
        return results;
      }

      public override void Remove(SessionSecurityTokenCacheKey key)
      {
        lock (_localCache)
        {
          _localCache.Remove(key);
        }
      }

      public override void RemoveAll(string endpointId)
      {
        // Keys are collected first because removing entries from a Dictionary while enumerating it
        // throws InvalidOperationException.
        Queue<SessionSecurityTokenCacheKey> deletions = new Queue<SessionSecurityTokenCacheKey>();
        lock (_localCache)
        {
          foreach (var e in _localCache)
          {
            var token = e.Value.Token;
            if (token != null &&
                        string.Equals(token.EndpointId, endpointId, StringComparison.OrdinalIgnoreCase))
            {
              deletions.Enqueue(e.Key);
            }
          }

          while (deletions.Count > 0)
          {
            _localCache.Remove(deletions.Dequeue());
          }
        }
      }

      public override void RemoveAll(string endpointId, UniqueId contextId)
      {
        Queue<SessionSecurityTokenCacheKey> deletions = new Queue<SessionSecurityTokenCacheKey>();
        lock (_localCache)
        {
          foreach (var e in _localCache)
          {
            var token = e.Value.Token;
            if (token != null &&
              string.Equals(token.EndpointId, endpointId, StringComparison.OrdinalIgnoreCase) &&
              token.ContextId != null &&
              contextId != null &&
              object.Equals(token.ContextId, contextId))
            {
              deletions.Enqueue(e.Key);
            }
          }

          while (deletions.Count > 0)
          {
            _localCache.Remove(deletions.Dequeue());
          }
        }
      }
    }

    private class RemoteCache : SessionSecurityTokenCache
    {
      private BinaryFormatter _formatter = new BinaryFormatter();

      /// <summary>
      /// BindToType returning null lets the formatter resolve the named type itself. It does so
      /// only when the full type name and the simple assembly name match one of the two token
      /// types, and any other type throws SerializationException.
      /// </summary>
      private sealed class SessionTokenBinder : SerializationBinder
      {
        private static readonly Type[] AllowedTypes = { typeof(DistributedSessionSecurityToken), typeof(SessionSecurityToken) };

        public override Type BindToType(string assemblyName, string typeName)
        {
          var simpleName = new AssemblyName(assemblyName).Name;
          foreach (var allowed in AllowedTypes)
          {
            if (allowed.FullName == typeName && allowed.Assembly.GetName().Name == simpleName)
            {
              return null;
            }
          }
          throw new SerializationException("Unexpected type in session token data.");
        }
      }

      public override void AddOrUpdate(SessionSecurityTokenCacheKey key, SessionSecurityToken value, DateTime expiryTime)
      {
        string genId = null;
        // A generation id is sent only when the key has a KeyGeneration; otherwise null is stored.
        if (key.KeyGeneration != null)
        {
          genId = key.ToString();
        }
        using (Stream stream = new MemoryStream())
        {
          BinaryFormatter bin = new BinaryFormatter();
          bin.Serialize(stream, value);
          var api = Shared.ConnectionClass.GetClaimsManagement(true);
          // The endpoint and context ids go along separately, so GetSessionTokens and
          // RemoveSessionTokens can select by them later.
          api.SetSessionToken(key.ToString(), key.EndpointId, key.ContextId.ToString(), genId, ((MemoryStream)stream).ToArray(), expiryTime);
        }
      }

      public override SessionSecurityToken Get(SessionSecurityTokenCacheKey key)
      {
        try
        {
          var data = ConnectionClass.GetClaimsManagement(true).GetSessionToken(key.ToString());
          if (data != null)
          {
            using (Stream stream = new MemoryStream(data))
            {
              // Bytes that fail to deserialize, including types the binder rejects, turn into a
              // cache miss; failures from the store reach the outer catch, which traces them and
              // rethrows.
              try
              {
                var bin = new BinaryFormatter { Binder = new SessionTokenBinder() };
                return bin.Deserialize(stream) as SessionSecurityToken;
              }
              catch
              {
                return null;
              }
            }
          }

          return null;
        }
        catch (Exception ex)
        {
          System.Diagnostics.Trace.WriteLine(String.Format("{0}: An error occurred during a GetSessionSecurityToken event on Key: {1}, Error: {2}", DateTime.UtcNow, key.ToString(), ex.Message), "SourceCode.Security.Claims.Web.TokenCache");
          throw;
        }
      }

      public override IEnumerable<SessionSecurityToken> GetAll(string endpointId, UniqueId contextId)
      {
        List<SessionSecurityToken> results = new List<SessionSecurityToken>();
        // A null contextId throws here, and unlike Get, a binder rejection in this loop propagates
        // to the caller.
        var sessionTokenList = Shared.ConnectionClass.GetClaimsManagement(true).GetSessionTokens(endpointId, contextId.ToString());
        var bin = new BinaryFormatter { Binder = new SessionTokenBinder() };
        foreach (var t in sessionTokenList)
        {
          using (Stream stream = new MemoryStream(t))
          {
            results.Add(bin.Deserialize(stream) as SessionSecurityToken);
          }
        }

        return results;
      }

      public override void Remove(SessionSecurityTokenCacheKey key)
      {
        Shared.ConnectionClass.GetClaimsManagement(true).RemoveSessionToken(key.ToString());
      }

      public override void RemoveAll(string endpointId)
      {
        Shared.ConnectionClass.GetClaimsManagement(true).RemoveSessionTokens(endpointId);
      }

      public override void RemoveAll(string endpointId, UniqueId contextId)
      {
        Shared.ConnectionClass.GetClaimsManagement(true).RemoveSessionTokens(endpointId, contextId.ToString());
      }
    }

  }
}
