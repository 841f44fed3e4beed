/*
 * Read-only, indexable list of the conditions of one handler, filled from an ArchiveX stream. Each
 * condition it creates is bound to that handler, which the constructor requires to be non-null.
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
  public sealed class ConditionCollection : IEnumerable<Condition>
  {
    Handler _handler;
    ClientObjectWithGuidCollection<Condition> _items;

    private ConditionCollection() { }

    internal ConditionCollection(Handler handler)
    {
      if(handler == null) throw new ArgumentNullException("handler");
      this._handler = handler;
      this._items = new ClientObjectWithGuidCollection<Condition>();
    }

    public int Count { get { return this._items.Count; } }

    public Condition this[int index] { get { return this._items[index]; } }

    public IEnumerator<Condition> GetEnumerator() { return this._items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

    /// <summary>
    /// Replaces the contents by clearing, reading an Int32 count and then loading each condition in
    /// sequence from the same stream. Afterwards the stream position is just past the last
    /// condition.
    /// </summary>
    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._items.Clear();
      int c = ax.GetInt32();
      for(int i = 0; i < c; i++)
      {
        Condition o = new Condition(this._handler);
        o.Load(ax);
        this._items.Add(o);
      }
    }
  }
}
