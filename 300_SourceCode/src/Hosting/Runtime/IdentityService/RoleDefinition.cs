/*
 * A role identity that adds a list of role items to the shared Identity state. It plugs into
 * Identity's cloning by returning a bare instance from OnCreateInstance and appending its items in
 * OnClone. Two roles compare equal when their item sets match and the base Identity comparison
 * also holds.
 */
namespace SourceCode.Hosting.Runtime.IdentityService
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Runtime.Serialization;

  using SourceCode.Hosting.Server.Interfaces;

  internal sealed class RoleDefinition : Identity, IRole, ICachedIdentity, ISerializable
  {
    private List<IRoleItem> _items;

    public RoleDefinition(FQName fqn)
      : base(fqn, IdentityType.Role)
    {
      _items = new List<IRoleItem>();
    }

    /// <summary>
    /// Called only by OnCreateInstance; Identity.OnClone then sets the name, the type and the rest
    /// of the state.
    /// </summary>
    private RoleDefinition()
    {
      _items = new List<IRoleItem>();
    }

    /// <summary>
    /// Returns the live list, so callers can add or remove items directly.
    /// </summary>
    public IList<IRoleItem> RoleItems
    {
      get { return _items; }
    }

    protected override Identity OnCreateInstance()
    {
      return new RoleDefinition();
    }

    protected override Identity OnClone()
    {
      // The base copies Identity state into a new RoleDefinition, and then the items are appended
      // to that instance's own list. Later additions to or removals from either list do not affect
      // the other, but the item objects themselves are shared.
      RoleDefinition x = (RoleDefinition)base.OnClone();
      foreach (IRoleItem item in RoleItems)
      {
        x.RoleItems.Add(item);
      }

      return x;
    }

    public override bool Equals(object obj)
    {
      RoleDefinition x = obj as RoleDefinition;
      if (x == null)
      {
        return false;
      }
      // Item order does not matter: the counts must match and each item here must be found in the
      // other list by its own Equals.
      if (_items.Count != x.RoleItems.Count)
      {
        return false;
      }

      foreach (IRoleItem item in _items)
      {
        if (!x.RoleItems.Contains(item))
        {
          return false;
        }
      }
      return base.Equals(obj);
    }

    public override int GetHashCode()
    {
      return AdvancedMath.CalculateHashCode(base.GetHashCode(), _items);
    }

    /// <summary>
    /// These explicit ICachedIdentity members read and write the same inherited data as Identity's
    /// own.
    /// </summary>
    FQName ICachedIdentity.FullyQualifiedName
    {
      get { return base.FullyQualifiedName; }
    }

    IdentityType ICachedIdentity.Type
    {
      get
      {
        return base.Type;
      }
      set
      {
        base.Type = value;
      }
    }

    IDictionary<string, object> ICachedIdentity.Properties
    {
      get
      {
        return base.Properties;
      }
      set
      {
        base.Properties = value;
      }
    }
  }
}
