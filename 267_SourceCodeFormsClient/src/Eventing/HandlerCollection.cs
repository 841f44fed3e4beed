/*
 * Read-only list of handlers, indexable by position or Guid, owned either by an event or by an
 * action. Each handler it loads from an ArchiveX stream is attached to that same owner.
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
  public sealed class HandlerCollection : IEnumerable<Handler>
  {
    readonly Event _event;
    readonly Action _action;
    readonly ClientObjectWithGuidCollection<Handler> _items;

    /// <summary>
    /// Creates the backing list. Both owner constructors chain to it, so the list exists even
    /// before Load.
    /// </summary>
    private HandlerCollection() { this._items = new ClientObjectWithGuidCollection<Handler>(); }

    internal HandlerCollection(Event parent)
      : this()
    {
      if(parent == null) throw new ArgumentNullException("parent");
      this._event = parent;
    }

    internal HandlerCollection(Action parent)
      : this()
    {
      if(parent == null) throw new ArgumentNullException("parent");
      this._action = parent;
    }

    public int Count { get { return this._items.Count; } }

    public Handler this[int index] { get { return this._items[index]; } }
    public Handler this[Guid guid] { get { return this._items[guid]; } }

    public IEnumerator<Handler> GetEnumerator() { return this._items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._items.Clear();
      int c = ax.GetInt32();
      for(int i = 0; i < c; i++)
      {
        // Only one owner is ever set, so checking the event first is enough. A collection built
        // for an action has a null event, and its handlers get the action instead.
        Handler o;
        if(this._event != null)
          o = new Handler(this._event);
        else
          o = new Handler(this._action);
        o.Load(ax);
        this._items.Add(o);
      }
    }
  }
}
