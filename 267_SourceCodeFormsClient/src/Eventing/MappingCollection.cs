/*
 * Read-only, position-indexed list of mappings owned by one action. The action's Parameters and
 * Results each hold their own instance, and each is loaded from an ArchiveX stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Eventing
{
  [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
  [System.Diagnostics.DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
  public sealed class MappingCollection : IEnumerable<Mapping>
  {
    readonly Action _action;
    ClientObjectWithGuidCollection<Mapping> _items;

    private MappingCollection() { }

    internal MappingCollection(Action action)
    {
      if(action == null) throw new ArgumentNullException("action");
      this._action = action;
      this._items = new ClientObjectWithGuidCollection<Mapping>();
    }

    public int Count { get { return this._items.Count; } }

    public Mapping this[int index] { get { return this._items[index]; } }

    public IEnumerator<Mapping> GetEnumerator() { return this._items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

    /// <summary>
    /// Clears, reads an Int32 count and loads that many mappings in turn. Each mapping is created
    /// with the owning action, so its Action property is set, and a count of 0 leaves the list
    /// empty.
    /// </summary>
    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._items.Clear();
      int c = ax.GetInt32();
      for(int i = 0; i < c; i++)
      {
        Mapping o = new Mapping(this._action);
        o.Load(ax);
        this._items.Add(o);
      }
    }
  }
}
