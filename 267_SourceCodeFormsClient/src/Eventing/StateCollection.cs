/*
 * Read-only list of states owned by a form, a view or a parent state, indexable by position, Guid
 * or name. Load fills it from an ArchiveX stream and builds each state with that same owner.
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
  public sealed class StateCollection : IEnumerable<State>
  {
    Form _form;
    State _parent;
    View _view;
    ClientObjectCollection<State> _items;

    private StateCollection() { }

    internal StateCollection(Form form)
    {
      this._form = form;
      this._items = new ClientObjectCollection<State>();
    }

    internal StateCollection(State parent)
    {
      this._parent = parent;
      this._items = new ClientObjectCollection<State>();
    }

    internal StateCollection(View view)
    {
      this._view = view;
      this._items = new ClientObjectCollection<State>();
    }

    public int Count { get { return this._items.Count; } }

    public State this[int index] { get { return this._items[index]; } }
    public State this[Guid guid] { get { return this._items[guid]; } }
    public State this[string name] { get { return this._items[name]; } }

    public IEnumerator<State> GetEnumerator() { return this._items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._items.Clear();
      int c = ax.GetInt32();
      for(int i = 0; i < c; i++)
      {
        // The owner decides which constructor is used: a parent state comes first, then a view,
        // otherwise the form. These collection constructors do not check for null. A collection
        // made with a null owner therefore reaches new State(null), and Load throws
        // ArgumentNullException on the first item whenever the count is above zero.
        State o = null;
        if(this._parent != null)
          o = new State(this._parent);
        else if(this._view != null)
          o = new State(this._view);
        else
          o = new State(this._form);
        o.Load(ax);
        this._items.Add(o);
      }
    }
  }
}
