/*
 * Wraps a one-based VisualBasic Collection so that callers index users from zero; the indexer adds
 * one, and Add keys each user by UserID, so a repeated ID throws.
 */
#pragma warning disable 1591

namespace SourceCode.Security.Providers.K2UMProvider
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Microsoft.VisualBasic;
  using SourceCode.Hosting.Server.Interfaces;

  [Serializable]
  internal class K2UserCollection : IUserCollection
  {
    private Collection _collection;

    internal K2UserCollection()
    {
      _collection = new Collection();

    }

    public IUser this[int index]
    {
      get
      {
        return (IUser)_collection[index + 1];
      }
    }

    public IEnumerator GetEnumerator()
    {
      return _collection.GetEnumerator();
    }

    internal void Add(IUser user)
    {
      _collection.Add(user, user.UserID, null, null);
    }
  }
}
