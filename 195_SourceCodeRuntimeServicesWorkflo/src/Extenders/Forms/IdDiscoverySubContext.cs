using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Workflow.Extenders.Forms
{
  /// <summary>
  /// A persistable object subcontext
  /// for caching SmartForm element GUIDs
  /// during participating shredding contexts.
  /// </summary>
  internal class IdDiscoverySubContext
  {
    /// <summary>
    /// Initializes a new instance of the IdDiscoverySubContext class.
    /// </summary>
    public IdDiscoverySubContext()
    {
      // Keys compare by member reference, so equal references to one form share a cache entry.
      this._values = new Dictionary<TypeRef, IReadOnlyDictionary<Guid, ValueRef>>(MemberReferenceComparer.Default);
    }

    /// <summary>
    /// Discovers and caches GUIDs and their wrapping modl value references
    /// in an item reference.
    /// </summary>
    /// <param name="ct">The modl complex type as possibly formatted by its ComplexTypeExtender.</param>
    /// <returns>The dictionary of discovered ids for the complex type, or the cached dictionary when it was already discovered.</returns>
    public IReadOnlyDictionary<Guid, ValueRef> DiscoverIds(ComplexType ct)
    {
      var tref = ct.GetReference();
      // A cached null result is returned as null without rediscovery.
      if (!this._values.TryGetValue(tref, out var result))
      {
        if (ct == null)
        {
          this._values.Add(tref, null);
        }
        else
        {
          this._values.Add(tref, result = IdDiscoveryVisitor.DiscoverIds(ct));
        }
      }

      return result;
    }

    /// <summary>A dictionary of discovered ids.</summary>
    private readonly Dictionary<TypeRef, IReadOnlyDictionary<Guid, ValueRef>> _values;
  }
}
