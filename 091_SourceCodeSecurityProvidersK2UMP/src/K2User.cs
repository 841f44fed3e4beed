/*
 * Holds one user returned by the provider. The constructor keeps the FQName's FQN string as UserID
 * and its FullName as UserName, and stores the property dictionary by reference; all three stay
 * settable afterwards.
 */
#pragma warning disable 1591

namespace SourceCode.Security.Providers.K2UMProvider
{
  using System.Collections;
  using System.Collections.Generic;
  using SourceCode.Hosting.Server.Interfaces;

  internal class K2User : IUser
  {
    private string _name;
    private string _fqn;
    private IDictionary<string, object> _properties;

    internal K2User(FQName fqn, IDictionary<string, object> properties)
    {
      this._fqn = fqn.FQN;
      this._name = fqn.FullName;
      this._properties = properties;
    }

    public string UserName
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
      }
    }

    public IDictionary<string, object> Properties
    {
      get
      {
        return _properties;
      }
      set
      {
        _properties = value;
      }
    }

    public string UserID
    {
      get
      {
        return _fqn;
      }
      set
      {
        _fqn = value;
      }
    }

  }
}
