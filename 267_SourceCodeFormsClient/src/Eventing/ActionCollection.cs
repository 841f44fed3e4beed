/*
 * Read-only, indexable list of the actions under one handler, filled only by Load from an ArchiveX
 * stream. Every action it creates is handed the handler passed to the constructor.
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
  public sealed class ActionCollection : IEnumerable<Action>
  {
    Handler _handler;
    ClientObjectWithGuidCollection<Action> _items;

    private ActionCollection() { }

    internal ActionCollection(Handler handler)
    {
      if(handler == null) throw new ArgumentNullException("handler");
      this._handler = handler;
      this._items = new ClientObjectWithGuidCollection<Action>();
    }

    public int Count { get { return this._items.Count; } }

    public Action this[int index] { get { return this._items[index]; } }

    public IEnumerator<Action> GetEnumerator() { return this._items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

    /// <summary>
    /// Clears first so a reload replaces the list. It then reads an Int32 count and loads that many
    /// actions one after another from the same stream, so a count of 0 leaves the list empty.
    /// </summary>
    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._items.Clear();
      int c = ax.GetInt32();
      for(int i = 0; i < c; i++)
      {
        Action o = new Action(this._handler);
        o.Load(ax);
        this._items.Add(o);
      }
    }
  }
}
