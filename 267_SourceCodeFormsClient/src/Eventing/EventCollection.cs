/*
 * Read-only list of events that a form, a state or a view can own, indexable by position or by
 * Guid. It is filled only by Load from an ArchiveX stream.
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
  public sealed class EventCollection : IEnumerable<Event>
  {
    ClientObjectWithGuidCollection<Event> _items;

    private EventCollection() { }

    /// <summary>
    /// The owner is only checked for null and is not kept, so events created by Load carry no link
    /// back to it.
    /// </summary>
    internal EventCollection(Form form)
    {
      if(form == null) throw new ArgumentNullException("form");
      this._items = new ClientObjectWithGuidCollection<Event>();
    }

    internal EventCollection(State state)
    {
      if(state == null) throw new ArgumentNullException("state");
      this._items = new ClientObjectWithGuidCollection<Event>();
    }

    internal EventCollection(View view)
    {
      if(view == null) throw new ArgumentNullException("view");
      this._items = new ClientObjectWithGuidCollection<Event>();
    }

    public int Count { get { return this._items.Count; } }

    public Event this[int index] { get { return this._items[index]; } }
    public Event this[Guid guid] { get { return this._items[guid]; } }

    public IEnumerator<Event> GetEnumerator() { return this._items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    /// <summary>
    /// Clears, reads an Int32 count, then creates and loads that many events in order. Each event
    /// also reads its own properties and handlers before the next event starts.
    /// </summary>
    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._items.Clear();
      int c = ax.GetInt32();
      for(int i = 0; i < c; i++)
      {
        Event o = new Event();
        o.Load(ax);
        this._items.Add(o);
      }
    }
  }
}
