/*
 * Keeps per-class authorization actions and per-class ancestry chains in memory for up to 300
 * seconds, fetched through an AuthorizationClient from the base server. Both lookups run under one
 * shared lock, so only one caller at a time reads or fills either dictionary. Expiry is
 * all-or-nothing per dictionary: once the timeout has passed since that dictionary last gained a
 * key, every entry in it is dropped before the requested key is fetched again.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Categories.Authorization
{
  using System;
  using System.Collections.Generic;
  using SourceCode.Authorization.Client;
  using SourceCode.Authorization.Interfaces;

  internal class Cache : K2ManagementServer<AuthorizationClient>
  {
    private const int _actionsExpireTimeoutSec = 300;
    private const int _baseClassesExpireTimeoutSec = 300;
    /// <summary>
    /// These timestamps start at MinValue, so the first call always finds its cache expired.
    /// </summary>
    private DateTime _actionsUpdated = DateTime.MinValue;
    private DateTime _baseClassesUpdated = DateTime.MinValue;
    private Dictionary<Guid, IEnumerable<IAuthorizationAction>> _authorizationActions = new Dictionary<Guid, IEnumerable<IAuthorizationAction>>();
    private Dictionary<Guid, IEnumerable<IAuthorizationClass>> _baseClasses = new Dictionary<Guid, IEnumerable<IAuthorizationClass>>();
    private object _lockObj = new object();

    public Cache(BrokerBase brokerBase)
    : base(brokerBase)
    {
    }

    internal IEnumerable<IAuthorizationAction> GetActions(Guid classID)
    {
      lock (_lockObj)
      {
        // The timestamp is refreshed whenever a new key is added, so a steady stream of new class
        // IDs keeps older entries alive past 300 seconds.
        if (DateTime.Now >= _actionsUpdated.AddSeconds(_actionsExpireTimeoutSec))
        {
          _authorizationActions.Clear();
        }

        if (!_authorizationActions.ContainsKey(classID))
        {
          var client = GetBaseAPIServer<AuthorizationClient>();
          using ((IDisposable)client.Connection)
          {
            // The returned sequence is handed to every later caller for this class until the
            // dictionary is cleared.
            _authorizationActions.Add(classID, client.GetActions(classID));
          }

          _actionsUpdated = DateTime.Now;
        }

        return _authorizationActions[classID];
      }
    }

    internal IEnumerable<IAuthorizationClass> GetBaseClasses(IAuthorizationClass cls)
    {
      lock (_lockObj)
      {
        if (DateTime.Now >= _baseClassesUpdated.AddSeconds(_baseClassesExpireTimeoutSec))
        {
          _baseClasses.Clear();
        }

        var key = cls.ID;
        if (!_baseClasses.ContainsKey(key))
        {
          var list = new List<IAuthorizationClass>();
          var client = GetBaseAPIServer<AuthorizationClient>();
          using ((IDisposable)client.Connection)
          {
            // Walks upward from cls, adding each class and then fetching its parent by ID, and
            // stops at a class with no parent or one that names itself as parent. The last class
            // is added after the loop, so the list runs from cls to the root: C→B→A with A
            // parentless gives [C, B, A].
            while (cls.ParentClass != null && cls.ParentClass.ID != cls.ID)
            {
              list.Add(cls);
              cls = client.GetClass(cls.ParentClass.ID);
            }

            list.Add(cls);
          }

          // The key is the starting class's ID, captured before the loop reassigns cls.
          _baseClasses.Add(key, list);
          _baseClassesUpdated = DateTime.Now;
        }

        return _baseClasses[key];
      }
    }
  }
}
